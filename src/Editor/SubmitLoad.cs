/*
 * A SELECT TOWER button that plays a sound on hover. On click it opens a blocking file dialog that
 * starts in the workshop directory, and it hands the chosen path to Submit.Load.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall.Editor
{
    public class SubmitLoad : EditorUI
    {
        private Image button;

        public SubmitLoad(Vector2 position)
            : base(position, 300, 40, -150, -20)
        {
            this.button = new Image(TFGame.EditorAtlas["bigButton"]);
            this.button.CenterOrigin();
            this.button.Scale = Vector2.One * 2f;
            this.Add(this.button);
        }

        public override void Render()
        {
            // Only hover changes the tint here, because this button has no disabled state.
            if (this.Hovered)
                this.button.Color = EditorScene.SelectedColor;
            else
                this.button.Color = Color.White;
            base.Render();
            Draw.TextCentered(TFGame.Font, "SELECT TOWER", this.Position, Color.Black, 3f);
        }

        public override void OnMouseEnter()
        {
            base.OnMouseEnter();
            Sounds.ed_buttonMouse.Play();
        }

        public override void OnMouseClick(Vector2 localPosition)
        {
            base.OnMouseClick(localPosition);
            Sounds.ed_buttonClick.Play();
            XNAFileDialog.StartDirectory = EditorBase.WorkshopDirectory;
            // ShowDialogSynchronous blocks until the dialog closes. XNAFileDialog.Path is read
            // only when it returns true, so a cancelled dialog loads nothing.
            if (XNAFileDialog.ShowDialogSynchronous("Load a .tower file", null))
            {
                Submit.Load(XNAFileDialog.Path);
            }
        }
    }
}
