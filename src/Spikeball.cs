/*
 * Spiked ball swinging on a chain around a fixed pivot; it hurts players and enemies on contact.
 * Update advances rotatePercent and plays a swing sound once per turn. It also jitters the ball
 * after an arrow hit and hurts touching enemies. Finally it places the ball at pivot + RotateAngle
 * × radius. Render draws the chain links plus wrapped copies. The exploding variant glows, waits
 * for the round to start and speeds up. On contact it blows up into chain debris.
 */
using System;
using System.Xml;
using System.Collections;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class Spikeball : LevelEntity
	{
		/// <summary>
		/// Fraction of a revolution added per frame at spinRate 1, so one turn takes 180 frames.
		/// </summary>
		private const float SPIN_ADD = 1f / 180f;
		public const int LINK_INCREMENT = 8;
		/// <summary>
		/// Point in the revolution where the swing sound plays.
		/// </summary>
		private const float SFX_TRIGGER = 0.35f;

		private Image image;
		private float radius;
		private Vector2 pivot;
		private float[] linkRadii;
		private Subtexture link;
		/// <summary>
		/// Progress through one revolution, kept in [0, 1).
		/// </summary>
		private float rotatePercent;
		/// <summary>
		/// Arms the swing sound: cleared once the sound plays, set again when rotatePercent wraps
		/// below the trigger.
		/// </summary>
		private bool firstHalf;
		private Counter shakeCounter;

		private bool exploding;
		private float spinRate;
		private int spinDir;

		public Spikeball(Vector2 position, Vector2 pivot, bool exploding)
			: base(position)
		{
			// Components
			Collider = new WrapHitbox(14, 14, -7, -7);
			Tag(GameTags.PlayerCollider);
			EnableTarget(false);

			// First properties
			Depth = -160;
			this.exploding = exploding;

			// Ball/Bomb graphic
			if (exploding)
			{
				Tag(GameTags.LightSource);
				LightRadius = 80f;
				Sprite<int> spr = TFGame.SpriteData.GetSpriteInt("ExplodingSpikeball");
				spr.Play(Calc.Random.Next(spr.TotalAnimations));
				spr.OnAnimationComplete = (s) =>
				{
					spr.Play(Calc.Random.Next(spr.TotalAnimations), true);
				};
				image = spr;
			}
			else
			{
				image = new Image(TFGame.Atlas["spikeBall"]);
				image.CenterOrigin();
			}
			Add(image);

			// Pivot calculations
			this.pivot = pivot;
			// Only the distance from the pivot is kept. UpdatePosition then moves the ball to the
			// angle for rotatePercent 0, directly above the pivot.
			radius = (Position - pivot).Length();
			rotatePercent = 0f;

			// Chain Trail calculations
			int chainSets = ((int)radius / LINK_INCREMENT) - 1;
			linkRadii = new float[chainSets];
			for (int i = 0; i < chainSets; i++)
			{
				linkRadii[i] = radius / (chainSets + 1) * (i + 1);
			}
			link = TFGame.Atlas["spikeBallChain"];

			firstHalf = true;

			shakeCounter = new Counter();

			// Exploder should move faster
			spinRate = 1f;
			spinDir = Calc.Choose(new Random(), new int[] { 1, -1 });

			if (exploding)
				Add(new Coroutine(ExplodingSequence()));

			UpdatePosition();
		}

		public Spikeball(XmlElement xml)
			: this(Calc.Position(xml), Calc.FirstNode(xml), Calc.AttrBool(xml, "Explodes", false))
		{ }

		// I N J E C T
		// --
		// Used to create "spikeballs" from pivot->endpoints
		public Spikeball(XmlElement xml, bool editorExploding)
			: this(Calc.Position(xml) + Vector2.UnitY * 10, Calc.Position(xml) + Vector2.UnitY * Calc.AttrInt(xml, "height"), editorExploding)
		{
			ScreenWrap = true;
		}

		public override void Update()
		{
			base.Update();

			rotatePercent += SPIN_ADD * spinRate * Engine.TimeMult;
			// rotatePercent is wrapped so the sound trigger and RotateAngle always see a value in
			// [0, 1).
			rotatePercent %= 1f;

			if (firstHalf)
			{
				if (rotatePercent >= SFX_TRIGGER)
				{
					if (exploding)
						Sounds.env_ballChainGreen.Play(X);
					else
						Sounds.env_ballChain.Play(X);

					firstHalf = false;
				}
			}
			else
			{
				if (rotatePercent < SFX_TRIGGER)
					firstHalf = true;
			}

			// While the counter runs, the image gets a random offset each frame; it snaps back to
			// zero when the counter ends.
			if (shakeCounter)
			{
				shakeCounter.Update();
				if (!shakeCounter)
					image.Position = Vector2.Zero;
				else
					image.Position = Calc.Range(Calc.Random, Vector2.One * -2f, Vector2.One * 4f);
			}

			if (exploding && Level.OnInterval(1))
				Level.ParticlesFG.Emit(Particles.ExplodingOrbGlow, 1, Position, Vector2.One * 4f);

			// Each touching enemy is hurt and pushed away from the ball. An exploding ball stops
			// after the first hit because it has removed itself.
			foreach (Enemy enemy in Level[GameTags.Enemy])
			{
				if (CollideCheck(enemy))
				{
					enemy.Hurt(Calc.SafeNormalize(enemy.Position - Position, 2), 1, -1);
					if (exploding)
					{
						Explode(-1);
						break;
					}
				}
			}

			UpdatePosition();
		}

		private void UpdatePosition()
		{
			Position = pivot + Calc.AngleToVector(RotateAngle, radius);
		}

		public override void Render()
		{
			// Chains
			ChainRender(Vector2.Zero);
			// Based on a 320x240 screen, it draws one copy shifted by a screen width and one by a
			// screen height toward the side the ball is nearer, plus a diagonal copy. The chains
			// are drawn before base.Render so the ball covers them.
			if (ScreenWrap)
			{
				int xAdd;
				if (X < 160)
				{
					xAdd = 1;
					ChainRender(new Vector2(320, 0));
				}
				else
				{
					xAdd = -1;
					ChainRender(new Vector2(-320, 0));
				}

				int yAdd;
				if (Y < 120)
				{
					yAdd = 1;
					ChainRender(new Vector2(0, 240));
				}
				else
				{
					yAdd = -1;
					ChainRender(new Vector2(0, -240));
				}
				ChainRender(new Vector2(320 * xAdd, 240 * yAdd));
			}

			base.Render();
		}

		private void ChainRender(Vector2 add)
		{
			Draw.TextureCentered(link, pivot + add, Color.White);
			for (int i = 0; i < linkRadii.Length; i++)
				Draw.TextureCentered(link, pivot + Calc.AngleToVector(RotateAngle, linkRadii[i]) + add, Color.White);
		}

		public override bool OnArrowHit(Arrow arrow)
		{
			// Every hit arrow drops and starts a 30-frame shake; an exploding ball also blows up,
			// credited to the arrow's owner.
			if (exploding)
				Explode(arrow.PlayerIndex);
			arrow.EnterFallMode(true, false, true);
			shakeCounter.Set(30);
			return true;
		}

		public override void OnPlayerCollide(Player player)
		{
			player.Hurt(DeathCause.SpikeBall, Position, -1, Sounds.env_deathBallChain);
			if (exploding)
				Explode(player.PlayerIndex);
		}

		private void Explode(int playerIndex)
		{
			// Clearing the flag first makes later calls do nothing. The blast leaves one chain
			// piece at the pivot and one at each link position.
			if (exploding)
			{
				exploding = false;
				Explosion.Spawn(Level, Position, playerIndex);
				Sounds.pu_bombArrowExplode.Play(X);

				Level.Add(new SpikeballChain(pivot, false));
				for (int i = 0; i < linkRadii.Length; i++)
					Level.Add(new SpikeballChain(pivot + Calc.AngleToVector(RotateAngle, linkRadii[i]), true));

				RemoveSelf();
			}
		}

		// Translates rotatePercent to a radian, and adds 90 degrees based on direction
		private float RotateAngle
		{
			get
			{
				// Blends 40% cube-eased and 60% linear progress into radians. At 0.5 both give Pi,
				// so with spinDir positive the result is Pi - Pi/2 = Pi/2, below the pivot.
				// Negative spinDir mirrors the angle around straight up.
				float a = MathHelper.Lerp(Ease.CubeInOut(rotatePercent), rotatePercent, 0.6f) * MathHelper.TwoPi;
				if (spinDir > 0)
					return a - MathHelper.PiOver2;
				return -MathHelper.PiOver2 - a;
			}
		}

		private IEnumerator ExplodingSequence()
		{
			// Idles until the round begins, then waits a further 300 before speeding up.
			while (!Level.Session.RoundLogic.RoundStarted)
				yield return null;

			// Wait a bit before spiking up
			yield return 300;

			// ZOOOOOOOOOOOOOOOM!
			var tween = Tween.Create(Tween.TweenMode.Oneshot, null, 600, true);
			// spinRate eases from 1 to 2 over 600 and stays at 2 afterwards.
			tween.OnUpdate = (t) =>
			{
				spinRate = MathHelper.Lerp(1f, 2f, t.Eased);
			};
			Add(tween);
		}
	}
}
