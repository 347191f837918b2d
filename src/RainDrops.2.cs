/*
 * Decoration that lines a level area with looping rain-drop sprites, one for each 10 pixels of the
 * XML width.
 */
using System.Xml;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
    public class RainDrops : Entity
    {
        public RainDrops(XmlElement xml)
            : base(Calc.Position(xml), 0)
        {
            this.Depth = -101;
            int num1 = Calc.AttrInt(xml, "width");
            // Each sprite sits at the centre of its 10-pixel column, 10 pixels down, starting on a
            // random frame. A width of 25 yields sprites at x 5, 15 and 25.
            for (int index = 0; index < num1; index += 10)
            {
                Sprite<int> spriteInt = TFGame.SpriteData.GetSpriteInt("RainDrops");
                spriteInt.Play(0, false);
                spriteInt.Position = new Vector2((float)(5 + index), 10f);
                spriteInt.RandomizeFrame();
                this.Add((Component)spriteInt);
            }
        }
    }
}
