/*
 * Plays the results screen for a finished dark world run as one timed coroutine. It shows the
 * banner, the difficulty, the continues and deaths, any eye awards, the run time and one results
 * entity per player. Partway through it records the completion in save data and starts a Saver.
 * Once the save has finished it sets finished, which lets Update open the completion pause menu on
 * Confirm. Render draws the overlay from fadeAlpha, which the coroutine animates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class DarkWorldComplete : Entity
	{
		private Session session;
		private DarkWorldPlayerResults[] playerResults;
		/// <summary>
		/// Raised from 0 to 0.6 by the banner tween and read by Render as the opacity of a black
		/// full-screen overlay.
		/// </summary>
		private float fadeAlpha;
		/// <summary>
		/// Set only at the very end of Sequence, after the save reports it has finished; until then
		/// Confirm is ignored.
		/// </summary>
		private bool finished;

		public DarkWorldComplete(Session session) : base(3)
		{
			this.session = session;
			Add(new Coroutine(Sequence()));
		}

		public override void Update()
		{
			base.Update();
			// Each frame after the sequence completes, Confirm pauses the level and adds the dark
			// world completion pause menu at (160, 200).
			if (this.finished && MenuInput.Confirm)
			{
				((Level)this.Scene).Paused = true;
				this.Scene.Add<PauseMenu>(new PauseMenu((Level)this.Scene, new Vector2(160f, 200f), PauseMenu.MenuType.DarkWorldComplete, -1));
			}
		}

		public override void Render()
		{
			// The 320x240 overlay is drawn before base.Render, so the banner, text and images
			// added to this entity appear on top of it.
			if (this.fadeAlpha > 0f)
			{
				Draw.Rect(0f, 0f, 320f, 240f, Color.Black * this.fadeAlpha);
			}
			base.Render();
		}

		private IEnumerator Sequence()
		{
			// Sums the per-slot death counts into one total. The total is used for the saved
			// stats, the DEATHS line and the gold-eye check.
			int totalDeaths = 0;
			int[] deathCounts = this.session.DarkWorldState.Deaths;
			for (int d = 0; d < deathCounts.Length; d++)
			{
				totalDeaths += deathCounts[d];
			}
			Image arrow = new Image(TFGame.MenuAtlas["questResults/arrow"]);
			arrow.CenterOrigin();
			// The arrow starts at x 480, past the right edge of the 320-wide screen, and the
			// banner starts at y 400, below it, so neither is visible until its tween runs.
			arrow.X = 480f;
			arrow.Y = 20f;
			base.Add(arrow);
			Image complete = new Image(TFGame.MenuAtlas["questResults/complete"]);
			complete.CenterOrigin();
			complete.X = 160f;
			complete.Y = 400f;
			base.Add(complete);
			Music.Stop();
			yield return 50;
			// With several players, team 0's victory music plays. Alone, the first occupied of the
			// four slots picks the archer and alt whose music plays; if no slot is set, slot 0 is
			// used.
			if (TFGame.PlayerAmount > 1)
			{
				ArcherData.Teams[0].PlayVictoryMusic();
			}
			else
			{
				int first = 0;
				for (int i = 0; i < 4; i++)
				{
					if (TFGame.Players[i])
					{
						first = i;
						break;
					}
				}
				ArcherData.Get(TFGame.Characters[first], TFGame.AltSelect[first]).PlayVictoryMusic();
			}
			yield return 10;
			Sounds.sfx_complete1flyin.Play(160f, 1f);
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
			tween.OnUpdate = delegate(Tween t)
			{
				// The banner's first update moves it from 400 to 280, and it then eases up to y 20
				// while the overlay darkens.
				complete.Y = MathHelper.Lerp(280f, 20f, t.Eased);
				this.fadeAlpha = MathHelper.Lerp(0f, 0.6f, t.Eased);
			};
			base.Add(tween);
			yield return 60;
			Sounds.sfx_complete2arrow.Play(160f, 1f);
			tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 10, true);
			tween.OnUpdate = delegate(Tween t)
			{
				arrow.X = MathHelper.Lerp(480f, 160f, t.Eased);
			};
			base.Add(tween);
			OutlineText newContents = null;
			if (this.session.MatchSettings.DarkWorldDifficulty == DarkWorldDifficulties.Hardcore)
			{
				newContents = new OutlineText(TFGame.Font, "HARDCORE MODE");
			}
			else if (this.session.MatchSettings.DarkWorldDifficulty == DarkWorldDifficulties.Legendary)
			{
				newContents = new OutlineText(TFGame.Font, "LEGENDARY MODE");
			}
			else
			{
				newContents = new OutlineText(TFGame.Font, "NORMAL MODE");
			}
			// Uses the same three-way difficulty rule as the label text: hardcore, then legendary,
			// and anything else as normal.
			Color diffColor = ((this.session.MatchSettings.DarkWorldDifficulty == DarkWorldDifficulties.Hardcore) ? QuestDifficultySelect.HardcoreColor : ((this.session.MatchSettings.DarkWorldDifficulty == DarkWorldDifficulties.Legendary) ? QuestDifficultySelect.LegendaryColor : QuestDifficultySelect.NormalColor));
			// Starting fully transparent keeps the label hidden until the tween's first update
			// gives it colour.
			newContents.Color = Color.Transparent;
			newContents.OutlineColor = Color.Transparent;
			base.Add(newContents);
			Vector2 from = new Vector2(160f, 55f);
			Vector2 to = new Vector2(160f, 35f);
			tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 60, true);
			tween.OnUpdate = delegate(Tween t)
			{
				newContents.Position = Vector2.Lerp(from, to, t.Eased);
				newContents.Color = diffColor * t.Eased;
				// The outline follows ExpoIn of the raw percent, so it stays faint until late in
				// the tween while the fill fades in sooner.
				newContents.OutlineColor = Color.Black * Ease.ExpoIn(t.Percent);
			};
			base.Add(tween);
			yield return 5;
			((Level)this.Scene).Frozen = true;
			tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
			tween.OnUpdate = delegate(Tween t)
			{
				// The banner scale is 1 + 0.2 * UpDown(eased), a short pulse around its normal
				// size.
				complete.Scale = Vector2.One * (1f + 0.2f * Ease.UpDown(t.Eased));
			};
			base.Add(tween);
			yield return 20;
			// The tower's stats are indexed by the level system's ID.X. Complete runs before the
			// Saver is added, so the save includes this run.
			DarkWorldTowerStats stats = SaveData.Instance.DarkWorld.Towers[this.session.MatchSettings.LevelSystem.ID.X];
			stats.Complete(this.session.MatchSettings.DarkWorldDifficulty, TFGame.PlayerAmount, this.session.DarkWorldState.Time, this.session.DarkWorldState.Continues, totalDeaths, this.session.MatchSettings.Variants.GetCoOpCurses());
			Saver save = new Saver(false, null);
			this.Scene.Add<Saver>(save);
			yield return 30;
			Vector2 at = new Vector2(160f, 58f);
			Vector2 side = new Vector2(-25f, 0f);
			Vector2 add = new Vector2(0f, 10f);
			// Zero continues gets the legendary colour and any other count gets the red colour;
			// the deaths line uses the same rule with totalDeaths.
			Color continuesColor = ((this.session.DarkWorldState.Continues == 0) ? QuestDifficultySelect.LegendaryColor : Calc.HexToColor("FF321C"));
			OutlineText continuesText = new OutlineText(TFGame.Font, "CONTINUES: " + this.session.DarkWorldState.Continues.ToString(), at, Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
			OutlineText shownContinues = continuesText;
			Color transparent;
			continuesText.OutlineColor = (transparent = Color.Transparent);
			shownContinues.Color = transparent;
			base.Add(continuesText);
			Sounds.sfx_statscreenKills.Play(160f, 1f);
			tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
			tween.OnUpdate = delegate(Tween t)
			{
				// Continues slides in from 25 units left to (160, 58). Deaths uses at + add -
				// side, so it slides from (185, 68) to (160, 68), coming from the right.
				continuesText.Position = Vector2.Lerp(at + side, at, t.Eased);
				continuesText.Color = continuesColor * t.Eased;
				continuesText.OutlineColor = Color.Black * Ease.ExpoIn(t.Percent);
			};
			base.Add(tween);
			yield return 30;
			Color deathsColor = ((totalDeaths == 0) ? QuestDifficultySelect.LegendaryColor : Calc.HexToColor("FF321C"));
			OutlineText deathsText = new OutlineText(TFGame.Font, "DEATHS: " + totalDeaths.ToString(), at, Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
			OutlineText shownDeaths = deathsText;
			deathsText.OutlineColor = (transparent = Color.Transparent);
			shownDeaths.Color = transparent;
			base.Add(deathsText);
			Sounds.sfx_statscreenDeaths.Play(160f, 1f);
			tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
			tween.OnUpdate = delegate(Tween t)
			{
				deathsText.Position = Vector2.Lerp(at + add - side, at + add, t.Eased);
				deathsText.Color = deathsColor * t.Eased;
				deathsText.OutlineColor = Color.Black * Ease.ExpoIn(t.Percent);
			};
			base.Add(tween);
			yield return 30;
			// The eye award needs both legendary difficulty and zero continues. The gold eye
			// inside it also needs zero deaths. The eye sits halfway between the two stat lines,
			// at y 63.
			if (this.session.DarkWorldState.Continues == 0 && this.session.MatchSettings.DarkWorldDifficulty == DarkWorldDifficulties.Legendary)
			{
				yield return 20;
				Sounds.sfx_darkWorldNoContinues.Play(160f, 1f);
				OutlineImage eye = new OutlineImage(TFGame.MenuAtlas["questResults/bigEye"]);
				eye.CenterOrigin();
				eye.Color = Color.Transparent;
				eye.Position = at + add * 0.5f;
				base.Add(eye);
				tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 60, true);
				tween.OnUpdate = delegate(Tween t)
				{
					eye.Color = Color.White * t.Eased;
					eye.OutlineColor = Color.Black * Ease.ExpoIn(t.Percent);
					eye.Scale = Vector2.One * MathHelper.Lerp(2f, 1f, t.Eased);
				};
				base.Add(tween);
				yield return 60;
				if (totalDeaths == 0)
				{
					yield return 90;
					Sounds.sfx_darkWorldNoDeaths.Play(160f, 1f);
					Vector2 move = new Vector2(12f, 0f);
					OutlineImage gold = new OutlineImage(TFGame.MenuAtlas["questResults/bigGoldEye"]);
					gold.CenterOrigin();
					gold.Color = Color.Transparent;
					gold.OutlineColor = Color.Transparent;
					gold.Position = at + add * 0.5f;
					base.Add(gold);
					tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 60, true);
					tween.OnUpdate = delegate(Tween t)
					{
						// Both images move linearly by percent, 12 units apart each way. The eye
						// ends at x 148 and the gold eye at x 172.
						eye.Position = Vector2.Lerp(at + add * 0.5f, at + add * 0.5f - move, t.Percent);
						gold.Position = Vector2.Lerp(at + add * 0.5f, at + add * 0.5f + move, t.Percent);
						gold.Color = Color.White * t.Eased;
						gold.OutlineColor = Color.Black * Ease.ExpoIn(t.Percent);
						gold.Scale = Vector2.One * MathHelper.Lerp(2f, 1f, t.Eased);
					};
					base.Add(tween);
					yield return 60;
				}
				yield return 60;
			}
			yield return 30;
			Sounds.sfx_complete7totalScore.Play(160f, 1f);
			Vector2 timeAt = new Vector2(160f, 90f);
			Color timeColor = Calc.HexToColor("E57F57");
			long time = session.DarkWorldState.Time;
			OutlineText title = new OutlineText(TFGame.Font, "TIME", timeAt, Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
			title.Color = timeColor;
			base.Add(title);
			// The time string sits 10 below its title. The wiggler scales the title around 1 and
			// the time around 2, so the time is drawn at twice size.
			OutlineText timeText = new OutlineText(TFGame.Font, TrialsResults.GetTimeString(time), timeAt + new Vector2(0f, 10f), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
			timeText.Color = timeColor;
			base.Add(timeText);
			Wiggler wiggle = Wiggler.Create(30, 4f, null, delegate(float v)
			{
				title.Scale = Vector2.One * (1f + 0.2f * v);
				timeText.Scale = Vector2.One * (2f + 0.2f * v);
			}, false, false);
			wiggle.Start();
			base.Add(wiggle);
			yield return 40;
			Vector2[] positions;
			Vector2[] statsPositions;
			// Fixed layouts cover one to four players. The entry positions at y 360 lie below the
			// screen, and the stats positions sit at y 220. Any other player amount, including 0,
			// throws.
			if (TFGame.PlayerAmount == 1)
			{
				positions = new Vector2[]
				{
					new Vector2(160f, 360f)
				};
				statsPositions = new Vector2[]
				{
					new Vector2(160f, 220f)
				};
			}
			else if (TFGame.PlayerAmount == 2)
			{
				positions = new Vector2[]
				{
					new Vector2(80f, 360f),
					new Vector2(240f, 360f)
				};
				statsPositions = new Vector2[]
				{
					new Vector2(110f, 220f),
					new Vector2(210f, 220f)
				};
			}
			else if (TFGame.PlayerAmount == 3)
			{
				positions = new Vector2[]
				{
					new Vector2(50f, 360f),
					new Vector2(160f, 360f),
					new Vector2(270f, 360f)
				};
				statsPositions = new Vector2[]
				{
					new Vector2(80f, 220f),
					new Vector2(160f, 220f),
					new Vector2(240f, 220f)
				};
			}
			else
			{
				if (TFGame.PlayerAmount != 4)
				{
					throw new Exception("Invalid player amount for match results!");
				}
				positions = new Vector2[]
				{
					new Vector2(10f, 360f),
					new Vector2(110f, 360f),
					new Vector2(210f, 360f),
					new Vector2(310f, 360f)
				};
				statsPositions = new Vector2[]
				{
					new Vector2(40f, 220f),
					new Vector2(120f, 220f),
					new Vector2(200f, 220f),
					new Vector2(280f, 220f)
				};
			}
			// Maps each result slot to a player index by taking occupied slots in order until
			// PlayerAmount are found. For example, slots 1 and 3 occupied with PlayerAmount 2 give
			// {1, 3}. If fewer slots are occupied, the remaining entries stay 0.
			int[] statsPlayers = new int[TFGame.PlayerAmount];
			int count = 0;
			for (int i = 0; i < 4; i++)
			{
				if (count >= statsPlayers.Length)
				{
					break;
				}
				if (TFGame.Players[i])
				{
					statsPlayers[count] = i;
					count++;
				}
			}
			Sounds.sfx_statscreenFlyin.Play(160f, 1f);
			this.playerResults = new DarkWorldPlayerResults[TFGame.PlayerAmount];
			for (int j = 0; j < this.playerResults.Length; j++)
			{
				DarkWorldPlayerResults result = new DarkWorldPlayerResults(this.session.DarkWorldState, statsPlayers[j], positions[j], statsPositions[j]);
				this.Scene.Add<DarkWorldPlayerResults>(result);
				this.playerResults[j] = result;
			}
			// Only multiplayer gets win or loss states. best starts at 0 and takes the highest
			// TotalScore. Every result at or above it wins, so ties all win: scores 5, 5, 3 give
			// two InitWon calls and one InitLost.
			if (TFGame.PlayerAmount > 1)
			{
				int best = 0;
				DarkWorldPlayerResults[] results = this.playerResults;
				for (int k = 0; k < results.Length; k++)
				{
					DarkWorldPlayerResults scored = results[k];
					best = Math.Max(best, scored.TotalScore);
				}
				results = this.playerResults;
				for (int k = 0; k < results.Length; k++)
				{
					DarkWorldPlayerResults ranked = results[k];
					if (ranked.TotalScore >= best)
					{
						ranked.InitWon();
					}
					else
					{
						ranked.InitLost();
					}
				}
			}
			yield return 30;
			Sounds.sfx_statscreenKills.Play(160f, 1f);
			yield return 30;
			Sounds.sfx_statscreenDeaths.Play(160f, 1f);
			yield return 30;
			Sounds.sfx_statscreenKills.Play(160f, 1f);
			// The extra cue with several players matches the extra pause in the stats animation.
			if (TFGame.PlayerAmount > 1)
			{
				yield return 30;
				Sounds.sfx_statscreenDeaths.Play(160f, 1f);
			}
			yield return 60;
			// Error handling on the Saver is enabled only now. The loop then waits one step at a
			// time until the save reports Finished, and only then is finished set.
			save.CanHandleError = true;
			while (!save.Finished)
			{
				yield return 0;
			}
			this.finished = true;
			yield break;
		}
	}
}
