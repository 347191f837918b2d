/*
 * A thin strip of ice built from 10-pixel tiles that melts when lava touches it. A lava hit from
 * the left or right trims ten pixels from that side and retiles the strip, while any other side
 * clears it entirely. Each change moves the previous tiles to oldTiles, which Update fades out
 * over about ten frames. Once the fade ends the entity goes inactive, and it removes itself if no
 * tiles remain. Tile cells come from the "ice" atlas texture, and the end caps depend on whether
 * the strip reaches the edges at 0 and 320.
 */
using System;
using System.Xml;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
    public class Ice : LevelEntity
    {
        /// <summary>
        /// Current tile source rectangles in atlas coordinates; null once the ice has fully melted.
        /// </summary>
        private Rectangle[] tiles;
        /// <summary>
        /// Tiles from before the last change, kept only while they fade out.
        /// </summary>
        private Rectangle[] oldTiles;
        /// <summary>
        /// Pixel shift applied to the old tiles so they stay where they were drawn after the entity
        /// moves.
        /// </summary>
        private int oldTilesXOffset;
        private float oldTilesAlpha;

        public Ice(Vector2 position, int width)
            : base(position)
        {
            this.Collider = (Collider)new Hitbox((float)width, 5f, 0.0f, 0.0f);
            this.Depth = -155;
            this.Tag(GameTags.Ice, GameTags.LavaCollider);
            this.Active = false;
            this.BuildTiles();
        }

        public Ice(XmlElement xml)
            : this(Calc.Position(xml), Calc.AttrInt(xml, "width"))
        {
        }

        public override void OnLavaCollide(Lava lava)
        {
            if (lava.Side == Lava.LavaSide.Left)
            {
                this.Collider.Width -= 10f;
                this.X += 10f;
                // X moved right by 10, so the fading old tiles are drawn 10 pixels left to stay in
                // place.
                this.oldTilesXOffset = -10;
                // A strip of width 10 reaches 0 here and melts completely; any wider strip is
                // retiled, which rerolls its random middle tiles.
                if ((double)this.Width <= 0.0)
                    this.ClearTiles();
                else
                    this.BuildTiles();
            }
            else if (lava.Side == Lava.LavaSide.Right)
            {
                this.Collider.Width -= 10f;
                this.oldTilesXOffset = 0;
                if ((double)this.Width <= 0.0)
                    this.ClearTiles();
                else
                    this.BuildTiles();
            }
            else
            {
                this.oldTilesXOffset = 0;
                this.ClearTiles();
            }
        }

        public override void Update()
        {
            // Runs only while Active, which ClearTiles and BuildTiles set when there are old tiles
            // to fade.
            this.oldTilesAlpha -= 0.1f * Engine.TimeMult;
            if ((double)this.oldTilesAlpha > 0.0)
                return;
            this.oldTiles = (Rectangle[])null;
            this.Active = false;
            // Melted ice removes itself only after the fade finishes, so the last tiles stay
            // visible while they fade.
            if (this.tiles != null)
                return;
            this.RemoveSelf();
        }

        public override void Render()
        {
            if (this.tiles != null)
            {
                for (int index = 0; index < this.tiles.Length; ++index)
                    Draw.Texture((Texture)TFGame.Atlas, this.tiles[index], this.Position + Vector2.UnitX * 10f * (float)index, Color.White);
            }
            if (this.oldTiles == null)
                return;
            // Old tiles use the same 10-pixel spacing plus the side offset, multiplied by the
            // fading alpha.
            for (int index = 0; index < this.oldTiles.Length; ++index)
                Draw.Texture((Texture)TFGame.Atlas, this.oldTiles[index], this.Position + Vector2.UnitX * (float)(10 * index + this.oldTilesXOffset), Color.White * this.oldTilesAlpha);
        }

        private void ClearTiles()
        {
            this.oldTiles = this.tiles;
            this.oldTilesAlpha = 1f;
            this.Active = true;
            this.Collidable = false;
            this.tiles = (Rectangle[])null;
        }

        private void BuildTiles()
        {
            // On the first build from the constructor tiles is null, so nothing fades and Active
            // stays false.
            if (this.tiles != null)
            {
                this.oldTiles = this.tiles;
                this.oldTilesAlpha = 1f;
                this.Active = true;
            }
            // A one-tile strip uses the dedicated single cell instead of two caps.
            if ((double)this.Width == 10.0)
            {
                this.tiles = new Rectangle[1] { this.GetSingleTile() };
            }
            else
            {
                // Integer division drops any width remainder below 10, so that part gets no tile.
                this.tiles = new Rectangle[(int)this.Width / 10];
                // A strip starting at or left of 0 uses a middle tile there instead of a left cap,
                // and one reaching 320 does the same on the right.
                if ((double)this.X <= 0.0)
                    this.tiles[0] = this.GetMiddleTile();
                else
                    this.tiles[0] = this.GetLeftTile();
                if ((double)this.X >= 320.0 - (double)this.Width)
                    this.tiles[this.tiles.Length - 1] = this.GetMiddleTile();
                else
                    this.tiles[this.tiles.Length - 1] = this.GetRightTile();
                for (int index = 1; index < this.tiles.Length - 1; ++index)
                    this.tiles[index] = this.GetMiddleTile();
            }
        }

        private Rectangle GetMiddleTile()
        {
            // Middle cells are picked at random starting from cell 1, so the left cap at cell 0
            // never appears mid-strip. The upper bound stays below the right cap and the single
            // cell.
            return this.GetRect(Calc.Range(Calc.Random, 1, TFGame.Atlas["ice"].Width / 10 - 4));
        }

        private Rectangle GetLeftTile()
        {
            return this.GetRect(0);
        }

        private Rectangle GetRightTile()
        {
            // Cells are 10 pixels wide; with a 100-pixel texture the right cap is cell 8 and the
            // single tile cell 9.
            return this.GetRect(TFGame.Atlas["ice"].Width / 10 - 2);
        }

        private Rectangle GetSingleTile()
        {
            return this.GetRect(TFGame.Atlas["ice"].Width / 10 - 1);
        }

        private Rectangle GetRect(int id)
        {
            // Converts a cell of the ice subtexture into a rectangle in the whole atlas, which is
            // what Render draws from.
            return TFGame.Atlas["ice"].GetAbsoluteClipRect(new Rectangle(10 * id, 0, 10, 10));
        }
    }
}
