/*
 * Builds and animates one player's card on the versus match results screen. The constructor
 * assembles a background, a bordered win or lose portrait and a gem, all chosen by whether the
 * player won. TweenIn slides the card from tweenFrom to tweenTo and then settles it a few pixels
 * up or down. DoSequence starts a coroutine that reveals three stat rows and then the awards, one
 * after another, each placed relative to the portrait. Finished becomes true only when that
 * coroutine ends, and TweenOut returns the card to tweenFrom from wherever it currently is.
 */
using System;
using System.Collections.Generic;
using Monocle;
using Microsoft.Xna.Framework;
using System.Collections;

namespace TowerFall
{
    public class VersusPlayerMatchResults : HUD
    {
        /// <summary>
        /// Portrait frame colours: the first for a winner, the second for everyone else.
        /// </summary>
        private static readonly Color WinBorder = Monocle.Calc.HexToColor("FFE23F");
        private static readonly Color LoseBorder = Monocle.Calc.HexToColor("896B61");

        
        private Session session;
        private int playerIndex;
        private int characterIndex;
        /// <summary>
        /// tweenFrom is both the starting point of TweenIn and the destination of TweenOut, while
        /// tweenTo is where the card rests.
        /// </summary>
        private Vector2 tweenFrom;
        private Vector2 tweenTo;
        private List<AwardInfo> awards;
        private Image bg;
        private Image portrait;
        private Sprite<string> gem;
        private bool won;
        private VersusMatchResults matchResults;
        /// <summary>
        /// Set only for winners whose character index is 0 to 3; otherwise both vectors stay zero.
        /// </summary>
        private Vector2 particlesAt;
        private Vector2 particlesRange;

        /// <summary>
        /// Raised at the very end of Sequence, after the last award's wait.
        /// </summary>
        public bool Finished;
        

        
        /// <summary>
        /// Position starts at tweenFrom, so the card sits away from its resting spot until TweenIn
        /// runs.
        /// </summary>
        public VersusPlayerMatchResults(Session session,VersusMatchResults matchResults, int playerIndex, Vector2 tweenFrom, Vector2 tweenTo, List<AwardInfo> awards)
        {
            this.session = session;
            this.matchResults = matchResults;
            this.playerIndex = playerIndex;
            Position = this.tweenFrom = tweenFrom;

            this.tweenTo = tweenTo;
            this.awards = awards;
            characterIndex = TFGame.Characters[playerIndex];
            won = session.MatchStats[playerIndex].Won;

            bg = new Image(TFGame.MenuAtlas[won ? "versusResults/winnerbg" : "versusResults/bg"]);
            bg.CenterOrigin();
            Add(bg);

            ArcherData ad = ArcherData.Get(TFGame.Characters[playerIndex], TFGame.AltSelect[playerIndex]);

            if (won)
                portrait = new Image(ad.Portraits.Win);
            else
                portrait = new Image(ad.Portraits.Lose);
            portrait.CenterOrigin();
            // Both images are centred, so this puts the portrait's top edge 15 px below the
            // background's top edge; for example, with a bg height of 200 and a portrait height of
            // 60, the offset is -100 + 30 + 15 = -55, which puts the portrait top at -85.
            portrait.Position = bg.Position + Vector2.UnitY * (-bg.Height / 2 + portrait.Height / 2 + 15);
            // A rectangle 1 px larger on every side, added before the portrait so it shows only as
            // a thin frame around it.
            var pborder = new DrawRectangle(portrait.X - portrait.Width / 2 - 1, portrait.Y - portrait.Height / 2 - 1, portrait.Width + 2, portrait.Height + 2, won ? WinBorder : LoseBorder);
            Add(pborder);
            Add(portrait);

            gem = TFGame.MenuSpriteData.GetSpriteString(ad.Gems.Menu);
            if (won)
                gem.Play("on");
            else
                gem.Play("off");
            // Centres the gem on the background's top edge.
            gem.Position = -Vector2.UnitY * bg.Height / 2;
            // Hidden so that the base render skips it; Render draws it last, with an outline, so
            // it sits above everything else.
            gem.Visible = false;
            Add(gem);

            if (won)
            {
                // Particle area chosen per character index; any other index leaves the area at
                // zero.
                switch (characterIndex)
                {
                    case 0:
                        particlesAt = new Vector2(21, 11);
                        particlesRange = new Vector2(11, 7);
                        break;
                    case 1:
                        particlesAt = new Vector2(29, 8);
                        particlesRange = new Vector2(14, 6);
                        break;
                    case 2:
                        particlesAt = new Vector2(29, 10);
                        particlesRange = new Vector2(10, 8);
                        break;
                    case 3:
                        particlesAt = new Vector2(25, 14);
                        particlesRange = new Vector2(15, 6);
                        break;
                }
            }
        }
        

        /// <summary>
        /// Slides the card into place, waits 30, then nudges it 4 px: up for a winner, down for a
        /// loser.
        /// </summary>
        public void TweenIn()
        {
            Tween tin = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
            tin.OnUpdate = delegate(Tween t)
            {
                Position = Vector2.Lerp(tweenFrom, tweenTo, t.Eased);
            };
            tin.OnComplete = delegate(Tween t)
            {
                Alarm.Set(this, 30, delegate()
                {
                    Vector2 start = tweenTo, end = tweenTo + Vector2.UnitY * 4 * (won ? -1 : 1);

                    Tween ttt = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
                    ttt.OnUpdate = delegate(Tween tt)
                    {
                        // The settle is rounded to whole pixels, unlike the main slide.
                        Position = Calc.Round(Vector2.Lerp(start, end, tt.Eased));
                    };
                    Add(ttt);

                    // Only a winner's controller rumbles, and it does so when the settle starts.
                    if (won)
                        TFGame.PlayerInputs[playerIndex].Rumble(0.4f, 30);
                });
            };
            Add(tin);
        }

        /// <summary>
        /// Starts from the current Position rather than tweenTo, so it also begins cleanly from a
        /// partly tweened spot; it uses CubeIn so the card accelerates away.
        /// </summary>
        public void TweenOut()
        {
            Vector2 start = Position;
            Tween t = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 30, true);
            t.OnUpdate = delegate(Tween tt)
            {
                Position = Vector2.Lerp(start, tweenFrom, t.Eased);
            };
            Add(t);
        }


        /// <summary>
        /// Runs Sequence as a coroutine on this entity.
        /// </summary>
        public void DoSequence()
        {
            Add(new Coroutine(Sequence()));
        }

        /// <summary>
        /// The gem is drawn after the base render because it was hidden from it.
        /// </summary>
        public override void Render()
        {
            base.Render();
            gem.DrawOutline();
            gem.Render();
        }

        /// <summary>
        /// Waits 30 before the first row and 30 between rows. Each row starts transparent 20 px to
        /// the left of its end point and slides in while fading up.
        /// </summary>
        private IEnumerator Sequence()
        {
            yield return 30;

            // KILLS
            Vector2 end = portrait.Position + Vector2.UnitY * (portrait.Height / 2 + 10);
            Vector2 start = end + Vector2.UnitX * -20;
            var killsNum = session.MatchStats[playerIndex].Kills.Kills;
            var killsText = new OutlineText(TFGame.Font, "KILLS: " + killsNum, start, Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
            killsText.Color = Color.Transparent;
            killsText.OutlineColor = Color.Transparent;
            Add(killsText);

            Tween kin = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
            kin.OnUpdate = delegate(Tween t)
            {
                killsText.Position = Vector2.Lerp(start, end, t.Eased);
                killsText.Color = Color.White * t.Eased;
                // The outline alpha is squared so it trails the fill: at an eased value of 0.5 the
                // fill is 0.5 and the outline is 0.25.
                killsText.OutlineColor = Color.Black * t.Eased * t.Eased;
            };
            Add(kin);

            yield return 30;
            
            // DEATHS
            end = portrait.Position + Vector2.UnitY * (portrait.Height / 2 + 20);
            start = end + Vector2.UnitX * -20;

            // Environment deaths are left out; for example, 5 total deaths with 2 from the
            // environment shows 3.
            var killsNum2 = session.MatchStats[playerIndex].Deaths.Total - session.MatchStats[playerIndex].Deaths.Environment;
            var deathsText = new OutlineText(TFGame.Font, "DEATHS: " + killsNum2, start, Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
            deathsText.Color = Color.Transparent;
            deathsText.OutlineColor = Color.Transparent;
            Add(deathsText);

            Tween din = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
            din.OnUpdate = delegate(Tween t)
            {
                deathsText.Position = Vector2.Lerp(start, end, t.Eased);
                deathsText.Color = Color.White * t.Eased;
                deathsText.OutlineColor = Color.Black * t.Eased * t.Eased;
            };
            Add(din);

            yield return 30;

            // SELF KILLS
            end = portrait.Position + Vector2.UnitY * (portrait.Height / 2 + 30);
            start = end + Vector2.UnitX * -20;

            OutlineText selfText;
            // The third row depends on mode flags read from Level.Session: team mode with team
            // revive shows revives; team mode alone adds self kills, team kills and environment
            // deaths; otherwise it adds self-kill deaths and environment deaths.
            if (Level.Session.MatchSettings.TeamMode && Level.Session.MatchSettings.Variants.TeamRevive)
            {
                var revivesNum = (session.MatchStats[playerIndex].Revives);
                selfText = new OutlineText(TFGame.Font, "REVIVES: " + revivesNum, start, Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
            }
            else if (Level.Session.MatchSettings.TeamMode)
            {
                var killsNum3 = (session.MatchStats[playerIndex].Kills.SelfKills + session.MatchStats[playerIndex].Kills.TeamKills + session.MatchStats[playerIndex].Deaths.Environment);
                selfText = new OutlineText(TFGame.Font, "TEAM: " + killsNum3, start, Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
            }
            else
            {
                var killsNum3 = (session.MatchStats[playerIndex].Deaths.SelfKills + session.MatchStats[playerIndex].Deaths.Environment);
                selfText = new OutlineText(TFGame.Font, "SELF: " + killsNum3, start, Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
            }
            selfText.Color = Color.Transparent;
            selfText.OutlineColor = Color.Transparent;
            Add(selfText);

            Tween sin = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
            sin.OnUpdate = delegate(Tween t)
            {
                selfText.Position = Vector2.Lerp(start, end, t.Eased);
                selfText.Color = Color.White * t.Eased;
                selfText.OutlineColor = Color.Black * t.Eased * t.Eased;
            };
            Add(sin);

            yield return 30;
            
            // AWARDS
            for (int i1 = 0; i1 < awards.Count; i1++)
            {
                var ai = awards[i1];
                // Award rows begin 46 px below the portrait's bottom and are 30 px apart, so the
                // second award's icon ends at +76; its text ends 10 px below the icon.
                Vector2 iconEnd = portrait.Position + Vector2.UnitY * (portrait.Height / 2 + 46 + i1 * 30);
                Vector2 iconStart = iconEnd + Vector2.UnitX * -20;
                Vector2 textEnd = iconEnd + Vector2.UnitY * 10;
                Vector2 textStart = textEnd + Vector2.UnitX * -20;
                
                
                // The icon starts oversized at 1.5, transparent, and on animation 0.
                var icon = ai.GetSprite(false);
                icon.CenterOrigin();
                icon.Position = iconStart;
                icon.Scale = Vector2.One * 1.5f;
                icon.Color = Color.Transparent;
                icon.Play(0);

                int anim = 0;
                // Whenever a non-looping animation finishes, the next animation index plays,
                // chaining until a looping one is reached.
                icon.OnAnimationComplete = delegate(Sprite<int> s)
                {
                    if (!icon.Looping)
                        icon.Play(++anim);
                };
                Add(icon);

                var aNames = ai.GetDrawName(TFGame.Characters[playerIndex], TFGame.AltSelect[playerIndex]);
                // A draw name can have several lines; each becomes its own text, and ain2 stacks
                // them 6 px apart.
                var texts = new OutlineText[aNames.Length];
                for (int i2 = 0; i2 < aNames.Length; i2++)
                {
                    var at = new OutlineText(TFGame.Font, aNames[i2], textStart, Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
                    at.Color = Color.Transparent;
                    at.OutlineColor = Color.Transparent;
                    Add(at);
                    texts[i2] = at;
                }
                

                // Over 20 the icon fades in, turns from -20° to upright and slides in; when that
                // finishes, a second 20-step tween shrinks it from 1.5 to 1 and brings its text
                // lines in.
                Tween ain = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
                ain.OnUpdate = delegate(Tween t)
                {
                    icon.Color = Color.White * t.Eased;
                    icon.Rotation = MathHelper.Lerp(MathHelper.ToRadians(-20), 0, t.Eased);
                    icon.Position = Vector2.Lerp(iconStart, iconEnd, t.Eased);
                };
                ain.OnComplete = delegate(Tween t)
                {
                    Tween ain2 = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 20, true);
                    ain2.OnUpdate = delegate(Tween tt)
                    {
                        icon.Scale = Vector2.One * MathHelper.Lerp(1.5f, 1, tt.Eased);
                        for (int i = 0; i < texts.Length; i++)
                        {
                            texts[i].Position = Vector2.Lerp(textStart, textEnd, tt.Eased) + Vector2.UnitY * 6 * i;
                            texts[i].Color = Color.White * tt.Eased;
                            texts[i].OutlineColor = Color.Black * t.Eased * tt.Eased;
                        }
                    };
                    Add(ain2);
                };
                Add(ain);
                
                // The first and second awards each have their own sound; the third and any later
                // award share one.
                if (i1 == 0)
                    Sounds.sfx_statscreenReward1.Play(X);
                else if (i1 == 1)
                    Sounds.sfx_statscreenReward2.Play(X);
                else
                    Sounds.sfx_statscreenReward3.Play(X);

                // 40 covers both 20-step tweens before the next award begins.
                yield return 40;
            }

            // With no awards, this is reached 30 after the third stat row.
            Finished = true;
        }
    }
}
