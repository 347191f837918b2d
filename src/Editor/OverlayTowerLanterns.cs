/*
 * A picker that cycles the level's lantern style on each click and shows a framed preview picture
 * above an arrow. The preview is built in Added from the level's current style. A click advances
 * the style, swaps the preview, has the editor redraw its lanterns and marks the level changed.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall.Editor
{
    public class OverlayTowerLanterns : EditorUI
    {
        /// <summary>
        /// The preview's centre sits 115 above the control; the frame in Render is drawn around
        /// that point.
        /// </summary>
        private const int PREV_Y = -115;
        private Image preview;
        private Wiggler scaleWiggler;
        private Wiggler rotateWiggler;

        public OverlayTowerLanterns(Vector2 position) : base(position, 30, 30, -15, -15)
        {
            rotateWiggler = Wiggler.Create(20, 4f, null, null, false, false);
            Add(rotateWiggler);
            scaleWiggler = Wiggler.Create(20, 4f, null, null, false, false);
            Add(scaleWiggler);
        }

        public override void Added()
        {
            base.Added();
            // The image name ends in the style's numeric value; for example, style 2 loads
            // "overlay/tower/torch2", so each style needs an image named this way.
            preview = new Image(TFGame.EditorAtlas["overlay/tower/torch" + (int)Editor.Tower.Lanterns]);
            preview.CenterOrigin();
            preview.Position = Vector2.UnitY * PREV_Y;
            Add(preview);
        }

        public override void Render()
        {
            base.Render();
            // A 166 x 126 frame centred on the preview: its top-left corner is 83 left of and 63
            // above the preview's centre.
            Draw.HollowRect(X - 83f, Y + PREV_Y - 63f, 166f, 126f, Color.White);
            Draw.OutlineTextCentered(TFGame.Font, "LANTERNS", Position + new Vector2(0f, -30f), Color.White, 3f);
            if (Hovered)
                Draw.OutlineTextCentered(TFGame.Font, " >", Position, Color.Lime, 5f + scaleWiggler.Value * 1f, 0.17453294f * rotateWiggler.Value);
            else
                Draw.OutlineTextCentered(TFGame.Font, " >", Position, Color.White, 4f + scaleWiggler.Value * 1f, 0.17453294f * rotateWiggler.Value);
        }

        public override void OnMouseEnter()
        {
            base.OnMouseEnter();
            Sounds.ed_buttonMouse.Play(160f, 1f);
            rotateWiggler.Start();
        }

        public override void OnMouseClick(Vector2 localPosition)
        {
            base.OnMouseClick(localPosition);
            // Next style, wrapping back to the first after the last; with three styles, 2 becomes
            // (2 + 1) % 3 = 0.
            Editor.Tower.Lanterns = (TowerTheme.LanternTypes)(((int)Editor.Tower.Lanterns + 1) % (int)Calc.EnumLength(typeof(TowerTheme.LanternTypes)));
            preview.SwapSubtexture(TFGame.EditorAtlas["overlay/tower/torch" + (int)Editor.Tower.Lanterns]);
            // Runs after Lanterns is set, so the editor redraws using the new style.
            Editor.RefreshLanternGraphics();
            scaleWiggler.Start();
            Editor.Tower.SetDirty();
            Sounds.ed_buttonClick.Play(160f, 1f);
        }
    }
}
