/*
 * Draws editor previews of level actors centred on a point `at`, tinting most parts with
 * `Color.White * alpha`. It either picks a single image from `TFGame.EditorAtlas` or
 * `TFGame.Atlas`, or builds the shape from 10x10 cells cut out of a tile sheet. Several methods
 * probe `actor.Level.SolidsLayer` near the point to choose a variant or a mirror. Tiled methods
 * first turn the centre into a top-left corner using integer halves of `Width` and `Height`, then
 * place corner, edge and fill cells. Horizontal positions 160, 0 and 320 are hard-coded thresholds
 * in the spawn, ice and coal drawers.
 */
namespace TowerFall.Editor {
    using System;
    using Microsoft.Xna.Framework;
    using Monocle;

    public static class ActorDraw {
        public static float Counter;

        public static void PlayerSpawn(Actor actor, Vector2 at, float alpha) {
            Player(actor, at, alpha, TFGame.EditorAtlas["actors/playerSpawn"]);
        }

        /// <summary>
        /// Picks the sprite by half: at.X 100 gives blue, at.X 200 gives red. At exactly 160 it is
        /// blue, and `Player` does not mirror it either, since that test is strictly greater than
        /// 160.
        /// </summary>
        public static void TeamSpawn(Actor actor, Vector2 at, float alpha) {
            Subtexture image;
            if (at.X <= 160) {
                image = TFGame.EditorAtlas["actors/teamSpawnBlue"];
            } else {
                image = TFGame.EditorAtlas["actors/teamSpawnRed"];
            }
            Player(actor, at, alpha, image);
        }

        /// <summary>
        /// Mirrors the sprite by negating the X scale when the point is right of 160, so the same
        /// image faces the other way on each side; only the position decides this.
        /// </summary>
        private static void Player(Actor actor, Vector2 at, float alpha, Subtexture subtexture) {
            Vector2 scale = Vector2.One;
            if (at.X > 160) {
                scale.X *= -1;
            }

            Draw.TextureCentered(subtexture, at, Color.White * alpha, scale, 0);
        }

        /// <summary>
        /// Places one snow image every 10 px across the width, each centred 5 px in from its slot
        /// and raised 2 px. Width 30 gives offsets -10, 0 and 10.
        /// </summary>
        public static void Snow(Actor actor, Vector2 at, float alpha) {
            Subtexture image = TFGame.EditorAtlas["actors/snowDraw"];
            for (int i = 0; i < actor.Width; i += 10)
                Draw.TextureCentered(image, at + new Vector2(-actor.Width / 2 + 5 + i, -2));
        }

        public static void Mushroom(Actor actor, Vector2 at, float alpha) {
            Subtexture image;
            Vector2 offset;

            // The big mushroom is used when the point 7 px below is empty but the point 17 px
            // below is solid, and it is drawn 5 px lower. Any other case gets the small mushroom
            // with no offset.
            if (!actor.Level.SolidsLayer.Check(at + new Vector2(0, 7)) && actor.Level.SolidsLayer.Check(at + new Vector2(0, 17))) {
                image = TFGame.EditorAtlas["actors/bigMushroom"];
                offset = new Vector2(0, 5);
            } else {
                image = TFGame.EditorAtlas["actors/mushroom"];
                offset = Vector2.Zero;
            }
            Draw.TextureCentered(image, at + offset, Color.White * alpha, 1, 0);
        }

        public static void Skeleton(Actor actor, Vector2 at, float alpha) {
            Subtexture image = TFGame.EditorAtlas["actors/bonesDraw"];
            Vector2 scale = Vector2.One;
            // Mirrors the bones only when the probe 11 px to the left (4 px down) is empty and the
            // matching probe 11 px to the right is solid.
            if (!actor.Level.SolidsLayer.Check(at + new Vector2(-11, 4)) && actor.Level.SolidsLayer.Check(at + new Vector2(11, 4)))
                scale.X = -1;

            Draw.TextureCentered(image, at, Color.White * alpha, scale, 0);
        }

        public static void PirateBanner(Actor actor, Vector2 at, float alpha) {
            Subtexture image;
            // A solid 10 px above the point selects the foreground banner; otherwise the
            // background variant is drawn.
            if (actor.Level.SolidsLayer.Check(at + new Vector2(0, -10)))
                image = TFGame.EditorAtlas["actors/pirateBanner"];
            else
                image = TFGame.EditorAtlas["actors/pirateBannerBG"];
            Draw.TextureCentered(image, at, Color.White * alpha, 1, 0);
        }

        /// <summary>
        /// The ball sits 10 px below the actor's top edge. Chain links start at the bottom edge and
        /// step up 8 px while they are at least 8 px from the ball. Height 40 gives the ball at -10
        /// and links at 20, 12 and 4, stopping at -4. The ball is drawn last, so it covers the
        /// chain.
        /// </summary>
        public static void Spikeball(Actor actor, Vector2 at, float alpha, Subtexture image) {
            Vector2 ball = at + Vector2.UnitY * (-actor.Height / 2 + 10);
            Subtexture piece = TFGame.Atlas["spikeBallChain"];
            // Here the height is halved in floating point, while the ball above uses integer
            // division, so odd heights can put the two half a pixel apart.
            Vector2 pos = at + Vector2.UnitY * actor.Height / 2;
            while (pos.Y - ball.Y >= 8) {
                Draw.TextureCentered(piece, pos);
                pos.Y -= 8;
            }
            Draw.TextureCentered(image, ball, Color.White * alpha, 1, 0);
        }

        /// <summary>
        /// Nine-slice drawing from a 30x30 sheet. Corners come from (0,0), (20,0), (0,20) and
        /// (20,20), edges from the middle cells, and the fill from (10,10). Width 40 and Height 30
        /// give top and bottom edges at x 10 and 20, side edges at y 10, and fill at (10,10) and
        /// (20,10). At a size of 20 only the corners draw; at 10 both corners land on the same
        /// cell.
        /// </summary>
        public static void SimpleTiles(Actor actor, Vector2 at, float alpha, Subtexture tiles) {
            Vector2 topLeft = at + new Vector2(-actor.Width / 2, -actor.Height / 2);
            Draw.Texture(tiles, new Rectangle(0, 0, 10, 10), topLeft, Color.White * alpha);
            Draw.Texture(tiles, new Rectangle(20, 0, 10, 10), topLeft + Vector2.UnitX * (actor.Width - 10), Color.White * alpha);
            Draw.Texture(tiles, new Rectangle(0, 20, 10, 10), topLeft + Vector2.UnitY * (actor.Height - 10), Color.White * alpha);
            Draw.Texture(tiles, new Rectangle(20, 20, 10, 10), topLeft + new Vector2(actor.Width - 10, actor.Height - 10), Color.White * alpha);
            int i = 0;
            for (; i < (actor.Width - 20) / 10; i++) {
                Draw.Texture(tiles, new Rectangle(10, 0, 10, 10), topLeft + Vector2.UnitX * (10 + i * 10), Color.White * alpha);
                Draw.Texture(tiles, new Rectangle(10, 20, 10, 10), topLeft + new Vector2(10 + i * 10, actor.Height - 10), Color.White * alpha);
            }
            i = 0;
            for (; i < (actor.Height - 20) / 10; i++) {
                Draw.Texture(tiles, new Rectangle(0, 10, 10, 10), topLeft + Vector2.UnitY * (10 + i * 10), Color.White * alpha);
                Draw.Texture(tiles, new Rectangle(20, 10, 10, 10), topLeft + new Vector2(actor.Width - 10, 10 + i * 10), Color.White * alpha);
            }
            i = 0;
            for (; i < (actor.Width - 20) / 10; i++) {
                for (int j = 0; j < (actor.Height - 20) / 10; j++) {
                    Draw.Texture(tiles, new Rectangle(10, 10, 10, 10), topLeft + new Vector2(10 + i * 10, 10 + j * 10), Color.White * alpha);
                }
            }
        }

        /// <summary>
        /// Draws a single row of cells: a left cap, Width/10 - 2 middle cells and a right cap.
        /// Width 50 puts middles at 10, 20 and 30 and the right cap at 40. The height only sets the
        /// row's top edge.
        /// </summary>
        public static void JumpPad(Actor actor, Vector2 at, float alpha) {
            Subtexture texture = TFGame.Atlas["jumpPadOn"];
            Vector2 topLeft = at + new Vector2(-actor.Width / 2, -actor.Height / 2);
            Draw.Texture(texture, new Rectangle(0, 0, 10, 10), topLeft, Color.White * alpha);
            Draw.Texture(texture, new Rectangle(20, 0, 10, 10), topLeft + Vector2.UnitX * (actor.Width - 10), Color.White * alpha);
            for (int i = 0; i < actor.Width / 10 - 2; i++) Draw.Texture(texture, new Rectangle(10, 0, 10, 10), topLeft + Vector2.UnitX * (10 + i * 10), Color.White * alpha);
        }

        public static void ChalicePad(Actor actor, Vector2 at, float alpha) {
            Subtexture image = TFGame.Atlas["chalice"];
            // Justify (0.5, 1) sets the chalice's bottom-centre on the pad's top edge, so the cup
            // stands on the pad drawn below it.
            Draw.OutlineTextureJustify(image, at + new Vector2(0, -actor.Height / 2), new Vector2(0.5f, 1f));
            Subtexture subtexture = TFGame.Atlas["chalicePadOff"];
            Vector2 topLeft = at + new Vector2(-actor.Width / 2, -actor.Height / 2);
            Draw.Texture(subtexture, new Rectangle(0, 0, 10, 10), topLeft, Color.White * alpha);
            Draw.Texture(subtexture, new Rectangle(20, 0, 10, 10), topLeft + Vector2.UnitX * (actor.Width - 10), Color.White * alpha);
            for (int i = 0; i < actor.Width / 10 - 2; i++) Draw.Texture(subtexture, new Rectangle(10, 0, 10, 10), topLeft + Vector2.UnitX * (10 + i * 10), Color.White * alpha);
        }

        /// <summary>
        /// Uses the same three-part row layout as `JumpPad`, with the cracked platform sheet.
        /// </summary>
        public static void CrackedPlatform(Actor actor, Vector2 at, float alpha) {
            Subtexture tiles = TFGame.Atlas["crackedPlatform"];
            Vector2 topLeft = at + new Vector2(-actor.Width / 2, -actor.Height / 2);
            Draw.Texture(tiles, new Rectangle(0, 0, 10, 10), topLeft, Color.White * alpha);
            Draw.Texture(tiles, new Rectangle(20, 0, 10, 10), topLeft + Vector2.UnitX * (actor.Width - 10), Color.White * alpha);
            for (int i = 0; i < actor.Width / 10 - 2; i++) Draw.Texture(tiles, new Rectangle(10, 0, 10, 10), topLeft + Vector2.UnitX * (10 + i * 10), Color.White * alpha);
        }

        public static void GhostPlatform(Actor actor, Vector2 at, float alpha) {
            Subtexture tiles = TFGame.Atlas["loopPlatformTiles"];
            // The row's top is fixed 8 px above the point, whatever the actor's height.
            Vector2 topLeft = at + new Vector2(-actor.Width / 2, -8);
            Draw.Texture(tiles, new Rectangle(0, 0, 10, 10), topLeft, Color.White * alpha);
            Draw.Texture(tiles, new Rectangle(20, 0, 10, 10), topLeft + Vector2.UnitX * (actor.Width - 10), Color.White * alpha);
            for (int i = 0; i < actor.Width / 10 - 2; i++) Draw.Texture(tiles, new Rectangle(10, 0, 10, 10), topLeft + Vector2.UnitX * (10 + i * 10), Color.White * alpha);
        }

        /// <summary>
        /// The sheet is a 4x4 grid of 10 px cells. The top-left 3x3 is a nine-slice, column x=30
        /// holds the cells for a one-column strip, row y=30 holds the cells for a one-row strip,
        /// and (30,30) is a lone block. Each case returns early, so only one layout is ever drawn.
        /// </summary>
        public static void Granite(Actor actor, Vector2 at, float alpha) {
            Subtexture tiles = TFGame.Atlas["graniteTiles"];
            Vector2 topLeft = at + new Vector2(-actor.Width / 2, -actor.Height / 2);
            int columns = actor.Width / 10;
            int rows = actor.Height / 10;
            if (columns == 1 && rows == 1) {
                Draw.Texture(tiles, new Rectangle(30, 30, 10, 10), topLeft, Color.White * alpha);
                return;
            }
            int i;
            // For one column, the top cap, the bottom cap and the vertical middles come from
            // column 30. Rows 3 put the top at y 0, the middle at y 10 and the bottom at y 20.
            if (columns == 1) {
                Draw.Texture(tiles, new Rectangle(30, 0, 10, 10), topLeft, Color.White * alpha);
                Draw.Texture(tiles, new Rectangle(30, 20, 10, 10), topLeft + new Vector2(0, (rows - 1) * 10), Color.White * alpha);
                for (i = 1; i < rows - 1; i++) {
                    Draw.Texture(tiles, new Rectangle(30, 10, 10, 10), topLeft + new Vector2(0, i * 10), Color.White * alpha);
                }
                return;
            }

            if (rows == 1) {
                Draw.Texture(tiles, new Rectangle(0, 30, 10, 10), topLeft, Color.White * alpha);
                Draw.Texture(tiles, new Rectangle(20, 30, 10, 10), topLeft + new Vector2((columns - 1) * 10, 0), Color.White * alpha);
                for (i = 1; i < columns - 1; i++) {
                    Draw.Texture(tiles, new Rectangle(10, 30, 10, 10), topLeft + new Vector2(i * 10, 0), Color.White * alpha);
                }
                return;
            }
            // Two or more cells in each direction: corners first, then the top and bottom edges,
            // then the side edges, each interior row filled along with its sides.
            Draw.Texture(tiles, new Rectangle(0, 0, 10, 10), topLeft, Color.White * alpha);
            Draw.Texture(tiles, new Rectangle(20, 0, 10, 10), topLeft + new Vector2(10 * (columns - 1), 0), Color.White * alpha);
            Draw.Texture(tiles, new Rectangle(0, 20, 10, 10), topLeft + new Vector2(0, 10 * (rows - 1)), Color.White * alpha);
            Draw.Texture(tiles, new Rectangle(20, 20, 10, 10), topLeft + new Vector2(10 * (columns - 1), 10 * (rows - 1)), Color.White * alpha);
            for (i = 1; i < columns - 1; i++) {
                Draw.Texture(tiles, new Rectangle(10, 0, 10, 10), topLeft + new Vector2(i * 10, 0), Color.White * alpha);
                Draw.Texture(tiles, new Rectangle(10, 20, 10, 10), topLeft + new Vector2(i * 10, 10 * (rows - 1)), Color.White * alpha);
            }
            for (i = 1; i < rows - 1; i++) {
                Draw.Texture(tiles, new Rectangle(0, 10, 10, 10), topLeft + new Vector2(0, i * 10), Color.White * alpha);
                Draw.Texture(tiles, new Rectangle(20, 10, 10, 10), topLeft + new Vector2(10 * (columns - 1), i * 10), Color.White * alpha);
                for (int j = 1; j < (columns - 1); j++) {
                    Draw.Texture(tiles, new Rectangle(10, 10, 10, 10), topLeft + new Vector2(j * 10, i * 10), Color.White * alpha);
                }
            }
        }

        /// <summary>
        /// Cuts the chain into slices of at most 40 px, each taken from the top of the 10 px wide
        /// texture. Height 100 draws 40, 40 and 20. The -5 x offset centres the strip, and a zero
        /// height draws nothing.
        /// </summary>
        public static void Chain(Actor actor, Vector2 at, float alpha) {
            Subtexture image = TFGame.Atlas["chain"];
            Vector2 topLeft = at + new Vector2(-5, -actor.Height / 2);
            int remaining = actor.Height;
            int offsetY = 0;
            while (remaining > 0) {
                int segmentHeight = Math.Min(remaining, 40);
                Draw.Texture(image, new Rectangle(0, 0, 10, segmentHeight), topLeft + Vector2.UnitY * offsetY, Color.White * alpha);
                offsetY += segmentHeight;
                remaining -= segmentHeight;
            }
        }

        /// <summary>
        /// Draws a 10 px row centred on the point. Width 10 uses the lone cell at x=60. Otherwise
        /// each end gets a cap (x=0 on the left, x=50 on the right), unless that end touches x 0 or
        /// 320, where the plain cell at x=10 is drawn instead.
        /// </summary>
        public static void Ice(Actor actor, Vector2 at, float alpha) {
            Subtexture subtexture = TFGame.Atlas["ice"];
            Vector2 topLeft = at + new Vector2(-actor.Width / 2, -5);
            if (actor.Width == 10) {
                Draw.Texture(subtexture, new Rectangle(60, 0, 10, 10), topLeft, Color.White * alpha);
                return;
            }
            if (topLeft.X == 0f) {
                Draw.Texture(subtexture, new Rectangle(10, 0, 10, 10), topLeft, Color.White * alpha);
            } else {
                Draw.Texture(subtexture, new Rectangle(0, 0, 10, 10), topLeft, Color.White * alpha);
            }
            if ((topLeft.X + actor.Width) == 320f) {
                Draw.Texture(subtexture, new Rectangle(10, 0, 10, 10), topLeft + Vector2.UnitX * (actor.Width - 10), Color.White * alpha);
            } else {
                Draw.Texture(subtexture, new Rectangle(50, 0, 10, 10), topLeft + Vector2.UnitX * (actor.Width - 10), Color.White * alpha);
            }
            // The middle cells cycle through source x 10, 20, 30 and 40 using i % 4, so six
            // middles read 10, 20, 30, 40, 10, 20.
            for (int i = 0; i < actor.Width / 10 - 2; i++) {
                Draw.Texture(subtexture, new Rectangle(10 * (1 + i % 4), 0, 10, 10), topLeft + Vector2.UnitX * (i + 1) * 10f, Color.White * alpha);
            }
        }

        /// <summary>
        /// Uses the same cap, edge and cycling-middle layout as `Ice`, with the row's top 7 px
        /// above the point.
        /// </summary>
        public static void HotCoals(Actor actor, Vector2 at, float alpha) {
            Subtexture subtexture = TFGame.Atlas["hotCoals"];
            Vector2 topLeft = at + new Vector2(-actor.Width / 2, -7);
            if (actor.Width == 10) {
                Draw.Texture(subtexture, new Rectangle(60, 0, 10, 10), topLeft, Color.White * alpha);
                return;
            }

            if (topLeft.X == 0f) {
                Draw.Texture(subtexture, new Rectangle(10, 0, 10, 10), topLeft, Color.White * alpha);
            } else {
                Draw.Texture(subtexture, new Rectangle(0, 0, 10, 10), topLeft, Color.White * alpha);
            }
            if (topLeft.X + actor.Width == 320f) {
                Draw.Texture(subtexture, new Rectangle(10, 0, 10, 10), topLeft + Vector2.UnitX * (actor.Width - 10), Color.White * alpha);
            } else {
                Draw.Texture(subtexture, new Rectangle(50, 0, 10, 10), topLeft + Vector2.UnitX * (actor.Width - 10), Color.White * alpha);
            }
            for (int i = 0; i < actor.Width / 10 - 2; i++) {
                Draw.Texture(subtexture, new Rectangle(10 * (1 + i % 4), 0, 10, 10), topLeft + Vector2.UnitX * (i + 1) * 10f, Color.White * alpha);
            }
        }

        public static void Mud(Actor actor, Vector2 at, float alpha) {
            Subtexture tiles = TFGame.Atlas["mud"];
            // The parameter is moved to the left edge, but its y stays on the point, so the strip
            // hangs down from `at`.
            at += new Vector2(-actor.Width / 2, 0);
            int width = actor.Width;
            var rect = new Rectangle(0, 0, 30, 5);
            // The strip is 5 px tall by default. It becomes 10 px when at.Y is 24 or more, or when
            // the Width x 10 area under the strip has no solid.
            if (at.Y >= 24 || !actor.Level.SolidsLayer.Check(new Rectangle((int)at.X, (int)at.Y, actor.Width, 10))) {
                rect.Height = 10;
            }
            // Draws in slices of up to 30 px; a shorter last slice is cut from the sheet's left.
            // Width 70 draws 30, 30 and 10.
            while (width > 0) {
                int segmentWidth = Math.Min(width, 30);
                if (segmentWidth < 30) {
                    Draw.Texture(tiles, new Rectangle(0, 0, segmentWidth, rect.Height), at, Color.White * alpha);
                } else {
                    Draw.Texture(tiles, rect, at, Color.White * alpha);
                }
                at += Vector2.UnitX * segmentWidth;
                width -= segmentWidth;
            }
        }

        /// <summary>
        /// Draws the block body with `SimpleTiles`, then adds a face only when alpha is at least 1,
        /// so faded previews show just the tiles.
        /// </summary>
        public static void ShiftBlock(Actor actor, Vector2 at, float alpha) {
            SimpleTiles(actor, at, alpha, TFGame.Atlas["shiftBlock"]);
            if (alpha >= 1) {
                // Above 20 on both sides uses the square face. A height of 20 or less uses the
                // horizontal face. Otherwise only the width is small, and the vertical face is
                // used.
                if (actor.Width > 20 && actor.Height > 20) {
                    Draw.TextureCentered(TFGame.Atlas["shiftBlockFace"], new Rectangle(0, 0, 20, 20), at, Color.White);
                } else if (actor.Height <= 20) {
                    Draw.TextureCentered(TFGame.Atlas["shiftBlockFaceHorizontal"], new Rectangle(0, 0, 20, 20), at, Color.White);
                } else {
                    Draw.TextureCentered(TFGame.Atlas["shiftBlockFaceVertical"], new Rectangle(0, 0, 20, 20), at, Color.White);
                }
            }
        }

        public static void SensorBlock(Actor actor, Vector2 at, float alpha) {
            Subtexture tiles = TFGame.Atlas["sensorBlock"];
            Subtexture image = TFGame.Atlas["sensorGem"];

            Vector2 topLeft = at + new Vector2(-actor.Width / 2, -actor.Height / 2);

            // Each cell here is 30 px tall, so the block is drawn as one row of 10x30 strips with
            // left and right caps.
            Draw.Texture(tiles, new Rectangle(0, 0, 10, 30), topLeft, Color.White * alpha);
            Draw.Texture(tiles, new Rectangle(20, 0, 10, 30), topLeft + Vector2.UnitX * (actor.Width - 10), Color.White * alpha);
            for (int i = 0; i < actor.Width / 10 - 2; i++) Draw.Texture(tiles, new Rectangle(10, 0, 10, 30), topLeft + Vector2.UnitX * (10 + i * 10), Color.White * alpha);

            if (alpha >= 1) {
                // Up to 40 wide shows one gem at the centre. Up to 80 shows two gems at plus and
                // minus Width/6: Width 60 puts them at -10 and +10. Wider blocks show three gems
                // at -Width/4, 0 and +Width/4: Width 120 gives -30, 0 and 30.
                if (actor.Width <= 40) {
                    Draw.TextureCentered(image, at, Color.White);
                } else if (actor.Width <= 80) {
                    float offset = actor.Width / 3f;
                    Vector2 p = at + new Vector2(-offset / 2f, 0);
                    for (int i = 0; i < 2; i++) {
                        Draw.TextureCentered(image, p + Vector2.UnitX * (offset * i), Color.White);
                    }
                } else {
                    float offset = actor.Width / 4f;
                    Vector2 p = at + new Vector2(-offset, 0);
                    for (int i = 0; i < 3; i++) {
                        Draw.TextureCentered(image, p + Vector2.UnitX * (offset * i), Color.White);
                    }
                }
            }
        }

        /// <summary>
        /// The sheet is a 5x5 grid. (40,40) is a lone block, row y=40 is a one-row strip, column
        /// x=40 is a one-column strip, and the top-left 4x4 is the general case. In the general
        /// case, corners sit at 0 and 30 on each axis.
        /// </summary>
        public static void CrumbleTiles(Actor actor, Vector2 at, float alpha) {
            Subtexture tiles = TFGame.Atlas["crumbleBlockTiles"];
            Vector2 topLeft = at + new Vector2(-actor.Width / 2, -actor.Height / 2);
            if (actor.Width == 10 && actor.Height == 10) {
                Draw.Texture(tiles, new Rectangle(40, 40, 10, 10), topLeft, Color.White * alpha);
            } else if (actor.Height == 10) {
                Draw.Texture(tiles, new Rectangle(0, 40, 10, 10), topLeft, Color.White * alpha);
                Draw.Texture(tiles, new Rectangle(30, 40, 10, 10), topLeft + Vector2.UnitX * (actor.Width - 10), Color.White * alpha);
                for (int i = 0; i < (actor.Width - 20) / 10; i++) {
                    // Middle cells alternate between the two variants at 10 and 20 via i % 2.
                    // Width 60 gives 10, 20, 10, 20.
                    Draw.Texture(tiles, new Rectangle((1 + i % 2) * 10, 40, 10, 10), topLeft + Vector2.UnitX * (10 + i * 10), Color.White * alpha);
                }
            } else if (actor.Width == 10) {
                Draw.Texture(tiles, new Rectangle(40, 0, 10, 10), topLeft, Color.White * alpha);
                Draw.Texture(tiles, new Rectangle(40, 30, 10, 10), topLeft + Vector2.UnitY * (actor.Height - 10), Color.White * alpha);
                for (int i = 0; i < (actor.Height - 20) / 10; i++) {
                    Draw.Texture(tiles, new Rectangle(40, (1 + i % 2) * 10, 10, 10), topLeft + Vector2.UnitY * (10 + i * 10), Color.White * alpha);
                }
            } else {
                Draw.Texture(tiles, new Rectangle(0, 0, 10, 10), topLeft, Color.White * alpha);
                Draw.Texture(tiles, new Rectangle(30, 0, 10, 10), topLeft + Vector2.UnitX * (actor.Width - 10), Color.White * alpha);
                Draw.Texture(tiles, new Rectangle(0, 30, 10, 10), topLeft + Vector2.UnitY * (actor.Height - 10), Color.White * alpha);
                Draw.Texture(tiles, new Rectangle(30, 30, 10, 10), topLeft + new Vector2(actor.Width - 10, actor.Height - 10), Color.White * alpha);
                for (int i = 0; i < (actor.Width - 20) / 10; i++) {
                    Draw.Texture(tiles, new Rectangle((1 + i % 2) * 10, 0, 10, 10), topLeft + Vector2.UnitX * (10 + i * 10), Color.White * alpha);
                    Draw.Texture(tiles, new Rectangle((1 + i % 2) * 10, 30, 10, 10), topLeft + new Vector2(10 + i * 10, actor.Height - 10), Color.White * alpha);
                }
                for (int i = 0; i < (actor.Height - 20) / 10; i++) {
                    Draw.Texture(tiles, new Rectangle(0, (1 + i % 2) * 10, 10, 10), topLeft + Vector2.UnitY * (10 + i * 10), Color.White * alpha);
                    Draw.Texture(tiles, new Rectangle(30, (1 + i % 2) * 10, 10, 10), topLeft + new Vector2(actor.Width - 10, 10 + i * 10), Color.White * alpha);
                }
                for (int i = 0; i < (actor.Width - 20) / 10; i++) {
                    for (int j = 0; j < (actor.Height - 20) / 10; j++) {
                        // Interior cells alternate on both axes, so the fill repeats a 2x2 checker
                        // of the four inner cells.
                        Draw.Texture(tiles, new Rectangle((1 + i % 2) * 10, (1 + j % 2) * 10, 10, 10), topLeft + new Vector2(10 + i * 10, 10 + j * 10), Color.White * alpha);
                    }
                }
            }
        }
    }
}
