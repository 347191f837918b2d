/*
 * Shows one player's remaining extra lives in the quest HUD as a row of gem sprites along the left
 * or right edge of the screen. The gems list holds only the gems still owned, and these are the
 * only ones Render outlines. Each method that spends or loses gems takes sprites from the end of
 * that list and then animates them as components through chained tweens and alarms. SpendLife and
 * TweenNextGemTo need at least one gem, which HasGems reports.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
    public class QuestPlayerHUD : Entity
    {
        public QuestRoundLogic Quest;
        public Facing Side;
        public int PlayerIndex;

        ArcherData archerData;
        /// <summary>
        /// The last entry is the innermost gem, the one farthest from the screen edge; every
        /// removal takes from this end.
        /// </summary>
        System.Collections.Generic.List<Sprite<int>> gems;

        public QuestPlayerHUD(QuestRoundLogic quest, Facing side, int playerIndex)
            : base(3)
        {
            Quest = quest;
            Side = side;
            PlayerIndex = playerIndex;

            archerData = ArcherData.Get(TFGame.Characters[PlayerIndex], TFGame.AltSelect[PlayerIndex]);

            gems = new System.Collections.Generic.List<Sprite<int>>();

            // One gem per extra life. The left side starts at x 8 and steps inward by 10; the
            // right side starts at x 312 and steps inward by 10. With 3 lives on the left, the
            // gems sit at 8, 18 and 28.
            for (int i = 0; i < quest.ExtraLives[playerIndex]; i++)
            {
                Sprite<int> sprite = TFGame.SpriteData.GetSpriteInt(archerData.Gems.Gameplay);
                if (side == Facing.Left)
                    sprite.X = 8 + 10 * i;
                else
                    sprite.X = 320 - 8 - 10 * i;
                sprite.Y = 13f;
                sprite.Play(0);
                gems.Add(sprite);
                Add(sprite);
            }
        }

        public override void Render()
        {
            foreach (Sprite<int> item in gems)
            {
                item.DrawOutline();
            }
            base.Render();
        }

        public void LoseLives()
        {
            // Walks from the innermost gem outward, and each gem's tween runs 4 longer than the
            // previous one (30, 34, 38 and so on), so the gems fall off in a staggered order.
            for (int i = 0; i < gems.Count; i++)
            {
                Sprite<int> sprite = gems[gems.Count - 1 - i];
                Bezier bezier = new Bezier();
                bezier.Begin = sprite.Position;
                if (Side == Facing.Left)
                {
                    // The control point pulls the arc inward first, then the gem drops 60 toward
                    // its own screen edge and 40 down.
                    bezier.End = sprite.Position + new Vector2(-60, 40);
                    bezier.Control = sprite.Position + new Vector2(40, 10);
                }
                else
                {
                    bezier.End = sprite.Position + new Vector2(60, 40);
                    bezier.Control = sprite.Position + new Vector2(-40, 10);
                }

                Tween endTween = Tween.Create(Tween.TweenMode.Oneshot, Ease.SineIn, 30 + i * 4, true);
                endTween.OnUpdate = delegate(Tween t)
                {
                    sprite.Position = bezier.GetPoint(t.Eased);
                    // Two full turns; the direction comes from the integer value of Side.
                    sprite.Rotation = MathHelper.TwoPi * 2f * (int)Side * Ease.SineOut(t.Percent);
                };

                Add(endTween);
            }
            // Only the list is cleared here, so the sprites keep animating as components but are
            // no longer outlined and HasGems becomes false.
            gems.Clear();
        }

        public bool HasGems
        {
            get
            {
                return gems.Count > 0;
            }
        }

        public void SpendLife(TeamReviver reviver)
        {
            Sounds.sfx_respawn1Gem.Play(160f, 1f);

            // Throws if no gems remain, so callers must check HasGems first.
            Sprite<int> sprite = gems[gems.Count - 1];
            gems.RemoveAt(gems.Count - 1);
            Vector2 start = sprite.Position;
            Vector2 end = reviver.Position + Vector2.UnitY * -40f;
            // The target is 40 above the reviver but never above y 30. A reviver at y 50 would
            // give 10, which is clamped to 30.
            end.Y = Math.Max(end.Y, 30f);

            Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeInOut, 30, true);
            tween.OnUpdate = delegate(Tween t)
            {
                sprite.Position = Vector2.Lerp(start, end, t.Eased);
                sprite.Scale = Vector2.One * MathHelper.Lerp(1f, 2f, t.Eased);
                sprite.Rotation = MathHelper.TwoPi * -t.Eased;
            };
            tween.OnComplete = delegate(Tween t)
            {
                // After a pause of 10, the gem dives from its hover point to 10 above the
                // reviver's position, which is read at that moment. Position uses linear progress
                // while the scale shrinks from 2 to 0 with BackIn, and the sprite is removed at
                // the end.
                Alarm.Set(this, 10, delegate()
                {
                    Tween spiralDive = Tween.Create(Tween.TweenMode.Oneshot, Ease.BackIn, 20, true);
                    Vector2 final = reviver.Position + Vector2.UnitY * (-16f + 6f);
                    spiralDive.OnUpdate = (Tween tt) =>
                    {
                        sprite.Position = Vector2.Lerp(end, final, tt.Percent);
                        sprite.Scale = Vector2.One * MathHelper.Lerp(2f, 0f, tt.Eased);
                    };
                    spiralDive.OnComplete = (Tween tt) => Remove(sprite);
                    Add(spiralDive);
                });
            };
            Add(tween);
        }

        public void TweenNextGemTo(Vector2 target, bool use)
        {
            Sprite<int> sprite = gems[gems.Count - 1];
            gems.RemoveAt(gems.Count - 1);

            Vector2 start = sprite.Position;

            Tween calculateTween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeInOut, 30, true);
            calculateTween.OnUpdate = delegate(Tween t)
            {
                sprite.Position = Vector2.Lerp(start, target, t.Eased);
                sprite.Scale = Vector2.One * MathHelper.Lerp(1f, 2f, t.Eased);
                // The gem makes one full turn, in a direction that depends on Side.
                sprite.Rotation = MathHelper.TwoPi * -(int)Side * t.Eased;
            };
            // When used, the gem shrinks away and is removed. Otherwise it settles 6 below the
            // target at normal size and stays there as a component, no longer in the gems list.
            if (use)
            {
                calculateTween.OnComplete = delegate(Tween t)
                {
                    Alarm.Set(this, 10, delegate()
                    {
                        Tween spiralDive = Tween.Create(Tween.TweenMode.Oneshot, Ease.BackIn, 20, true);
                        spiralDive.OnUpdate = (Tween tt) =>
                        {
                            sprite.Position = Vector2.Lerp(target, target + Vector2.UnitY * 6f, tt.Percent);
                            sprite.Scale = Vector2.One * MathHelper.Lerp(2f, 0f, tt.Eased);
                        };
                        spiralDive.OnComplete = (Tween tt) => Remove(sprite);
                        Add(spiralDive);
                    });
                };
            }
            else
            {
                calculateTween.OnComplete = delegate(Tween t)
                {
                    Alarm.Set(this, 10, delegate()
                    {
                        Tween spinOut = Tween.Create(Tween.TweenMode.Oneshot, Ease.BackIn, 20, true);
                        spinOut.OnUpdate = (Tween tt) =>
                        {
                            sprite.Position = Vector2.Lerp(target, target + Vector2.UnitY * 6f, tt.Percent);
                            sprite.Scale = Vector2.One * MathHelper.Lerp(2f, 1f, tt.Eased);
                        };
                        Add(spinOut);
                    });
                };
            }

            Add(calculateTween);
        }
    }
}
