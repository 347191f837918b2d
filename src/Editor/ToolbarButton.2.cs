using System;
using System.IO;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall.Editor
{
    /// <summary>
    /// Round toolbar button with an icon that runs an action on click or hotkey, wobbles on hover
    /// and shows its title below it while hovered.
    /// </summary>
    public class ToolbarButton : EditorUI
    {
        private string title;
        private Image button;
        private Image icon;
        private Action onClick;
        private Func<bool> enabledCheck;
        private Wiggler rotateWiggler;
        private Wiggler scaleWiggler;
        private Vector2 textAt;
        private bool enabled;

        /// <summary>
        /// The 40x40 hit area is offset -20, -20, so it is centered on the position.
        /// </summary>
        public ToolbarButton(Vector2 position, string title, string iconName, Action onClick, Func<bool> enabledCheck = null)
            : base(position, 40, 40, -20, -20)
        {
            this.title = title;
            this.onClick = onClick;
            this.enabledCheck = enabledCheck;
            this.enabled = true;
            
            button = new Image(TFGame.MenuAtlas["editor/toolbarButton/button"]);
            button.CenterOrigin();
            Add(button);

            icon = new Image(TFGame.MenuAtlas["editor/toolbarButton/" + iconName]);
            icon.CenterOrigin();
            Add(icon);

            // When the mouse enters, the rotation wiggle peaks at -20 degrees; on leaving it uses
            // the smaller -5.
            rotateWiggler = Wiggler.Create(20, 5f, null, delegate(float f)
            {
                if (Hovered)
                    button.Rotation = icon.Rotation = -20 * Calc.DegToRad * f;
                else
                    button.Rotation = icon.Rotation = -5 * Calc.DegToRad * f;
            });
            Add(rotateWiggler);

            // A click pulses the scale by up to 10%.
            scaleWiggler = Wiggler.Create(20, 6f, null, delegate(float f)
            {
                button.Scale = icon.Scale = Vector2.One * (1 + 0.1f * f);
            });
            Add(scaleWiggler);

            float titleWidth = TFGame.Font.MeasureString(title).X;
            textAt = Position + new Vector2(0, 25);
            // Keeps the title's center at least title width plus 5 from the left; a 60-wide title
            // on a button at x 30 is drawn at 65.
            textAt.X = Math.Max(textAt.X, titleWidth + 5);
        }

        public override void Update()
        {
            base.Update();

            // Button state
            if (enabledCheck != null)
                enabled = enabledCheck();
        }

        public override void OnMouseEnter()
        {
            if (enabled)
                rotateWiggler.Start();
        }

        public override void OnMouseLeave()
        {
            if (enabled)
                rotateWiggler.Start();
        }

        public override void OnMouseClick(Vector2 localPosition)
        {
            // A click and a hotkey both run the action and the scale pulse, and do nothing while
            // disabled.
            if (enabled)
            {
                onClick();
                scaleWiggler.Start();
            }
        }

        public override void OnHotkey()
        {
            if (enabled)
            {
                onClick();
                scaleWiggler.Start();
            }
        }

        public override void Render()
        {
            // Gray when disabled, otherwise the selection color while hovered and white when not.
            if (!enabled)
                button.Color = Color.Gray;
            else if (Hovered)
                button.Color = EditorScene.SelectedColor;
            else
                button.Color = Color.White;
            
            base.Render(); // Render icon on top

            // Title
            if (Hovered)
                Draw.OutlineTextCentered(TFGame.Font, title, textAt, Color.White, 2);
        }
    }
}
