/*
 * A button that steps the level icon through a fixed list of built-in tower pictures, one per
 * click, saving an undo point first. The list position is kept between clicks and wraps around, so
 * clicks walk the pictures in order rather than picking one at random.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall.Editor
{
    public class OverlayIconRandomize : OverlayThemeButton
    {
        private OverlayIconEditor editor;
        private List<Subtexture> options;
        /// <summary>
        /// Position of the picture last applied. It is advanced before use, so the first click
        /// applies the second entry (twilightSpire), not the first.
        /// </summary>
        private int at = 0;

        public OverlayIconRandomize(OverlayIconEditor editor, Vector2 position) : base(position, MapButton.TowerType.Random, TFGame.MenuAtlas["towerIcons/random"])
        {
            this.editor = editor;
            Scale = 2f;
            options = new List<Subtexture>();
            options.Add(TFGame.MenuAtlas["towerIcons/sacredGround"]);
            options.Add(TFGame.MenuAtlas["towerIcons/twilightSpire"]);
            options.Add(TFGame.MenuAtlas["towerIcons/backfire"]);
            options.Add(TFGame.MenuAtlas["towerIcons/flight"]);
            options.Add(TFGame.MenuAtlas["towerIcons/mirage"]);
            options.Add(TFGame.MenuAtlas["towerIcons/thornwood"]);
            options.Add(TFGame.MenuAtlas["towerIcons/frostfangKeep"]);
            options.Add(TFGame.MenuAtlas["towerIcons/kingsCourt"]);
            options.Add(TFGame.MenuAtlas["towerIcons/sunkenCity"]);
            options.Add(TFGame.MenuAtlas["towerIcons/moonstone"]);
            options.Add(TFGame.MenuAtlas["towerIcons/towerForge"]);
            options.Add(TFGame.MenuAtlas["towerIcons/ascension"]);
            options.Add(TFGame.MenuAtlas["towerIcons/theAmaranth"]);
            options.Add(TFGame.MenuAtlas["towerIcons/dreadwood"]);
            options.Add(TFGame.MenuAtlas["towerIcons/darkfang"]);
            // This one entry comes from the editor atlas rather than the menu atlas.
            options.Add(TFGame.EditorAtlas["towerIcons/cataclysm"]);
            options.Add(TFGame.MenuAtlas["towerIcons/gauntletA"]);
        }

        public override void OnMouseEnter()
        {
            base.OnMouseEnter();
            RotateWiggle();
        }

        public override void OnMouseClick(Vector2 localPosition)
        {
            base.OnMouseClick(localPosition);
            ScaleWiggle(true);
            // The undo point is stored before the icon data is overwritten, so undo returns the
            // icon to how it was before this click.
            this.editor.StoreUndo(true);
            at++;
            // Wraps with 17 entries: at goes 15, 16, then 17 % 17 = 0, back to sacredGround.
            at %= options.Count;
            Subtexture subtexture = options[at];
            // Overwrites the level's icon pixels from the chosen picture.
            this.Editor.Tower.IconData.FromSubtexture(subtexture);
        }
    }
}
