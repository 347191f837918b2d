/*
 * Spawns and animates the small debris pieces left behind by a CrumbleWall. CreateChunks lays a 4
 * by 4 grid of pooled chunks over the wall. Each chunk's Init jitters its spot and gives it an
 * outward push, and Update drops it under gravity until its timer runs out and it fades away.
 * Chunks come from Cache and go back to it in Removed, so Init must reset every per-use field.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class CrumbleWallChunk : Actor
	{
		public static void CreateChunks(Level level, CrumbleWall wall)
		{
			// Grid offsets are 4, 8, 12 or 16 on each axis before Init adds jitter.
			for (int x = 0; x < 4; x++)
			{
				for (int y = 0; y < 4; y++)
				{
					level.Add(
						Cache.Create<CrumbleWallChunk>()
						.Init(wall, new Vector2(4 + (x * 4), 4 + (y * 4))));
				}
			}
		}

		private const float GRAVITY = 0.15f;
		private const float MAX_FALL = 4f;

		private Image image;
		private Vector2 speed;
		private Action<Platform> onCollideH;
		private Action<Platform> onCollideV;

		private float lifeCounter;
		private float alpha;

		public CrumbleWallChunk()
			: base(Vector2.Zero)
		{
			ScreenWrap = true;

			image = new Image(TFGame.Atlas["crumbleWallChunk0"]);
			image.CenterOrigin();
			Add(image);

			Collider = new WrapHitbox(4, 4, -2, -2);

			onCollideH = OnCollideH;
			onCollideV = OnCollideV;
		}

		public CrumbleWallChunk Init(CrumbleWall wall, Vector2 offset)
		{
			offset += new Vector2(
				Calc.Range(Calc.Random, -3, 6),
				Calc.Range(Calc.Random, -2, 4));

			// The clamp keeps each chunk between 2 and 18 pixels from the wall's corner, whatever
			// the jitter.
			offset.X = MathHelper.Clamp(offset.X, 2, 18);
			offset.Y = MathHelper.Clamp(offset.Y, 2, 18);

			Position = wall.Position + offset;

			image.SwapSubtexture(TFGame.Atlas[Calc.Choose(Calc.Random, "crumbleWallChunk0", "crumbleWallChunk1", "crumbleWallChunk2")]);
			image.CenterOrigin();
			image.Rotation = Calc.Choose(Calc.Random, 0, (float)Math.PI, -Calc.HALF_PI, Calc.HALF_PI);
			image.Color = Color.White;

			// The horizontal push grows with distance from offset 10, so left-side chunks fly left
			// and right-side ones fly right; for offset.X 18 the base is (18 - 10) * 0.2 = 1.6
			// before the random factor.
			speed.X = ((offset.X - 10) * 0.2f) * Calc.Range(Calc.Random, 0.8f, 0.4f);
			speed.Y = 0;

			lifeCounter = Calc.Range(Calc.Random, 120, 60);
			alpha = 1f;

			return this;
		}

		public override void Removed()
		{
			base.Removed();

			Cache.Store(this);
		}

		public override void Update()
		{
			base.Update();

			// Resting means no vertical speed and ground below; then sideways speed drops by up to
			// 1 per frame instead of falling.
			if (speed.Y == 0 && CheckBelow())
				speed.X = Calc.Approach(speed.X, 0, Engine.TimeMult);
			else
				speed.Y = Math.Min(speed.Y + GRAVITY * Engine.TimeMult, MAX_FALL);

			Move(speed * Engine.TimeMult, onCollideH, onCollideV);

			// Once lifeCounter reaches zero, alpha drops 0.1 per frame, so the fade lasts about
			// ten frames before removal.
			if (lifeCounter <= 0)
			{
				alpha -= 0.1f * Engine.TimeMult;
				image.Color = Color.White * alpha;
				if (alpha <= 0)
					RemoveSelf();
			}
			else
				lifeCounter -= Engine.TimeMult;
		}

		private void OnCollideH(Platform platform)
		{
			speed.X = 0;
		}

		private void OnCollideV(Platform platform)
		{
			if (speed.Y < 0) speed.Y = 0;
			else
			{
				// A landing reverses and quarters the fall speed: from MAX_FALL 4 the chunk
				// bounces up at 1, but from 1.6 the bounce of 0.4 is under 0.5 and the chunk
				// settles.
				speed.Y *= -0.25f;
				if (Math.Abs(speed.Y) < 0.5f)
					speed.Y = 0;
				else
				{
					speed.X *= Calc.Range(Calc.Random, 1.1f, 0.1f);
				}
			}
		}
	}
}
