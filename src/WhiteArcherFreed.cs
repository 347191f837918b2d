/*
 * Scripted freed-archer cameo: it rises, hovers, fires up to four arrows at players with a clear
 * line, then drops, lands, ducks and vanishes. The Sequence coroutine drives the state changes and
 * timing. Update applies each state's vertical motion and keeps the body, head, hair and bow
 * animations in sync with it. Added sets Level.CanEnd to false, and only Sequence sets it back to
 * true, shortly before removal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class WhiteArcherFreed : Actor
	{
		private enum States
		{
			Hover,
			Shooting,
			Drop,
			Duck
		}

		/// <summary>
		/// Character slot used for sprites, aimer, arrow colour, dash particles and sound set.
		/// </summary>
		private const int CHAR_INDEX = 4;

		private ArcherData archerData;
		private PlayerHair hair;

		private Image aimer;
		private Sprite<string> bodySprite;
		private Sprite<string> headSprite;
		private Sprite<string> bowSprite;
		private States state;
		/// <summary>
		/// Head height for each body animation frame, indexed by the body's current frame.
		/// </summary>
		private int[] headYOrigins;
		private int bowY;
		private int bowDownY;

		private float vSpeed;
		private Action<Platform> onCollideV;

		public WhiteArcherFreed(Vector2 position)
			: base(position)
		{
			Tag(GameTags.LightSource);
			LightRadius = 30f;

			Allegiance = Allegiance.Neutral;
			Collider = new Hitbox(8f, 14f, -4f, -6f);
			Depth = -90;

			archerData = ArcherData.Get(CHAR_INDEX, ArcherData.ArcherTypes.Normal);

			// Hair
			hair = new PlayerHair(this, Vector2.Zero, 1f);
			Add(hair);

			// Aimer
			aimer = new Image(ArcherData.GetAimer(CHAR_INDEX, ArcherData.ArcherTypes.Normal, Allegiance.Neutral));
			aimer.Origin.Y = 5f;
			// The aimer stays hidden except between aiming and firing each arrow.
			aimer.Visible = false;
			aimer.Position = Player.ArrowOffset;
			Add(aimer);

			// Body
			bodySprite = TFGame.SpriteData.GetSpriteString("PlayerBody" + CHAR_INDEX);
			bodySprite.Play("dodge");
			bodySprite.Rate = 0.3f;
			// Starts stretched; Update eases Scale.Y back to 1 at 0.01 per frame, taking 40
			// frames.
			bodySprite.Scale.Y = 1.4f;
			Add(bodySprite);

			// Head
			headYOrigins = Calc.ReadCSVInt(TFGame.SpriteData.GetXML("PlayerBody" + CHAR_INDEX)["HeadYOrigins"].InnerText);
			headSprite = TFGame.SpriteData.GetSpriteString("PlayerHeadNoHat" + CHAR_INDEX);
			headSprite.Play("idle", 0, false);
			Add(headSprite);

			// Bow
			bowSprite = TFGame.SpriteData.GetSpriteString("PlayerBow" + CHAR_INDEX);
			SetBowRotation(0f);
			bowY = (int)bowSprite.Y;
			bowDownY = Calc.ChildInt(TFGame.SpriteData.GetXML("PlayerBow" + CHAR_INDEX), "DownY");
			Add(bowSprite);

			onCollideV = OnCollideV;

			// Launched upward at 2. Hover adds 0.05 per frame up to 0.3, so the figure rises for
			// 40 frames, then drifts down.
			vSpeed = -2f;

			Add(new Coroutine(Sequence()));

			Sounds.event_whiteArcher_yallBeTrippin.Play(160f);
		}

		public override void Added()
		{
			base.Added();
			// Keeps the level from ending while the cameo plays; Sequence releases it.
			Level.CanEnd = false;
		}

		public override void Update()
		{
			base.Update();

			switch (state)
			{
				case States.Hover: // Float down overhead
					vSpeed = Math.Min(0.3f, vSpeed + 0.05f * Engine.TimeMult);
					MoveV(vSpeed * Engine.TimeMult, null);
					break;

				case States.Shooting:
					// While shooting, the figure slows and floats upward at no more than 0.3.
					vSpeed = Math.Max(-0.3f, vSpeed - 0.05f * Engine.TimeMult);
					MoveV(vSpeed * Engine.TimeMult, null);
					break;

				case States.Drop:
					// Only Drop passes a collision callback, so landing can only happen in this
					// state.
					vSpeed = Math.Min(vSpeed + 0.15f * Engine.TimeMult, 2.8f);
					MoveV(vSpeed * Engine.TimeMult, onCollideV);
					break;

				case States.Duck:
					break;
			}

			if (Level.OnInterval(1))
				Level.Particles.Emit(Particles.Dash[CHAR_INDEX], 2, Position, new Vector2(4f, 5f));
			if (state != States.Drop)
				hair.AddSpeed(new Vector2(bodySprite.Scale.X, -1));
			hair.Position.X = -bodySprite.Scale.X * 3;
			// Keeps the hair attached at the head's current height for the body frame and squash.
			hair.Position.Y = 12 - headYOrigins[(int)bodySprite.CurrentFrame] * bodySprite.Scale.Y;

			bodySprite.Scale.Y = Calc.Approach(bodySprite.Scale.Y, 1, 0.01f * Engine.TimeMult);

			if (state == States.Duck)
			{
				bowSprite.Visible = false;
				bodySprite.Play("duck");
			}
			else if (state == States.Hover)
			{
				bowSprite.Visible = true;
				bodySprite.Play("fall");
			}
			else
			{
				bowSprite.Visible = true;
				bodySprite.Play("fall");
			}

			// Head movement
			headSprite.Origin.Y = headYOrigins[(int)bodySprite.CurrentFrame] * bodySprite.Scale.Y;
			if (state == States.Duck)
				headSprite.Play("duck");
			else if (state == States.Hover)
				headSprite.Play("lookBack");
			else
				headSprite.Play("idle");
		}

		public override void Render()
		{
			// Draw outlines first, in one big batch, to ensure minimal batching
			if (aimer.Visible)
				aimer.DrawOutline();
			hair.RenderOutline();
			headSprite.DrawOutline();
			bodySprite.DrawOutline();
			bowSprite.DrawOutline();

			// Draw main images
			base.Render();
		}

		/// <summary>
		/// Aims in the left half (at least 90 or below -90 degrees) flip the bow and add Pi, so it
		/// is not drawn upside down. For example, an aim of Pi gives scale -1 and rotation 2Pi.
		/// </summary>
		private void SetBowRotation(float aimDirection)
		{
			aimer.Rotation = aimDirection;
			if (aimDirection >= MathHelper.PiOver2 || aimDirection < -MathHelper.PiOver2)
			{
				bowSprite.Scale.X = -1f;
				bowSprite.Rotation = aimDirection + MathHelper.Pi;
			}
			else
			{
				bowSprite.Scale.X = 1f;
				bowSprite.Rotation = aimDirection;
			}
		}

		private void OnCollideV(Platform platform)
		{
			vSpeed = 0f;
			state = States.Duck;
			archerData.SFX.Land.Play(X, 1f);
			// The landing squash is eased back to 1 by Update over 40 frames.
			bodySprite.Scale.Y = 0.6f;
		}

		private IEnumerator Sequence()
		{
			yield return 120;

			state = States.Shooting;

			// Find targets
			List<Player> targets = Level.Layers[0].GetList<Player>();
			for (int i = 0; i < targets.Count; i++)
			{
				if (WrapMath.WrapLineHit(Level, GameTags.Solid, Position + Player.ArrowOffset, targets[i].Position + Player.ArrowOffset))
				{
					targets.RemoveAt(i);
					i--;
				}
			}
			if (targets.Count > 0)
			{
				// Four shots cycle through the visible targets; with 3 targets the order is 0, 1,
				// 2, 0.
				for (int i = 0; i < 4; i++)
				{
					Player target = targets[i % targets.Count];

					// Target aim direction
					float direction = WrapMath.WrapAngle(Position + Player.ArrowOffset, target.Position + Player.ArrowOffset);
					// Only the bow and aimer use the snapped angle; the arrow flies along the
					// exact direction.
					float aimDirection = Calc.Snap(direction, Calc.DEG_TO_RAD * 45); // Angle towards target, snapped to nearest 45 degree increment

					// Aim
					archerData.SFX.Aim.Play(X, 1f);
					aimer.Visible = true;
					SetBowRotation(aimDirection);
					bowSprite.Play("drawn");
					bodySprite.Scale.X = headSprite.Scale.X = Math.Sign(WrapMath.DiffX(X, target.X)); // Look towards target

					yield return 4;

					// Fire
					archerData.SFX.FireArrow.Play(X, 1f);
					Arrow arrow = Arrow.Create(ArrowTypes.Normal, this, Position + Player.ArrowOffset, direction, CHAR_INDEX);
					Level.Add(arrow);
					aimer.Visible = false;
					bowSprite.Play("idle");

					yield return 2;
				}
			}
			// With no visible targets, the figure skips straight to this wait, still in Shooting.
			yield return 30;

			// Drawn in front of more entities while it falls.
			Depth -= 10;
			state = States.Drop;

			yield return 40;

			// The level may end again 20 before the figure disappears.
			Level.CanEnd = true;

			yield return 20;

			Sounds.event_whiteArcherPoof.Play(160f);
			Level.ParticlesFG.Emit(Particles.WhiteArcherDisappear, 24, Position, new Vector2(4f, 6f));
			RemoveSelf();
		}
	}
}
