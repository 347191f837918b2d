/*
 * Shows one quest player's lives as a row of gems and a score that counts up toward the quest's
 * score for that player. The constructor creates one gem per life in quest.Lives, and Update steps
 * the displayed score. TweenNextGemTo pops gems off the row one at a time, animating each to a
 * target and then either discarding it or leaving it there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class QuestPlayerHUD : Entity
	{
		public QuestRoundLogic Quest;
		public Facing Side;
		public int PlayerIndex;
		public int CharacterIndex;

		private float scoreScale;
		private int lastScore;
		private string scoreText;
		private List<Sprite<int>> livesIcons;

		public QuestPlayerHUD(QuestRoundLogic quest, Facing side, int playerIndex)
			: base(3)
		{
			this.Quest = quest;
			this.Side = side;
			this.PlayerIndex = playerIndex;
			this.CharacterIndex = TFGame.Characters[PlayerIndex];
			lastScore = 0;
			scoreText = "0";
			scoreScale = 1;

			livesIcons = new List<Sprite<int>>();
			// Gems run inward from the chosen edge at 10-pixel spacing, so the gem at i = 2 sits
			// at x 28 on the left or 292 on the right.
			for (int i = 0; i < quest.Lives[PlayerIndex]; i++)
			{
				var icon = TFGame.SpriteData.GetSpriteInt("Gem" + CharacterIndex);
				if (side == Facing.Left)
					icon.X = 8 + 10 * i;
				else
					icon.X = 320 - 8 - 10 * i;
				icon.Y = 20;
				icon.Play(0);
				livesIcons.Add(icon);
				this.Add(icon);
			}
		}

		public override void Update()
		{
			base.Update();

			if (Quest.Scores[PlayerIndex] > lastScore)
			{
				// Counts up by at most 20 per update and restarts the pulse each step; a jump from
				// 0 to 50 shows 20, 40, then 50.
				lastScore = Math.Min(Quest.Scores[PlayerIndex], lastScore + 20);
				this.scoreText = lastScore.ToString();
				scoreScale = 1.4f;
			}
			else
			{
				// Shrinks the pulse back toward 1 by 0.05 per time unit and clamps it there.
				scoreScale = Math.Max(1, scoreScale - 0.05f * Engine.TimeMult);
			}
		}

		public override void Render()
		{
			foreach (var icon in livesIcons)
				icon.DrawOutline(1);
			base.Render();

			float textWidth = TFGame.Font.MeasureString(scoreText).X;
			// Offsetting the centre by half the text width pins the text's outer edge 10 pixels
			// from its side of the screen.
			if (Side == Facing.Left)
				Draw.OutlineTextCentered(TFGame.Font, scoreText, new Vector2(10 + textWidth / 2, 9), Player.LightColors[CharacterIndex], scoreScale);
			else
				Draw.OutlineTextCentered(TFGame.Font, scoreText, new Vector2(320 - 10 - textWidth / 2, 9), Player.LightColors[CharacterIndex], scoreScale);
		}

		public bool HasGems { get { return livesIcons.Count > 0; } }
		public void TweenNextGemTo(Vector2 target, bool use)
		{
			// Takes the last gem, the one farthest from the edge; on an empty list the index is -1
			// and the access throws, so callers should check HasGems first.
			var icon = livesIcons[livesIcons.Count - 1];
			livesIcons.RemoveAt(livesIcons.Count - 1);

			var start = icon.Position;
			var tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeInOut, 30, true);
			tween.OnUpdate = t =>
			{
				icon.Position = Vector2.Lerp(start, target, t.Eased);
				icon.Scale = Vector2.One * MathHelper.Lerp(1, 2, t.Eased);
				// The sign of Side sets the spin direction, one full turn per tween.
				icon.Rotation = -MathHelper.TwoPi * (int)Side * t.Eased;
			};
			// A used gem drifts 6 pixels down while shrinking to nothing and is then removed; an
			// unused one drifts the same way, settles back to normal scale and stays.
			if (use) tween.OnComplete = delegate (Tween t)
				{
					Alarm.Set(this, 10, delegate
					{
						var drift = Tween.Create(Tween.TweenMode.Oneshot, Ease.BackIn, 20, true);
						drift.OnUpdate = delegate (Tween tt)
						{
							icon.Position = Vector2.Lerp(target, target + Vector2.UnitY * 6, tt.Percent);
							icon.Scale = Vector2.One * MathHelper.Lerp(2, 0, tt.Eased);
						};
						drift.OnComplete = delegate (Tween tt)
						{
							this.Remove(icon);
						};
						this.Add(drift);
					});
				};
			else tween.OnComplete = delegate (Tween t)
				{
					Alarm.Set(this, 10, delegate
					{
						var drift = Tween.Create(Tween.TweenMode.Oneshot, Ease.BackIn, 20, true);
						drift.OnUpdate = delegate (Tween tt)
						{
							icon.Position = Vector2.Lerp(target, target + Vector2.UnitY * 6 , tt.Percent);
							icon.Scale = Vector2.One * MathHelper.Lerp(2, 1, tt.Eased);
						};
						this.Add(drift);
					});
				};
			this.Add(tween);
		}
	}
}
