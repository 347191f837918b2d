/*
 * Draws and moves one side of the lava for a LavaControl, hurting and igniting whatever it
 * touches. Each frame Update eases the lava edge toward a position derived from the shared
 * control.Target plus a sine wobble, ripples the surface tiles and keeps the bubbles on their
 * chosen tiles. While Collidable, it checks players, arrows and hats against the body hitbox. It
 * then swaps in the wider fireHitbox to set players, brambles, corpses and other lava colliders
 * alight. Render fills the body behind the surface sprites, and DrawLight adds a banded glow.
 */
using System;
using System.Collections.Generic;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class Lava : LevelEntity
	{
		public enum LavaSide
		{
			Bottom = 0,
			Top = 1,
			Left = 2,
			Right = 3
		}

		private const float MOVE = 0.35f;
		private const int SIZE = 100;

		private const int BOTTOM_OFFSET = 3;

		private const int SIDE_OFFSET = 15;
		private const float Y_SINE = 1f;
		private const float COLLIDE_PAD = 10f;
		private const int FIRE_PAD_HOR = 8;
		private const int FIRE_PAD_VERT = 4;
		private const float SURFACE_OFFSET = -3;
		private const float SURFACE_MOVE = 1f;
		private const float SURFACE_WAVE_OFFSET = (float)Math.PI / 2;

		/// <summary>
		/// These statics are rewritten by every constructor from the theme's fire type, so all Lava
		/// instances share the latest body frame and bubble texture.
		/// </summary>
		public static Rectangle BodyRect;
		public static Subtexture BubbleSubtexture;
		public static string LavaType;

		public float Percent { get; private set; }
		public LavaSide Side { get; private set; }

		private Color bodyColor;
		private LavaControl control;
		private Sprite<string>[] surface;
		private Sprite<int>[] bubbles;
		private int[] bubbleFollows;
		private SineWave sine;
		private Hitbox fireHitbox;

		/// <summary>
		/// Returns -1 when there is no control; otherwise returns the player index the control
		/// holds.
		/// </summary>
		public int OwnerIndex
		{
			get
			{
				if (this.control == null)
					return -1;
				return this.control.OwnerIndex;
			}
		}

		/// <summary>
		/// Reads control.Scene as a Level, so the control must already be in a scene before any
		/// Lava is built. An unhandled fire type throws.
		/// </summary>
		public Lava(LavaControl control, LavaSide side)
		{
			this.control = control;
			this.Side = side;
			this.Depth = -500;
			this.Collidable = false;

			this.Tag(GameTags.LightSource);
			this.LightColor = Calc.Invert(Calc.HexToColor("F8B800"));

			this.sine = new SineWave(120);
			this.Add(this.sine);

			this.bubbles = new Sprite<int>[3];
			this.bubbleFollows = new int[bubbles.Length];

			switch (((Level)control.Scene).Session.MatchSettings.LevelSystem.Theme.FireType)
			{
				case TowerTheme.FireTypes.Normal:
					this.bodyColor = Calc.HexToColor("F83800");
					BodyRect = TFGame.SpriteData.GetSpriteString("lava").FrameRects[0];
					BubbleSubtexture = TFGame.Atlas["lavaBubble"];
					break;
				case TowerTheme.FireTypes.FrostFire:
					this.bodyColor = Calc.HexToColor("8CFDFF");
					BodyRect = TFGame.SpriteData.GetSpriteString("lava").FrameRects[0];
					BubbleSubtexture = TFGame.Atlas["lavaBubbleFrost"];
					break;
				default:
					throw new Exception("No behavior defined for this fire type!");
			}

			switch (this.Side)
			{
				// Bottom and Top lay out 320 / BodyRect.Width surface columns, and Left and Right
				// lay out 240 / BodyRect.Width rows. Integer division drops any leftover width.
				case LavaSide.Bottom:
					this.Y = 290;
					this.Collider = new Hitbox(320, 100, 0, 0);
					// The fire hitbox reaches 4 pixels above the body, so players start burning
					// before the lethal box reaches them.
					this.fireHitbox = new Hitbox(320, 100 + 4, 0, -4);
					this.surface = new Sprite<string>[320 / BodyRect.Width];
					for (int i = 0; i < this.surface.Length; i++)
					{
						this.surface[i] = TFGame.SpriteData.GetSpriteString("lava");
						this.surface[i].X = i * BodyRect.Width;
						this.surface[i].Y = SURFACE_OFFSET;
						this.surface[i].Play(LavaType, false);
						this.Add(this.surface[i]);
					}
					for (int i = 0; i < this.bubbles.Length; i++)
					{
						var bubble = new Sprite<int>(BubbleSubtexture, 12, 8);
						bubble.Add(0, 0.15f, false, 0, 0, 0, 1, 1, 2, 3, 4, 5);
						bubble.OnAnimationComplete = BubbleComplete;
						bubble.Origin = new Vector2(bubble.Width / 2f, bubble.Height);
						this.Add(bubble);
						this.bubbles[i] = bubble;

						// This call comes after bubbles[i] is stored, because BubbleComplete looks
						// the bubble up in that array.
						this.BubbleComplete(bubble);
					}
					break;
				case LavaSide.Top:
					this.Y = -50;
					// For Top the body lies above Y (offset -100), so Y is the lower edge facing
					// the arena.
					this.Collider = new Hitbox(320, 100, 0, -100);
					this.fireHitbox = new Hitbox(320, 100 + 4, 0, -100);
					this.surface = new Sprite<string>[320 / BodyRect.Width];
					for (int i = 0; i < this.surface.Length; i++)
					{
						this.surface[i] = TFGame.SpriteData.GetSpriteString("lava");
						this.surface[i].X = i * BodyRect.Width;
						this.surface[i].Y = -SURFACE_OFFSET;
						this.surface[i].FlipY = true;
						this.surface[i].Play(LavaType, false);
						this.Add(this.surface[i]);
					}
					for (int i = 0; i < this.bubbles.Length; i++)
					{
						var bubble = new Sprite<int>(BubbleSubtexture, 12, 8);
						bubble.Add(0, 0.15f, false, 0, 0, 0, 1, 1, 2, 3, 4, 5);
						bubble.OnAnimationComplete = BubbleComplete;
						bubble.Origin = new Vector2(bubble.Width / 2f, 0);
						bubble.FlipY = true;
						this.Add(bubble);
						this.bubbles[i] = bubble;

						this.BubbleComplete(bubble);
					}
					break;
				case LavaSide.Left:
					this.X = -50;
					this.Collider = new Hitbox(100, 240, -100, 0);
					// Width 108 at offset -100 spans X - 100 to X + 8, reaching 8 pixels past the
					// lethal body into the arena.
					this.fireHitbox = new Hitbox(100 + 8, 240, -100, 0);
					this.surface = new Sprite<string>[240 / BodyRect.Width];
					for (int i = 0; i < this.surface.Length; i++)
					{
						this.surface[i] = TFGame.SpriteData.GetSpriteString("lava");
						this.surface[i].X = 3;
						this.surface[i].Y = i * BodyRect.Width;
						this.surface[i].Rotation = SURFACE_WAVE_OFFSET;
						this.surface[i].Play(LavaType, false);
						this.Add(this.surface[i]);
					}
					for (int i = 0; i < this.bubbles.Length; i++)
					{
						var bubble = new Sprite<int>(BubbleSubtexture, 12, 8);
						bubble.Add(0, 0.15f, false, 0, 0, 0, 1, 1, 2, 3, 4, 5);
						bubble.OnAnimationComplete = BubbleComplete;
						bubble.Origin = new Vector2(bubble.Width / 2f, 0);
						bubble.Rotation = SURFACE_WAVE_OFFSET;
						this.Add(bubble);
						this.bubbles[i] = bubble;

						this.BubbleComplete(bubble);
					}
					break;
				case LavaSide.Right:
					this.X = 370;
					this.Collider = new Hitbox(100, 240, 0, 0);
					// The offset of -8 makes the fire box start 8 pixels left of X, on the side
					// facing the arena.
					this.fireHitbox = new Hitbox(100 + 8, 240 + 80, -8, 0);
					this.surface = new Sprite<string>[240 / BodyRect.Width];
					for (int i = 0; i < this.surface.Length; i++)
					{
						this.surface[i] = TFGame.SpriteData.GetSpriteString("lava");
						this.surface[i].X = SURFACE_OFFSET;
						this.surface[i].Y = (i + 1) * BodyRect.Width;
						this.surface[i].Rotation = -SURFACE_WAVE_OFFSET;
						this.surface[i].Play(LavaType, false);
						this.Add(this.surface[i]);
					}
					for (int i = 0; i < this.bubbles.Length; i++)
					{
						var bubble = new Sprite<int>(BubbleSubtexture, 12, 8);
						bubble.Add(0, 0.15f, false, 0, 0, 0, 1, 1, 2, 3, 4, 5);
						bubble.OnAnimationComplete = BubbleComplete;
						bubble.Origin = new Vector2(bubble.Width / 2f, 0);
						bubble.Rotation = -SURFACE_WAVE_OFFSET;
						this.Add(bubble);
						this.bubbles[i] = bubble;

						this.BubbleComplete(bubble);
					}
					break;
			}
		}

		public override void Update()
		{
			base.Update();
			// ValueOverTwo of the 120-step SineWave adds a slow wobble to each target, scaled by
			// Y_SINE.
			var twoOverPi = this.sine.ValueOverTwo;

			switch (this.Side)
			{
				case LavaSide.Bottom:
					// Target runs from START_TARGET -50 to END_TARGET 15, so Bottom aims between
					// 293 and 228. It only becomes lethal once it rises above 230.
					float target = (243 - this.control.Target) + (twoOverPi * Y_SINE);
					// Approach moves at most MOVE per frame, scaled by TimeMult, so the full
					// 65-pixel sweep takes about 186 frames at normal speed.
					this.Y = Calc.Approach(this.Y, target, MOVE * Engine.TimeMult);
					this.Collidable = this.Y < 230;
					for (int i = 0; i < this.surface.Length; i++)
						this.surface[i].Y = SURFACE_OFFSET + Y_SINE * this.sine.ValueOffset(SURFACE_WAVE_OFFSET * i);
					this.Level.ParticlesFG.Emit(Particles.LavaHeatBottom, new Vector2(Calc.Random.Next(320), this.Y));
					break;
				case LavaSide.Top:
					target = this.control.Target + (twoOverPi * Y_SINE);
					this.Y = Calc.Approach(this.Y, target, MOVE * Engine.TimeMult);
					// Maps Y from -50 to 15 onto 0..1. LavaControl reads this value for the loop
					// volume and to detect the end of a pickup.
					this.Percent = (this.Y - (-50)) / 65f;
					this.Collidable = this.Y > COLLIDE_PAD;
					for (int i = 0; i < this.surface.Length; i++)
						this.surface[i].Y = -SURFACE_OFFSET + Y_SINE * this.sine.ValueOffset(SURFACE_WAVE_OFFSET * i);
					this.Level.ParticlesFG.Emit(Particles.LavaHeatTop, new Vector2(Calc.Random.Next(320), this.Y));
					break;
				case LavaSide.Left:
					// Left's target is shifted by 15 (range -35 to 30), and Percent subtracts the
					// same 15. For example, X = 30 gives (30 + 35) / 65 = 1.
					target = this.control.Target + 15 + (twoOverPi * Y_SINE);
					this.X = Calc.Approach(this.X, target, MOVE * Engine.TimeMult);
					this.Percent = (this.X - (-50 + 15)) / 65f;
					this.Collidable = this.X > COLLIDE_PAD;
					for (int i = 0; i < this.surface.Length; i++)
						this.surface[i].X = -SURFACE_OFFSET + Y_SINE * this.sine.ValueOffset(SURFACE_WAVE_OFFSET * i);
					this.Level.ParticlesFG.Emit(Particles.LavaHeatLeft, new Vector2(this.X, Calc.Random.Next(240)));
					break;
				case LavaSide.Right:
					// Right mirrors Bottom: 305 - Target gives 355 when receded and 290 when fully
					// in, and it is lethal below X = 310.
					target = (305 - this.control.Target) + (twoOverPi * Y_SINE);
					this.X = Calc.Approach(this.X, target, MOVE * Engine.TimeMult);
					this.Collidable = this.X < 320 - COLLIDE_PAD;
					for (int i = 0; i < this.surface.Length; i++)
						this.surface[i].X = SURFACE_OFFSET + Y_SINE * this.sine.ValueOffset(SURFACE_WAVE_OFFSET * i);
					this.Level.ParticlesFG.Emit(Particles.LavaHeatRight, new Vector2(this.X, Calc.Random.Next(240)));
					break;
			}

			// Bubbles track the wobbling coordinate of the surface tile picked in BubbleComplete.
			// On the side walls they are offset by the tile's height.
			if (this.Side == LavaSide.Left)
			{
				for (int i = 0; i < bubbles.Length; i++)
					this.bubbles[i].X = this.surface[bubbleFollows[i]].X + this.surface[bubbleFollows[i]].Height - 7;
			}
			else if (this.Side == LavaSide.Right)
			{
				for (int i = 0; i < bubbles.Length; i++)
					this.bubbles[i].X = this.surface[bubbleFollows[i]].X - this.surface[bubbleFollows[i]].Height + 7;
			}
			else if (this.Side == LavaSide.Bottom)
			{
				for (int i = 0; i < bubbles.Length; i++)
					this.bubbles[i].Y = this.surface[bubbleFollows[i]].Y;
			}
			else
			{
				for (int i = 0; i < bubbles.Length; i++)
					this.bubbles[i].Y = this.surface[bubbleFollows[i]].Y + 4;
			}

			// Lethal checks use the body Collider and run only after the edge has crossed its pad
			// into the arena.
			if (this.Collidable)
			{
				foreach (Player player in this.Level.Players)
				{
					if (this.CollideCheck(player))
						player.Hurt(this);
				}
				foreach (Arrow arrow in this.Level[GameTags.Arrow])
				{
					if (this.CollideCheck(arrow))
						arrow.HitLava();
				}
				foreach (Hat hat in this.Level[GameTags.Hat])
				{
					if (this.CollideCheck(hat))
					{
						Sounds.sfx_burn.Play(hat.X);
						// Hats touching the body are burned and removed outright.
						this.Level.Remove<Hat>(hat);
					}
				}
			}

			// The fire hitbox is swapped in only for these checks, and the body Collider is
			// restored afterwards. Without the restore, the next frame's lethal checks would use
			// the wider box.
			var temp = this.Collider;
			this.Collider = this.fireHitbox;
			{
				foreach (Player player in this.Level.Players)
				{
					// Dead players are skipped here; corpses are handled by LavaCollide below.
					if (!player.Dead && this.CollideCheck(player))
						player.Fire.Start();
				}
				foreach (Brambles brambles in this.Level[GameTags.Brambles])
				{
					if (this.CollideCheck(brambles))
						brambles.Fire.Start();
				}
				foreach (PlayerCorpse corpse in this.Level[GameTags.Corpse])
				{
					if (this.CollideCheck(corpse))
						corpse.LavaCollide(true);
				}
				foreach (LevelEntity entity in this.Level[GameTags.LavaCollider])
				{
					if (this.CollideCheck(entity))
						entity.OnLavaCollide(this);
				}
			}
			this.Collider = temp;
		}

		/// <summary>
		/// Unit vector pointing from this lava into the arena. Unhandled sides fall back to up, the
		/// same as Bottom.
		/// </summary>
		public Vector2 PushDirection
		{
			get
			{
				switch (this.Side)
				{
					case LavaSide.Bottom:
					default:
						return -Vector2.UnitY;
					case LavaSide.Top:
						return Vector2.UnitY;
					case LavaSide.Left:
						return Vector2.UnitX;
					case LavaSide.Right:
						return -Vector2.UnitX;
				}
			}
		}

		public override void Render()
		{
			switch (this.Side)
			{
				case LavaSide.Bottom:
					// The body starts at Y + 1 (FIRE_PAD_VERT + SURFACE_OFFSET) and extends SIZE
					// pixels downward behind the surface tiles.
					Draw.Rect(0, this.Y + FIRE_PAD_VERT + SURFACE_OFFSET, 320, SIZE, bodyColor);
					break;
				case LavaSide.Top:
					// Top and Left fill from the screen edge to one pixel short of the surface.
					// The fill is skipped while the lava is too close to the edge to show.
					if (this.Y > -SURFACE_OFFSET)
						Draw.Rect(0, 0, 320, this.Y - FIRE_PAD_VERT - SURFACE_OFFSET, bodyColor);
					break;
				case LavaSide.Left:
					if (this.X > 7)
						Draw.Rect(0, 0, this.X - FIRE_PAD_VERT - SURFACE_OFFSET, 240, bodyColor);
					break;
				case LavaSide.Right:
					Draw.Rect(this.X + FIRE_PAD_VERT + SURFACE_OFFSET, 0, SIZE, 240, bodyColor);
					break;
			}
			base.Render();
		}

		public override void DrawLight(LightingLayer layer)
		{
			// Each band is 5 pixels wide plus the integer part of layer.Sine.
			var gap = 5 + (int)(layer.Sine * 1);
			switch (this.Side)
			{
				case LavaSide.Bottom:
				{
					int posY = (int)(this.Y - COLLIDE_PAD) - gap;
					Draw.Rect(0, posY, 320, SIZE, LightColor);

					// Opacity steps of 0.8, 0.6, 0.4 and 0.2 give four bands, each gap wide,
					// fading out from the solid light into the arena.
					for (var o = 0.8f; o > 0.1f; o -= 0.2f)
					{
						posY -= gap;
						Draw.Rect(0, posY, 320, gap, LightColor * o);
					}
					break;
				}
				case LavaSide.Top:
				{
					int posY = (int)(this.Y + COLLIDE_PAD) + gap;
					Draw.Rect(0, 0, 320, posY, LightColor);

					for (var o = 0.8f; o > 0.1f; o -= 0.2f)
					{
						Draw.Rect(0, posY, 320, gap, LightColor * o);
						posY += gap;
					}
					break;
				}
				case LavaSide.Left:
				{
					int posX = (int)(this.X + COLLIDE_PAD) + gap;
					Draw.Rect(0, 0, posX, 240, LightColor);

					for (var o = 0.8f; o > 0.1f; o -= 0.2f)
					{
						Draw.Rect(posX, 0, gap, 240, LightColor * o);
						posX += gap;
					}
					break;
				}
				case LavaSide.Right:
				{
					int posX = (int)(this.X - COLLIDE_PAD) - gap;
					Draw.Rect(posX, 0, SIZE, 240, LightColor);

					for (var o = 0.8f; o > 0.1f; o -= 0.2f)
					{
						posX -= gap;
						Draw.Rect(posX, 0, gap, 240, LightColor * o);
					}
					break;
				}
			}
		}

		/// <summary>
		/// Precondition: the bubble must be in bubbles. Otherwise index reaches bubbles.Length and
		/// the write to bubbleFollows throws.
		/// </summary>
		private void BubbleComplete(Sprite<int> bubble)
		{
			int index = 0;
			for (; index < this.bubbles.Length; index++)
			{
				if (this.bubbles[index] == bubble)
					break;
			}

			// Chooses a random surface tile to follow, then restarts the bubble animation at a
			// random rate.
			bubbleFollows[index] = Calc.Random.Next(this.surface.Length);
			bubble.Play(0, true);
			bubble.Rate = Calc.Range(Calc.Random, 0.8f, 0.4f);

			// Side walls place the bubble along the tile's Y, and Top and Bottom place it along X,
			// each with a random offset of 4 to 16 pixels. Right also subtracts the tile width,
			// matching its opposite rotation and its (i + 1) placement.
			if (this.Side == LavaSide.Left)
			{
				bubble.Y = this.surface[bubbleFollows[index]].Y + 4 + Calc.Random.Next(13);
			}
			else if (this.Side == LavaSide.Right)
			{
				bubble.Y = this.surface[bubbleFollows[index]].Y + 4 + Calc.Random.Next(13) - this.surface[bubbleFollows[index]].Width;
			}
			else
			{
				bubble.X = this.surface[bubbleFollows[index]].X + 4 + Calc.Random.Next(13);
			}
		}
	}
}
