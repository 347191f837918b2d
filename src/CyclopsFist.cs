/*
 * A solid fist hovers around its home point on a sine wave until a scripted move takes over. Both
 * To overloads store a path, either a straight line or a bezier with one control point, and
 * restart one shared tween. The tween's update moves the fist along the path, and its completion
 * plays an impact sound and cracks and/or shakes the fist according to the stored Impacts value.
 * Only the Left-side fist plays sounds. LightUp and Fade tween the tint and set litUp, which
 * Update uses to ramp the light. Shatter runs a timed sequence that bursts the fist into particles
 * and a fading skull before removing it.
 */
using System;
using System.Collections;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Monocle;

namespace TowerFall
{
	public class CyclopsFist : Solid
	{
		public Facing Side;
		private Tween tween;
		private Vector2 tweenFrom;
		private Vector2 tweenTo;
		private Bezier bezier;
		private bool useBezier;
		private Impacts impact;
		private Image image;
		private Sprite<string> skeleton;
		private float shakeCounter;
		private SineWave moveSine;
		/// <summary>
		/// Set by To and Stop and cleared only by StartSine; while false, Update snaps the fist to
		/// its sine position every frame, overriding any tween.
		/// </summary>
		private bool doNotSine;
		private Vector2 home;
		/// <summary>
		/// Counts Crack calls: 1 selects the B texture, any higher count the C texture.
		/// </summary>
		private int crackedLevel;
		private bool litUp;

		public enum Impacts
		{
			None,
			Arena,
			Fists,
			Crack
		}

		public CyclopsFist(Vector2 position, Facing side) : base(position, 40, 60, false)
		{
			Tag(GameTags.LightSource);
			LightRadius = 50f;
			LightAlpha = 0f;
			Depth = -148;
			this.Side = side;
			this.home = position;
			if (Side == Facing.Left)
			{
				image = new Image(TFGame.BossAtlas["darkfang/leftFist"]);
			}
			else
			{
				image = new Image(TFGame.BossAtlas["darkfang/rightFist"]);
			}
			image.Color = Color.Gray;
			image.CenterOrigin();
			skeleton = TFGame.BossSpriteData.GetSpriteString("DarkfangSkeleton");
			skeleton.Play("still", false);
			skeleton.Color = Color.White * 0.5f;
			Add(image, skeleton);
			Add(moveSine = new SineWave(240));
			// Centres the collider on Position to match image.CenterOrigin, so Position is the
			// fist's middle.
			Collider.Position.X = -Width / 2f;
			Collider.Position.Y = -Height / 2f;
			// Created once here and restarted by both To overloads through Start, so its handlers
			// read whatever path fields were set last.
			tween = Tween.Create(Tween.TweenMode.Persist, null, 1, false);
			tween.OnUpdate = delegate(Tween t)
			{
				if (useBezier)
				{
					MoveTo(bezier.GetPoint(t.Eased));
				}
				else
				{
					MoveTo(Vector2.Lerp(tweenFrom, tweenTo, t.Eased));
				}
			};
			tween.OnComplete = delegate(Tween t)
			{
				switch (impact)
				{
				case Impacts.Arena:
					if (Side == Facing.Left)
					{
						Sounds.en_rambossHitArena.Play(160f, 1f);
					}
					Shake();
					return;
				case Impacts.Fists:
					if (Side == Facing.Left)
					{
						Sounds.en_rambossHitTogether.Play(160f, 1f);
					}
					Shake();
					return;
				case Impacts.Crack:
					if (Side == Facing.Left)
					{
						Sounds.en_rambossHitCrack.Play(160f, 1f);
					}
					Crack();
					Shake();
					return;
				default:
					return;
				}
			};
			Add(tween);
		}

		public override void DrawLight(LightingLayer layer)
		{
			// Draws the light as a 3 by 5 grid of circles, x offsets -20, 0, 20 and y offsets -30
			// to 30 in steps of 15, covering the 40x60 body; Position is moved for each
			// base.DrawLight call and restored afterwards.
			if (LightAlpha > 0f)
			{
				Vector2 position = Position;
				Vector2 vector = Position + new Vector2(-20f, -30f);
				for (int i = 0; i < 3; i++)
				{
					for (int j = 0; j < 5; j++)
					{
						Position = vector + new Vector2((float)(i * 20), (float)(j * 15));
						base.DrawLight(layer);
					}
				}
				Position = position;
			}
		}

		public void LightUp()
		{
			if (Side == Facing.Left)
			{
				Sounds.en_rambossFistsActivate.Play(160f, 1f);
			}
			skeleton.Play("idle", false);
			this.litUp = true;
			// Starts from the current tint, so a fade begun mid-transition continues from where it
			// is.
			Color start = image.Color;
			Tween t = Tween.Create(Tween.TweenMode.Oneshot, null, 30, true);
			t.OnUpdate = delegate(Tween _)
			{
				image.Color = Color.Lerp(start, Color.White, t.Eased);
			};
			Add(t);
		}

		public void Fade()
		{
			if (Side == Facing.Left)
			{
				Sounds.en_rambossFistsDeactivate.Play(160f, 1f);
			}
			skeleton.Play("still", false);
			this.litUp = false;
			Color start = image.Color;
			Tween t = Tween.Create(Tween.TweenMode.Oneshot, null, 30, true);
			t.OnUpdate = delegate(Tween _)
			{
				image.Color = Color.Lerp(start, Color.Gray, t.Eased);
			};
			Add(t);
		}

		public override void Update()
		{
			base.Update();
			if (litUp)
			{
				LightAlpha = Calc.Approach(LightAlpha, 1f, 0.05f * Engine.TimeMult);
			}
			else
			{
				// Fades out slower than it lights up: from 1 to 0 takes 50 frames at TimeMult 1,
				// against 20 frames the other way.
				LightAlpha = Calc.Approach(LightAlpha, 0f, 0.02f * Engine.TimeMult);
			}
			if (!doNotSine)
			{
				// The horizontal sway of 8 px is scaled by Side's integer value, and the vertical
				// sway uses ValueOverTwo.
				Vector2 position = home + new Vector2(moveSine.Value * 8f * (float)((int)Side), moveSine.ValueOverTwo * 8f);
				MoveTo(position);
			}
			if (shakeCounter > 0f)
			{
				shakeCounter -= Engine.TimeMult;
				if (shakeCounter > 0f)
				{
					// Jitters the image by a random offset while the counter runs and zeroes it
					// when it runs out; the skeleton copies the offset.
					image.Position = Calc.Range(Calc.Random, -Vector2.One, Vector2.One * 2f);
				}
				else
				{
					image.Position = Vector2.Zero;
				}
				skeleton.Position = image.Position;
			}
		}

		/// <summary>
		/// Keyboard nudges of 2 px per frame, with Y clamped to between 60 and 190; Left is checked
		/// before Right and returns early.
		/// </summary>
		private void DebugMoveUpdate()
		{
			if (MInput.Keyboard.Check(Keys.Down))
			{
				Vector2 amount = Vector2.UnitY * 2f * Engine.TimeMult;
				amount.Y = Math.Min(amount.Y, 190f - ActualPosition.Y);
				Move(amount);
			}
			else if (MInput.Keyboard.Check(Keys.Up))
			{
				Vector2 amount2 = Vector2.UnitY * -2f * Engine.TimeMult;
				amount2.Y = Math.Max(amount2.Y, 60f - ActualPosition.Y);
				Move(amount2);
			}
			if (MInput.Keyboard.Check(Keys.Left))
			{
				Vector2 amount3 = Vector2.UnitX * -2f * Engine.TimeMult;
				Move(amount3);
				return;
			}
			if (MInput.Keyboard.Check(Keys.Right))
			{
				Vector2 amount4 = Vector2.UnitX * 2f * Engine.TimeMult;
				Move(amount4);
			}
		}

		public override void Render()
		{
			if (!image.Visible && skeleton.Visible)
			{
				((GraphicsComponent)skeleton).DrawOutline(1);
			}
			base.Render();
		}

		public void StartSine()
		{
			doNotSine = false;
			// Restarting puts the sway at the start of its cycle around home.
			moveSine.Restart();
		}

		public void Crack()
		{
			crackedLevel++;
			if (crackedLevel == 1)
			{
				if (Side == Facing.Left)
				{
					image.SwapSubtexture(TFGame.BossAtlas["darkfang/leftFistB"], null);
					return;
				}
				image.SwapSubtexture(TFGame.BossAtlas["darkfang/rightFistB"], null);
				return;
			}
			else
			{
				if (Side == Facing.Left)
				{
					image.SwapSubtexture(TFGame.BossAtlas["darkfang/leftFistC"], null);
					return;
				}
				image.SwapSubtexture(TFGame.BossAtlas["darkfang/rightFistC"], null);
				return;
			}
		}

		public void Shatter()
		{
			Add(new Coroutine(ShatterSequence()));
		}

		private IEnumerator ShatterSequence()
		{
			// The fist rises 20 px over 60 frames while shaking for 60, then after 70 frames
			// bursts into particles.
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeInOut, 60, true);
			Vector2 start = Position;
			tween.OnUpdate = delegate(Tween t)
			{
				this.MoveTo(Vector2.Lerp(start, start + Vector2.UnitY * -20f, t.Eased));
			};
			Add(tween);
			shakeCounter = 60f;
			yield return 70;
			// A 10 px grid over the 40x60 body gives 4 by 6, or 24, emit points, each aimed away
			// from the centre.
			for (int x = 0; x < Width; x += 10)
			{
				for (int y = 0; y < Height; y += 10)
				{
					Vector2 vector = TopLeft + new Vector2((float)x + 5f, (float)y + 5f);
					Level.Particles.Emit(Particles.EnLichFistShatter, 1, vector, Vector2.One * 3f, Calc.Angle(vector - Position));
				}
			}
			// The body stops colliding and disappears, leaving a skull image that later turns to
			// dust.
			Collidable = false;
			image.Visible = false;
			skeleton.Visible = false;
			Image skull = new Image(TFGame.BossAtlas["darkfang/skeletonFade"]);
			skull.Origin = new Vector2(10f, 14f);
			Add(skull);
			yield return 60;
			skull.Visible = false;
			Add(new TurnToDustImage(TFGame.BossAtlas["darkfang/skeletonFade"], new Vector2(10f, 14f), TurnToDustImage.DustModes.FallAndSweep));
			yield return 180;
			// The light fades out for 180 frames before removal.
			this.litUp = false;
			yield return 180;
			RemoveSelf();
			yield break;
		}

		/// <summary>
		/// Straight move captured from the current position; impact decides what happens when the
		/// tween completes.
		/// </summary>
		public void To(Vector2 to, Ease.Easer ease, int time, Impacts impact)
		{
			doNotSine = true;
			this.impact = impact;
			useBezier = false;
			tweenFrom = Position;
			tweenTo = to;
			tween.Easer = ease;
			tween.Start(time, false);
		}

		public void To(Vector2 to, Vector2 control, Ease.Easer ease, int time, Impacts impact)
		{
			doNotSine = true;
			this.impact = impact;
			useBezier = true;
			bezier.Begin = Position;
			bezier.End = to;
			bezier.Control = control;
			tween.Easer = ease;
			tween.Start(time, false);
		}

		/// <summary>
		/// Halts the tween with no impact and leaves the sine off, so the fist stays put until
		/// StartSine.
		/// </summary>
		public void Stop()
		{
			doNotSine = true;
			tween.Stop();
		}

		public void Shake()
		{
			// 20 frames of jitter, counted down in Update.
			shakeCounter = 20f;
		}
	}
}
