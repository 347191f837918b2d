/*
 * Builds a breakable solid block out of 10-pixel tiles, records probe points just outside its
 * edges, and shatters it into particles a few ticks after an explosion pushes it. The constructor
 * picks the tile art and probe offsets from the block's shape. Added drops any probe that sits
 * inside level tiles and publishes the rest as ExplosionCheckOffsets. The block stays inactive
 * until OnExplodePush turns it on; Update then counts down, and Destroy spawns debris, frees stuck
 * arrows and removes the block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;
using System.Xml;

namespace TowerFall
{
    public class CrumbleBlock : Solid
    {
        /// <summary>
        /// Offsets from Position, each one pixel outside an edge and lined up with a tile centre; a
        /// 10x20 block gets (-1,5), (10,5), (-1,15), (10,15), (5,-1) and (5,20).
        /// </summary>
        private List<Vector2> checks;
        /// <summary>
        /// Direction passed in by the explosion; Destroy aims the debris along it.
        /// </summary>
        private Vector2 explodeNormal;
        /// <summary>
        /// Countdown in time-scaled ticks from the push to destruction; with a TimeMult of 1 the
        /// block breaks on the fifth Update.
        /// </summary>
        private float explodeCounter = 5;
        
        public CrumbleBlock(Vector2 position, int width, int height)
            : base(position, width, height, true)
        {
            Tag(GameTags.ExplosionCollider);
            // Keeps Update, and with it the destruction countdown, from running until an explosion
            // pushes the block.
            Active = false;

            // A block that reaches past the 320x240 area is marked to wrap and gets a WrapHitbox
            // of the same size.
            if (Y > 240 - Height
                || Y < 0
                || X < 0
                || X > 320 - Width)
            {
                ScreenWrap = true;
                Collider = new WrapHitbox(width, height, 0, 0);
            }

            // The sheet is used as a 10-pixel grid. Columns 0 and 30 and rows 0 and 30 hold edges
            // and corners, 10 and 20 hold interchangeable middle pieces picked at random, and
            // column or row 40 holds pieces for blocks only one tile thick.
            Subtexture subtex = TFGame.Atlas["crumbleBlockTiles"];

            checks = new List<Vector2>();
            Image image;

            // A single 10x10 tile uses the lone piece at (40,40) and one probe at the middle of
            // each side.
            if (width == 10 && height == 10)
            {
                image = new Image(subtex, new Rectangle(40, 40, 10, 10));
                Add(image);

                checks.Add(new Vector2(5, -1));
                checks.Add(new Vector2(5, 10));
                checks.Add(new Vector2(-1, 5));
                checks.Add(new Vector2(10, 5));
            }
            else if (width == 10)
            {
                image = new Image(subtex, new Rectangle(40, 0, 10, 10));
                image.Y = 0;
                Add(image);

                image = new Image(subtex, new Rectangle(40, 30, 10, 10));
                image.Y = height - 10;
                Add(image);

                for (int y = 10; y < height - 10; y += 10)
                {
                    image = new Image(subtex, new Rectangle(40, Calc.Choose(Calc.Random, 10, 20), 10, 10));
                    image.Y = y;
                    Add(image);
                }

                for (int y = 5; y < height; y += 10)
                {
                    checks.Add(new Vector2(-1, y));
                    checks.Add(new Vector2(10, y));
                }
                checks.Add(new Vector2(5, -1));
                checks.Add(new Vector2(5, height));
            }
            else if (height == 10)
            {
                image = new Image(subtex, new Rectangle(0, 40, 10, 10));
                image.X = 0;
                Add(image);

                image = new Image(subtex, new Rectangle(30, 40, 10, 10));
                image.X = width - 10;
                Add(image);

                for (int x = 10; x < width - 10; x += 10)
                {
                    image = new Image(subtex, new Rectangle(Calc.Choose(Calc.Random, 10, 20), 40, 10, 10));
                    image.X = x;
                    Add(image);
                }

                for (int x = 5; x < width; x += 10)
                {
                    checks.Add(new Vector2(x, -1));
                    checks.Add(new Vector2(x, 10));
                }
                checks.Add(new Vector2(-1, 5));
                checks.Add(new Vector2(width, 5));
            }
            else
            {
                // Blocks at least two tiles in both directions get four corners, randomly varied
                // edge pieces along each side and a random interior, with probes along all four
                // sides.
                image = new Image(subtex, new Rectangle(0, 0, 10, 10));
                Add(image);

                image = new Image(subtex, new Rectangle(30, 0, 10, 10));
                image.X = width - 10;
                Add(image);

                image = new Image(subtex, new Rectangle(0, 30, 10, 10));
                image.Y = height - 10;
                Add(image);

                image = new Image(subtex, new Rectangle(30, 30, 10, 10));
                image.X = width - 10;
                image.Y = height - 10;
                Add(image);

                for (int x = 10; x < width - 10; x += 10)
                {
                    image = new Image(subtex, new Rectangle(Calc.Choose(Calc.Random, 10, 20), 0, 10, 10));
                    image.X = x;
                    Add(image);

                    image = new Image(subtex, new Rectangle(Calc.Choose(Calc.Random, 10, 20), 30, 10, 10));
                    image.X = x;
                    image.Y = height - 10;
                    Add(image);
                }

                for (int y = 10; y < height - 10; y += 10)
                {
                    image = new Image(subtex, new Rectangle(0, Calc.Choose(Calc.Random, 10, 20), 10, 10));
                    image.Y = y;
                    Add(image);

                    image = new Image(subtex, new Rectangle(30, Calc.Choose(Calc.Random, 10, 20), 10, 10));
                    image.X = width - 10;
                    image.Y = y;
                    Add(image);
                }

                for (int x = 10; x < width - 10; x += 10)
                {
                    for (int y = 10; y < height - 10; y += 10)
                    {
                        image = new Image(subtex, new Rectangle(Calc.Choose(Calc.Random, 10, 20), Calc.Choose(Calc.Random, 10, 20), 10, 10));
                        image.X = x;
                        image.Y = y;
                        Add(image);
                    }
                }

                for (int x = 5; x < width; x += 10)
                {
                    checks.Add(new Vector2(x, -1));
                    checks.Add(new Vector2(x, height));
                }
                for (int y = 5; y < height; y += 10)
                {
                    checks.Add(new Vector2(-1, y));
                    checks.Add(new Vector2(width, y));
                }
            }
        }

        public CrumbleBlock(XmlElement xml)
            : this(Calc.Position(xml), Calc.AttrInt(xml, "width"), Calc.AttrInt(xml, "height"))
        {
        }
        
        /// <summary>
        /// Keeps only probes in open space. Each probe is first shifted back by 320 or 240 when it
        /// lies past the right or bottom edge, so those probes test tiles on the far side.
        /// </summary>
        public override void Added()
        {
            base.Added();
            bool outside = false;
            for (int i = 0; i < checks.Count; i++)
            {
                Vector2 check = Position + checks[i];
                if (check.X >= 320)
                    check.X -= 320;
                if (check.Y >= 240)
                    check.Y -= 240;
                if (Level.Tiles.CollideCheck(check))
                {
                    // Removing an element shifts the list down, so i is stepped back to test the
                    // element that now sits at this index.
                    checks.RemoveAt(i);
                    i--;
                }
                else if (checks[i].X == -1)
                    outside = true;
            }
            // Explosions test only these surviving offsets, so a side buried in level tiles cannot
            // be hit.
            ExplosionCheckOffsets = checks.ToArray();
            // If no probe on the left side (X == -1) survived, the collider is stretched 2 pixels
            // further left.
            if (!outside)
            {
                Collider.Position.X -= 2;
                Collider.Width += 2;
            }
        }

        public override void Update()
        {
            explodeCounter -= Engine.TimeMult;
            if (explodeCounter <= 0)
                Destroy();
        }

        public override void OnExplodePush(Explosion explosion, Vector2 normal)
        {
            // Starts the countdown. A second push only overwrites the normal and replays the
            // sound; it does not reset the counter.
            Active = true;
            explodeNormal = normal;
            Sounds.env_debris.Play(X + Width / 2, 1f);
        }

        private void Destroy()
        {
            // Debris comes from a 5-pixel grid strictly inside the block. A 20x10 block yields x =
            // 5, 10, 15 at y = 5, which is three particles, each nudged randomly and aimed along
            // the explosion normal with a small random turn.
            for (int x = 5; x < Width; x += 5)
            {
                for (int y = 5; y < Height; y += 5)
                {
                    var pos = Position + new Vector2(x, y) + Vector2.One * Calc.Range(Calc.Random, -3, 6);
                    var dir = explodeNormal;
                    dir = Calc.Rotate(dir, Calc.Range(Calc.Random, -(float)Math.PI / 9, (float)Math.PI * 2 / 9));
                    Level.Add(new BombParticle(pos, dir, BombParticle.Type.CrumbleBlock));
                }
            }

            // Arrows stuck in the block are freed before it leaves the level.
            ReleaseArrows();
            RemoveSelf();
        }
        
        public override void DebugRender()
        {
	        base.DebugRender();
	        // Marks each surviving probe with a 3x3 box centred on it; wrapping blocks also show
	        // copies shifted 320 left and 240 up.
	        foreach (Vector2 offset in ExplosionCheckOffsets)
		        Draw.HollowRect(X + offset.X - 1, Y + offset.Y - 1, 3, 3, Color.Lime);
	        if (ScreenWrap)
	        {
		        foreach (Vector2 offset in ExplosionCheckOffsets)
			        Draw.HollowRect(X + offset.X - 1 - 320, Y + offset.Y - 1, 3, 3, Color.Lime);
		        foreach (Vector2 offset in ExplosionCheckOffsets)
			        Draw.HollowRect(X + offset.X - 1, Y + offset.Y - 1 - 240, 3, 3, Color.Lime);
	        }
        }
    }
}
