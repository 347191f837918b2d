/*
 * Runs the versus treasure draft as a HUD overlay: players take turns picking one of several
 * opened chests, and each pick is collected by that player. Added works out a pick order of player
 * indices from team or score standings. It then builds one PlayerPointer per entry and one
 * TreasureOption per pickup returned by the session's treasure spawner, and starts the Sequence
 * coroutine. Sequence animates the title, backdrop, chests and pointers, opens every chest, runs
 * each pointer's left/right/confirm choice in order, then clears the screen and removes itself.
 * Finished is what outside code can poll to know the draft is done.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
    public class VersusTreasureDraft : HUD
    {
        /// <summary>
        /// One player's on-screen marker. It holds the player index, a crown flag, its animated
        /// position and the Pickup it ends up choosing.
        /// </summary>
        private class PlayerPointer
        {
            public int PlayerIndex;
            public Vector2 Position;
            public string Name;
            /// <summary>
            /// Ranges from 0 to 1. It scales the vertical bob and enables colour flashing, and
            /// Sequence raises it while this player is choosing and lowers it afterwards.
            /// </summary>
            public float BobMult;
            public int Character;
            public bool Crown;
            /// <summary>
            /// Set when the player confirms a chest, and read by Sequence's later tweens and by the
            /// collect step.
            /// </summary>
            public Pickup Selection;

            public PlayerPointer(int playerIndex, bool crown)
            {
                PlayerIndex = playerIndex;
                // Starts off-screen until Sequence tweens it into the queue.
                Position = new Vector2(-50f, -50f);
                Name = "P" + (playerIndex + 1);
                BobMult = 0f;
                Character = TFGame.Characters[playerIndex];
                Crown = crown;
            }

            public void Render(bool flashing, float yBob)
            {
                // The alternate colour shows only while flashing is on and BobMult is positive, so
                // only the pointer currently choosing blinks.
                Color color = (flashing && BobMult > 0f) ? ArcherData.Archers[Character].ColorB : ArcherData.Archers[Character].ColorA;
                // The label sits 26 units above Position, plus the sine bob scaled by BobMult, so
                // pointers waiting in the queue stay still.
                Vector2 textPosition = Position + new Vector2(0f, -26f + yBob * BobMult);
                Vector2 textSize = TFGame.Font.MeasureString(Name) * 2f;
                // The crown is drawn 12 units above the label, and the indicator arrow 8 units
                // below it.
                if (Crown)
                    Draw.OutlineTextureCentered(TFGame.Atlas["versus/crown"], textPosition + new Vector2(0f, -12f), Color.White);
                Draw.OutlineTextCentered(TFGame.Font, Name, textPosition + new Vector2(1f, 0f), color, 2f);
                Draw.OutlineTextureCentered(TFGame.Atlas["versus/playerIndicator"], textPosition + new Vector2(0f, 8f), color);
            }
        }

        /// <summary>
        /// One chest in the draft: its pickup type, the HUD Pickup spawned when it opens, and the
        /// squash, stretch and light animation of the chest sprite.
        /// </summary>
        private class TreasureOption : CompositeComponent
        {
            public Vector2 Position;
            public Pickups Treasure;
            public Pickup PickupInstance;
            private Sprite<int> sprite;
            private Sprite<int> light;
            private bool opening;

            public TreasureOption(VersusTreasureDraft draft, Pickups pickup) : base(true, true)
            {
                Treasure = pickup;
                Position = new Vector2(-50f, -50f);
                // Animation 0 is the single closed frame. Animation 1 plays frames 1 to 3 once
                // when the chest opens.
                sprite = new Sprite<int>(TFGame.Atlas["treasureChest"], 10, 10, 0);
                sprite.Add(0, 0);
                sprite.Add(1, 0.2f, false, new int[]
                {
                    1, 
                    2, 
                    3
                });
                sprite.Play(0, false);
                sprite.Position = Vector2.UnitY * 5f;
                sprite.Origin = new Vector2(5f, 10f);
                Add(sprite);
                // The light overlay loops frames 0 to 3, but stays inactive and hidden until Open
                // turns it on.
                light = new Sprite<int>(TFGame.Atlas["chestLight"], 10, 10, 0);
                light.Add(0, 0.04f, new int[]
                {
                    0,
                    1, 
                    2, 
                    3
                });
                light.Play(0, false);
                light.Active = (light.Visible = false);
                light.Position = Vector2.UnitY * 5f;
                light.Origin = new Vector2(5f, 11f);
                Add(light);
            }

            /// <summary>
            /// The point 35 units above the chest where a choosing pointer rests.
            /// </summary>
            public Vector2 SelectPosition
            {
                get
                {
                    return Position + new Vector2(0f, -35f);
                }
            }

            public override void Update()
            {
                base.Update();
                // Outside an opening, the scale eases back to 1 by 0.01 per TimeMult. For example,
                // after Land the X scale of 1.25 needs 25 steps at TimeMult 1 to settle.
                if (!opening)
                {
                    sprite.Scale.X = Calc.Approach(sprite.Scale.X, 1f, 0.01f * Engine.TimeMult);
                    sprite.Scale.Y = Calc.Approach(sprite.Scale.Y, 1f, 0.01f * Engine.TimeMult);
                }
            }

            public override void Render()
            {
                // The sprite is placed from Position on every render, so tweens only need to write
                // Position.
                sprite.Position = Position;
                sprite.DrawOutline(1);
                if (light.Visible)
                {
                    light.Scale = sprite.Scale;
                    light.X = sprite.X;
                    // The light is held at the top edge of the scaled chest: 5 units times the Y
                    // scale above the sprite, rounded up to a whole pixel.
                    light.Y = (float)((int)Math.Ceiling((double)(sprite.Y - 5f * sprite.Scale.Y)));
                }
                base.Render();
            }

            /// <summary>
            /// Squashes the chest as it lands. Update then relaxes the scale back to 1.
            /// </summary>
            public void Land()
            {
                sprite.Scale.X = 1.25f;
                sprite.Scale.Y = 0.75f;
            }

            /// <summary>
            /// Starts the opening animation and spawns the chest's pickup. The opening flag pauses
            /// Update's scale easing until the 40-step tween has finished.
            /// </summary>
            public void Open(List<Pickup> putInList)
            {
                opening = true;
                sprite.Play(1, false);
                light.Active = (light.Visible = true);
                sprite.Scale.X = 0.8f;
                sprite.Scale.Y = 1.2f;
                Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 40, true);
                tween.OnUpdate = delegate(Tween t)
                {
                    light.Color = Color.Lerp(Color.White, Color.Transparent, t.Eased);
                    // The stretch returns to 1 along BackIn of the raw percent, while the light
                    // fades along the tween's own CubeIn curve.
                    float value = Ease.BackIn(t.Percent);
                    sprite.Scale.X = MathHelper.Lerp(0.8f, 1f, value);
                    sprite.Scale.Y = MathHelper.Lerp(1.2f, 1f, value);
                };
                tween.OnComplete = delegate(Tween t)
                {
                    light.Visible = (light.Active = false);
                    opening = false;
                };
                Add(tween);
                // The pickup appears at the chest and rises 30 units above it. Recording it both
                // here and in putInList lets Sequence move it when the chest is chosen and remove
                // it from the scene at the end.
                Scene.Add<Pickup>((PickupInstance = Pickup.CreatePickupHUD(Position, Position + new Vector2(0f, -30f), Treasure)));
                putInList.Add(PickupInstance);
            }
        }

        /// <summary>
        /// True once the draft no longer needs the screen. It is set early in Added when there are
        /// no treasures, and otherwise after the last choice, before the exit animation.
        /// </summary>
        public bool Finished { get; private set; }

        public VersusTreasureDraft(Session session)
        {
            // This negative depth is what puts the overlay in front of the level.
            Depth = -10100;
        }

        public override void Added()
        {
            base.Added();
            // The shuffles and random choices up to PopRandom run on the pushed generator.
            // PopRandom therefore has to run before the early return below.
            Calc.PushRandom();
            Session session = Level.Session;
            List<int> order = new List<int>();
            if (session.MatchSettings.TeamMode)
            {
                // Even teams: a random member of the losing team picks first, the winners pick
                // next, and the other loser picks last. If the winners lead by 3 or more, every
                // loser picks before the winners instead.
                if (session.MatchSettings.Teams.HasEvenTeams)
                {
                    List<int> bluePlayers = session.MatchSettings.Teams.GetPlayersOfAllegiance(Allegiance.Blue);
                    List<int> redPlayers = session.MatchSettings.Teams.GetPlayersOfAllegiance(Allegiance.Red);
                    int winner = session.GetWinner();
                    // With no winner, a random team is treated as the winner. A value of 0 selects
                    // Blue.
                    if (winner == -1)
                    {
                        winner = Calc.Choose<int>(Calc.Random, new int[]
                        {
                            0,
                            1
                        });
                    }
                    List<int> winners;
                    List<int> losers;
                    if (winner == 0)
                    {
                        winners = bluePlayers;
                        losers = redPlayers;
                    }
                    else
                    {
                        winners = redPlayers;
                        losers = bluePlayers;
                    }
                    Calc.Shuffle<int>(winners);
                    Calc.Shuffle<int>(losers);
                    // The lead is read for one winner, so it stands for the whole team. For
                    // example, with Red winning by 2, the order is loser0, then both shuffled Red
                    // players, then loser1.
                    if (session.GetScoreLead(winners[0]) >= 3)
                    {
                        order.AddRange(losers);
                        order.AddRange(winners);
                    }
                    else
                    {
                        order.Add(losers[0]);
                        order.AddRange(winners);
                        // This indexes a second loser directly, so this branch relies on the
                        // losing team having at least two players.
                        order.Add(losers[1]);
                    }
                }
                else
                {
                    List<int> blue = session.MatchSettings.Teams.GetPlayersOfAllegiance(Allegiance.Blue);
                    List<int> red = session.MatchSettings.Teams.GetPlayersOfAllegiance(Allegiance.Red);
                    List<int> smaller;
                    List<int> larger;
                    // The smaller team's order is not shuffled; only the larger team's is.
                    if (blue.Count < red.Count)
                    {
                        smaller = blue;
                        larger = red;
                    }
                    else
                    {
                        smaller = red;
                        larger = blue;
                    }
                    Calc.Shuffle<int>(larger);
                    // If the smaller team is not ahead, it picks first. Otherwise as many
                    // larger-team players as its lead pick first, up to the whole team. For
                    // example, a lead of 2 against a larger team [a, b, c] gives a, b, the smaller
                    // team, then c.
                    int scoreLead = session.GetScoreLead(smaller[0]);
                    if (scoreLead <= 0)
                    {
                        order.AddRange(smaller);
                        order.AddRange(larger);
                    }
                    else
                    {
                        int index = 0;
                        while (index < scoreLead && index < larger.Count)
                        {
                            order.Add(larger[index]);
                            index++;
                        }
                        order.AddRange(smaller);
                        while (index < larger.Count)
                        {
                            order.Add(larger[index]);
                            index++;
                        }
                    }
                }
            }
            else
            {
                // Free-for-all: players are added in order of rising score, so the lowest score
                // picks first. Each pass finds the lowest score above lastScore among active
                // players and adds all players tied on it in shuffled order. For example, scores
                // 2, 5, 2, 0 give player 3, then players 0 and 2 in random order, then player 1.
                int lastScore = -1;
                int nextScore = int.MaxValue;
                List<int> tied = new List<int>();
                // The loop stops once every active player has been placed, which relies on
                // PlayerAmount matching the number of set entries in TFGame.Players.
                while (order.Count < TFGame.PlayerAmount)
                {
                    for (int i = 0; i < session.Scores.Length; i++)
                    {
                        if (TFGame.Players[i] && session.Scores[i] > lastScore)
                        {
                            if (session.Scores[i] < nextScore)
                            {
                                nextScore = session.Scores[i];
                                tied.Clear();
                                tied.Add(i);
                            }
                            else if (session.Scores[i] == nextScore)
                            {
                                tied.Add(i);
                            }
                        }
                    }
                    Calc.Shuffle<int>(tied);
                    foreach (int player in tied)
                    {
                        order.Add(player);
                    }
                    tied.Clear();
                    lastScore = nextScore;
                    nextScore = 2147483647;
                }
                // In overtime, only players on the highest score take part. Decrementing j after
                // RemoveAt keeps the element that shifts into the freed slot from being skipped.
                if (Level.Session.IsInOvertime)
                {
                    int highestScore = Level.Session.GetHighestScore();
                    for (int j = 0; j < order.Count; j++)
                    {
                        if (session.Scores[order[j]] < highestScore)
                        {
                            order.RemoveAt(j);
                            j--;
                        }
                    }
                }
            }
            pointers = new PlayerPointer[order.Count];
            for (int k = 0; k < pointers.Length; k++)
            {
                int playerIndex = order[k];
                // A player gets the crown when IsWinningNotAllTied holds for them.
                pointers[k] = new PlayerPointer(playerIndex, session.IsWinningNotAllTied(playerIndex));
            }
            // Shared bob source for every pointer. Render scales it by 3 and each pointer scales
            // it again by its own BobMult.
            Add(pointersSine = new SineWave(40));
            int count = order.Count;
            bool customTower = session.MatchSettings.LevelSystem.CustomTower;
            List<Pickups> exclusions = new List<Pickups>(session.MatchSettings.Variants.GetItemExclusions(customTower));
            exclusions.Add(Pickups.DarkOrb);
            exclusions.Add(Pickups.LavaOrb);
            exclusions.Add(Pickups.SpaceOrb);
            exclusions.Add(Pickups.TimeOrb);
            exclusions.Add(Pickups.ChaosOrb);
            exclusions.Add(Pickups.Bomb);
            // One chest is requested per participant. If the spawner returns fewer, later pointers
            // choose from what remains.
            List<Pickups> pickupsForTreasureDraft = session.TreasureSpawner.GetPickupsForTreasureDraft(count);
            treasures = new List<TreasureOption>();
            using (List<Pickups>.Enumerator enumerator = pickupsForTreasureDraft.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    Pickups pickup = enumerator.Current;
                    TreasureOption treasureOption = new TreasureOption(this, pickup);
                    treasures.Add(treasureOption);
                    Add(treasureOption);
                }
            }
            // A separate copy, so that OpenChest can shuffle it and drain it without disturbing
            // the on-screen order of treasures.
            closedTreasures = new List<TreasureOption>(treasures);
            createdPickups = new List<Pickup>();
            Calc.PopRandom();
            // With nothing to draft, the overlay is finished at once and no sequence runs.
            if (treasures.Count == 0)
            {
                Finished = true;
                return;
            }
            Add(new Coroutine(Sequence(session), true));
        }


        public override void Update()
        {
            base.Update();
            // Flips the pointer flash state on the scene's 4-step interval. Only a pointer whose
            // BobMult is positive shows it.
            if (Scene.OnInterval(4))
            {
                pointersFlashing = !pointersFlashing;
            }
        }

        public override void Render()
        {
            // The two black panels slide in from the left and right edges by bgPercent. At 1 they
            // meet at x 160, covering -10 to 330 between y 40 and 210.
            Draw.Rect(-10f, 40f, 170f * bgPercent, 170f, Color.Black * 0.8f);
            Draw.Rect(330f - 170f * bgPercent, 40f, 170f, 170f, Color.Black * 0.8f);
            base.Render();
            // Pointers are drawn after base.Render, so they sit on top of the chests, pickups and
            // title.
            PlayerPointer[] array = pointers;
            for (int i = 0; i < array.Length; i++)
            {
                PlayerPointer playerPointer = array[i];
                playerPointer.Render(pointersFlashing, pointersSine.Value * 3f);
            }
        }

        private IEnumerator Sequence(Session session)
        {
            // The yielded numbers are pauses between the stages of the draft.
            yield return 10;
            OutlineText title = new OutlineText(TFGame.Font, "TREASURE DRAFT");
            title.Scale = Vector2.One * 2f;
            title.Position = new Vector2(160f, -50f);
            Add(title);
            Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
            tween.OnUpdate = delegate(Tween t)
            {
                // The title drops from above the screen to y 60 while the same eased value fades
                // the panels in.
                title.Position = Vector2.Lerp(new Vector2(160f, -50f), new Vector2(160f, 60f), t.Eased);
                bgPercent = t.Eased;
            };
            Add(tween);
            Sounds.sfx_treasureDraft.Play(160f);
            yield return 10;
            // The chests are centred on x 160, 30 units apart. For example, 3 chests span 60,
            // which puts them at x 130, 160 and 190, all at y 150.
            float width = 30f * (float)(treasures.Count - 1);
            for (int i = 0; i < treasures.Count; i++)
            {
                // A per-iteration copy, so that each tween closure moves its own chest rather than
                // the final loop value.
                int dropAt = i;
                Vector2 dropEnd = new Vector2(160f - width / 2f + (float)dropAt * 30f, 150f);
                Vector2 dropStart = dropEnd - Vector2.UnitY * 200f;
                tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 20, true);
                tween.OnUpdate = delegate(Tween t)
                {
                    treasures[dropAt].Position = Vector2.Lerp(dropStart, dropEnd, t.Eased);
                };
                tween.OnComplete = delegate(Tween t)
                {
                    treasures[dropAt].Land();
                    // All the drops start together, so only the first chest's landing plays the
                    // sound.
                    if (dropAt == 0)
                    {
                        Sounds.sfx_chestDropSmall.Play(160f);
                    }
                };
                Add(tween);
            }
            yield return 10;
            for (int j = 0; j < pointers.Length; j++)
            {
                int enterAt = j;
                // Pointers slide in from the left into a queue at y 205. The first in the order
                // stops at x 110 and each later one 26 units further left, with the starts
                // staggered by 2.
                Vector2 enterStart = new Vector2(-50f - (float)enterAt * 26f, 205f);
                Vector2 enterEnd = new Vector2(110f - (float)enterAt * 26f, 205f);
                tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
                tween.OnUpdate = delegate(Tween t)
                {
                    pointers[enterAt].Position = Vector2.Lerp(enterStart, enterEnd, t.Eased);
                };
                Add(tween);
                yield return 2;
            }
            yield return 5;
            Sounds.sfx_unlockChest.Play(160f);
            // Opens every chest in a single update. Because OpenChest shuffles first,
            // createdPickups fills in random order.
            while (closedTreasures.Count > 0)
            {
                OpenChest();
            }
            yield return 20;
            for (int k = 0; k < pointers.Length; k++)
            {
                // choice indexes the current treasures list, which shrinks after each pick, and it
                // starts on the leftmost chest.
                int choice = 0;
                TFGame.PlayerInputs[pointers[k].PlayerIndex].Rumble(1f, 20);
                int at = k;
                Vector2 start = pointers[at].Position;
                Vector2 end = treasures[0].SelectPosition;
                Tween toChoice = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
                toChoice.OnUpdate = delegate(Tween t)
                {
                    pointers[at].Position = Vector2.Lerp(start, end, t.Eased);
                    pointers[at].BobMult = t.Eased;
                };
                Add(toChoice);
                // The pointers still waiting each step 26 units right, moving up the queue.
                for (int i = k + 1; i < pointers.Length; i++)
                {
                    int waitAt = i;
                    Vector2 waitStart = pointers[waitAt].Position;
                    Vector2 waitEnd = waitStart + Vector2.UnitX * 26f;
                    tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
                    tween.OnUpdate = delegate(Tween t)
                    {
                        pointers[waitAt].Position = Vector2.Lerp(waitStart, waitEnd, t.Eased);
                    };
                    Add(tween);
                }
                // When every remaining chest holds the same pickup type, the pick is confirmed
                // automatically without waiting for input.
                bool valid = true;
                Pickups pickups = treasures[0].Treasure;
                foreach (TreasureOption option in treasures)
                {
                    if (option.Treasure != pickups)
                    {
                        valid = false;
                        break;
                    }
                }
                yield return 20;

                while (true)
                {
                    int playerIndex = pointers[k].PlayerIndex;
                    // Confirm is ignored until the pointer has finished moving onto the chests.
                    if (!toChoice.Active && (valid || TFGame.PlayerInputs[playerIndex].MenuConfirm))
                    {
                        pointers[k].Selection = treasures[choice].PickupInstance;
                        Sounds.ui_click.Play(160f);
                        TreasureOption treasure = treasures[choice];
                        Vector2 treasureStart = treasure.Position;
                        // The chosen chest sinks 120 units, but stays a child of the overlay.
                        Vector2 treasureEnd = treasure.Position + Vector2.UnitY * 120f;
                        tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
                        tween.OnUpdate = delegate(Tween t)
                        {
                            treasure.Position = Vector2.Lerp(treasureStart, treasureEnd, t.Eased);
                        };
                        Add(tween);
                        // Not the last picker: this pointer parks at (210, 205) with its pickup 5
                        // units above it. Earlier pickers shift 26 units right each time, so the
                        // chosen pointers line up to the right of the queue.
                        if (k < pointers.Length - 1)
                        {
                            Pickup pickup = treasures[choice].PickupInstance;
                            Vector2 arrowStart = pointers[at].Position;
                            Vector2 arrowEnd = new Vector2(210f, 205f);
                            Vector2 pickupStart = pickup.Position;
                            Vector2 pickupEnd = arrowEnd + Vector2.UnitY * -5f;
                            tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
                            tween.OnUpdate = delegate(Tween t)
                            {
                                pointers[at].Position = Vector2.Lerp(arrowStart, arrowEnd, t.Eased);
                                pointers[at].BobMult = 1f - t.Eased;
                                pickup.Position = Vector2.Lerp(pickupStart, pickupEnd, t.Eased);
                            };
                            Add(tween);
                            for (int i = 0; i < k; i++)
                            {
                                PlayerPointer pointer = pointers[i];
                                Pickup selected = pointer.Selection;
                                Vector2 previousStart = pointer.Position;
                                Vector2 previousEnd = previousStart + Vector2.UnitX * 26f;
                                Vector2 selectedStart = selected.Position;
                                Vector2 selectedEnd = previousEnd + Vector2.UnitY * -5f;
                                tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
                                tween.OnUpdate = delegate(Tween t)
                                {
                                    pointer.Position = Vector2.Lerp(previousStart, previousEnd, t.Eased);
                                    selected.Position = Vector2.Lerp(selectedStart, selectedEnd, t.Eased);
                                };
                                Add(tween);
                            }
                            // After the chosen chest is removed, the rest re-centre using the same
                            // 30-unit spacing as the initial drop, and their pickups move with
                            // them horizontally.
                            treasures.RemoveAt(choice);
                            float remainingWidth = 30f * (float)(treasures.Count - 1);
                            for (int j = 0; j < treasures.Count; j++)
                            {
                                TreasureOption remaining = treasures[j];
                                Pickup pick = remaining.PickupInstance;
                                Vector2 dest = new Vector2(160f - remainingWidth / 2f + (float)j * 30f, remaining.Position.Y);
                                Vector2 remainingStart = remaining.Position;
                                Vector2 pickStart = pick.Position;
                                Vector2 pickEnd = new Vector2(dest.X, pick.Y);
                                tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 10, true);
                                tween.OnUpdate = delegate(Tween t)
                                {
                                    remaining.Position = Vector2.Lerp(remainingStart, dest, t.Eased);
                                    pick.Position = Vector2.Lerp(pickStart, pickEnd, t.Eased);
                                };
                                Add(tween);
                            }
                        }
                        else
                        {
                            // Last picker: every pointer and its pickup gather in a row at y 120,
                            // 40 units apart and centred on 160, with the first picker on the
                            // right. For example, 4 players give x 220, 180, 140 and 100.
                            float spread = 40f * (float)(pointers.Length - 1);
                            for (int i = 0; i < pointers.Length; i++)
                            {
                                PlayerPointer p = pointers[i];
                                float startBobMult = p.BobMult;
                                Vector2 finalStart = p.Position;
                                Vector2 finalEnd = new Vector2(160f + spread / 2f - (float)i * 40f, 120f);
                                Vector2 finalPickupStart = p.Selection.Position;
                                Vector2 finalPickupEnd = finalEnd + Vector2.UnitY * -5f;
                                tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
                                tween.OnUpdate = delegate(Tween t)
                                {
                                    p.Position = Vector2.Lerp(finalStart, finalEnd, t.Eased);
                                    p.BobMult = MathHelper.Lerp(startBobMult, 0f, t.Eased);
                                    p.Selection.Position = Vector2.Lerp(finalPickupStart, finalPickupEnd, t.Eased);
                                };
                                Add(tween);
                            }
                            // Unpicked chests and their pickups drop 240 units down, off the
                            // screen.
                            treasures.RemoveAt(choice);
                            foreach (TreasureOption leftover in treasures)
                            {
                                TreasureOption move = leftover;
                                Vector2 moveStart = move.Position;
                                Vector2 moveEnd = moveStart + Vector2.UnitY * 240f;
                                Vector2 movePickupStart = leftover.PickupInstance.Position;
                                Vector2 movePickupEnd = movePickupStart + Vector2.UnitY * 240f;
                                tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 10, true);
                                tween.OnUpdate = delegate(Tween t)
                                {
                                    move.Position = Vector2.Lerp(moveStart, moveEnd, t.Eased);
                                    move.PickupInstance.Position = Vector2.Lerp(movePickupStart, movePickupEnd, t.Eased);
                                };
                                Add(tween);
                            }
                        }
                        yield return 10;
                        // The pickup goes to the in-level Player that belongs to this pointer's
                        // index.
                        Player player = Level.GetPlayer(pointers[k].PlayerIndex);
                        pointers[k].Selection.DoPlayerCollect(player);
                        // Leaves the input loop, and the next pointer in the order takes its turn.
                        break;
                    }
                    else
                    {
                        // Left and right are clamped to the ends of the list. The 5-step wait
                        // after each move sets how fast a held direction repeats.
                        if (TFGame.PlayerInputs[playerIndex].MenuLeft && choice > 0)
                        {
                            choice--;
                            Sounds.ui_move2.Play(160f);
                            Vector2 leftStart = pointers[at].Position;
                            Vector2 leftEnd = treasures[choice].SelectPosition;
                            tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 5, true);
                            tween.OnUpdate = delegate(Tween t)
                            {
                                pointers[at].Position = Vector2.Lerp(leftStart, leftEnd, t.Eased);
                            };
                            Add(tween);
                            yield return 5;
                        }
                        else if (TFGame.PlayerInputs[playerIndex].MenuRight && choice < treasures.Count - 1)
                        {
                            choice++;
                            Sounds.ui_move2.Play(160f);
                            Vector2 rightStart = pointers[at].Position;
                            Vector2 rightEnd = treasures[choice].SelectPosition;
                            tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 5, true);
                            tween.OnUpdate = delegate(Tween t)
                            {
                                pointers[at].Position = Vector2.Lerp(rightStart, rightEnd, t.Eased);
                            };
                            Add(tween);
                            yield return 5;
                        }
                        else
                        {
                            // No input this update, so the loop polls again after yielding.
                            yield return 0;
                        }
                    }
                }
            }
            yield return 30;
            tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
            // The title rises off the screen and the panels retract together.
            tween.OnUpdate = delegate(Tween t)
            {
                title.Position = Vector2.Lerp(new Vector2(160f, 60f), new Vector2(160f, -50f), t.Eased);
                bgPercent = 1f - t.Eased;
            };
            Add(tween);
            foreach (PlayerPointer p2 in pointers)
            {
                PlayerPointer pointer2 = p2;
                Vector2 start2 = pointer2.Position;
                // Each pointer and its pickup rise to y 80 while keeping their x positions.
                Vector2 end7 = new Vector2(start2.X, 80f);
                Vector2 pStart = pointer2.Selection.Position;
                Vector2 pEnd = end7 + Vector2.UnitY * -5f;
                tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
                tween.OnUpdate = delegate(Tween t)
                {
                    pointer2.Position = Vector2.Lerp(start2, end7, t.Eased);
                    pointer2.Selection.Position = Vector2.Lerp(pStart, pEnd, t.Eased);
                };
                Add(tween);
            }
            // Finished is raised here, before the final 90-step hold and fly-out, so whatever
            // polls it can go on while the picks are still on screen.
            Finished = true;
            yield return 90;
            foreach (PlayerPointer p3 in pointers)
            {
                PlayerPointer pointer3 = p3;
                Vector2 start3 = pointer3.Position;
                Vector2 end8 = pointer3.Position - Vector2.UnitY * 150f;
                Vector2 pStart2 = pointer3.Selection.Position;
                Vector2 pEnd2 = end8 + Vector2.UnitY * -5f;
                tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 30, true);
                tween.OnUpdate = delegate(Tween t)
                {
                    pointer3.Position = Vector2.Lerp(start3, end8, t.Eased);
                    pointer3.Selection.Position = Vector2.Lerp(pStart2, pEnd2, t.Eased);
                    // TweenUpdate is driven from 1 down to 0 as the pickup flies 150 units up.
                    pointer3.Selection.TweenUpdate(1f - t.Eased);
                };
                Add(tween);
            }
            yield return 30;
            RemoveSelf();
            // Removes the pickups that the chests spawned, including those whose chests were not
            // chosen.
            foreach (Pickup created in createdPickups)
            {
                Scene.Remove<Pickup>(created);
            }
        }

        /// <summary>
        /// Opens one randomly chosen unopened chest. Callers stop once closedTreasures is empty,
        /// since this reads index 0.
        /// </summary>
        private void OpenChest()
        {
            Calc.Shuffle<TreasureOption>(closedTreasures);
            closedTreasures[0].Open(createdPickups);
            closedTreasures.RemoveAt(0);
        }

        /// <summary>
        /// One entry per participant, in pick order. Sequence indexes both the array and its
        /// entries by turn.
        /// </summary>
        private PlayerPointer[] pointers;
        private bool pointersFlashing;
        private SineWave pointersSine;
        /// <summary>
        /// From 0 to 1, how far the two background panels have slid in.
        /// </summary>
        private float bgPercent;
        /// <summary>
        /// Chests still on offer, in left-to-right screen order. Sequence removes each chosen one.
        /// </summary>
        private List<TreasureOption> treasures;
        private List<TreasureOption> closedTreasures;
        /// <summary>
        /// Every Pickup spawned by Open, kept so that Sequence can remove them from the scene when
        /// the draft ends.
        /// </summary>
        private List<Pickup> createdPickups;
    }
}
