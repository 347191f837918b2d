/*
 * A lightning strike from the top of the screen down to a spawn point, used while the Dreadwood
 * boss calls in enemies (the boss waits until every strike is gone). The bolt crackles, fades out
 * and removes itself.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class SpawnerLightning : LevelEntity
	{
		private const int LIFE = 30;
		private const int KINK_SPACING = 10;

		private static readonly Color BoltColor = Calc.HexToColor("F8F8A0");

		private Vector2[] points;
		private float timer;

		public SpawnerLightning(Vector2 position)
			: base(position)
		{
			Depth = -100;
			Tag(GameTags.LightSource);
			LightColor = Calc.Invert(BoltColor);
			LightRadius = 60f;
		}

		public override void Added()
		{
			base.Added();
			Sounds.env_lightning.Play(X);
			Level.ScreenShake(10);
			Crackle();
		}

		public override void Update()
		{
			base.Update();
			timer += Engine.TimeMult;
			LightAlpha = 1f - timer / LIFE;
			if (timer >= LIFE)
				RemoveSelf();
			else if (Level.OnInterval(3))
				Crackle();
		}

		private void Crackle()
		{
			points = new Vector2[System.Math.Max(2, (int)Y / KINK_SPACING + 1)];
			for (int i = 0; i < points.Length; i++)
				points[i] = new Vector2(X + Calc.Range(Calc.Random, -4f, 8f), Y * i / (points.Length - 1));
			points[points.Length - 1] = Position;
		}

		public override void Render()
		{
			Color color = BoltColor * (1f - timer / LIFE);
			for (int i = 0; i < points.Length - 1; i++)
			{
				Draw.Line(points[i] + Vector2.UnitX, points[i + 1] + Vector2.UnitX, color);
				Draw.Line(points[i], points[i + 1], Color.White * (1f - timer / LIFE));
			}
		}
	}
}
