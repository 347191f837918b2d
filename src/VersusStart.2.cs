/*
 * Runs the animated intro that leads into each versus round, as a HUD entity whose child images
 * and texts are all placed relative to the point it sits at. The constructor either starts the
 * intro at once or hands InitIntro to an IntroControls screen, which calls it back later. Sequence
 * then drives the arrows, round and fight texts, team banners and music, calls session.StartRound
 * and removes the entity. VariantsSequence runs alongside it, popping in one icon per active
 * variant. It then waits on the shared tweeningOut flag, which Sequence sets, before shrinking
 * those icons away.
 */
using System;
using System.Collections;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
    public class VersusStart : HUD
    {
        public VersusStart(Session session)
        {
            this.session = session;
            Position = new Vector2(160, 120);
            Depth = -10000;

            // The controls screen appears only on the first round of a non-random tower when the
            // level system asks for it; InitIntro is passed as a callback, so no coroutine exists
            // until IntroControls invokes it.
            if (session.MatchSettings.LevelSystem.ShowControls && session.RoundIndex == 0 && !session.MatchSettings.RandomVersusTower)
            {
                session.CurrentLevel.Add(new IntroControls(InitIntro, true));
            }
            else
            {
                InitIntro();
            }
        }

        private void InitIntro()
        {
            Add(new Coroutine(Sequence()));
            Subtexture[] variants = MainMenu.VersusMatchSettings.Variants.GetIcons();
            // With no variant icons, the second coroutine is never added; Sequence still sets
            // tweeningOut, but nothing waits on it.
            if (variants.Length > 0)
            {
                Add(new Coroutine(VariantsSequence(variants)));
            }
        }

        public override void Render()
        {
            // The arrows are null until Sequence's first step, and both are assigned in that same
            // step, so checking one covers both; the banners stay null outside team mode.
            if (leftArrow != null)
            {
                leftArrow.DrawOutline();
                rightArrow.DrawOutline();
            }
            if (teamBannerA != null)
            {
                teamBannerA.DrawOutline();
                teamBannerB.DrawOutline();
            }
            // Outlines are drawn before base.Render, so they sit beneath the images the components
            // draw.
            base.Render();
        }

        private IEnumerator Sequence()
        {
            leftArrow = new Image(TFGame.Atlas["versus/introArrow"]);
            // The start offsets are kept as locals because the closures below read them: the entry
            // tween moves each arrow from here to the centre, and the exit tween carries it on to
            // the negated offset, so the left arrow travels (-160,160) to (0,0) to (160,-160).
            Vector2 LeftArrowOffset;
            LeftArrowOffset = new Vector2(-160, 160);
            leftArrow.Position = LeftArrowOffset;
            leftArrow.CenterOrigin();
            Add(leftArrow);

            rightArrow = new Image(TFGame.Atlas["versus/introArrow"]);
            Vector2 RightArrowOffset;
            RightArrowOffset = new Vector2(160, 160);
            rightArrow.Position = RightArrowOffset;
            rightArrow.CenterOrigin();
            rightArrow.FlipX = true;
            Add(rightArrow);

            string roundString;
            if (session.IsInOvertime)
            {
                roundString = "OVERTIME";
            }
            else
            {
                // RoundIndex counts from zero, so index 0 shows "ROUND 1".
                roundString = "ROUND " + (session.RoundIndex + 1);
            }
            OutlineText roundText;
            roundText = new OutlineText(TFGame.Font, roundString, new Vector2(0f, -10f), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
            roundText.Scale = Vector2.One * 2f;
            roundText.Color = Calc.HexToColor("F878F8");
            roundText.OutlineOffset = 2;
            Add(roundText);

            Sounds.sfx_multiStartLevel.Play(160f);
            foreach (Player player in Level.Players)
            {
                player.Indicator.OnIntroStart();
            }
            yield return 30;
            if (session.MatchSettings.TeamMode)
            {
                teamBannerA = new Image(TFGame.MenuAtlas["teamA"]);
                teamBannerA.CenterOrigin();
                teamBannerA.Position = new Vector2(-200f, 0f);
                Add(teamBannerA);
                teamBannerB = new Image(TFGame.MenuAtlas["teamB"]);
                teamBannerB.CenterOrigin();
                teamBannerB.Position = new Vector2(200f, 0);
                Add(teamBannerB);
            }

            // Besides sliding, the banners un-squash from X 0.5 and Y 1.5 to 1 using the square of
            // the eased value, so the shape settles after the slide; at Eased 0.5 the square is
            // 0.25, giving X 0.625 and Y 1.375.
            Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
            tween.OnUpdate = delegate(Tween t)
            {
                leftArrow.Position = Vector2.Lerp(LeftArrowOffset, Vector2.Zero, t.Eased);
                rightArrow.Position = Vector2.Lerp(RightArrowOffset, Vector2.Zero, t.Eased);
                // This check guards the banner fields, which are only created in team mode.
                if (session.MatchSettings.TeamMode)
                {
                    teamBannerA.Scale.X = (teamBannerB.Scale.X = MathHelper.Lerp(0.5f, 1f, t.Eased * t.Eased));
                    teamBannerA.Scale.Y = (teamBannerB.Scale.Y = MathHelper.Lerp(1.5f, 1f, t.Eased * t.Eased));
                    teamBannerA.Position = Vector2.Lerp(new Vector2(-200f, 0f), new Vector2(-60f, 0f), t.Eased);
                    teamBannerB.Position = Vector2.Lerp(new Vector2(200f, 0f), new Vector2(60f, 0f), t.Eased);
                }
            };
            Add(tween);
            yield return 30;
            OutlineText fightText;
            fightText = new OutlineText(TFGame.Font, "FIGHT!!", new Vector2(0f, 10f), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
            fightText.Color = Calc.HexToColor("F83800");
            fightText.OutlineColor = Color.Black;
            fightText.OutlineOffset = 2;
            Add(fightText);
            Tween tween2 = Tween.Create(Tween.TweenMode.Oneshot, null, 10, true);
            tween2.OnUpdate = delegate(Tween t)
            {
                // FIGHT!! lands at scale 2, matching the round text.
                fightText.Scale = Vector2.One * MathHelper.Lerp(8f, 2f, t.Eased);
            };
            Add(tween2);
            yield return 10;
            Tween tween3 = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeInOut, 60, true);
            tween3.OnUpdate = delegate(Tween t)
            {
                // 0.017453292 converts degrees to radians, so the arrows make one full turn over
                // the tween while their scale moves between 1 and 1.5 through Calc.YoYo.
                leftArrow.Rotation = (rightArrow.Rotation = t.Eased * 360f * 0.017453292f);
                leftArrow.Scale = (rightArrow.Scale = Vector2.One * MathHelper.Lerp(1f, 1.5f, Calc.YoYo(t.Eased)));
            };
            Add(tween3);
            // Overtime replaces the level theme with the "Boss" track.
            if (session.IsInOvertime)
            {
                Music.Play("Boss");
            }
            else
            {
                Music.Play(session.MatchSettings.LevelSystem.Theme.Music);
            }
            if (Level.Session.MatchSettings.Variants.OffsetWorld)
            {
                Level.OrbLogic.DoOffsetWorldVariant();
            }
            yield return 50;
            // This flag is the only handoff to VariantsSequence; it is set 10 steps before the
            // exit tween, so the icons start shrinking first.
            tweeningOut = true;
            yield return 10;

            Tween tween4 = Tween.Create(Tween.TweenMode.Persist, Ease.CubeIn, 20, true);
            // Team mode always takes the vertical exit, with the texts splitting up and down and
            // the banners retracting; otherwise a coin flip picks that exit or a horizontal slide
            // of the texts.
            if (session.MatchSettings.TeamMode || Calc.Chance(Calc.Random, 0.5f))
            {
                tween4.OnUpdate = delegate(Tween t)
                {
                    leftArrow.Position = Vector2.Lerp(Vector2.Zero, -LeftArrowOffset, t.Eased);
                    rightArrow.Position = Vector2.Lerp(Vector2.Zero, -RightArrowOffset, t.Eased);
                    roundText.Position = Vector2.Lerp(new Vector2(0f, -10f), new Vector2(0f, -140f), t.Eased);
                    fightText.Position = Vector2.Lerp(new Vector2(0f, 10f), new Vector2(0f, 140f), t.Eased);
                    if (session.MatchSettings.TeamMode)
                    {
                        teamBannerA.Scale.X = (teamBannerB.Scale.X = MathHelper.Lerp(1f, 0.5f, t.Eased));
                        teamBannerA.Scale.Y = (teamBannerB.Scale.Y = MathHelper.Lerp(1f, 1.5f, t.Eased));
                        teamBannerA.Position = Vector2.Lerp(new Vector2(-60f, 0f), new Vector2(-200f, 0f), t.Eased);
                        teamBannerB.Position = Vector2.Lerp(new Vector2(60f, 0f), new Vector2(200f, 0f), t.Eased);
                    }
                };
            }
            else
            {
                tween4.OnUpdate = delegate(Tween t)
                {
                    leftArrow.Position = Vector2.Lerp(Vector2.Zero, -LeftArrowOffset, t.Eased);
                    rightArrow.Position = Vector2.Lerp(Vector2.Zero, -RightArrowOffset, t.Eased);
                    roundText.Position = Vector2.Lerp(new Vector2(0f, -10f), new Vector2(-200f, -10f), t.Eased);
                    fightText.Position = Vector2.Lerp(new Vector2(0f, 10f), new Vector2(200f, 10f), t.Eased);
                };
            }
            Add(tween4);
            // The wait outlasts the 20-long exit tween, so everything has left before StartRound
            // runs, and the entity removes itself only after the round has begun.
            yield return 30;
            session.StartRound();
            RemoveSelf();
            yield break;
        }

        private IEnumerator VariantsSequence(Subtexture[] variants)
        {
            Vector2 offset = new Vector2(0f, 50f);
            Vector2[] positions = new Vector2[variants.Length];
            OutlineImage[] array = new OutlineImage[variants.Length];
            for (int i = 0; i < variants.Length; i++)
            {
                // Despite the names, row is the place within a line and col is the line index:
                // lines hold at most 14 icons, spaced 18 apart and centred on x 0 below (0,50).
                // With 16 icons, i=15 gives row 1 and col 1; that line holds 2 icons, so
                // columnCount is 1 and colXOffset is -9, placing the icon at (9,68).
                int row = i % 14;
                int col = i / 14;
                int columnCount = Math.Min(14, variants.Length - col * 14) - 1;
                float colXOffset = (float)(-columnCount * 18 / 2);
                positions[i] = offset + new Vector2(colXOffset + (float)(row * 18), (float)(col * 18));
            }
            yield return 5;
            for (int j = 0; j < variants.Length; j++)
            {
                OutlineImage image = new OutlineImage(variants[j]);
                image.CenterOrigin();
                image.Position = positions[j];
                image.Scale = Vector2.Zero;
                Add(image);
                array[j] = image;
                Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.BackOut, 12, true);
                tween.OnUpdate = delegate(Tween t)
                {
                    image.Scale = Vector2.One * t.Eased;
                };
                Add(tween);
                // Yielding once per icon staggers the pop-ins one step apart.
                yield return 0;
            }
            // This loop polls the flag that Sequence sets once each step.
            while (!tweeningOut)
            {
                yield return 0;
            }
            // The icons shrink in the same staggered order in which they appeared.
            for (int k = 0; k < variants.Length; k++)
            {
                OutlineImage image2 = array[k];
                Tween tween2 = Tween.Create(Tween.TweenMode.Oneshot, Ease.BackIn, 8, true);
                tween2.OnUpdate = delegate(Tween t)
                {
                    image2.Scale = Vector2.One * (1f - t.Eased);
                };
                Add(tween2);
                yield return 0;
            }
            yield break;
        }

        private Session session;
        private Image leftArrow;
        private Image rightArrow;
        private Image teamBannerA;
        private Image teamBannerB;
        /// <summary>
        /// Set only by Sequence and read only by VariantsSequence; it never returns to false.
        /// </summary>
        private bool tweeningOut;
    }
}
