/*
 * Editor layer that stores the level's tile layer when a level is set.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall.Editor
{
    public class TilesLayerUI : LayerUI
    {
        TilesLayer layer;

        public TilesLayerUI()
        {
            Depth = 300;
        }

        public override void SetLevel(Level level)
        {
            base.SetLevel(level);
            layer = level.TilesLayer;
        }
    }
}
