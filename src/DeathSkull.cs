/*
 * Skull that pops up where a player died and floats upward before fading out. Its look tells the
 * kind of death: white for a kill, red for a suicide (or a death with no killer), purple for a
 * cursed bow. GetSprite gives the same skull as a one-frame sprite for score displays.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class DeathSkull : LevelEntity
	{
		public enum Types { Normal, Suicide, Cursed }

		private const int RISE_TIME = 60;
		private const int FADE_TIME = 30;

		private static readonly Color CursedColor = Calc.HexToColor("BC70FF");

		private Sprite<int> sprite;
		private float timer;
		private Color color;

		public DeathSkull(Vector2 position, Types type)
			: base(position + new Vector2(0f, -10f))
		{
			Depth = -200;
			sprite = GetSprite(type);
			sprite.Scale = Vector2.Zero;
			Add(sprite);
			color = sprite.Color;
			Tween.Set(this, 15, Ease.BackOut, (t) => sprite.Scale = Vector2.One * t.Eased);
		}

		public static Sprite<int> GetSprite(Types type = Types.Normal)
		{
			Subtexture texture = TFGame.MenuAtlas[type == Types.Suicide ? "questResults/redSkull" : "questResults/whiteSkull"];
			Sprite<int> sprite = new Sprite<int>(texture, texture.Width, texture.Height);
			sprite.Add(0, 0f, 0);
			sprite.Play(0);
			sprite.CenterOrigin();
			if (type == Types.Cursed)
				sprite.Color = CursedColor;
			return sprite;
		}

		public override void Update()
		{
			base.Update();
			timer += Engine.TimeMult;
			if (timer < RISE_TIME)
				Y -= 0.3f * Engine.TimeMult;
			else if (timer < RISE_TIME + FADE_TIME)
				sprite.Color = color * (1f - (timer - RISE_TIME) / FADE_TIME);
			else
				RemoveSelf();
		}

		public override void Render()
		{
			sprite.DrawOutline();
			base.Render();
		}
	}
}
