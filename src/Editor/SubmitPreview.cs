/*
 * Shows the 320×240 tower preview image and lets the user drag the tower tile's placement across
 * it. A click starts a drag, Update then follows the mouse each frame, and OnUnClick ends the
 * drag. Both paths map the point through GetPos, store it in the workshop data's PreviewTileAt,
 * and ask Submit.Preview to redraw only when the point actually changed. Until Enable supplies a
 * texture, only a faint gray box is drawn and clicks do nothing.
 */
using System;
using Monocle;
using TowerFall;
using Microsoft.Xna.Framework;

namespace TowerFall.Editor
{
    public class SubmitPreview : EditorUI
    {
        private Subtexture subtexture;
        private bool clicking;

        public SubmitPreview(Vector2 position)
            : base(position, 320, 240, -160, -120)
        {
        }

        public void Enable(Subtexture subtexture)
        {
            this.subtexture = subtexture;
        }

        public override void Render()
        {
            base.Render();
            if (this.subtexture != null)
            {
                // The outline is 2 pixels larger than the 320×240 image on every side and centered
                // on Position. It turns yellow while hovered or dragging.
                Draw.HollowRect((float)(this.X - 162), (float)(this.Y - 122), 324f, 244f, ((this.Hovered || this.clicking) ? Color.Yellow : Color.White));
                Draw.TextureCentered(this.subtexture, this.Position);
                // While dragging, faint crosshair lines mark the image's center axes, which are
                // the center snap lines in GetPos.
                if (this.clicking)
                {
                    Color color = Color.White * 0.5f;
                    Draw.Line(new Vector2(this.X - 162, this.Y), new Vector2(this.X + 162, this.Y), color);
                    Draw.Line(new Vector2(this.X, this.Y - 122), new Vector2(this.X, this.Y + 122), color);
                }
                return;
            }
            Draw.Rect((float)this.Left, (float)this.Top, (float)this.Width, (float)this.Height, Color.Gray * 0.2f);
        }

        public override void Update()
        {
            base.Update();
            if (this.subtexture != null)
            {
                if (this.clicking)
                {
                    // The mouse position is turned into an offset from Position, which is the same
                    // space OnMouseClick receives as localPosition.
                    Vector2 pos = this.GetPos(MInput.Mouse.Position - this.Position);
                    if (pos != this.Submit.Tower.Workshop.PreviewTileAt)
                    {
                        this.Submit.Tower.Workshop.PreviewTileAt = pos;
                        this.Submit.Preview.HandleGraphicsReset();
                    }
                }
            }
        }

        public override void OnMouseClick(Vector2 localPosition)
        {
            base.OnMouseClick(localPosition);
            if (this.subtexture != null)
            {
                this.clicking = true;
                Vector2 pos = this.GetPos(localPosition);
                if (pos != this.Submit.Tower.Workshop.PreviewTileAt)
                {
                    this.Submit.Tower.Workshop.PreviewTileAt = pos;
                    this.Submit.Preview.HandleGraphicsReset();
                }
            }
        }

        public override void OnUnClick()
        {
            base.OnUnClick();
            this.clicking = false;
        }

        private Vector2 GetPos(Vector2 localPosition)
        {
            // The margin keeps the tile inside the image and grows by 15 pixels per scale step. At
            // the default scale of 3 it is 55, so X is limited to 55..265 and Y to 55..185.
            float margin = (float)(10 + 15 * this.Submit.Tower.Workshop.PreviewTileScale);
            Vector2 ret = Vector2.Zero;
            // Adding 160 and 120 converts the offset from the image center into pixel coordinates
            // from the image's top-left corner.
            ret.X = MathHelper.Clamp(localPosition.X + 160f, margin, 320f - margin);
            ret.Y = MathHelper.Clamp(localPosition.Y + 120f, margin, 240f - margin);
            // The snaps run in order toward the near edge, the center and the far edge. For
            // example, with a margin of 55, X = 165 snaps to the center at 160.
            ret.X = this.Snap(ret.X, margin);
            ret.X = this.Snap(ret.X, 160f);
            ret.X = this.Snap(ret.X, 320f - margin);
            ret.Y = this.Snap(ret.Y, margin);
            ret.Y = this.Snap(ret.Y, 120f);
            ret.Y = this.Snap(ret.Y, 240f - margin);
            return ret;
        }

        private float Snap(float at, float target)
        {
            // The snap range is 8 pixels, inclusive, on either side of the target.
            if (Math.Abs(at - target) <= 8f)
                return target;
            return at;
        }
    }
}
