/*
 * A sheet of lava on one edge of the 320 by 240 screen that slides toward a depth set by its
 * LavaControl, whose Target every lava of that control shares. Each Update eases the lava toward
 * that target with a sine bob, ripples the surface tiles and keeps bubbles riding on them. While
 * collidable it hurts players and destroys arrows and hats with the body hitbox, then it swaps in
 * the wider fireHitbox to set things alight. The constructor reads Suffix and BodyColor, which are
 * static, so they must be set before any Lava is built.
 */
using System;
using System.Collections.Generic;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
	public class Lava : LevelEntity
	{
		public enum LavaSide
		{
			Bottom,
			Top,
			Left, 
			Right
		}

		/// <summary>
		/// Pixels per frame at TimeMult 1, so the 65-pixel travel between START_TARGET and
		/// END_TARGET takes about 186 frames.
		/// </summary>
		private const float MOVE = 0.35f;
		private const int SIZE = 100;
		private const int BOTTOM_OFFSET = 3;
		private const int SIDE_OFFSET = 15;
		private const float Y_SINE = 1f;
		private const float COLLIDE_PAD = 10;
		private const int FIRE_PAD_HOR = 8;
		private const int FIRE_PAD_VERT = 4;
		private const float SURFACE_OFFSET = -3;
		private const float SURFACE_MOVE = 1f;
		/// <summary>
		/// Serves both as the phase step between neighbouring surface tiles and as the quarter-turn
		/// rotation that stands tiles up on the side lavas.
		/// </summary>
		private const float SURFACE_WAVE_OFFSET = (MathHelper.Pi / 2);

		public static Rectangle BodyRect;
		public static string Suffix;
		public static Subtexture BubbleSubtexture;
		public static string LavaType;
		public static Color BodyColor;

		/// <summary>
		/// Only the Top and Left sides write this value: 0 when fully retracted and 1 at
		/// END_TARGET.
		/// </summary>
		public float Percent
		{
			get;
			private set;
		}

		public LavaSide Side
		{
			get;
			private set;
		}

		private LavaControl control;
		private Sprite<int>[] surface;
		private Sprite<int>[] bubbles;
		/// <summary>
		/// For each bubble, the index of the surface tile it rides on, chosen in BubbleComplete.
		/// </summary>
		private int[] bubbleFollows;
		private SineWave sine;

		private Hitbox fireHitbox;

		public Lava(LavaControl control, LavaSide side) : base()
		{
			this.control = control;
			Side = side;
			Depth = -500;
			// Starts off; Update turns collision on once the lava has moved far enough into view.
			Collidable = false;
			Tag(GameTags.LightSource);
			LightColor = Calc.Invert(BodyColor);
			sine = new SineWave(120);
			Add(sine);
			bubbles = new Sprite<int>[3];
			bubbleFollows = new int[bubbles.Length];
			// Supplies the width of one surface tile for spacing. The field is static, so every
			// Lava overwrites it with the same frame.
			BodyRect = TFGame.SpriteData.GetSpriteInt("lava").FrameRects[0];

			switch (side)
			{
				case LavaSide.Bottom:
					// Starts 50 pixels below the screen. The body hitbox hangs down from Y, and
					// the fire hitbox reaches 4 pixels above it.
					Y = 240 + 50;
					Collider = new Hitbox(320, SIZE, 0, 0);
					fireHitbox = new Hitbox(320, SIZE + FIRE_PAD_VERT, 0, -FIRE_PAD_VERT);

					surface = new Sprite<int>[320 / BodyRect.Width];
					for (int i = 0; i < surface.Length; i++)
					{
						surface[i] = TFGame.SpriteData.GetSpriteInt("lava" + Suffix);
						surface[i].X = i * BodyRect.Width;
						surface[i].Y = SURFACE_OFFSET;
						surface[i].Play(0, false);
						Add(surface[i]);
					}

					for (int i = 0; i < bubbles.Length; i++)
					{
						Sprite<int> bubble = new Sprite<int>(TFGame.Atlas["lavaBubble" + Suffix], 12, 8, 0);
						bubble.Add(0, 0.15f, false, new int[] { 0, 0, 0, 1, 1, 2, 3, 4, 5 });
						bubble.OnAnimationComplete = BubbleComplete;
						bubble.Origin = new Vector2(bubble.Width / 2, bubble.Height);
						Add(bubble);
						bubbles[i] = bubble;
						// This call comes after bubbles[i] is stored because BubbleComplete finds
						// the bubble by searching that array. It also places and starts each
						// bubble.
						BubbleComplete(bubble);
					}
					break;

				case LavaSide.Top:
					Y = -50;
					// The top lava hangs above Y: its body covers Y minus SIZE up to Y, and the
					// fire box reaches 4 pixels past Y.
					Collider = new Hitbox(320, SIZE, 0, -SIZE);
					fireHitbox = new Hitbox(320, SIZE + FIRE_PAD_VERT, 0, -SIZE);

					surface = new Sprite<int>[320 / BodyRect.Width];
					for (int i = 0; i < surface.Length; i++)
					{
						surface[i] = TFGame.SpriteData.GetSpriteInt("lava" + Suffix);
						surface[i].X = i * BodyRect.Width;
						surface[i].Y = -SURFACE_OFFSET;
						surface[i].FlipY = true;
						surface[i].Play(0, false);
						Add(surface[i]);
					}

					for (int i = 0; i < bubbles.Length; i++)
					{
						Sprite<int> bubble = new Sprite<int>(TFGame.Atlas["lavaBubble" + Suffix], 12, 8, 0);
						bubble.Add(0, 0.15f, false, new int[] { 0, 0, 0, 1, 1, 2, 3, 4, 5 });
						bubble.OnAnimationComplete = BubbleComplete;
						bubble.Origin = new Vector2(bubble.Width / 2, 0);
						bubble.FlipY = true;
						Add(bubble);
						bubbles[i] = bubble;
						BubbleComplete(bubble);
					}
					break;

				case LavaSide.Left:
					X = -50;
					// The left lava extends leftward from X. Its tiles are turned a quarter turn
					// clockwise, so each tile's width runs down the screen from its Y.
					Collider = new Hitbox(SIZE, 240, -SIZE, 0);
					fireHitbox = new Hitbox(SIZE + FIRE_PAD_HOR, 240, -SIZE, 0);

					surface = new Sprite<int>[240 / BodyRect.Width];
					for (int i = 0; i < surface.Length; i++)
					{
						surface[i] = TFGame.SpriteData.GetSpriteInt("lava" + Suffix);
						surface[i].X = -SURFACE_OFFSET;
						surface[i].Y = i * BodyRect.Width;
						surface[i].Rotation = SURFACE_WAVE_OFFSET;
						surface[i].Play(0, false);
						Add(surface[i]);
					}

					for (int i = 0; i < bubbles.Length; i++)
					{
						Sprite<int> bubble = new Sprite<int>(TFGame.Atlas["lavaBubble" + Suffix], 12, 8, 0);
						bubble.Add(0, 0.15f, false, new int[] { 0, 0, 0, 1, 1, 2, 3, 4, 5 });
						bubble.OnAnimationComplete = BubbleComplete;
						bubble.Origin = new Vector2(bubble.Width / 2, 0);
						bubble.Rotation = SURFACE_WAVE_OFFSET;
						Add(bubble);
						bubbles[i] = bubble;
						BubbleComplete(bubble);
					}
					break;

				case LavaSide.Right:
					X = 320 + 50;
					// The right lava extends rightward from X. Its tiles turn the other way, so
					// each width runs up from its Y, and the (i + 1) offset keeps the column
					// inside 0 to 240.
					Collider = new Hitbox(SIZE, 240, 0, 0);
					fireHitbox = new Hitbox(SIZE + FIRE_PAD_HOR, 320, -FIRE_PAD_HOR, 0);

					surface = new Sprite<int>[240 / BodyRect.Width];
					for (int i = 0; i < surface.Length; i++)
					{
						surface[i] = TFGame.SpriteData.GetSpriteInt("lava" + Suffix);
						surface[i].X = SURFACE_OFFSET;
						surface[i].Y = (i + 1) * BodyRect.Width;
						surface[i].Rotation = -SURFACE_WAVE_OFFSET;
						surface[i].Play(0, false);
						Add(surface[i]);
					}

					for (int i = 0; i < bubbles.Length; i++)
					{
						Sprite<int> bubble = new Sprite<int>(TFGame.Atlas["lavaBubble" + Suffix], 12, 8, 0);
						bubble.Add(0, 0.15f, false, new int[] { 0, 0, 0, 1, 1, 2, 3, 4, 5 });
						bubble.OnAnimationComplete = BubbleComplete;
						bubble.Origin = new Vector2(bubble.Width / 2, 0);
						bubble.Rotation = -SURFACE_WAVE_OFFSET;
						Add(bubble);
						bubbles[i] = bubble;
						BubbleComplete(bubble);
					}
					break;
			}

		}

		public int OwnerIndex
		{
			get
			{
				// Returns -1 when no control exists.
				if (control == null)
					return -1;
				return control.OwnerIndex;
			}
		}

		public override void Update()
		{
			base.Update();

			// position
			switch (Side)
			{
				case LavaSide.Bottom:
					// At Target 15 (END_TARGET) the goal is 228 plus the bob, and at Target -50 it
					// is 293, below the screen. Collision starts once Y is above 230.
					float bottomTarget = 243 - control.Target + (sine.ValueOverTwo * Y_SINE);
					Y = Calc.Approach(Y, bottomTarget, MOVE * Engine.TimeMult);
					Collidable = Y < 230;
					// Each tile's wave is shifted a quarter period from its neighbour's, which
					// makes the surface ripple.
					for (int i = 0; i < surface.Length; i++)
						surface[i].Y = SURFACE_OFFSET + (SURFACE_MOVE * sine.ValueOffset(SURFACE_WAVE_OFFSET * i));
					if (Level.OnInterval(1))
						Level.ParticlesFG.Emit(Particles.LavaHeatBottom, new Vector2(Calc.Random.Next(320), Y));
					break;

				case LavaSide.Top:
					float topTarget = control.Target + (sine.ValueOverTwo * Y_SINE);
					Y = Calc.Approach(Y, topTarget, MOVE * Engine.TimeMult);

					// Y runs from -50 when retracted to 15 when extended, so Percent goes from 0
					// to 1.
					Percent = (Y - -50) / 65f;

					Collidable = Y > COLLIDE_PAD;
					for (int i = 0; i < surface.Length; i++)
						surface[i].Y = -SURFACE_OFFSET + (SURFACE_MOVE * sine.ValueOffset(SURFACE_WAVE_OFFSET * i));
					if (Level.OnInterval(1))
						Level.ParticlesFG.Emit(Particles.LavaHeatTop, new Vector2(Calc.Random.Next(320), Y));
					break;

				case LavaSide.Left:
					float leftTarget = control.Target + SIDE_OFFSET + (sine.ValueOverTwo * Y_SINE);
					X = Calc.Approach(X, leftTarget, MOVE * Engine.TimeMult);

					// With SIDE_OFFSET added, X runs from -35 to 30, so Percent goes from 0 to 1.
					Percent = (X - -35) / 65f;

					Collidable = X > COLLIDE_PAD;
					for (int i = 0; i < surface.Length; i++)
						surface[i].X = -SURFACE_OFFSET + (SURFACE_MOVE * sine.ValueOffset(SURFACE_WAVE_OFFSET * i));
					if (Level.OnInterval(1))
						Level.ParticlesFG.Emit(Particles.LavaHeatLeft, new Vector2(X, Calc.Random.Next(240)));
					break;

				case LavaSide.Right:
					// Mirrors the Left case: at Target 15 the goal is 290, and collision starts
					// once X is below 310.
					float rightTarget = 305 - control.Target + (sine.ValueOverTwo * Y_SINE);
					X = Calc.Approach(X, rightTarget, MOVE * Engine.TimeMult);
					Collidable = X < 310;
					for (int i = 0; i < surface.Length; i++)
						surface[i].X = SURFACE_OFFSET + (SURFACE_MOVE * sine.ValueOffset(SURFACE_WAVE_OFFSET * i));
					if (Level.OnInterval(1))
						Level.ParticlesFG.Emit(Particles.LavaHeatRight, new Vector2(X, Calc.Random.Next(240)));
					break;
			}

			// Bubbles follow their tile's ripple along the axis facing the arena. Side bubbles sit
			// the tile's Height minus 7 pixels away from it.
			if (Side == LavaSide.Left)
			{
				for (int i = 0; i < bubbles.Length; i++)
					bubbles[i].X = surface[bubbleFollows[i]].X + surface[bubbleFollows[i]].Height - 7;
			}
			else if (Side == LavaSide.Right)
			{
				for (int i = 0; i < bubbles.Length; i++)
					bubbles[i].X = surface[bubbleFollows[i]].X - surface[bubbleFollows[i]].Height + 7;
			}
			else if (Side == LavaSide.Bottom)
			{
				for (int i = 0; i < bubbles.Length; i++)
					bubbles[i].Y = surface[bubbleFollows[i]].Y;
			}
			else
			{
				// LavaSide.Top
				for (int i = 0; i < bubbles.Length; i++)
					bubbles[i].Y = surface[bubbleFollows[i]].Y + 4;
			}

			// Damage uses the body Collider and runs only while the lava is collidable.
			if (Collidable)
			{
				foreach (Player player in Level.Players)
				{
					if (CollideCheck(player))
					{
						player.Hurt(this);
					}
				}

				foreach (Arrow arrow in Level[GameTags.Arrow])
				{
					if (CollideCheck(arrow))
					{
						arrow.HitLava();
					}
				}

				foreach (Hat hat in Level[GameTags.Hat])
				{
					if (CollideCheck(hat))
					{
						Sounds.sfx_burn.Play(hat.X);
						Level.Remove(hat);
					}
				}
			}

			// CollideCheck tests the current Collider, so fireHitbox is swapped in for the
			// ignition checks and the body hitbox is restored afterwards. These checks run even
			// while the lava is not collidable. HotCoals carry the LavaCollider tag, so the last
			// loop reaches them.
			Collider lastCollider = Collider;
			Collider = fireHitbox;
			foreach (Player player in Level.Players)
			{
				if (!player.Dead && CollideCheck(player))
				{
					player.Fire.Start();
				}
			}
			foreach (Brambles brambles in Level[GameTags.Brambles])
			{
				if (CollideCheck(brambles))
				{
					brambles.Fire.Start();
				}
			}
			foreach (PlayerCorpse corpse in Level[GameTags.Corpse])
			{
				if (CollideCheck(corpse))
					corpse.LavaCollide(flicker: true);
			}
			foreach (LevelEntity entity in Level[GameTags.LavaCollider])
			{
				if (CollideCheck(entity))
					entity.OnLavaCollide(this);
			}
			Collider = lastCollider;
		}

		/// <summary>
		/// A unit vector pointing away from this lava's edge and into the arena. The final return
		/// only covers values outside the four sides.
		/// </summary>
		public Vector2 PushDirection
		{
			get 
			{
				switch (Side)
				{
					case LavaSide.Bottom:
						return -Vector2.UnitY;

					case LavaSide.Top:
						return Vector2.UnitY;

					case LavaSide.Left:
						return Vector2.UnitX;

					case LavaSide.Right:
						return -Vector2.UnitX;
				}
				return -Vector2.UnitY;
			}
		}

		public override void Render()
		{
			switch (Side)
			{
				case LavaSide.Bottom:
					// The solid body is filled behind the sprites that base.Render draws, starting
					// one pixel past the surface line (4 plus SURFACE_OFFSET -3).
					Draw.Rect(0, Y + 4 + SURFACE_OFFSET, 320, SIZE, BodyColor);
					break;
				case LavaSide.Top:
					// Skipped while the top lava is at or above 3, where the fill height of Y
					// minus 1 would be near zero or negative.
					if (Y > BOTTOM_OFFSET)
						Draw.Rect(0, 0, 320, Y - 4 - SURFACE_OFFSET, BodyColor);
					break;
				case LavaSide.Left:
					if (X > 7)
						Draw.Rect(0, 0, X - 4 - SURFACE_OFFSET, 240, BodyColor);
					break;
				case LavaSide.Right:
					Draw.Rect(X + 4 + SURFACE_OFFSET, 0, SIZE, 240, BodyColor);
					break;
			}
			base.Render();
		}

		public override void DrawLight(LightingLayer layer)
		{
			// The band width is 5 plus the layer sine. A solid block covers the lava, then strips
			// at alpha 0.8, 0.6, 0.4 and 0.2 step outward from it. For example, Bottom with Y 228
			// and offset 5 starts at 213, with strips at 208, 203, 198 and 193.
			int offset = 5 + (int)(layer.Sine * Y_SINE);
			switch (Side)
			{
				case LavaSide.Bottom:
					int y = (int)(Y - COLLIDE_PAD) - offset;
					Draw.Rect(0, y, 320, 100, LightColor);
					for (float i = 0.8f; i > 0.1f; i -= 0.2f)
					{
						y -= offset;
						Draw.Rect(0, y, 320, offset, LightColor * i);
					}
					break;
				case LavaSide.Top:
					y = (int)(Y + COLLIDE_PAD) + offset;
					Draw.Rect(0, 0, 320, y, LightColor);
					for (float i = 0.8f; i > 0.1f; i -= 0.2f)
					{
						Draw.Rect(0, y, 320, offset, LightColor * i);
						y += offset;
					}
					break;
				case LavaSide.Left:
					int x = (int)(X + COLLIDE_PAD) + offset;
					Draw.Rect(0, 0, x, 240, LightColor);
					for (float i = 0.8f; i > 0.1f; i -= 0.2f)
					{
						Draw.Rect(x, 0, offset, 240, LightColor * i);
						x += offset;
					}
					break;
				case LavaSide.Right:
					x = (int)(X - COLLIDE_PAD) - offset;
					Draw.Rect(x, 0, 100, 240, LightColor);
					for (float i = 0.8f; i > 0.1f; i -= 0.2f)
					{
						x -= offset;
						Draw.Rect(x, 0, offset, 240, LightColor * i);
					}
					break;
			}
		}

		private void BubbleComplete(Sprite<int> bubble)
		{
			int index = 0;
			// The bubble must already be stored in bubbles, since this search has no bound of its
			// own.
			while (bubbles[index] != bubble)
				index++;
			bubbleFollows[index] = Calc.Random.Next(surface.Length);
			bubble.Play(0, true);
			bubble.Rate = Calc.Range(Calc.Random, 0.8f, 0.4f);
			// Places the bubble 4 to 16 pixels along its tile. On the Right side the tile's width
			// is subtracted because those tiles extend upward from their Y.
			if (Side == LavaSide.Left)
				bubble.Y = surface[bubbleFollows[index]].Y + 4 + Calc.Random.Next(13);
			else if (Side == LavaSide.Right)
				bubble.Y = surface[bubbleFollows[index]].Y + 4 + Calc.Random.Next(13) - surface[bubbleFollows[index]].Width;
			else
				bubble.X = surface[bubbleFollows[index]].X + 4 + Calc.Random.Next(13);
		}
	}
}
