/*
 * A wide theme button that switches the level's solid tileset to the custom one and keeps its
 * highlight in step with the level. Clicking it while unselected sets Tileset to "Custom", marks
 * the level changed, and refreshes the editor's tileset, the display it was given and the solids
 * layer panel. Update drops the highlight whenever Tileset is changed away from "Custom" by
 * anything else.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall.Editor
{
    public class OverlayCustomSolidTilesButton : OverlayThemeButton
    {
        private OverlaySolidTilesDisplay display;
        private string desc;

        public OverlayCustomSolidTilesButton(OverlaySolidTilesDisplay display, Vector2 position) : base(position, MapButton.TowerType.Random, TFGame.MenuAtlas["towerIcons/random"])
        {
            this.display = display;
            (Collider as Hitbox).Width += 370f;
            desc = "40 X 110 IMAGE - MAX SIZE " + 50 + " KB";
        }

        public override void Added()
        {
            base.Added();
            // Starts highlighted only if the level already uses the custom solid tileset.
            Selected = Editor.Tower.Tileset == "Custom";
        }

        public override void Update()
        {
            // Polled every frame, so a change made elsewhere clears the highlight here with a
            // shrinking wiggle.
            if (Selected && Editor.Tower.Tileset != "Custom")
            {
                Selected = false;
                ScaleWiggle(false);
            }
            base.Update();
        }

        public override void Render()
        {
            base.Render();
            Color color;
            if (Selected)
                color = Color.White;
            else if (Hovered)
                color = Color.DarkGray * 0.8f;
            else
                color = Color.DarkGray * 0.5f;
            Draw.TextCentered(TFGame.Font, "CUSTOM TILESET", Position + new Vector2(220, -20), color, Vector2.One * 4f, 0f);
            Draw.Line(Position + new Vector2(50, 0), Position + new Vector2(390, 0), color);
            Draw.TextCentered(TFGame.Font, desc, Position + new Vector2(220, 20), color * 0.6f, Vector2.One * 2f, 0f);
        }

        public override void OnMouseEnter()
        {
            base.OnMouseEnter();
            if (!Selected)
                RotateWiggle();
        }

        public override void OnMouseClick(Vector2 localPosition)
        {
            base.OnMouseClick(localPosition);
            // Clicking while already selected does nothing, so the level is not marked changed
            // again and the tiles are not reloaded.
            if (!Selected)
            {
                Editor.Tower.Tileset = "Custom";
                Editor.Tower.SetDirty();
                // The setting is written first, so the refreshes below read "Custom"; only the
                // solids layer panel is told to reload here.
                Editor.RefreshTileset();
                display.Refresh();
                Overlay.Editor.SolidsLayerUI.RefreshTileset();

                Selected = true;
                ScaleWiggle(true);
            }
        }
    }
}
