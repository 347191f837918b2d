/*
 * Runs the overlay shown before each versus round, as a chain of coroutines that ends by starting
 * the round. SetupSequence runs first. It waits on any controls screen, trigger screen or treasure
 * draft it adds to the level, and on the first round it plays the tower title card. It then runs
 * the round intro, with the round number, arrows, optional team banners and "FIGHT!!". A separate
 * coroutine shows the active variant icons until IntroSequence sets tweeningOut. Render draws
 * outlines and a dimming rectangle whose strength is driven by fadeAlpha.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class VersusStart : HUD
	{
		/// <summary>
		/// Mode title colours, borrowed from the quest difficulty colours and used by
		/// SessionIntroSequence to tint the mode name.
		/// </summary>
		public static readonly Color LastManStandingColor = QuestDifficultySelect.LegendaryColor;
		public static readonly Color HeadHuntersColor = QuestDifficultySelect.HardcoreColor;
		public static readonly Color TeamDeathmatchColor = QuestDifficultySelect.NormalColor;

		private Session session;
		private Image leftArrow;
        private Image rightArrow;
        private Image teamBannerA;
        private Image teamBannerB;
        /// <summary>
        /// Set by IntroSequence when the intro starts leaving; VariantsSequence polls it to know
        /// when to shrink its icons away.
        /// </summary>
        private bool tweeningOut;
        /// <summary>
        /// Strength of the black dimming rectangle drawn in Render, from 0 to 1; only the session
        /// intro's exit tween lowers it.
        /// </summary>
        private float fadeAlpha;
        /// <summary>
        /// Assigned only when SessionIntroSequence starts the variant icons, so SetupSequence can
        /// tell they are already showing and not start a second copy.
        /// </summary>
        private Coroutine variantsSequence;

		public VersusStart(Session session)
		{
			this.session = session;

			// Centering the HUD on the screen makes every child offset below relative to the
			// screen middle.
			Position = new Vector2(Level.FullWidth / 2f, Level.FullHeight / 2f);
            Depth = -10000;
            Add(new Coroutine(SetupSequence()));
            // Only the first round opens fully dimmed, since only that round plays the session
            // intro, whose exit fades the dimming out; later rounds start clear.
            if (session.RoundIndex == 0)
                this.fadeAlpha = 1f;
            else
                this.fadeAlpha = 0f;
		}

		/// <summary>
		/// Runs each pre-round screen in turn, blocking on each one by polling its Finished flag
		/// once per tick. The order is controls, trigger-arrow screen, session title card, treasure
		/// draft, then the round intro. IntroSequence is last and ends by starting the round and
		/// removing this HUD.
		/// </summary>
		private IEnumerator SetupSequence()
		{
            // The controls screen only appears on the first round of a session, and never when the
            // tower was picked at random.
            if (session.MatchSettings.LevelSystem.ShowControls && session.RoundIndex == 0 && !session.MatchSettings.RandomVersusTower)
            {
                IntroControls intro = new IntroControls();
                session.CurrentLevel.Add<IntroControls>(intro);
                while (!intro.Finished)
                    yield return null;
            }
            if (session.MatchSettings.LevelSystem.ShowTriggerControls && session.RoundIndex == 0 && TriggerArrowScreen.ShouldShow)
            {
                TriggerArrowScreen intro = new TriggerArrowScreen();
                session.CurrentLevel.Add<TriggerArrowScreen>(intro);
                while (!intro.Finished)
                    yield return null;
            }
            if (session.RoundIndex == 0)
                yield return this.SessionIntroSequence();
            if (session.MatchSettings.Variants.TreasureDraft)
            {
                VersusTreasureDraft draft = new VersusTreasureDraft(session);
                session.CurrentLevel.Add<VersusTreasureDraft>(draft);
                while (!draft.Finished)
                    yield return null;
            }
            // On the first round SessionIntroSequence has usually started the icons already; on
            // later rounds the field stays null, so the icons are started here instead.
            if (variantsSequence == null)
            {
                Subtexture[] ui = MainMenu.VersusMatchSettings.Variants.GetIconsShort();
                if (ui.Length > 0)
                    Add(new Coroutine(VariantsSequence(ui)));
            }
            yield return IntroSequence();
            yield break;
        }

        public override void Render()
        {
            // Halving the alpha means the screen is at most half dimmed, even when fadeAlpha is 1.
            if (fadeAlpha > 0f)
                Draw.Rect(0f, 0f, Level.FullWidth, Level.FullHeight, Color.Black * fadeAlpha * 0.5f);
            // Outlines are drawn before base.Render so they sit beneath the images themselves. The
            // checks skip drawing until IntroSequence has created the arrows or the banners.
            if (leftArrow)
            {
                leftArrow.DrawOutline();
                rightArrow.DrawOutline();
            }
            if (teamBannerA)
            {
                teamBannerA.DrawOutline();
                teamBannerB.DrawOutline();
            }
            base.Render();
        }

        /// <summary>
        /// Shows the tower art, theme name, optional author and mode name, waits for a menu
        /// confirm, then slides everything down and out while clearing the dimming.
        /// </summary>
        private IEnumerator SessionIntroSequence()
        {
            yield return 30;
            Vector2 imageTarget = new Vector2(0f, -50f);
            Color modeColor = Color.Transparent;
            // These images and the text below start transparent or unplaced; the tweens give them
            // their first visible state.
            Image[] images = MapButton.InitVersusStartLevelGraphics(session.MatchSettings.LevelSystem.Theme);
            Add(images);
            OutlineText title = new OutlineText(TFGame.Font, Level.Session.MatchSettings.LevelSystem.Theme.Name);
            title.Scale = Vector2.One * 2f;
            title.Color = Color.Transparent;
            title.OutlineColor = Color.Transparent;
            Add(title);
            OutlineText author = null;
            if (Level.Session.MatchSettings.LevelSystem is CustomLevelSystem)
            {
                string authorName = (Level.Session.MatchSettings.LevelSystem as CustomLevelSystem).Author;
                if (!string.IsNullOrEmpty(authorName))
                {
                    author = new OutlineText(TFGame.Font, "BY " + authorName);
                    author.Color = Color.Transparent;
                    author.OutlineColor = Color.Transparent;
                    Add(author);
                }
            }
            OutlineText mode;
            if (Level.Session.MatchSettings.Mode == Modes.LastManStanding)
            {
                mode = new OutlineText(TFGame.Font, "LAST MAN STANDING");
                mode.Color = Color.Transparent;
                mode.OutlineColor = Color.Transparent;
                Add(mode);
                modeColor = LastManStandingColor;
            }
            else if (Level.Session.MatchSettings.Mode == Modes.HeadHunters)
            {
                mode = new OutlineText(TFGame.Font, "HEADHUNTERS");
                mode.Color = Color.Transparent;
                mode.OutlineColor = Color.Transparent;
                Add(mode);
                modeColor = HeadHuntersColor;
            }
            else if (Level.Session.MatchSettings.Mode == Modes.TeamDeathmatch)
            {
                mode = new OutlineText(TFGame.Font, "TEAM DEATHMATCH");
                mode.Color = Color.Transparent;
                mode.OutlineColor = Color.Transparent;
                Add(mode);
                modeColor = TeamDeathmatchColor;
            }
            else
                mode = null;
            Vector2 modeAdd = Vector2.Zero;
            // With an author line at offset 62, the mode name is pushed 12 further down to 74 so
            // the two do not overlap.
            if (author != null)
                modeAdd = new Vector2(0f, 12f);
            Tween in1 = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 10, false);
            // Picks a random sign so the tower art swings in from a 10 degree tilt (0.1745
            // radians) to either side.
            int choice = Calc.Choose<int>(Calc.Random, new int[] {1, -1});
            in1.OnUpdate = delegate (Tween t)
            {
                Image[] list = images;
                Image image;
                for (int i = 0; i < list.Length; i++)
                {
                    image = list[i];
                    image.Scale = Vector2.One * MathHelper.Lerp(6f, 2f, t.Eased);
                    image.Rotation = MathHelper.Lerp(0.17453294f * choice, 0f, t.Eased);
                    image.Position = Vector2.Lerp(imageTarget + new Vector2(5f, -20f), imageTarget, t.Eased);
                }
            };
            // Reusing OnUpdate as OnStart snaps the images to their starting pose (scale 6,
            // tilted, offset by (5, -20)) the moment Start is called. Without it they would show
            // one frame untransformed.
            in1.OnStart = in1.OnUpdate;
            Add(in1);
            in1.Start();
            // This text tween is created already running, so it overlaps the 10-long image drop.
            // Both start together, and the text finishes 20 later.
            Tween tweenIn = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
            tweenIn.OnUpdate = delegate(Tween t)
            {
                title.Color = Color.White * t.Eased;
                title.OutlineColor = Color.Black * t.Eased * t.Eased * t.Eased;
                title.Position = Vector2.Lerp(imageTarget + new Vector2(0f, 80f), imageTarget + new Vector2(0f, 50f), t.Eased);
                if (author != null)
                {
                    author.Color = Color.White * t.Eased;
                    author.OutlineColor = Color.Black * t.Eased * t.Eased * t.Eased;
                    author.Position = Vector2.Lerp(imageTarget + new Vector2(0f, 92f), imageTarget + new Vector2(0f, 62f), t.Eased);
                }
                if (mode != null)
                {
                    mode.Color = modeColor * t.Eased;
                    mode.OutlineColor = Color.Black * t.Eased * t.Eased * t.Eased;
                    mode.Position = Vector2.Lerp(imageTarget + modeAdd + new Vector2(0f, 92f), imageTarget + modeAdd + new Vector2(0f, 62f), t.Eased);
                }
            };
            Add(tweenIn);
            // The sound, rumble and shake are held until the art finishes dropping, so they land
            // with the impact.
            yield return in1.Wait();
            Subtexture[] variants = MainMenu.VersusMatchSettings.Variants.GetIconsShort();
            // The icons are taken from the main menu's match settings, not from the session.
            if (variants.Length > 0)
                Add(variantsSequence = new Coroutine(VariantsSequence(variants)));
            Sounds.sfx_trainingStartLevelStone.Play(160f, 1f);
            MenuInput.RumblePlayers(1f, 30);
            Level.ScreenShake(20);
            yield return tweenIn.Wait();
            // Waits indefinitely for a menu confirm; there is no timeout.
            while (!MenuInput.Confirm)
            {
                yield return null;
            }
            Sounds.sfx_trainingStartLevelOut.Play(160f, 1f);
            // Everything slides 230 down, keeping its relative layout, because each element keeps
            // the same offset from endTarget as it had from imageTarget.
            Vector2 endTarget = imageTarget + new Vector2(0f, 230f);
            Tween tweenOut = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 30, true);
            tweenOut.OnUpdate = delegate(Tween t)
            {
                Image[] list = images;
                Image image;
                for (int i = 0; i < list.Length; i++)
                {
                    image = list[i];
                    image.Position = Vector2.Lerp(imageTarget, endTarget, t.Eased);
                }
                title.Position = Vector2.Lerp(imageTarget + new Vector2(0f, 50f), endTarget + new Vector2(0f, 50f), t.Eased);
                if (author != null)
                    author.Position = Vector2.Lerp(imageTarget + new Vector2(0f, 62f), endTarget + new Vector2(0f, 62f), t.Eased);
                if (mode != null)
                    mode.Position = Vector2.Lerp(imageTarget + modeAdd + new Vector2(0f, 62f), endTarget + modeAdd + new Vector2(0f, 62f), t.Eased);
                // Clearing the dimming together with the slide-out means the round intro that
                // follows plays over an undimmed level.
                fadeAlpha = 1f - t.Eased;
            };
            Add(tweenOut);
            yield return tweenOut.Wait();
        }

        /// <summary>
        /// Plays the round banner, then "FIGHT!!", starts the music, then tweens everything away
        /// and hands control to the round. Its closing steps start the round and remove this HUD,
        /// so they must stay last.
        /// </summary>
        private IEnumerator IntroSequence()
        {
            // The arrows start diagonally below and to each side, and meet at the centre.
            Vector2 LeftArrowOffset = new Vector2(-160f, 160f);
            Vector2 RightArrowOffset = new Vector2(160f, 160f);
            leftArrow = new Image(TFGame.Atlas["versus/introArrow"]);
            leftArrow.Position = LeftArrowOffset;
            leftArrow.CenterOrigin();
            Add(leftArrow);
            rightArrow = new Image(TFGame.Atlas["versus/introArrow"]);
            rightArrow.Position = RightArrowOffset;
            rightArrow.CenterOrigin();
            rightArrow.FlipX = true;
            Add(rightArrow);
            string roundString;
            if (session.IsInOvertime)
                roundString = "OVERTIME";
            else
                roundString = "ROUND " + (session.RoundIndex + 1);
            OutlineText roundText = new OutlineText(TFGame.Font, roundString, new Vector2(0f, -10f), Monocle.Text.HorizontalAlign.Center, Monocle.Text.VerticalAlign.Center);
            roundText.Scale = Vector2.One * 2f;
            roundText.Color = Calc.HexToColor("F878F8");
            roundText.OutlineOffset = 2;
            Add(roundText);
            Sounds.sfx_multiStartLevel.Play(160f, 1f);
            foreach (Player player in Level.Players)
                player.Indicator.OnIntroStart(true);
            yield return 30;
            if (session.MatchSettings.TeamMode)
            {
                teamBannerA = new Image(TFGame.MenuAtlas["teamA"]);
                teamBannerA.CenterOrigin();
                teamBannerA.Position = new Vector2(-200f, 0f);
                Add(teamBannerA);
                teamBannerB = new Image(TFGame.MenuAtlas["teamB"]);
                teamBannerB.CenterOrigin();
                teamBannerB.Position = new Vector2(200f, 0f);
                Add(teamBannerB);
            }
            Tween in1 = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
            in1.OnUpdate = delegate (Tween t)
            {
                this.leftArrow.Position = Vector2.Lerp(LeftArrowOffset, Vector2.Zero, t.Eased);
                this.rightArrow.Position = Vector2.Lerp(RightArrowOffset, Vector2.Zero, t.Eased);
                if (this.session.MatchSettings.TeamMode)
                {
                    // Squaring Eased makes the banner's squash settle later than its slide: from
                    // 0.5 by 1.5 scale to normal size.
                    this.teamBannerA.Scale.X = this.teamBannerB.Scale.X = MathHelper.Lerp(0.5f, 1f, t.Eased * t.Eased);
                    this.teamBannerA.Scale.Y = this.teamBannerB.Scale.Y = MathHelper.Lerp(1.5f, 1f, t.Eased * t.Eased);
                    this.teamBannerA.Position = Vector2.Lerp(new Vector2(-200f, 0f), new Vector2(-60f, 0f), t.Eased);
                    this.teamBannerB.Position = Vector2.Lerp(new Vector2(200f, 0f), new Vector2(60f, 0f), t.Eased);
                }
            };
            Add(in1);
            yield return 30;
            OutlineText fightText = new OutlineText(TFGame.Font, "FIGHT!!", new Vector2(0f, 10f), Monocle.Text.HorizontalAlign.Center, Monocle.Text.VerticalAlign.Center);
            fightText.Color = Calc.HexToColor("F83800");
            fightText.OutlineColor = Color.Black;
            fightText.OutlineOffset = 2;
            Add(fightText);
            // A null ease leaves Eased equal to the raw progress, so "FIGHT!!" shrinks from scale
            // 8 to 2 at a steady rate.
            Tween in2 = Tween.Create(Tween.TweenMode.Oneshot, null, 10, true);
            in2.OnUpdate = delegate (Tween t)
            {
                fightText.Scale = Vector2.One * MathHelper.Lerp(8f, 2f, t.Eased);
            };
            Add(in2);
            yield return 10;
            Tween tweenIn = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeInOut, 60, true);
            tweenIn.OnUpdate = delegate(Tween t)
            {
                // One full turn, 360 degrees converted to radians. YoYo makes the scale rise to
                // 1.5 at the midpoint and return to 1.
                leftArrow.Rotation = rightArrow.Rotation = t.Eased * 360f * (float)Math.PI/180;
                leftArrow.Scale = rightArrow.Scale = Vector2.One * MathHelper.Lerp(1f, 1.5f, Calc.YoYo(t.Eased));
            };
            Add(tweenIn);
            // The song timer is reset at the same moment the versus music starts, on "FIGHT!!".
            // Overtime gets its own music choice and a slowed cataclysm background.
            Level.Session.SongTimer = 0L;
            session.MatchSettings.LevelSystem.PlayVersusMusic(session.IsInOvertime);
            if (session.IsInOvertime)
                Level.Background.SlowDownCataclysmBG();
            if (Level.Session.MatchSettings.Variants.OffsetWorld)
                Level.OrbLogic.DoOffsetWorldVariant();
            yield return 50;
            // Signals VariantsSequence to start shrinking its icons, ahead of the rest of the
            // exit.
            tweeningOut = true;
            yield return 10;
            Tween t1 = Tween.Create(Tween.TweenMode.Persist, Ease.CubeIn, 20, true);
            // Team mode always exits vertically, because only this branch also moves the banners.
            // Otherwise there is an even chance of a vertical split (fight down, round up) or a
            // horizontal one (fight right, round left).
            if (session.MatchSettings.TeamMode || Calc.Chance(Calc.Random, 0.5f))
                t1.OnUpdate = delegate (Tween t)
                {
                    fightText.Position = Vector2.Lerp(new Vector2(0f, 10f), new Vector2(0f, 140f), t.Eased);
                    // Negating the entry offsets sends each arrow out to the corner opposite where
                    // it came in. For example, the left arrow arrives from (-160, 160) and leaves
                    // toward (160, -160).
                    leftArrow.Position = Vector2.Lerp(Vector2.Zero, -LeftArrowOffset, t.Eased);
                    rightArrow.Position = Vector2.Lerp(Vector2.Zero, -RightArrowOffset, t.Eased);
                    roundText.Position = Vector2.Lerp(new Vector2(0f, -10f), new Vector2(0f, -140f), t.Eased);
                    if (this.session.MatchSettings.TeamMode)
                    {
                        this.teamBannerA.Scale.X = this.teamBannerB.Scale.X = MathHelper.Lerp(1f, 0.5f, t.Eased);
                        this.teamBannerA.Scale.Y = this.teamBannerB.Scale.Y = MathHelper.Lerp(1f, 1.5f, t.Eased);
                        this.teamBannerA.Position = Vector2.Lerp(new Vector2(-60f, 0f), new Vector2(-200f, 0f), t.Eased);
                        this.teamBannerB.Position = Vector2.Lerp(new Vector2(60, 0f), new Vector2(200f, 0f), t.Eased);
                    }
                };
            else
                t1.OnUpdate = delegate (Tween t)
                {
                    fightText.Position = Vector2.Lerp(new Vector2(0f, 10f), new Vector2(200f, 10f), t.Eased);
                    leftArrow.Position = Vector2.Lerp(Vector2.Zero, -LeftArrowOffset, t.Eased);
                    rightArrow.Position = Vector2.Lerp(Vector2.Zero, -RightArrowOffset, t.Eased);
                    roundText.Position = Vector2.Lerp(new Vector2(0f, -10f), new Vector2(-200f, -10f), t.Eased);
                };
            Add(t1);
            yield return 30;
            if (Level.KingIntro)
                Level.KingIntro.GetMad();
            // The round only starts after the whole exit has played. RemoveSelf then takes this
            // HUD, with its tweens and coroutines, out of the scene.
            session.StartRound();
            RemoveSelf();
            yield break;
        }

        /// <summary>
        /// Lays out the variant icons in centred rows below the middle of the screen. It pops them
        /// in one per tick, waits for tweeningOut, then shrinks them one per tick and removes their
        /// holder.
        /// </summary>
        private IEnumerator VariantsSequence(Subtexture[] variants)
        {
            // totalW is the number of icons per row and yOffset the spacing between them, in both
            // directions.
            int totalW = 14;
            int yOffset = 18;
            // The icons live on a separate entity added straight to the scene, so this method must
            // remove it itself at the end.
            Entity holder = new Entity(Position, LayerIndex);
            // One lower depth than this HUD, so the icons draw in front of it.
            holder.Depth = Depth - 1;
            Scene.Add(holder);
            Vector2 start = new Vector2(0f, 50f);
            Vector2[] targets = new Vector2[variants.Length];
            OutlineImage[] images = new OutlineImage[variants.Length];
            for (int i = 0; i < variants.Length; i++)
            {
                int row = i % totalW;
                int col = i / totalW;
                // Per line of icons, rowW is its icon count minus one, which centres a short last
                // line. Example with 16 icons: the first line has rowW 13, so startX is -117 and
                // the icons sit at -117, -99 and so on up to 117, at y 50. Icons 14 and 15 form a
                // second line with rowW 1, startX -9, at (-9, 68) and (9, 68).
                int rowW = Math.Min(totalW, variants.Length - col * totalW) - 1;
                float startX = -rowW * yOffset / 2;
                targets[i] = start + new Vector2(startX + row * yOffset, col * yOffset);
            }
            yield return 5;
            for (int j = 0; j < variants.Length; j++)
            {
                yield return 1;
                OutlineImage image = new OutlineImage(variants[j]);
                image.CenterOrigin();
                image.Position = targets[j];
                // Each icon starts at zero scale and overshoots briefly with BackOut before
                // settling at 1.
                image.Scale = Vector2.Zero;
                holder.Add(image);
                images[j] = image;
                Tween t = Tween.Create(Tween.TweenMode.Oneshot, Ease.BackOut, 12, true);
                t.OnUpdate = delegate (Tween t_)
                {
                    image.Scale = Vector2.One * t_.Eased;
                };
                Add(t);
            }
            // The icons stay up through the title card and round intro until IntroSequence begins
            // its exit.
            while (!tweeningOut)
                yield return null;
            for (int i = 0; i < variants.Length; i++)
            {
                OutlineImage image = images[i];
                Tween t = Tween.Create(Tween.TweenMode.Oneshot, Ease.BackIn, 8, true);
                t.OnUpdate = delegate (Tween t_)
                {
                    image.Scale = Vector2.One * (1f - t_.Eased);
                };
                Add(t);
                yield return 1;
            }
            yield return 10;
            Scene.Remove(holder);
            yield break;
        }
	}
}
