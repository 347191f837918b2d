/*
 * Progress panel under the co-op buttons. With the quest button selected it counts the quest
 * towers beaten on normal, on hardcore and without deaths; with the dark world button it counts
 * the dark world towers by best result, or, without the expansion, says the mode requires it
 * (DarkWorldShake jolts that notice when the dark world button is refused).
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class CoOpDataDisplay : MenuItem
	{
		private static readonly Vector2 At = new Vector2(160f, 170f);
		private QuestButton quest;
		private DarkWorldButton darkWorld;
		private float shakeCounter;
		private Vector2 shake;
		private SineWave alphaSine;
		private float alpha = 1f;

		public CoOpDataDisplay(QuestButton quest, DarkWorldButton darkWorld)
			: base(At)
		{
			this.quest = quest;
			this.darkWorld = darkWorld;
			Add(alphaSine = new SineWave(120));
		}

		public void DarkWorldShake()
		{
			shakeCounter = 30f;
		}

		public override void Update()
		{
			base.Update();
			if (shakeCounter > 0f)
			{
				shakeCounter -= Engine.TimeMult;
				shake = shakeCounter > 0f ? Calc.Range(Calc.Random, -Vector2.One * 2f, Vector2.One * 4f) : Vector2.Zero;
			}
		}

		public override void Render()
		{
			base.Render();
			if (quest.Selected || quest.Confirmed)
			{
				QuestStats stats = SaveData.Instance.Quest;
				int total = stats.Towers.Length;
				DrawCounts(new string[] { "whiteSkull", "redSkull", "goldSkull" },
					new int[] { stats.TotalWhiteSkulls, stats.TotalRedSkulls, stats.TotalGoldSkulls }, total);
			}
			else if (darkWorld.Selected || darkWorld.Confirmed)
			{
				if (GameData.DarkWorldDLC)
				{
					int[] counts = new int[5];
					foreach (DarkWorldTowerStats tower in SaveData.Instance.DarkWorld.Towers)
					{
						if (tower.CompletedNormal) counts[0]++;
						if (tower.CompletedHardcore) counts[1]++;
						if (tower.CompletedLegendary) counts[2]++;
						if (tower.EarnedEye) counts[3]++;
						if (tower.EarnedGoldEye) counts[4]++;
					}
					DrawCounts(new string[] { "whiteSkull", "redSkull", "goldSkull", "eye", "goldEye" },
						counts, SaveData.Instance.DarkWorld.Towers.Length);
				}
				else
				{
					Vector2 pos = Position + shake;
					Draw.OutlineTextCentered(TFGame.Font, "REQUIRES", pos + new Vector2(0f, -12f), Color.White * alpha, Color.Black * alpha);
					Draw.TextureCentered(TFGame.MenuAtlas["darkWorld/smallGlow"], pos, Color.White * alpha * (0.7f + 0.3f * alphaSine.Value));
					Draw.TextureCentered(TFGame.MenuAtlas["darkWorld/small"], pos, Color.White * alpha);
					Draw.OutlineTextCentered(TFGame.Font, "EXPANSION", pos + new Vector2(0f, 15f), QuestDifficultySelect.LegendaryColor * alpha, Color.Black * alpha);
				}
			}
		}

		private void DrawCounts(string[] icons, int[] counts, int total)
		{
			float sep = 50f;
			Vector2 at = Position + new Vector2(-sep * (icons.Length - 1) / 2f, 0f);
			for (int i = 0; i < icons.Length; i++)
			{
				Draw.TextureCentered(TFGame.MenuAtlas["questResults/" + icons[i]], at + new Vector2(0f, -8f), Color.White * alpha);
				Draw.OutlineTextCentered(TFGame.Font, counts[i] + "/" + total, at + new Vector2(0f, 8f), Color.White * alpha, Color.Black * alpha);
				at.X += sep;
			}
		}

		public override void TweenIn()
		{
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
			tween.OnUpdate = delegate(Tween t)
			{
				Position = Vector2.Lerp(At + new Vector2(0f, 80f), At, t.Eased);
				alpha = t.Eased;
			};
			Add(tween);
		}

		public override void TweenOut()
		{
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 12, true);
			tween.OnUpdate = delegate(Tween t)
			{
				Position = Vector2.Lerp(At, At + new Vector2(0f, 80f), t.Eased);
				alpha = 1f - t.Eased;
			};
			Add(tween);
		}

		protected override void OnSelect()
		{
		}

		protected override void OnDeselect()
		{
		}

		protected override void OnConfirm()
		{
		}
	}
}
