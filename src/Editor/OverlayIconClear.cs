/*
 * A button that wipes the level icon through the icon editor it was given, drawn dark and doing
 * nothing whenever that editor reports there is nothing to clear.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Monocle;

namespace TowerFall.Editor
{
    public class OverlayIconClear : OverlayThemeButton
    {
        private OverlayIconEditor editor;

        public OverlayIconClear(OverlayIconEditor editor, Vector2 position) : base(position, MapButton.TowerType.Normal, TFGame.EditorAtlas["overlay/icon/clear"])
        {
            this.editor = editor;
            Scale = 2f;
        }

        public override void Update()
        {
            base.Update();
            // Re-read every frame, so the dark look follows the editor's CanClear state without
            // any notification.
            Darkened = !this.editor.CanClear;
        }

        public override void OnMouseEnter()
        {
            base.OnMouseEnter();
            if (this.editor.CanClear)
                RotateWiggle();
        }

        public override void OnMouseClick(Vector2 localPosition)
        {
            base.OnMouseClick(localPosition);
            // The wiggle, the clear and the sound happen only when a clear is allowed.
            if (this.editor.CanClear)
            {
                ScaleWiggle(false);
                this.editor.Clear();
                Sounds.ed_clear.Play(160f, 1f);
            }
        }
    }
}
