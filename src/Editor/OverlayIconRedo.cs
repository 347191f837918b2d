/*
 * A redo button for the icon editor that can be triggered by a click or by a Y hotkey registered
 * with the overlay. Both paths run the same check, wiggle, sound and redo. The button is drawn
 * dark while the editor has nothing to redo.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Monocle;

namespace TowerFall.Editor
{
    public class OverlayIconRedo : OverlayThemeButton
    {
        private OverlayIconEditor editor;

        public OverlayIconRedo(OverlayIconEditor editor, Vector2 position) : base(position, MapButton.TowerType.Normal, TFGame.EditorAtlas["overlay/icon/redo"])
        {
            this.editor = editor;
            Scale = 2f;
        }

        public override void Added()
        {
            base.Added();
            // Binds Y to this button, so OnHotkey below is called when it is pressed.
            Overlay.RegisterHotkey(this, Keys.Y, true, true);
        }

        public override void Update()
        {
            base.Update();
            // Polled every frame, so the dark look tracks the editor's redo history.
            Darkened = !this.editor.CanRedo;
        }

        public override void OnMouseEnter()
        {
            base.OnMouseEnter();
            if (this.editor.CanRedo)
                RotateWiggle();
        }

        public override void OnHotkey(Keys key, bool repeating)
        {
            base.OnHotkey(key, repeating);
            // The key can be pressed while the button is dark, so the CanRedo guard matters here
            // as much as it does for clicks.
            if (editor.CanRedo)
            {
                ScaleWiggle(false);
                Sounds.ed_redo.Play(160f, 1f);
                editor.Redo();
            }
        }

        public override void OnMouseClick(Vector2 localPosition)
        {
            base.OnMouseClick(localPosition);
            if (editor.CanRedo)
            {
                ScaleWiggle(false);
                Sounds.ed_redo.Play(160f, 1f);
                editor.Redo();
            }
        }
    }
}
