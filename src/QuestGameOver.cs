/*
 * Runs the quest game-over screen as a single coroutine that builds its images and text, then
 * reveals them step by step with tweens whose callbacks write into the entity's fields and child
 * components. Render reads the shared fields darkLerp, bannerAlpha, drawOutline and title to draw
 * the dimming overlay, the tip banner and the outlined title on top of the children. The sequence
 * ends by starting a save, waiting for it to finish, and only then adding the game-over pause menu
 * to the scene.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections;

namespace TowerFall
{
    public class QuestGameOver : Entity
    {
        
        Image title;
        bool drawOutline;
        float darkLerp;
        float bannerAlpha;

        public QuestGameOver(QuestRoundLogic quest)
            : base(3)
        {
            Depth = -1000;
            Add(new Coroutine(Sequence(quest)));
        }

        public override void Render()
        {
            if (darkLerp > 0f)
            {
                // darkLerp runs from 0 to 1, so the overlay peaks at 50% black over the 320x240
                // screen.
                Draw.Rect(0, 0, 320, 240, Color.Black * darkLerp * 0.5f);
            }
            Draw.TextureBannerV(TFGame.MenuAtlas["questResults/tipBanner"], new Vector2(160, 65), new Vector2(100, 37), Vector2.One, 0f, Color.White * bannerAlpha, SpriteEffects.None, Scene.FrameCounter * 0.03f, 4f, 5, (float)Math.PI / 8f);
            base.Render();
            // title is null until the coroutine's first step assigns it, so this guards renders
            // that happen before then. Once drawOutline is set, the title is drawn a second time
            // after the children with its outline beneath it, so the outline never covers the
            // title's fill.
            if (title && drawOutline)
            {
                title.DrawOutline();
                title.Render();
            }
        }

        IEnumerator Sequence(QuestRoundLogic quest)
        {
            Image arrow = new Image(TFGame.MenuAtlas["questResults/arrow"]);
            arrow.CenterOrigin();
            // Starts one screen width to the right, at x 480, off screen; the arrow tween later
            // slides it to the centre at x 160.
            arrow.Position = new Vector2(320 + 160, 40);
            Add(arrow);
            Image arrowA = new Image(TFGame.MenuAtlas["questResults/brokenArrowA"]);
            arrowA.Origin = arrow.Origin;
            arrowA.Position = arrow.Position;
            arrowA.Visible = false;
            Add(arrowA);
            Image arrowB = new Image(TFGame.MenuAtlas["questResults/brokenArrowB"]);
            // Moving the origin left by B's own width makes B draw one B-width to the right of A's
            // anchor, so the two broken halves sit side by side at the arrow's position.
            arrowB.Origin = arrow.Origin - new Vector2(arrowB.Width, 0f);
            arrowB.Position = arrow.Position;
            arrowB.Visible = false;
            Add(arrowB);

            title = new Image(TFGame.MenuAtlas["questResults/gameOver"]);
            title.CenterOrigin();
            // Kept transparent until the first tween fades it in, so it is invisible during the
            // opening wait.
            title.Color = Color.Transparent;
            title.Position = new Vector2(160, 40);
            Add(title);

            yield return 60;
            Sounds.sfx_gameOver.Play(160f, 1f);

            // Title text tween
            Tween titleTextTween = Tween.Create(Tween.TweenMode.Oneshot, null, 90, true);
            titleTextTween.OnUpdate = delegate(Tween t)
            {
                title.Color = Color.White * t.Eased;
                darkLerp = t.Eased;
            };
            Add(titleTextTween);

            yield return 60;

            // Banner alpha tween
            Tween bannerTween = Tween.Create(Tween.TweenMode.Oneshot, null, 60, true);
            bannerTween.OnUpdate = delegate(Tween t)
            {
                // The banner only reaches half opacity.
                bannerAlpha = t.Eased * 0.5f;
            };
            Add(bannerTween);
            Music.Play("GameOver");

            yield return 30;

            // Arrow tween
            Tween arrowTween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 10, true);
            arrowTween.OnUpdate = delegate(Tween t)
            {
                arrow.X = MathHelper.Lerp(480f, 160f, t.Eased);
            };
            Add(arrowTween);

            yield return 5;

            // Title tween out!
            drawOutline = true;
            Tween titleTween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
            titleTween.OnUpdate = delegate(Tween t)
            {
                // The scale is 1 plus 0.2 times Ease.UpDown of the eased progress, which makes the
                // title pulse as the arrow arrives.
                title.Scale = Vector2.One * (1f + 0.2f * Ease.UpDown(t.Eased));
            };
            Add(titleTween);

            yield return 20;

            // Arrow breaks
            arrowA.Position = arrowB.Position = arrow.Position;
            arrowA.Visible = arrowB.Visible = true;
            Remove(arrow);

            Vector2 arrowStart = arrow.Position, arrowEnd = arrowStart + new Vector2(0, 10);
            Tween arrowBreak = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
            arrowBreak.OnUpdate = delegate(Tween t)
            {
                arrowA.Rotation = MathHelper.Lerp(0f, (float)Math.PI / 20f, t.Eased);
                arrowB.Rotation = MathHelper.Lerp(0f, (float)Math.PI / -10f, t.Eased);
                arrowB.Position = Vector2.Lerp(arrowStart, arrowEnd, t.Eased);
            };
            Add(arrowBreak);

            yield return 30;

            // Text
            string text;
            if (quest.GauntletCounter != null)
                text = quest.GauntletCounter.Amount + " OF " + quest.GauntletCounter.Max + " MONSTERS REMAIN";
            else
                text = "WAVE " + (quest.CurrentWave + 1) + " OF " + quest.TotalWaves;

            OutlineText textA = new OutlineText(TFGame.Font, text);
            textA.Color = textA.OutlineColor = Color.Transparent;
            Add(textA);

            OutlineText textHardcore = null;
            if (quest.HardcoreMode)
            {
                textHardcore = new OutlineText(TFGame.Font, "HARDCORE MODE");
                textHardcore.Color = textHardcore.OutlineColor = Color.Transparent;
                Add(textHardcore);
            }

            Tween textTween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 60, true);
            textTween.OnUpdate = delegate(Tween t)
            {
                textA.Color = Color.White * t.Eased;
                // Squaring the progress makes the outline lag the fill: at 0.5 the fill is at 50%
                // but the outline is at 25%.
                textA.OutlineColor = Color.Black * t.Eased * t.Eased;
                textA.Position = Vector2.Lerp(new Vector2(160, 70), new Vector2(160, 60), t.Eased);

                if (textHardcore != null)
                {
                    textHardcore.Color = QuestDifficultySelect.HardcoreColor * t.Eased;
                    textHardcore.OutlineColor = Color.Black * t.Eased * t.Eased;
                    textHardcore.Position = Vector2.Lerp(new Vector2(160, 80), new Vector2(160, 70), t.Eased);
                }
            };
            Add(textTween);

            OutlineText tipA = null, tipB = null;
            // Tips are only shown outside hardcore mode, after a further wait.
            if (!quest.HardcoreMode)
            {
                yield return 60;

                Color color = Calc.HexToColor("FFD42B");
                QuestTipInfo tipInfo = GameTips.GetQuestTip();
                tipA = new OutlineText(TFGame.Font, tipInfo.TextA);
                tipA.Color = tipA.OutlineColor = Color.Transparent;
                Add(tipA);

                tipB = new OutlineText(TFGame.Font, tipInfo.TextB);
                tipB.Color = tipB.OutlineColor = Color.Transparent;
                Add(tipB);

                Tween tipTween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 60, true);
                tipTween.OnUpdate = delegate(Tween t)
                {
                    tipB.Color = tipA.Color = color * t.Eased;
                    tipB.OutlineColor = tipA.OutlineColor = Color.Black * t.Eased * t.Eased;
                    tipA.Position = Vector2.Lerp(new Vector2(160, 90), new Vector2(160, 80), t.Eased);
                    // Both tip lines rise 10 units, and B stays 8 units below A.
                    tipB.Position = Vector2.Lerp(new Vector2(160, 98), new Vector2(160, 88), t.Eased);
                };
                Add(tipTween);
            }

            Saver saver = new Saver(false);
            base.Scene.Add<Saver>(saver);

            yield return 30;
            // Error handling on the saver is enabled only after a delay of 30, and the loop then
            // polls every tick until the save is finished.
            saver.CanHandleError = true;
            while (!saver.Finished)
            {
                yield return 0;
            }

            // The menu is added only after the save completes, so the player cannot leave the
            // screen while saving is still running.
            base.Scene.Add<PauseMenu>(new PauseMenu(this.Scene as Level, new Vector2(160, 200), PauseMenu.MenuType.QuestGameOver, -1));
        }

        static string GetTimeString(TimeSpan time)
        {
            string timeMin = time.Minutes.ToString() + " MIN";
            // Minutes holds only the 0 to 59 part, so past one hour the truncated TotalHours is
            // prefixed. For example 0:42 gives "42 MIN", 1:25 gives "1 H 25 MIN", exactly 2:00
            // gives "2 H " with a trailing space, and 25:10 gives "25 H 10 MIN".
            if (time.TotalHours >= 1.0)
            {
                // We can skip the minutes if they're not that useful or we're keeping track over an hour.
                if (time.Minutes == 0)
                    timeMin = (int)time.TotalHours + " H ";
                else
                    timeMin = (int)time.TotalHours + " H " + timeMin;
            }
            return timeMin;
        }
    }
}
