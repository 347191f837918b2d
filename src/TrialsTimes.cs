/*
 * Panel of a trial's goal times shown before the run starts: gold and diamond, the developer time
 * once diamond is beaten, and the player's best time if there is one. It rises into place (Wait
 * lets a coroutine wait for that) and TweenOut drops it away and removes it.
 */
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class TrialsTimes : HUD
	{
		private const int TWEEN_TIME = 20;
		private const float SPACING = 72f;

		private Vector2 target;
		private Tween tween;
		private float alpha;

		public TrialsTimes(Vector2 position, Point levelID)
		{
			target = position;
			Position = position + Vector2.UnitY * 40f;
			Depth = -10001;

			TrialsLevelData data = GameData.TrialsLevels[levelID.X, levelID.Y];
			TrialsLevelStats stats = SaveData.Instance.Trials.Levels[levelID.X][levelID.Y];
			int goals = stats.UnlockedDiamond ? 3 : 2;
			string[] icons = { "GoldSmall", "DiamondSmall", "DevTimeSmall" };
			for (int i = 0; i < goals; i++)
			{
				float x = (i - (goals - 1) / 2f) * SPACING;
				Sprite<int> icon = TFGame.MenuSpriteData.GetSpriteInt(icons[i]);
				icon.CenterOrigin();
				icon.Position = new Vector2(x - 26f, 0f);
				Add(icon);
				Add(new OutlineText(TFGame.Font, TrialsResults.GetTimeString(data.Goals[i].Ticks), new Vector2(x - 18f, 0f), Text.HorizontalAlign.Left, Text.VerticalAlign.Center));
			}
			if (stats.BestTime > 0)
				Add(new OutlineText(TFGame.Font, "BEST " + TrialsResults.GetTimeString(stats.BestTime), new Vector2(0f, 14f)));

			// Made here rather than in Added, so Wait works as soon as the panel is created.
			Vector2 from = Position;
			tween = Tween.Set(this, TWEEN_TIME, Ease.CubeOut, (t) =>
			{
				Position = Vector2.Lerp(from, target, t.Eased);
				alpha = t.Eased;
			});
		}

		public override void Added()
		{
			base.Added();
			Sounds.sfx_trainingStartLevelWhoosh1.Play(160f);
		}

		public IEnumerator Wait()
		{
			return tween.Wait();
		}

		public void TweenOut()
		{
			Sounds.sfx_trainingStartLevelWhoosh2.Play(160f);
			Vector2 from = Position;
			Tween.Set(this, TWEEN_TIME, Ease.CubeIn, (t) =>
			{
				Position = Vector2.Lerp(from, target + Vector2.UnitY * 60f, t.Eased);
				alpha = 1f - t.Eased;
			}).OnComplete = (t) => RemoveSelf();
		}

		public override void Render()
		{
			if (alpha <= 0f)
				return;
			Draw.Rect(X - 120f, Y - 10f, 240f, 32f, Color.Black * 0.6f * alpha);
			base.Render();
		}
	}
}
