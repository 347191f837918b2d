/*
 * Builds one column of control icons and gray labels for each distinct player input, slides the
 * group down onto the screen, holds it until menu confirm, then slides it off the bottom. Every
 * image and text is added as a child at an offset from the entity position, so Sequence only
 * tweens Position to move them all. Render draws the backing panels at the same column offsets
 * before the children. Sequence ends by calling the optional callback and only then setting
 * Finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
    /// <summary>
    /// Displays the controls of every active player input in a panel that flies in and leaves on confirm.
    /// </summary>
    public class IntroControls : HUD
    {
        private Action onComplete;

        public bool Finished { get; private set; }

        /// <summary>
        /// Number of columns, which equals the number of distinct input names among joined players;
        /// Render repeats the layout from it.
        /// </summary>
        private int amount;

        public IntroControls(Action onComplete = null)
        {
            this.onComplete = onComplete;
            // Starts above the screen at x 160; Sequence moves it to y 120 and later to y 360, and
            // every child moves with it.
            Position = new Vector2(160f, -120f);
            Depth = -11000;

            Add(new Coroutine(Sequence()));

            // used and active grow together: used holds names for the duplicate check and active
            // holds the matching inputs, so players sharing one input (same Name) produce a single
            // column.
            List<string> used = new List<string>();
            List<PlayerInput> active = new List<PlayerInput>();
            // Slots are scanned in order, so columns follow the first slot that uses each input.
            for (int i = 0; i < 4; i++)
            {
                PlayerInput input = TFGame.PlayerInputs[i];
                // Get Buttons and Bindings from Player Inputs that are being used
                if (input != null && TFGame.Players[i] && !used.Contains(input.Name))
                {
                    used.Add(input.Name);
                    active.Add(input);
                }
            }
            amount = used.Count;
            for (int i = 0; i < active.Count; i++)
            {
                PlayerInput input = active[i];
                // Columns are 76 apart and centered on the entity: with amount 3, width is 152 and
                // offsets are -76, 0, 76; with amount 2, width is 76 and offsets are -38, 38.
                int width = 76 * (amount - 1);
                int height = 176;
                // The move row sits at y -72 (-88 + 16); each later row is 44 lower, giving jump
                // at -28, shoot at 16 and dodge at 60, with the input icon above at -102.
                Vector2 at = new Vector2(-width / 2 + 76 * i, -height / 2 + 16);

                // Icon
                Image icon = new Image(input.Icon);
                icon.CenterOrigin();
                icon.Position = new Vector2(at.X, -height / 2 - 30 + 16);
                Add(icon);

                // Move / Move + Aim
                Image img;
                // An input with one combined move icon shows it alone; otherwise the four
                // direction icons form a cross, up on top and left, down, right side by side below
                // it.
                if (input.MoveIcon != null)
                {
                    img = new Image(input.MoveIcon);
                    img.CenterOrigin();
                    img.Position = at;
                    Add(img);
                }
                else
                {
                    img = new Image(input.UpIcon);
                    img.CenterOrigin();
                    img.Position = at + new Vector2(0, -7);
                    Add(img);

                    img = new Image(input.DownIcon);
                    img.CenterOrigin();
                    img.Position = at + new Vector2(0, 8);
                    Add(img);

                    img = new Image(input.LeftIcon);
                    img.CenterOrigin();
                    img.Position = at + new Vector2(-13, 8);
                    Add(img);

                    img = new Image(input.RightIcon);
                    img.CenterOrigin();
                    img.Position = at + new Vector2(13, 8);
                    Add(img);
                }

                Text txt = new Text(TFGame.Font,
                    "MOVE",
                    at + new Vector2(0, 20), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
                txt.Color = Color.Gray;
                Add(txt);

                Text txt2 = new Text(TFGame.Font,
                    "+ AIM",
                    at + new Vector2(0, 26), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
                txt2.Color = Color.Gray;
                Add(txt2);

                // Advancing at moves the anchor down for the next row; each row places its icon
                // and labels relative to the new value.
                at += Vector2.UnitY * 44;

                // Jump
                img = new Image(input.JumpIcon);
                img.CenterOrigin();
                img.Position = at + new Vector2(0, 3);
                Add(img);
                txt = new Text(TFGame.Font,
                    "JUMP",
                    at + new Vector2(0, 18), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
                txt.Color = Color.Gray;
                Add(txt);

                at += Vector2.UnitY * 44;

                // Shoot
                img = new Image(input.ShootIcon);
                img.CenterOrigin();
                img.Position = at + new Vector2(0, 3);
                Add(img);
                txt = new Text(TFGame.Font,
                    "SHOOT",
                    at + new Vector2(0, 18), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
                txt.Color = Color.Gray;
                Add(txt);

                at += Vector2.UnitY * 44;

                // Dodge + Catch
                img = new Image(input.DodgeIcon);
                img.CenterOrigin();
                img.Position = at + new Vector2(0, 1);
                Add(img);
                txt = new Text(TFGame.Font,
                    "DODGE",
                    at + new Vector2(0, 18), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
                txt.Color = Color.Gray;
                Add(txt);
                txt = new Text(TFGame.Font,
                    "+ CATCH",
                    at + new Vector2(0, 24), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
                txt.Color = Color.Gray;
                Add(txt);
            }
        }

        public override void Render()
        {
            // Each 60-wide panel is shifted by -30 so it is centered on its column, and it spans y
            // -100 to 106 around the entity.
            int width = 76 * (amount - 1);
            for (int i = 0; i < amount; i++)
                MenuPanel.DrawPanel(X - width / 2 + 76 * i - 30, Y - 100, 60, 206);
            // Children are drawn after the panels so icons and labels appear on top.
            base.Render();
        }

        private IEnumerator Sequence()
        {
            Sounds.sfx_multiStartLevelControlFlyin.Play(160, 1f);
            // The fly-in sound starts first; the tween begins only after this wait of 20.
            yield return 20;
            Tween tween;
            Add(tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true));
            tween.OnUpdate =
                (Tween t) =>
                {
                    // CubeOut makes the panel decelerate into its resting place.
                    Position = Vector2.Lerp(new Vector2(160f, -120f), new Vector2(160f, 120f), t.Eased);
                };
            yield return tween.Wait();

            // Wait for confirm
            while (!MenuInput.Confirm)
                yield return 0;

            // Confirm is polled once per coroutine step; after it is seen, a CubeIn tween
            // accelerates the panel down to y 360, past the bottom edge.
            Sounds.sfx_multiStartLevelControlFlyout.Play(160, 1f);
            Tween tween2;
            Add(tween2 = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 20, true));
            tween2.OnUpdate =
                (Tween t) =>
                {
                    Position = Vector2.Lerp(new Vector2(160f, 120f), new Vector2(160f, 360f), t.Eased);
                };
            yield return tween2.Wait();

            if (onComplete != null)
                onComplete();

            Finished = true;
            yield break;
        }

        /// <summary>
        /// Draws a 180x70 panel centered on the given offset from Position, with icons at x -60,
        /// -20, 20 and 60 and their labels 22 below the icon row.
        /// </summary>
        private void DrawGamepadControls(Vector2 at)
        {
            Vector2 at2 = Position + at + new Vector2(0, -8);
            Vector2 at3 = Position + at + new Vector2(0, 14);

            MenuPanel.DrawPanel(Position.X + at.X - 90, Position.Y + at.Y - 35, 180, 70);

            Draw.TextureCentered(TFGame.MenuAtlas["controls/gamepad/move"], at2 + new Vector2(-60, 0), Color.White);
            Draw.TextCentered(TFGame.Font, "MOVE", at3 + new Vector2(-60, -3), Color.White);
            Draw.TextCentered(TFGame.Font, "+ AIM", at3 + new Vector2(-60, 3), Color.White);

            Draw.TextureCentered(TFGame.MenuAtlas["controls/gamepad/confirm"], at2 + new Vector2(-20, 0), Color.White);
            Draw.TextCentered(TFGame.Font, "JUMP", at3 + new Vector2(-20, 0), Color.White);

            Draw.TextureCentered(TFGame.MenuAtlas["controls/gamepad/shoot"], at2 + new Vector2(20, 0), Color.White);
            Draw.TextCentered(TFGame.Font, "SHOOT", at3 + new Vector2(20, 0), Color.White);

            Draw.TextureCentered(TFGame.MenuAtlas["controls/gamepad/alt"], at2 + new Vector2(60, 0), Color.White);
            Draw.TextCentered(TFGame.Font, "DODGE", at3 + new Vector2(60, 0), Color.White);
        }

        /// <summary>
        /// Same layout as DrawGamepadControls with keyboard textures; the back texture is labeled
        /// SHOOT.
        /// </summary>
        private void DrawKeyboardControls(Vector2 at)
        {
            Vector2 at2 = Position + at + new Vector2(0, -8);
            Vector2 at3 = Position + at + new Vector2(0, 14);

            MenuPanel.DrawPanel(Position.X + at.X - 90, Position.Y + at.Y - 35, 180, 70);

            Draw.TextureCentered(TFGame.MenuAtlas["controls/keyboard/move"], at2 + new Vector2(-60, 0), Color.White);
            Draw.TextCentered(TFGame.Font, "MOVE", at3 + new Vector2(-60, -3), Color.White);
            Draw.TextCentered(TFGame.Font, "+ AIM", at3 + new Vector2(-60, 3), Color.White);

            Draw.TextureCentered(TFGame.MenuAtlas["controls/keyboard/confirm"], at2 + new Vector2(-20, 0), Color.White);
            Draw.TextCentered(TFGame.Font, "JUMP", at3 + new Vector2(-20, 0), Color.White);

            Draw.TextureCentered(TFGame.MenuAtlas["controls/keyboard/back"], at2 + new Vector2(20, 0), Color.White);
            Draw.TextCentered(TFGame.Font, "SHOOT", at3 + new Vector2(20, 0), Color.White);

            Draw.TextureCentered(TFGame.MenuAtlas["controls/keyboard/alt"], at2 + new Vector2(60, 0), Color.White);
            Draw.TextCentered(TFGame.Font, "DODGE", at3 + new Vector2(60, 0), Color.White);
        }
    }
}
