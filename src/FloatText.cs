/*
 * Outlined text that rises from a point in the level and fades away. It either flashes between its
 * two colours every few frames or shifts from the first colour to the second over its life.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class FloatText : LevelEntity
	{
		private const int LIFE = 60;
		private const int FADE = 20;
		private const int FLASH_INTERVAL = 4;

		private OutlineText text;
		private Color color;
		private Color color2;
		private float riseSpeed;
		private bool flash;
		private float timer;

		public FloatText(Vector2 position, string text, Color color, Color color2, float scale, float riseSpeed, bool flash)
			: base(position)
		{
			Depth = -210;
			this.color = color;
			this.color2 = color2;
			this.riseSpeed = riseSpeed;
			this.flash = flash;
			this.text = new OutlineText(TFGame.Font, text, new Vector2(0f, -8f));
			this.text.Scale = Vector2.One * scale;
			this.text.Color = color;
			Add(this.text);
		}

		public override void Update()
		{
			base.Update();
			timer += Engine.TimeMult;
			if (timer >= LIFE)
			{
				RemoveSelf();
				return;
			}
			Y -= riseSpeed * Engine.TimeMult;

			Color now;
			if (flash)
				now = (int)(timer / FLASH_INTERVAL) % 2 == 0 ? color : color2;
			else
				now = Color.Lerp(color, color2, timer / LIFE);
			float alpha = MathHelper.Clamp((LIFE - timer) / FADE, 0f, 1f);
			text.Color = now * alpha;
			text.OutlineColor = Color.Black * alpha;
		}
	}
}
