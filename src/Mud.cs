/*
 * Simulates a strip of mud whose surface ripples when things land in it or leave it. The strip is
 * cut into 10-pixel cells, each an Image with a CellData that links to its neighbours. SplashDown
 * and SplashUp start a wave in one cell, and CellData.Update passes it outward cell by cell. Every
 * cell bobs on the shared phase SineCounter, which Mud.Update advances before updating the cells.
 * Splash sprites are pooled in a static list shared by all Mud instances and ride the height of
 * the cell beneath them.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class Mud : LevelEntity
	{
		private const float PROPAGATE_TIME = 3;
		private const float PROPAGATE_ADD = 0.05f;
		private const float START_Y = 10;

		private static List<Sprite<int>> splashCache = new List<Sprite<int>>();
		private static Rectangle[] rects;
		static Mud()
		{
			// Slices the mud texture into three 10-pixel columns: left cap, middle and right cap.
			rects = new Rectangle[3];
			for (int i = 0; i < 3; i++)
			{
				rects[i] = TFGame.Atlas["mud"].Rect;
				rects[i].X += i * 10;
				rects[i].Width = 10;
			}
		}

		private CellData[] cellData;
		private List<Sprite<int>> splashes;
		public float SineCounter;

		public Mud(Vector2 position, float width)
			: base(position)
		{
			Collider = new Hitbox(width, 5, 0, 0);
			Depth = -149;
			
			Tag(GameTags.Mud);

			// Sprites
			splashes = new List<Sprite<int>>();

			// There is one cell per full 10 pixels of width; START_Y serves as both the cell width
			// and the rest height of the images.
			var images = new Image[(int)(width / START_Y)];
			cellData = new CellData[images.Length];

			images[0] = new Image(TFGame.Atlas, rects[0]);
			// With a single cell, both caps land on index 0 and the right cap wins.
			images[images.Length-1] = new Image(TFGame.Atlas, rects[2]);
			for (int i = 1; i < images.Length - 1; i++)
				images[i] = new Image(TFGame.Atlas, rects[1]);

			for (int i = 0; i < images.Length; i++)
			{
				images[i].X = i * 10;
				images[i].Y = START_Y;
				// Setting Origin equal to Y draws each image on the strip's top edge at rest, so
				// any change in Y shows as surface movement.
				images[i].Origin.Y = START_Y;
				
				Add(images[i]);

				cellData[i] = new CellData();
				cellData[i].Image = images[i];
				cellData[i].Mud = this;
			}

			for (int i = 0; i < cellData.Length; i++)
			{
				if (i > 0)
					cellData[i].Left = cellData[i - 1];
				if (i < cellData.Length - 1)
					cellData[i].Right = cellData[i + 1];
			}
		}

		public Mud(XmlElement xml)
			: this(Calc.Position(xml), Calc.AttrInt(xml, "width"))
		{
		}

		public override void Update()
		{
			base.Update();

			// Advances the shared phase about 6 degrees per frame, one full cycle every 60 frames
			// at TimeMult 1.
			SineCounter += 0.10471976f * Engine.TimeMult;
			SineCounter %= 6.2831855f; // PI * 2

			foreach (var cell in cellData)
				cell.Update();

			foreach (var splash in splashes)
				UpdateSplashY(splash);
		}

		public override void Render()
		{
			// Splashes are hidden components drawn here by hand, before the cells, so the mud
			// draws over them.
			foreach (var splash in splashes)
				splash.Render();

			base.Render();
		}

		private Sprite<int> GetSplashSprite(float x)
		{
			Sprite<int> sprite = null;
			foreach (var cache in splashCache)
			{
				// A pooled sprite is reusable once it belongs to no entity and is not marked for
				// removal; removing it during the loop is fine because the loop breaks at once.
				if (cache.Entity == null && !cache.MarkedForRemoval)
				{
					sprite = cache;
					splashCache.Remove(cache);
					break;
				}
			}

			if (sprite == null)
				sprite = TFGame.SpriteData.GetSpriteInt("mudSplash");

			sprite.Visible = false;
			sprite.Play(0, true);
			// When the animation ends, the sprite leaves this mud and returns to the shared pool.
			sprite.OnAnimationComplete = (s) => { Remove(s); splashes.Remove(s); splashCache.Add(s); };

			Add(sprite);
			splashes.Add(sprite);

			sprite.X = x;
			UpdateSplashY(sprite);
			return sprite;
		}

		private void UpdateSplashY(Sprite<int> splash)
		{
			// splash.X is local, so dividing by 10 gives the cell index: x 25 maps to cell 2, and
			// out-of-range positions clamp to the end cells.
			var till = (int)MathHelper.Clamp((splash.X) / START_Y, 0, cellData.Length - 1);

			// Subtracting the rest height leaves only the cell's current offset, so the splash
			// rides the ripple.
			splash.Y = cellData[till].Image.Y - START_Y;
		}
		
		public void SplashDown(float x)
		{
			var till = (int)MathHelper.Clamp((x - X) / START_Y, 0, cellData.Length - 1);

			// Move
			cellData[till].SineMult = 1;
			// Setting the phase to minus SineCounter starts the cell at the sine's zero crossing,
			// moving toward larger Y first; SplashUp adds Pi so its cell moves the other way
			// first.
			cellData[till].TargetSineAdd = -SineCounter;
			cellData[till].SineAdd = -SineCounter;
			cellData[till].PropagateTimer = PROPAGATE_TIME;
			// Direction 0 lets the wave spread both ways, and a counter of 4 reaches four cells on
			// each side, since each hop hands on one less and a cell at 0 passes nothing on.
			cellData[till].PropagateDirection = 0;
			cellData[till].PropagateCounter = 4;

			// Splash
			GetSplashSprite(x - X);
		}

		public void SplashUp(float x)
		{
			var till = (int)MathHelper.Clamp((x - X) / START_Y, 0, cellData.Length - 1);

			// Move
			cellData[till].SineMult = 1;
			cellData[till].TargetSineAdd = -SineCounter + MathHelper.Pi;
			cellData[till].SineAdd = -SineCounter + MathHelper.Pi;
			cellData[till].PropagateTimer = PROPAGATE_TIME;
			cellData[till].PropagateDirection = 0;
			cellData[till].PropagateCounter = 4;

			// Splash
			GetSplashSprite(x - X);
		}

		public void ParticleSplash(float x)
		{
			if (Level.OnInterval(1))
			{
				// This uses the same cell lookup as the splashes, but the particle is placed in
				// world space by adding the strip's Y.
				var till = (int)MathHelper.Clamp((x - X) / START_Y, 0, cellData.Length - 1);
				var y = Y + cellData[till].Image.Y - START_Y;
				
				Level.ParticlesFG.Emit(
					Particles.MudPlayerRun, 1,
					new Vector2(x, y), Vector2.UnitX * 5);
			}
		}

		class CellData
		{
			public Mud Mud;
			public Image Image;

			public CellData Left;
			public CellData Right;

			public float SineAdd;
			public float SineMult;
			public float TargetSineAdd;

			public int PropagateDirection;
			public float PropagateTimer;
			public int PropagateCounter;

			public void Update()
			{
				// When its timer expires, a cell passes the wave to the neighbour in its travel
				// direction, or to both for direction 0, but only if that neighbour is moving less
				// than this cell would give it.
				if (PropagateTimer > 0 && PropagateCounter > 0)
				{
					PropagateTimer -= Engine.TimeMult;
					if (PropagateTimer <= 0)
					{
						if (PropagateDirection != -1 && Right != null && Right.SineMult < SineMult + PROPAGATE_ADD)
						{
							Right.TargetSineAdd = -Mud.SineCounter;
							// An idle neighbour snaps to the new phase; a moving one drifts toward
							// it at 0.1 per frame below.
							if (Right.SineMult == 0)
								Right.SineAdd = Right.TargetSineAdd;
							// Each hop adds PROPAGATE_ADD to what the sender has left: a struck
							// cell has decayed from 1 to 0.96 when its 3-frame timer ends, so its
							// neighbour starts at 1.01.
							Right.SineMult = SineMult + PROPAGATE_ADD;
							Right.PropagateDirection = 1;
							Right.PropagateTimer = PROPAGATE_TIME + 2;
							Right.PropagateCounter = PropagateCounter - 1;
						}
						if (PropagateDirection != 1 && Left != null && Left.SineMult < SineMult + PROPAGATE_ADD)
						{
							Left.TargetSineAdd = -Mud.SineCounter;
							if (Left.SineMult == 0)
								Left.SineAdd = Left.TargetSineAdd;
							Left.SineMult = SineMult + PROPAGATE_ADD;
							Left.PropagateDirection = -1;
							Left.PropagateTimer = PROPAGATE_TIME + 2;
							Left.PropagateCounter = PropagateCounter - 1;
						}
					}
				}
				if (SineMult > 0)
				{
					if (SineAdd != TargetSineAdd)
						SineAdd = Calc.Approach(SineAdd, TargetSineAdd, 0.1f * Engine.TimeMult);
					// Amplitude falls 0.02 per frame and is cut to zero below 0.1, and the offset
					// is twice the amplitude, so a cell moves about 2 pixels each way at most.
					SineMult = Calc.Approach(SineMult, 0, 0.02f * Engine.TimeMult);
					if (SineMult < 0.1f) SineMult = 0;

					Image.Y = START_Y + (float)Math.Sin(Mud.SineCounter + SineAdd) * (SineMult * 2);
				}
			}
		}
	}
}
