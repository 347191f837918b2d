/*
 * Draws a granite solid as a one-tile-thick strip of 10-pixel tiles. It uses a vertical tileset
 * when the block is 10 wide and a horizontal one otherwise. Each tileset supplies three 10-pixel
 * cells: a start cap, a repeated middle and an end cap.
 */
using System;
using System.Xml;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
    public class GraniteBlock : Solid
    {
        public GraniteBlock(Vector2 position, int width, int height)
            : base(position, (float)width, (float)height, false)
        {
            this.Tag(GameTags.Granite);
        }

        public GraniteBlock(XmlElement xml)
            : this(Calc.Position(xml), Calc.AttrInt(xml, "width"), Calc.AttrInt(xml, "height"))
        {
        }

        public override void Render()
        {
            // A 10-wide block is a vertical strip: top cap from source y 0, bottom cap from y 20,
            // middle tiles from y 10.
            if ((double)this.Width == 10.0)
            {
                Subtexture subtexture = TFGame.Atlas["graniteTilesV"];
                Draw.Texture((Subtexture)subtexture, new Rectangle(0, 0, 10, 10), this.Position, Color.White);
                Draw.Texture((Subtexture)subtexture, new Rectangle(0, 20, 10, 10), this.Position + Vector2.UnitY * (this.Height - 10f), Color.White);
                // Middle tiles fill every slot between the caps; for height 40 that is offsets 10
                // and 20, with the bottom cap at 30. A 10-high column draws both caps at the same
                // spot, bottom over top.
                for (int index = 1; (double)index < (double)this.Height / 10.0 - 1.0; ++index)
                    Draw.Texture((Subtexture)subtexture, new Rectangle(0, 10, 10, 10), this.Position + Vector2.UnitY * ((float)index * 10f), Color.White);
            }
            else
            {
                // Blocks larger than one tile in both directions have no tiling, and the exception
                // fires at the first render, not at construction.
                if ((double)this.Height != 10.0)
                    throw new Exception("Granite blocks must be one tile wide or one tile thick");
                Subtexture subtexture = TFGame.Atlas["graniteTilesH"];
                Draw.Texture((Subtexture)subtexture, new Rectangle(0, 0, 10, 10), this.Position, Color.White);
                // The end cap sits at Width - 10, so a 50-wide block draws caps at x 0 and 40 and
                // middle tiles at 10, 20 and 30.
                Draw.Texture((Subtexture)subtexture, new Rectangle(20, 0, 10, 10), this.Position + Vector2.UnitX * (this.Width - 10f), Color.White);
                for (int index = 1; (double)index < (double)this.Width / 10.0 - 1.0; ++index)
                    Draw.Texture((Subtexture)subtexture, new Rectangle(10, 0, 10, 10), this.Position + Vector2.UnitX * ((float)index * 10f), Color.White);
            }
        }
    }
}
