using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	/// <summary>
	/// Plays the whole end-of-quest results screen from a single coroutine started in the
	/// constructor. It shows the banner, each player's stats, the score with the gem and time
	/// bonuses, and the save. It ends by opening the quest-complete pause menu.
	/// </summary>
	public class QuestComplete : Entity
	{
		/// <summary>
		/// Added to quest.ScoreBonuses once for every gem that flies from a player HUD into the
		/// tally row.
		/// </summary>
		private const int GEM_BONUS = 1000;

		/// <summary>
		/// Render only draws the black panel once both of these exist, which happens early in
		/// Sequence.
		/// </summary>
		private Image top, bottom;
		/// <summary>
		/// Stays 0 until the fly-up tween raises it to 0.6, darkening the whole 320x240 screen
		/// behind the banner.
		/// </summary>
		private float fadeAlpha;

		private QuestRoundLogic quest;

		public QuestComplete(QuestRoundLogic quest)
			: base(3)
		{
			this.quest = quest;
			// Sequence runs as a component, so every Add call inside it attaches images, texts and
			// tweens to this entity.
			Add(new Coroutine(Sequence()));
		}

		public override void Render()
		{
			if (fadeAlpha > 0)
				Draw.Rect(0, 0, 320, 240, Color.Black * fadeAlpha);

			// The panel is 172 wide, centred on top.X, and reaches from top.Y down to bottom.Y.
			// When the bottom banner drops from 50 to 190 while top stays at 20, the panel grows
			// from 30 to 170 tall. It is drawn before base.Render so the images sit over it.
			if (top != null && bottom != null)
				Draw.Rect(top.X - 86, top.Y, 172, bottom.Y - top.Y, Color.Black);

			base.Render();
		}

		private IEnumerator Sequence()
		{
			Tween tween = null;
			Action<Tween> updateTop = null, updateArrow = null, updateComplete = null;
			Action<Tween> updateBottom = null;
			Image arrow = null;
			Image complete = null;
			OutlineText totalScore = null;

			// Figure out which players are participating
			// There are up to 2 winners
			var indexes = new List<int>();
			// Takes the first active slots in order and stops at two. For example, players 1, 3
			// and 4 active gives indexes {0, 2}. indexes[0] is then used as the solo player.
			for (int i = 0; i < 4; i++)
			{
				if (TFGame.Players[i])
				{
					indexes.Add(i);

					// Max 2 players
					if (indexes.Count >= 2)
						break;
				}
			}

			// Check if all deaths were 0
			bool isFlawless = true;
			// Flawless means no entry in Deaths is above zero. It is also true if Deaths holds no
			// entries.
			foreach (int deaths in this.quest.Deaths)
			{
				if (deaths > 0)
				{
					isFlawless = false;
					break;
				}
			}

			// Banner
			this.top = new Image(TFGame.MenuAtlas["questResults/top"]);
			// Every banner piece starts at Y 400, below the 240-high screen, so nothing shows
			// until the fly-up tween moves it.
			this.top.CenterOrigin();
			this.top.X = 160;
			this.top.Y = 400;
			Add(this.top);

			this.bottom = new Image(TFGame.MenuAtlas["questResults/bottom"]);
			this.bottom.CenterOrigin();
			this.bottom.X = 160;
			this.bottom.Y = 400;
			Add(this.bottom);

			// "Complete!" arrow
			arrow = new Image(TFGame.MenuAtlas["questResults/arrow"]);
			arrow.CenterOrigin();
			// Starts off the right edge at X 480 and later slides to X 160 under the "Complete!"
			// image.
			arrow.X = 480;
			arrow.Y = 40;
			Add(arrow);

			complete = new Image(TFGame.MenuAtlas["questResults/complete"]);
			complete.CenterOrigin();
			complete.X = 160;
			complete.Y = 400;
			Add(complete);

			// music
			Music.Stop();

			// wait a moment
			yield return 50;

			// victory music, only a single player's theme
			VersusRoundResults.PlayVictoryMusic(indexes.Count > 1 ? -1 : TFGame.Characters[indexes[0]]);
			// The victory theme uses -1 when two players share the win, otherwise the solo
			// player's character.
			yield return 10;

			// animate the top to fly up
			Sounds.sfx_complete1flyin.Play(160, 1f);
			// Moves top from 260 to 20, complete from 280 to 40 and bottom from 290 to 50, so
			// bottom stays 30 below top during the rise. The screen fade reaches 0.6 at the same
			// time.
			tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
			updateTop = (t) =>
			{
				this.top.Y = MathHelper.Lerp(260, 20, t.Eased);
				complete.Y = MathHelper.Lerp(280, 40, t.Eased);
				this.bottom.Y = MathHelper.Lerp(290, 50, t.Eased);
				this.fadeAlpha = MathHelper.Lerp(0f, 0.6f, t.Eased);
			};
			tween.OnUpdate = updateTop;
			Add(tween);

			// 60 covers the 30-long tween plus a pause before the arrow.
			yield return 60;

			// Complete arrow
			Sounds.sfx_complete2arrow.Play(160, 1f);
			tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 10, true);
			updateArrow = (t) =>
			{
				arrow.X = MathHelper.Lerp(480, 160, t.Eased);
			};
			tween.OnUpdate = updateArrow;
			Add(tween);

			// The level is set Frozen halfway through the 10-long arrow slide, while this entity
			// keeps running its tweens.
			yield return 5;
			(Scene as Level).Frozen = true;

			// Complete! scale
			tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
			updateComplete = (t) =>
			{
				// Scale is 1 plus 0.2 times Ease.UpDown of the eased value, giving a pulse on the
				// "Complete!" image.
				complete.Scale = Vector2.One * (1f + 0.2f * Ease.UpDown(t.Eased));
			};
			tween.OnUpdate = updateComplete;
			Add(tween);
			yield return 20;

			// bottom banner drop down
			Sounds.sfx_complete3drop.Play(160, 1f);
			// BounceOut makes the bottom banner overshoot and settle at 190 while top stays at 20.
			tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.BounceOut, 60, true);
			updateBottom = t =>
			{
				this.bottom.Y = MathHelper.Lerp(50, 190, t.Eased);
			};
			tween.OnUpdate = updateBottom;
			Add(tween);
			yield return 60;

			if (indexes.Count == 1)
			{
				// solo player, show stats at center
				var position = new Vector2(160, 80);
				// A solo player is centred at X 160, plays the stat sounds, always gets the
				// winning portrait, and has no line drawn in gold.
				Add(new Coroutine(ShowPlayerStats(position, -1, indexes[0], true, true, false, false, false)));
			}
			else
			{
				// left and right player stats
				bool[] playerWonKills = new bool[2];
				bool[] playerWonDeaths = new bool[2];
				bool[] playerWonCombos = new bool[2];
				// The comparisons are strict, so a tied stat counts as a win for neither player.
				// For deaths, the lower count wins.
				for (int i = 0; i < 2; i++)
				{
					int other = indexes[1 - i];
					playerWonKills[i] = this.quest.EnemyKills[indexes[i]] > this.quest.EnemyKills[other];
					playerWonDeaths[i] = this.quest.Deaths[indexes[i]] < this.quest.Deaths[other];
					playerWonCombos[i] = this.quest.BestCombos[indexes[i]] > this.quest.BestCombos[other];
				}
				for (int i = 0; i < 2; i++)
				{
					// Uses >= on the two Calc.Count totals, so equal totals crown both players.
					// For example, player 0 wins kills, player 1 wins combos and deaths tie: that
					// is 1 against 1, and both portraits use "win".
					bool hasCrown = Calc.Count(true, playerWonKills[i], playerWonDeaths[i], playerWonCombos[i]) >=
						Calc.Count(true, playerWonKills[1 - i], playerWonDeaths[1 - i], playerWonCombos[1 - i]);

					// left and right offsets
					var position = new Vector2((int)(125 + 70 * i), 80);
					// X is 125 + 70*i, giving 125 and 195. addX -1 slides the left column's text
					// in from 20 px further left, and +1 does the same from the right. Only the
					// left column plays sounds, so each cue is heard once.
					Add(new Coroutine(ShowPlayerStats(position, i == 0 ? -1 : 1, indexes[i], i == 0, hasCrown, playerWonKills[i], playerWonDeaths[i], playerWonCombos[i])));
				}
			}

			// 150 outlasts ShowPlayerStats, which runs 30 + 3×30 = 120 after its start.
			yield return 150;

			// total score show
			totalScore = new OutlineText(TFGame.Font, quest.TotalScore.ToString(), new Vector2(160, 142),
				Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
			// Starts fully transparent at scale 2. The tween below fades it in while it rises 20
			// px into place.
			totalScore.Color = Color.Transparent;
			totalScore.OutlineColor = Color.Transparent;
			totalScore.Scale = Vector2.One * 2f;
			Add(totalScore);

			// Each Start makes the scale wobble around 2 by up to 0.3 times the wiggle value; it
			// is restarted for every score change.
			Wiggler scoreWiggler = Wiggler.Create(20, 4f, null, (v) =>
			{
				totalScore.Scale = Vector2.One * (2f + v * 0.3f);
			}, false, false);
			Add(scoreWiggler);

			Sounds.sfx_complete4score.Play(160, 1f);
			Vector2 totalScoreBegin = totalScore.Position + Vector2.UnitY * 20f;
			Vector2 totalScoreEnd = totalScore.Position;
			Color scoreColorDef = Calc.HexToColor("FFEE35");
			Action<Tween> updateTotalScore = (t) =>
			{
				totalScore.Position = Vector2.Lerp(totalScoreBegin, totalScoreEnd, t.Eased);
				// Squaring the eased value makes the black outline appear later than the yellow
				// fill.
				totalScore.OutlineColor = Color.Black * t.Eased * t.Eased;
				totalScore.Color = scoreColorDef * t.Eased;
			};
			tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 60, true);
			tween.OnUpdate = updateTotalScore;
			Add(tween);
			yield return 60;

			// score tally gems
			if (quest.TotalLives > 0)
			{
				const int GEM_DECORATOR_WIDTH = 12;

				// Centres the gem row on X 160 with 12 px spacing. With 3 lives the width is 24,
				// so the first gem lands at 148 and the others at 160 and 172.
				int gemDecoratorsWidth = (quest.TotalLives - 1) * GEM_DECORATOR_WIDTH;
				Vector2 gemTalliedDecoratorBegin = new Vector2(160 - (gemDecoratorsWidth / 2), 150);
				Vector2 gemTalliedDecoratorDeltaOffset = Vector2.UnitX * GEM_DECORATOR_WIDTH;
				int nextGemIndex = 0;

				foreach (QuestPlayerHUD gemDecorator in quest.PlayerHUDs)
				{
					if (gemDecorator == null)
						continue;

					// Drains each non-null HUD one gem at a time, placing gems in the next slot of
					// one shared row. Each gem adds GEM_BONUS, refreshes the score text and
					// wiggles it. The tally sound index is capped at the last sound, so later gems
					// repeat it.
					while (gemDecorator.HasGems)
					{
						gemDecorator.TweenNextGemTo
						(
							gemTalliedDecoratorBegin + gemTalliedDecoratorDeltaOffset * nextGemIndex,
							false
						);
						yield return 10;

						Sounds.sfx_complete5gemTally[Math.Min(nextGemIndex, Sounds.sfx_complete5gemTally.Length - 1)].Play(160, 1f);
						quest.ScoreBonuses += GEM_BONUS;
						totalScore.DrawText = quest.TotalScore.ToString();
						scoreWiggler.Start();
						++nextGemIndex;
						yield return 10;
					}
				}

				// Did they win without dying?
				if (isFlawless && quest.Session.MatchSettings.QuestHardcoreMode)
				{
					// Entity that holds the gold skull, drawn in front of everything
					Entity hideBannerEntity = new Entity(0);
					// The gold skull sits on its own entity added to the Scene rather than to this
					// one, with depth -1000000.
					hideBannerEntity.LayerIndex = 3;
					hideBannerEntity.Depth = -1000000;

					Image goldSkullImage = new Image(TFGame.MenuAtlas["questResults/bigGoldSkull"]);
					goldSkullImage.CenterOrigin();
					goldSkullImage.Position = new Vector2(160, 156);
					goldSkullImage.Color = Color.Transparent;

					hideBannerEntity.Add(goldSkullImage);
					Scene.Add<Entity>(hideBannerEntity);

					Action<Tween> animGoldSkull = t =>
					{
						goldSkullImage.Color = Color.Lerp(Color.Transparent, Color.White, t.Eased);
						goldSkullImage.Scale = Vector2.One * MathHelper.Lerp(2f, 1f, t.Eased);
					};

					const int GOLD_SKULL_ANIM_LEN = 60;

					tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, GOLD_SKULL_ANIM_LEN, true);
					tween.OnUpdate = animGoldSkull;
					Add(tween);

					// award the player a GOLDEN SKULL! :D

					Sounds.sfx_complete5aGoldSkull.Play(160, 1f);
					// Waits exactly as long as the skull's fade-and-shrink from scale 2 to 1.
					yield return GOLD_SKULL_ANIM_LEN;
				}

				yield return 30;
			}

			// Score Tally Time Bonus
			TimeSpan runTime = TimeSpan.FromTicks(quest.Time);

			// quest.Time is in ticks. A run of 245.3 seconds gives (600 − 245.3) × 10 ≈ 3547
			// before Calc.Snap with 10.
			int timeBonus = (int)Calc.Snap((float)(600 - runTime.TotalSeconds) * 10f, 10f);
			// The bonus is added before saving, so the saved TotalScore includes it. The on-screen
			// text only catches up when it is refreshed after the time line.
			quest.ScoreBonuses += timeBonus;

			// saving stats
			QuestTowerStats towerStats = SaveData.Instance.Quest.Towers[quest.Session.MatchSettings.LevelSystem.ID.X];
			// Tower stats are picked by LevelSystem.ID.X. Hardcore runs also record whether the
			// run was flawless.
			if (quest.Session.MatchSettings.QuestHardcoreMode)
				towerStats.BeatHardcore(TFGame.PlayerAmount, quest.TotalScore, isFlawless);
			else
				towerStats.BeatNormal(TFGame.PlayerAmount, quest.TotalScore);

			// Open Saver
			var saver = new Saver(false, null);
			// The Saver is added here so it works during the time tally. The sequence later polls
			// saver.Finished before the menu appears.
			Scene.Add<Saver>(saver);

			// construct the time string
			string timeString = TrialsResults.GetTimeString(quest.Time);
			Color timeColor = Calc.HexToColor("87AFFF");
			// Without lives the gem row is skipped, so the time line moves 15 px up into that
			// space.
			float timeAddY = (quest.TotalLives == 0) ? -15 : 0;

			// TIME: [XXXXX]
			OutlineText timeText = new OutlineText(TFGame.Font, "TIME: " + timeString);
			timeText.Color = Color.Transparent;
			timeText.OutlineColor = Color.Transparent;
			timeText.Scale = Vector2.One * 1f;
			Add(timeText);
			Sounds.sfx_complete6timeTally.Play(160f, 1f);
			tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 60, true);
			Action<Tween> upTimeBonus = t =>
			{
				timeText.Position = Vector2.Lerp(new Vector2(160, 180 + timeAddY), new Vector2(160, 170 + timeAddY), t.Eased);
				timeText.Color = timeColor * t.Eased;
				timeText.OutlineColor = Color.Black * t.Eased * t.Eased;
			};
			tween.OnUpdate = upTimeBonus;
			Add(tween);
			yield return 60;

			// Final score with the time bonus
			if (timeBonus > 0)
			{
				// The refresh reveals the time bonus added earlier; it runs only when the bonus is
				// positive.
				totalScore.DrawText = quest.TotalScore.ToString();
				scoreWiggler.Start();

				// Moves the score colour 30% toward white to mark it as the final total.
				totalScore.Color = Color.Lerp(totalScore.Color, Color.White, 0.3f);
				Sounds.sfx_complete7totalScore.Play(160, 1f);
			}

			// This pause lets the final score settle before the Saver may handle errors.
			yield return 120;

			// Ask the Saver to flush
			saver.CanHandleError = true;

			// Wait for the Saver to finish
			while (!saver.Finished)
				yield return 0;

			// Pause Menu
			Scene.Add(new PauseMenu(Scene as Level, new Vector2(160, 210), PauseMenu.MenuType.QuestComplete, -1));
		}

		/// <summary>
		/// Shows the portrait and then three stat lines at position.Y + 24, +34 and +44, 30 apart.
		/// Each line slides 20 px in from the addX side and fades in. The portrait is the "win" or
		/// "lose" image for the character depending on hasCrown. A line is gold when its flag is
		/// true.
		/// </summary>
		private IEnumerator ShowPlayerStats(Vector2 position, int addX, int playerIndex, bool sounds, bool hasCrown, bool killsWin, bool deathsWin, bool comboWin)
		{
			// position for the portrait
			Color GOLD_COLOR = Calc.HexToColor("FFEE35");
			int charIndex = TFGame.Characters[playerIndex];
			Image portrait = new Image(TFGame.MenuAtlas["portraits/" + (hasCrown ? "win" : "lose") + charIndex]);
			portrait.Position = position + new Vector2(0, -4);
			portrait.CenterOrigin();
			portrait.Color = Color.Transparent;
			Add(portrait);

			Tween portraitTween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 120, true);
			portraitTween.OnUpdate = t =>
			{
				// The portrait fades only to 60% white over 120, dimmer than the stat text.
				portrait.Color = Color.White * t.Eased * 0.6f;
			};
			Add(portraitTween);

			// wait for banner come down
			yield return 30;

			// show Kills
			{
				// The first 30 wait lets the portrait start fading before the kills line appears.
				int kills = quest.EnemyKills[playerIndex];

				Vector2 killsEnd = new Vector2(position.X, position.Y + 24f);
				Vector2 killsStart = new Vector2(position.X + addX * 20f, position.Y + 24f);
				Color killsColor = killsWin ? GOLD_COLOR : Color.White;

				if (sounds)
					Sounds.sfx_statscreenKills.Play(160, 1f);
				OutlineText killsText = new OutlineText(TFGame.Font, "KILLS: " + kills, killsStart, Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
				killsText.Color = Color.Transparent;
				killsText.OutlineColor = Color.Transparent;

				Add(killsText);

				Tween killsxTxp = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
				killsxTxp.OnUpdate = t =>
				{
					killsText.Position = Vector2.Lerp(killsStart, killsEnd, t.Eased);
					killsText.Color = killsColor * t.Eased;
					killsText.OutlineColor = Color.Black * t.Eased * t.Eased;
				};
				Add(killsxTxp);
				yield return 30;
			}

			// show Deaths
			{
				int deaths = quest.Deaths[playerIndex];

				Vector2 deathsEnd = new Vector2(position.X, position.Y + 34f);
				Vector2 deathsStart = new Vector2(position.X + addX * 20f, position.Y + 34f);
				Color deathsColor = deathsWin ? GOLD_COLOR : Color.White;

				if (sounds)
					Sounds.sfx_statscreenDeaths.Play(160, 1f);
				OutlineText deathsText = new OutlineText(TFGame.Font, "DEATHS: " + deaths, deathsStart, Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
				deathsText.Color = Color.Transparent;
				deathsText.OutlineColor = Color.Transparent;

				Add(deathsText);

				Tween deathsxTxp = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
				deathsxTxp.OnUpdate = t =>
				{
					deathsText.Position = Vector2.Lerp(deathsStart, deathsEnd, t.Eased);
					deathsText.Color = deathsColor * t.Eased;
					deathsText.OutlineColor = Color.Black * t.Eased * t.Eased;
				};
				Add(deathsxTxp);
				yield return 30;
			}

			// show Combo
			{
				int comboCount = quest.BestCombos[playerIndex];

				Vector2 comboEnd = new Vector2(position.X, position.Y + 44f);
				Vector2 comboStart = new Vector2(position.X + addX * 20f, position.Y + 44f);
				Color comboColor = comboWin ? GOLD_COLOR : Color.White;

				if (sounds)
					Sounds.sfx_statscreenKills.Play(160, 1f);
				OutlineText comboText = new OutlineText(TFGame.Font, "COMBO: " + comboCount, comboStart, Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
				comboText.Color = Color.Transparent;
				comboText.OutlineColor = Color.Transparent;

				Add(comboText);

				Tween comboCountxTxp = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
				comboCountxTxp.OnUpdate = t =>
				{
					comboText.Position = Vector2.Lerp(comboStart, comboEnd, t.Eased);
					comboText.Color = comboColor * t.Eased;
					comboText.OutlineColor = Color.Black * t.Eased * t.Eased;
				};
				Add(comboCountxTxp);
				// The final 30 keeps the coroutine alive until the combo tween ends.
				yield return 30;
			}
		}
	}
}
