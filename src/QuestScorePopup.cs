/*
 * Pooled points popup shown where an enemy was killed: the score rises a little, blinks and
 * vanishes, then the instance goes back into Monocle.Cache for reuse, so Init resets every field.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class QuestScorePopup : LevelEntity
	{
		private const int LIFE = 50;

		private OutlineText text;
		private float timer;

		public QuestScorePopup()
			: base(Vector2.Zero)
		{
			Depth = -210;
		}

		public QuestScorePopup Init(Vector2 position, int score, Color color)
		{
			Position = position;
			// Made on first use, since the pool is filled before the game's font may be needed.
			if (text == null)
				Add(text = new OutlineText(TFGame.Font, ""));
			text.DrawText = score.ToString();
			text.Color = color;
			text.Visible = true;
			timer = 0f;
			return this;
		}

		public override void Update()
		{
			base.Update();
			timer += Engine.TimeMult;
			if (timer >= LIFE)
				RemoveSelf();
			else if (timer < LIFE / 2)
				Y -= 0.5f * Engine.TimeMult;
			else
				text.Visible = (int)timer / 3 % 2 == 0;
		}

		public override void Removed()
		{
			base.Removed();
			Cache.Store(this);
		}
	}
}
