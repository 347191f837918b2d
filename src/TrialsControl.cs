/*
 * Runs a trial. Once the round has started, the clock starts with the archer's first input
 * (Started, which also sets LoopPlatforms going) and shows at the top of the screen. When every
 * Target is hit and every Dummy is gone, the time is checked against the level's gold, diamond and
 * developer goals, the level's save record is updated and the result is shown before the
 * TrialsComplete menu. If the archer dies first, the TrialsFailure menu opens instead.
 */
using System;
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class TrialsControl : HUD
	{
		private static readonly string[] AwardIcons = { "GoldSmall", "DiamondSmall", "DevTimeSmall" };

		public bool Started { get; private set; }

		private long time;
		private bool finished;
		private float fadeAlpha;
		private OutlineText timeText;

		public TrialsControl()
			: base()
		{
			Depth = -10000;
			Position = new Vector2(160, 120);
			timeText = new OutlineText(TFGame.Font, TrialsResults.GetTimeString(0), new Vector2(0, -110));
			timeText.Visible = false;
			Add(timeText);
		}

		public override void Update()
		{
			base.Update();
			if (finished || !Level.Session.RoundLogic.RoundStarted)
				return;
			timeText.Visible = true;

			Player player = Level.Player;
			if (!Started && player != null && AnyInput(player.PlayerIndex))
				Started = true;
			if (Started)
			{
				time += Engine.DeltaTicks;
				timeText.DrawText = TrialsResults.GetTimeString(time);
			}

			if (player == null)
			{
				finished = true;
				Add(new Coroutine(FailureSequence()));
			}
			else if (Started && TargetsLeft == 0)
			{
				finished = true;
				Add(new Coroutine(CompleteSequence()));
			}
		}

		private static bool AnyInput(int playerIndex)
		{
			InputState input = TFGame.PlayerInputs[playerIndex].GetState();
			return input.MoveX != 0 || input.MoveY != 0 || input.JumpPressed || input.ShootPressed || input.AltShootPressed || input.DodgePressed;
		}

		private int TargetsLeft
		{
			get
			{
				int left = Level[GameTags.Dummy].Count;
				foreach (Target target in Level.Layers[0].GetList<Target>())
					if (!target.Hit)
						left++;
				return left;
			}
		}

		private IEnumerator CompleteSequence()
		{
			Level.Ending = true;
			Point id = Level.Session.MatchSettings.LevelSystem.ID;
			TimeSpan[] goals = GameData.TrialsLevels[id.X, id.Y].Goals;
			TrialsLevelStats[] stats = SaveData.Instance.Trials.Levels[id.X];
			bool newBest = stats[id.Y].BestTime == 0 || time < stats[id.Y].BestTime;
			if (newBest)
				stats[id.Y].BestTime = time;
			// Goals get shorter in order, so the awards won are a prefix of gold, diamond, dev.
			int awards = 0;
			while (awards < goals.Length && time <= goals[awards].Ticks)
				awards++;
			if (awards > 0)
				stats[id.Y].UnlockedGold = true;
			if (awards > 1)
				stats[id.Y].UnlockedDiamond = true;
			if (awards > 2)
				stats[id.Y].UnlockedDevTime = true;
			SaveData.Instance.Trials.AchievementCheck();

			Sounds.sfx_devTimeFinalDummy.Play(160f);
			Level.Add(new ScreenFlash(Color.White, 2));
			MenuInput.RumblePlayers(1f, 20);
			yield return 30;
			Level.Frozen = true;

			timeText.Visible = false;
			OutlineText result = new OutlineText(TFGame.Font, "TIME " + TrialsResults.GetTimeString(time), new Vector2(0, -30));
			Add(result);
			Sounds.sfx_trainingSuccess.Play(160f);
			yield return FadeIn(result, Color.White);

			if (newBest)
			{
				OutlineText best = new OutlineText(TFGame.Font, "NEW BEST!", new Vector2(0, -10));
				best.Color = Calc.HexToColor("FFD42B");
				Add(best);
				yield return 20;
			}

			for (int i = 0; i < awards; i++)
			{
				Sprite<int> icon = TFGame.MenuSpriteData.GetSpriteInt(AwardIcons[i]);
				icon.CenterOrigin();
				icon.Position = new Vector2((i - (awards - 1) / 2f) * 24f, 12f);
				icon.Scale = Vector2.One * 2f;
				Add(icon);
				(i == 0 ? Sounds.sfx_gold : i == 1 ? Sounds.sfx_diamond : Sounds.sfx_devTimeGem).Play(160f);
				yield return 30;
			}

			yield return SaveAndShowMenu(PauseMenu.MenuType.TrialsComplete);
		}

		private IEnumerator FailureSequence()
		{
			Level.Ending = true;
			yield return 60;
			timeText.Visible = false;
			OutlineText text = new OutlineText(TFGame.Font, "FAILURE", new Vector2(0, -30));
			Add(text);
			Sounds.sfx_trainingFailureTone.Play(160f);
			Sounds.sfx_trainingFailureWhoosh1.Play(160f);
			yield return FadeIn(text, Calc.HexToColor("F83800"));
			yield return SaveAndShowMenu(PauseMenu.MenuType.TrialsFailure);
		}

		private IEnumerator FadeIn(OutlineText text, Color color)
		{
			text.Color = text.OutlineColor = Color.Transparent;
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
			tween.OnUpdate = (t) =>
			{
				fadeAlpha = 0.5f * t.Eased;
				text.Color = color * t.Eased;
				text.OutlineColor = Color.Black * t.Eased;
				text.Scale = Vector2.One * MathHelper.Lerp(4f, 2f, t.Eased);
			};
			Add(tween);
			yield return 40;
		}

		private IEnumerator SaveAndShowMenu(PauseMenu.MenuType menuType)
		{
			Saver saver = new Saver(false);
			Level.Add(saver);
			yield return 30;
			saver.CanHandleError = true;
			while (!saver.Finished)
				yield return 0;
			Level.Add(new PauseMenu(Level, new Vector2(160, 190), menuType));
		}

		public override void Render()
		{
			if (fadeAlpha > 0)
				Draw.Rect(0, 0, 320, 240, Color.Black * fadeAlpha);
			base.Render();
		}
	}
}
