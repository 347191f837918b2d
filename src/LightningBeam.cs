/*
 * The sorcerer's lightning attack: a crackling beam that runs straight down from its position to
 * the first solid below. The owner moves it each frame; any player it touches is hurt by shock.
 * The jagged bolt is redrawn from fresh random kinks every few frames.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class LightningBeam : LevelEntity
	{
		private const int WIDTH = 6;
		private const int KINK_SPACING = 8;

		private static readonly Color ColorA = Calc.HexToColor("FF0303");
		private static readonly Color ColorB = Color.White;

		private Hitbox hitbox;
		private float[] kinks;

		public LightningBeam(Vector2 position)
			: base(position)
		{
			Depth = -100;
			Tag(GameTags.LightSource);
			LightColor = Calc.Invert(ColorA);
			LightRadius = 50f;
			Collider = hitbox = new Hitbox(WIDTH, 1, -WIDTH / 2, 0);
		}

		public override void Added()
		{
			base.Added();
			Sounds.env_lightning.Play(X);
			UpdateLength();
			Crackle();
		}

		public override void Update()
		{
			base.Update();
			UpdateLength();
			if (Level.OnInterval(3))
				Crackle();
			CollideDo(GameTags.Player, HitPlayer);
		}

		private void UpdateLength()
		{
			float length = 0;
			while (Y + length < Level.HEIGHT && !Level.CollideCheck(new Vector2(X, Y + length), GameTags.Solid))
				length += 2;
			hitbox.Height = System.Math.Max(1, length);
		}

		private void Crackle()
		{
			kinks = new float[(int)hitbox.Height / KINK_SPACING + 2];
			for (int i = 1; i < kinks.Length - 1; i++)
				kinks[i] = Calc.Range(Calc.Random, -3f, 6f);
		}

		private void HitPlayer(Entity entity)
		{
			(entity as Player).Hurt(DeathCause.Shock, Position, -1, Sounds.env_lightning);
		}

		public override void Render()
		{
			for (int i = 0; i < kinks.Length - 1; i++)
			{
				Vector2 from = Position + new Vector2(kinks[i], System.Math.Min(i * KINK_SPACING, hitbox.Height));
				Vector2 to = Position + new Vector2(kinks[i + 1], System.Math.Min((i + 1) * KINK_SPACING, hitbox.Height));
				Draw.Line(from - Vector2.UnitX, to - Vector2.UnitX, ColorA);
				Draw.Line(from + Vector2.UnitX, to + Vector2.UnitX, ColorA);
				Draw.Line(from, to, ColorB);
			}
		}
	}
}
