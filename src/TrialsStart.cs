/*
 * Runs the intro overlay before a trials round, then starts the round. On a restart it pauses
 * briefly and starts the round at once. Otherwise it sets the restart flag, waits through any
 * control screens, drops in the level graphics and a numbered title, shows the times until Confirm
 * is pressed, then slides everything off while lifting the dimming. fadeAlpha is shared between
 * the coroutine, which animates it, and Render, which draws it.
 */
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
    public class TrialsStart : HUD
    {
        private Session session;
        private float fadeAlpha;

        public TrialsStart(Session session)
        {
            this.session = session;
            Position = new Vector2(160, 120);
            Depth = -10000;
            // Only the first construction sees Restarted false and sets it, so later constructions
            // take the short path.
            if (RoundLogic.Restarted)
            {
                fadeAlpha = 0;
                Add(new Coroutine(SkipSequence()));
            }
            else
            {
                fadeAlpha = 1;
                RoundLogic.Restarted = true;
                Add(new Coroutine(Sequence()));
            }
        }

        public override void Render()
        {
            if (fadeAlpha > 0)
                Draw.Rect(0, 0, 320, 240, Color.Black * fadeAlpha * 0.5f);
            base.Render();
        }

        private IEnumerator SkipSequence()
        {
            foreach (Player ui in Level.Players)
            ui.Indicator.OnIntroStart(false);
            yield return 10;
            session.StartRound();
        }

        private IEnumerator Sequence()
        {
            if (session.MatchSettings.LevelSystem.ShowControls)
            {
                var intro = new IntroControls();
                session.CurrentLevel.Add(intro);
                // Polls once per frame until the control screen reports it has finished.
                while (!intro.Finished)
                    yield return null;
            }

            if (session.MatchSettings.LevelSystem.ShowTriggerControls && TriggerArrowScreen.ShouldShow)
            {
                var arrowScreen = new TriggerArrowScreen();
                session.CurrentLevel.Add(arrowScreen);
                while (!arrowScreen.Finished)
                    yield return null;
            }

            Vector2 imageTarget = new Vector2(0, -50);
            var levelID = session.MatchSettings.LevelSystem.ID;
            yield return 20;

            var images = MapButton.InitTrialsStartLevelGraphics(levelID);

            Add(images);
            var name = Level.Session.MatchSettings.LevelSystem.Theme.Name;
            // The suffix has ID.Y + 1 letters: for ID.Y = 2 it becomes " III", and for ID.Y = 0
            // nothing is appended.
            if (Level.Session.MatchSettings.LevelSystem.ID.Y > 0)
            {
                name += " I";
                for (int i = 0; i < Level.Session.MatchSettings.LevelSystem.ID.Y; i++)
                    name += "I";
            }

            var title = new OutlineText(TFGame.Font, name);
            title.Scale = Vector2.One * 2;
            // The title starts invisible so that the descend tween can fade both fill and outline
            // in.
            title.Color = Color.Transparent;
            title.OutlineColor = Color.Transparent;
            Add(title);

            // Picks the side the images tilt from on entry, either +10 or -10 degrees.
            var choice = Calc.Choose(Calc.Random, +1, -1);

            var enter = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 10, false);
            enter.OnUpdate = enter.OnStart = delegate(Tween t)
            {
                foreach (var image in images)
                {
                    // Over the tween the images shrink from scale 6 to 2, untilt to 0, and move
                    // from 5 right and 20 above the target onto it.
                    image.Scale = Vector2.One*MathHelper.Lerp(6, 2, t.Eased);
                    image.Rotation = MathHelper.Lerp(MathHelper.ToRadians(10)*choice, 0, t.Eased);
                    image.Position = Vector2.Lerp(imageTarget + new Vector2(5, -20), imageTarget, t.Eased);
                }
            };
            Add(enter);
            enter.Start();

            var descend = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 60, true);
            descend.OnUpdate = delegate(Tween t)
            {
                title.Color = Color.White*t.Eased;
                // Cubing the eased value makes the outline fade in later than the fill.
                title.OutlineColor = Color.Black*t.Eased*t.Eased*t.Eased;
                title.Position = Vector2.Lerp(imageTarget + new Vector2(0, 80), imageTarget + new Vector2(0, 50), t.Eased);
            };
            Add(descend);
            // Only the entry is awaited, so the descend tween is still running during the sound,
            // rumble and shake that follow.
            yield return enter.Wait();

            Sounds.sfx_trainingStartLevelStone.Play(160, 1);
            MenuInput.RumblePlayers(1f, 30);
            Level.ScreenShake(20);
            yield return 20;

            var times = new TrialsTimes(new Vector2(160, 180), levelID);
            Level.Add(times);
            yield return times.Wait();
            // Input is checked only after the times display has finished its wait.
            while (!MenuInput.Confirm)
                yield return 0;
            Sounds.sfx_trainingStartLevelOut.Play(160, 1);
            times.TweenOut();

            var exit = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 30, true);
            exit.OnUpdate = delegate(Tween t)
            {
                foreach (var image in images)
                    image.Position = Vector2.Lerp(imageTarget, new Vector2(0, 300), t.Eased);
                title.Position = Vector2.Lerp(imageTarget + new Vector2(0, 50), new Vector2(0, 350), t.Eased);
                // fadeAlpha falls from 1 to 0, so the dimming clears as the images and title
                // leave.
                fadeAlpha = 1 - t.Eased;
            };
            Add(exit);
            yield return exit.Wait();

            // Notifies the indicators the same way the skip path does before the round starts.
            foreach (Player ui in Level.Players)
                ui.Indicator.OnIntroStart(false);

            session.StartRound();
            RemoveSelf();
        }
    }
}
