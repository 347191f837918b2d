/*
 * An undo button for the icon editor that can be triggered by a click or by a Z hotkey registered
 * with the overlay. Both paths run the same check, wiggle, sound and undo. The button is drawn
 * dark while the editor has nothing to undo.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Monocle;

namespace TowerFall.Editor
{
    public class OverlayIconUndo : OverlayThemeButton
    {
        private OverlayIconEditor editor;

        public OverlayIconUndo(OverlayIconEditor editor, Vector2 position) : base(position, MapButton.TowerType.Normal, TFGame.EditorAtlas["overlay/icon/undo"])
        {
            this.editor = editor;
            Scale = 2f;
        }

        public override void Added()
        {
            base.Added();
            // Binds Z to this button, so OnHotkey below is called when it is pressed.
            Overlay.RegisterHotkey(this, Keys.Z, true, true);
        }

        public override void Update()
        {
            base.Update();
            // Polled every frame, so the dark look tracks the editor's undo history.
            Darkened = !this.editor.CanUndo;
        }

        public override void OnMouseEnter()
        {
            base.OnMouseEnter();
            if (this.editor.CanUndo)
                RotateWiggle();
        }

        public override void OnHotkey(Keys key, bool repeating)
        {
            base.OnHotkey(key, repeating);
            // The key can be pressed while the button is dark, so the CanUndo guard matters here
            // as much as it does for clicks.
            if (editor.CanUndo)
            {
                ScaleWiggle(false);
                Sounds.ed_undo.Play(160f, 1f);
                editor.Undo();
            }
        }

        public override void OnMouseClick(Vector2 localPosition)
        {
            base.OnMouseClick(localPosition);
            if (editor.CanUndo)
            {
                ScaleWiggle(false);
                Sounds.ed_undo.Play(160f, 1f);
                editor.Undo();
            }
        }
    }
}
