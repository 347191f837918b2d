/*
 * Match-end results HUD for versus. The constructor marks the winners, updates win stats and adds
 * one result panel per active player, with screen slots chosen by player count. TweenIn slides the
 * panels in and, the first time, starts Sequence. Sequence plays the stat sounds, waits for every
 * panel, saves and then handles input. The tweening flag blocks overlapping tweens and input while
 * panels move.
 */
using System.Collections.Generic;
using System;
using System.Collections;
using Monocle;

namespace TowerFall
{
	public class VersusMatchResults : HUD
	{
		public const int TWEEN_FRAMES = 30;

		private Session session;
		private VersusRoundResults roundResults;
		private List<VersusPlayerMatchResults> playerResults;

		private bool focused, finished, tweening;

		private Saver saver;

		public VersusMatchResults(Session session, VersusRoundResults roundResults)
		{
			this.session = session;
			this.roundResults = roundResults;
			Position = new Microsoft.Xna.Framework.Vector2(0f, 240f);

			Microsoft.Xna.Framework.Vector2[] offsetsLeft, offsetsRight;
			// offsetsLeft holds the off-screen start positions and offsetsRight the on-screen
			// slots spaced around x 160. Both are indexed by the count of active players so far,
			// not by slot, so with slots 0 and 2 active, slot 2 takes the second entry.
			if (TFGame.PlayerAmount == 2)
			{
				offsetsLeft = new Microsoft.Xna.Framework.Vector2[] {
					new Microsoft.Xna.Framework.Vector2(-160f, 120f),
					new Microsoft.Xna.Framework.Vector2(480f, 120f)
				};
				offsetsRight = new Microsoft.Xna.Framework.Vector2[] {
					new Microsoft.Xna.Framework.Vector2(110f, 120f),
					new Microsoft.Xna.Framework.Vector2(210f, 120f)
				};
			}
			else if (TFGame.PlayerAmount == 3)
			{
				offsetsLeft = new Microsoft.Xna.Framework.Vector2[] {
					new Microsoft.Xna.Framework.Vector2(-160f, 120f),
					new Microsoft.Xna.Framework.Vector2(160f, 360f),
					new Microsoft.Xna.Framework.Vector2(480f, 120f)
				};
				offsetsRight = new Microsoft.Xna.Framework.Vector2[] {
					new Microsoft.Xna.Framework.Vector2(80f, 120f),
					new Microsoft.Xna.Framework.Vector2(160f, 120f),
					new Microsoft.Xna.Framework.Vector2(240f, 120f)
				};
			}
			else if (TFGame.PlayerAmount == 4)
			{
				offsetsLeft = new Microsoft.Xna.Framework.Vector2[] {
					new Microsoft.Xna.Framework.Vector2(-160f, 120f),
					new Microsoft.Xna.Framework.Vector2(-80f, 120f),
					new Microsoft.Xna.Framework.Vector2(400f, 120f),
					new Microsoft.Xna.Framework.Vector2(480f, 120f)
				};
				offsetsRight = new Microsoft.Xna.Framework.Vector2[] {
					new Microsoft.Xna.Framework.Vector2(40f, 120f),
					new Microsoft.Xna.Framework.Vector2(120f, 120f),
					new Microsoft.Xna.Framework.Vector2(200f, 120f),
					new Microsoft.Xna.Framework.Vector2(280f, 120f)
				};
			}
			else
				throw new Exception("Invalid player amount for match results!");

			int winnerScoreIndex = session.GetWinner();
			for (int i = 0; i < 4; i++)
			{
				// Winners are matched by score index, so every active player who shares the
				// winning score index is marked as a winner.
				if (TFGame.Players[i] && winnerScoreIndex == session.GetScoreIndex(i))
				{
					session.MatchStats[i].Won = true;
					SaveData.Instance.Stats.Wins[TFGame.Characters[i]]++;
					SessionStats.RegisterArcherWin(i);
				}
				else
					session.MatchStats[i].Won = false;
			}

			var awardsSorted = VersusAwards.GetAwards(session.MatchSettings, session.MatchStats);
			SessionStats.RegisterArcherPlays();

			playerResults = new List<VersusPlayerMatchResults>();
			for (int i = 0; i < 4; i++)
			{
				if (TFGame.Players[i])
				{
					// Awards are indexed by player slot, while the offsets use the running panel
					// count.
					var result = new VersusPlayerMatchResults(session, this, i, offsetsLeft[playerResults.Count], offsetsRight[playerResults.Count], awardsSorted[i]);
					session.CurrentLevel.Add(result);
					playerResults.Add(result);
				}
			}

			if (session.MatchSettings.LevelSystem.Procedural)
				session.CurrentLevel.Add(new VersusSeedDisplay(session.MatchSettings.RandomSeedIcons));
		}

		public override void Added()
		{
			base.Added();
			SaveData.Instance.Stats.VersusTipMatches += 1;
		}

		private IEnumerator Sequence()
		{
			foreach (var result in playerResults)
				result.DoSequence();
			yield return TWEEN_FRAMES;

			Sounds.sfx_statscreenKills.Play(160f, 1f);
			yield return TWEEN_FRAMES;

			Sounds.sfx_statscreenDeaths.Play(160f, 1f);
			yield return TWEEN_FRAMES;

			Sounds.sfx_statscreenKills.Play(160f, 1f);
			// This local hides the finished field, which only TweenIn's alarm sets.
			bool finished;
			while (true)
			{
				finished = true;
				foreach (var result in playerResults)
				{
					if (!result.Finished)
					{
						finished = false;
						break;
					}
				}

				if (finished)
					break;
				else
					yield return null;
			}
			saver = new Saver(false, null);
			Scene.Add(saver);
			saver.CanHandleError = true;
			// The loop waits until the Saver has finished and has also left the scene.
			while (!saver.Finished || saver.Scene != null)
				yield return null;
			bool openedPopup = false;
			focused = true;

			while (true)
			{
				// The first confirm while focused shows the tip popup; every confirm after that
				// goes straight to the pause menu.
				if (MenuInput.ConfirmOrStart && !tweening)
				{
					if (focused)
					{
						if (!openedPopup)
						{
							openedPopup = true;
							// Yielding the popup lets the tip sequence play out before the game
							// pauses.
							yield return PopupSequence();
						}
						// Enter Pause Menu
						Level.Paused = true;
						Level.Add(new PauseMenu(Level, new Microsoft.Xna.Framework.Vector2(160f, 200f), PauseMenu.MenuType.VersusMatchEnd, -1));
					}
					else
						TweenIn();
				}
				else if (MenuInput.Back && focused && !tweening)
				{
					TweenOut();
					roundResults.TweenIn();
				}

				yield return null;
			}
		}

		private IEnumerator PopupSequence()
		{
			// Show a tip
			SlideData tip = GameTips.GetVersusTip();
			if (tip != null)
			{
				TipsScreen tipScreen = new TipsScreen(tip, null);
				Scene.Add(tipScreen);
				while (!tipScreen.Finished)
					yield return null;
			}
		}

		public void TweenIn()
		{
			if (!tweening)
			{
				tweening = true;
				foreach (var result in playerResults)
					result.TweenIn();
				Sounds.sfx_statscreenFlyin.Play(160f, 1f);
				// Because the 120-frame alarm sets finished, only the first TweenIn starts
				// Sequence, and that coroutine keeps running across later tweens.
				Alarm.Set(this, TWEEN_FRAMES, delegate {
					if (!finished)
						Add(new Monocle.Coroutine(Sequence()));
				});
				Alarm.Set(this, 120, delegate {
					focused = finished = true;
					tweening = false;
				});
			}
		}

		public void TweenOut()
		{
			if (!tweening)
			{
				tweening = true;
				// Focus drops at once, so the next confirm in Sequence calls TweenIn instead of
				// opening the menu.
				focused = false;
				foreach (var result in playerResults)
					result.TweenOut();
				// TweenOut unlocks after 30 frames, while TweenIn keeps input locked for 120.
				Alarm.Set(this, TWEEN_FRAMES, delegate {
					tweening = false;
				});
			}
		}
	}
}
