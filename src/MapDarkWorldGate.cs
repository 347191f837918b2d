/*
 * Marks the expansion entry on the map. The gate attaches to the first map button whose data ID.X
 * is at least 12 and draws a pulsing glow, an icon and an EXPANSION label beside it. The drawing
 * fades out as that spot scrolls toward the bottom edge, and the gate removes itself when added if
 * no such button exists.
 */
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
    public class MapDarkWorldGate : Entity
    {
        private MapScene map;
        private SineWave alphaSine;
        
        private MapButton follow;
        
        public MapDarkWorldGate(MapScene map) : base(0)
        {
            this.map = map;
            Depth = -1000;
            
            // Takes the first match in the order of map.Buttons.
            foreach (MapButton b in map.Buttons)
            {
                if (b.Data != null && b.Data.ID.X >= 12)
                {
                    follow = b;
                    break;
                }
            }
            
            Add(alphaSine = new SineWave(120));
        }
        
        public override void Added()
        {
            base.Added();
            
            if (follow == null)
                RemoveSelf();
        }
        
        public override void Update()
        {
            base.Update();
        }
        
        public override void Render()
        {
            Vector2 pos = follow.Position + new Vector2(60f, -26f);
            float scrollAlpha;
            // Fades over 20 px below y 220: at y 230 the alpha is 0.5, and at 240 it is 0.
            if (pos.Y >= 220f)
                scrollAlpha = 1f - (pos.Y - 220f) / 20f;
            else
                scrollAlpha = 1f;
            // Glow alpha is 0.7 plus 0.3 times the value of the 120-frame sine, multiplied by the
            // scroll fade.
            Draw.TextureCentered(TFGame.MenuAtlas["darkWorld/smallGlowMap"], pos, Color.White * (0.7f + 0.3f * alphaSine.Value) * scrollAlpha);
            Draw.TextureCentered(TFGame.MenuAtlas["darkWorld/small"], pos, Color.White * scrollAlpha);
            Draw.OutlineTextCentered(TFGame.Font, "EXPANSION", pos + new Vector2(0f, 15f), QuestDifficultySelect.LegendaryColor * scrollAlpha, Color.Black * scrollAlpha);
        }
    }
}
