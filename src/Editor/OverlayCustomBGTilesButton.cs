/*
 * A wide theme button that switches the level's background tileset to the custom one and keeps its
 * highlight in step with the level. Clicking it while unselected writes "Custom" into the level's
 * BGTileset and marks the level changed. It then refreshes the editor's tileset, the display it
 * was given, and the background, tile and selector panels, so they all draw from the new set.
 * Update drops the highlight whenever BGTileset is changed away from "Custom" by anything else.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Monocle;

namespace TowerFall.Editor
{
    public class OverlayCustomBGTilesButton : OverlayThemeButton
    {
        private OverlayBGTilesDisplay display;
        private string desc;

        public OverlayCustomBGTilesButton(OverlayBGTilesDisplay display, Vector2 position) : base(position, MapButton.TowerType.Random, TFGame.MenuAtlas["towerIcons/random"])
        {
            this.display = display;
            (Collider as Hitbox).Width += 370f;
            desc = "200 X 40 IMAGE - MAX SIZE " + 50 + " KB";
        }

        public override void Added()
        {
            base.Added();
            // Starts highlighted only if the level already uses the custom background set.
            Selected = Editor.Tower.BGTileset == "Custom";
        }

        public override void Update()
        {
            // Polled every frame, so a change made elsewhere clears the highlight here with a
            // shrinking wiggle.
            if (Selected && Editor.Tower.BGTileset != "Custom")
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
            // Text is full white when chosen, a brighter grey when hovered and a dim grey
            // otherwise; the size hint is drawn at a further 60% of that colour.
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
                Editor.Tower.BGTileset = "Custom";
                Editor.Tower.SetDirty();
                // The setting is written before any refresh, so every refresh below reads
                // "Custom".
                Editor.RefreshBGTileset();
                display.Refresh();

                Overlay.Editor.BGLayerUI.RefreshTileset();
                Overlay.Editor.TilesLayerUI.RefreshTileset();
                Overlay.Editor.TileSelector.RefreshTileset();

                Selected = true;
                ScaleWiggle(true);
            }
        }
    }
}
