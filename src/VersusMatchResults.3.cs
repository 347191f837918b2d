/*
 * Runs the end-of-match results screen for versus play. The constructor marks each player's Won
 * flag, adds to saved win counts, computes awards and creates one result panel per active player,
 * placed by how many players there are. Update waits until the screen is focused and every panel
 * has finished, then adds a Saver once; after saving, Back returns to the round results and
 * Confirm runs a chain of an optional tip screen, then an optional buy screen, then the match-end
 * pause menu. TweenIn brings the panels in, starts the sound sequence after TWEEN_FRAMES and
 * enables input after 120 frames.
 */
using System;
using System.Collections.Generic;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
    public class VersusMatchResults : HUD
    {
        public const int TWEEN_FRAMES = 30;

        private Session session;
        private VersusRoundResults roundResults;
        private List<VersusPlayerMatchResults> playerResults;
        private bool focused;
        private bool finished;

        private bool tipShown;
        private bool nagShown;

        private Saver saver;

        public VersusMatchResults(Session session, VersusRoundResults roundResults)
        {
            this.session = session;
            this.roundResults = roundResults;
            this.Position = new Vector2(0f, 240f);

            Vector2[] locations;
            Vector2[] offsets;
            // Locations and offsets are indexed by a player's order among active players, not by
            // slot; only 2 to 4 players are supported, anything else throws.
            if (TFGame.PlayerAmount == 2)
            {
                locations = new Vector2[] {
                    new Vector2(-160, 120),
                    new Vector2(480, 120),
                };
                offsets = new Vector2[] {
                    new Vector2(110, 120),
                    new Vector2(210, 120)
                };
            }
            else if (TFGame.PlayerAmount == 3)
            {
                locations = new Vector2[] {
                    new Vector2(-160, 120),
                    new Vector2(160, 360),
                    new Vector2(480, 120),
                };
                offsets = new Vector2[] {
                    new Vector2(80, 120),
                    new Vector2(160, 120),
                    new Vector2(240, 120)
                };
            }
            else if (TFGame.PlayerAmount == 4)
            {
                locations = new Vector2[] {
                    new Vector2(-160, 120),
                    new Vector2(-80, 120),
                    new Vector2(400, 120),
                    new Vector2(480, 120),
                };
                offsets = new Vector2[] {
                    new Vector2(40, 120),
                    new Vector2(120, 120),
                    new Vector2(200, 120),
                    new Vector2(280, 120),
                };
            }
            else
            {
                throw new Exception("Invalid player amount for match results!");
            }
            int winner = session.GetWinner();
            // Every active player whose score index matches the winner is marked, so several
            // players can win when they share a score index; inactive slots are set to false.
            for (int i = 0; i < 4; i++)
            {
                if (TFGame.Players[i] && winner == session.GetScoreIndex(i))
                {
                    session.MatchStats[i].Won = true;
                    // Counted when the screen is constructed, once per winning character.
                    SaveData.Instance.Stats.Wins[TFGame.Characters[i]]++;
                }
                else
                    session.MatchStats[i].Won = false;
            }
            List<AwardInfo>[] awards = VersusAwards.GetAwards(session.MatchSettings, session.MatchStats);
            playerResults = new List<VersusPlayerMatchResults>();
            for (int i = 0; i < 4; i++)
            {
                if (TFGame.Players[i])
                {
                    // playerResults.Count before the Add is the player's order: with slots 0 and 2
                    // active, slot 2 uses locations[1] and offsets[1].
                    VersusPlayerMatchResults matchResults = new VersusPlayerMatchResults(session, this, i, locations[playerResults.Count], offsets[playerResults.Count], awards[i]);
                    session.CurrentLevel.Add(matchResults);
                    playerResults.Add(matchResults);
                }
            }
        }

        public override void Added()
        {
            base.Added();
            // Counted each time this HUD is added to a scene.
            SaveData.Instance.Stats.VersusTipMatches += 1;
        }

        public override void Update()
        {
            base.Update();
            if (focused)
            {
                if (!finished)
                {
                    // Returns early, so neither saving nor input handling happens until every
                    // panel has finished.
                    foreach (VersusPlayerMatchResults results in playerResults)
                    {
                        if (!results.Finished)
                        {
                            return;
                        }
                    }
                    // Setting finished first means the Saver is created only once and stops a
                    // later TweenIn from restarting Sequence.
                    finished = true;
                    saver = new Saver(false, null);
                    Scene.Add(saver);
                    saver.CanHandleError = true;
                }
                // All input is ignored until the save completes; Back is checked before Confirm.
                if (!saver.Finished)
                    return;
                if (MenuInput.Back)
                {
                    TweenOut();
                    roundResults.TweenIn();
                }
                else if (MenuInput.ConfirmOrStart)
                    OnConfirm();
            }
        }

        private void OnConfirm()
        {
            // Once a tip has been shown, a later Confirm skips straight to the next step instead
            // of showing another tip.
            if (tipShown)
            {
                OnTipComplete();
                return;
            }
            SlideData versusTip = GameTips.GetVersusTip();
            if (versusTip != null)
            {
                tipShown = true;
                // Focus stays off during the tip and buy screens and comes back only in
                // OnBuyComplete.
                focused = false;
                Scene.Add(new TipsScreen(versusTip, OnTipComplete));
            }
            else
            {
                OnTipComplete();
            }
        }

        private void OnTipComplete()
        {
            if (!OuyaPurchaseData.HasBoughtGame && !nagShown)
            {
                nagShown = true;
                focused = false;
                // Both callbacks lead to OnBuyComplete, and nagShown keeps the buy screen from
                // appearing a second time.
                this.Scene.Add(new BuyScreen(true, 0, BuyScreen.BuyModes.MatchEnd, new Action(this.OnBuyComplete), new Action(this.OnBuyComplete), 3));
            }
            else
            {
                OnBuyComplete();
            }
        }

        private void OnBuyComplete()
        {
            this.focused = true;
            // Pauses the level and hands control to the pause menu for the match-end choices.
            this.Level.Paused = true;
            this.Level.Add(new PauseMenu(this.Level, new Vector2(160f, 200f), PauseMenu.MenuType.VersusMatchEnd, -1));
        }

        public void TweenIn()
        {
            foreach (VersusPlayerMatchResults results in playerResults)
            {
                results.TweenIn();
            }

            Sounds.sfx_statscreenFlyin.Play(160);
            // After TWEEN_FRAMES the sound sequence starts, but only on the first entry; coming
            // back after Back does not replay it.
            Alarm.Set(this, TWEEN_FRAMES, delegate()
            {
                if (!finished)
                    Add(new Coroutine(Sequence()));
            }, Alarm.AlarmMode.Oneshot);
            // Input is accepted only 120 frames after the tween starts, well after the 30-frame
            // fly-in.
            Alarm.Set(this, 120, delegate() { focused = true; }, Alarm.AlarmMode.Oneshot);
        }

        public void TweenOut()
        {
            // Focus is dropped first so Update stops reading input while the panels leave.
            focused = false;
            foreach (VersusPlayerMatchResults results in playerResults)
            {
                results.TweenOut();
            }
        }

        private System.Collections.IEnumerator Sequence()
        {
            foreach (VersusPlayerMatchResults results in playerResults)
            {
                // Every panel starts its own sequence at the same moment; the yields below only
                // space out the three sounds.
                results.DoSequence();
            }

            yield return TWEEN_FRAMES;
            Sounds.sfx_statscreenKills.Play(160);

            yield return TWEEN_FRAMES;
            Sounds.sfx_statscreenDeaths.Play(160);

            yield return TWEEN_FRAMES;
            Sounds.sfx_statscreenKills.Play(160);
        }
    }
}
