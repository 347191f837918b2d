/*
 * Solid moves its position in whole units while keeping the fractional remainder, carrying any
 * actor riding it and pushing out any pushable actor it overlaps, with squish callbacks when a
 * pushed actor is blocked. Static helpers build tile maps from a 10-unit tileset for rectangles
 * and one-row platforms. CataclysmBlock is a Solid of one of three fixed sizes that sways between
 * its start and a node on a 300-step sine. It sinks up to 5 units while a player stands on it and
 * can shake or break into particles. Because it moves through MoveTo, riders are carried by
 * Solid.Move.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using System.Xml;

namespace TowerFall
{
    public abstract class Solid : Platform
    {
        /// <summary>
        /// Holds the solid currently inside Move and is null at all other times; it is shared by
        /// every solid.
        /// </summary>
        public static Solid Mover;
        /// <summary>
        /// A scratch set shared by all solids; it is cleared at the start of each move, so its
        /// contents only mean something within one Move call.
        /// </summary>
        private static HashSet<Actor> riding = new HashSet<Actor>();

        /// <summary>
        /// The sub-unit movement not yet applied to Position; after rounding, each component stays
        /// between -0.5 and 0.5.
        /// </summary>
        private Vector2 counter;

        public int SquisherIndex;
        public int OnlyPlayerIndex = -1;
        public bool OnlyCollidableSwitch = false;

        public Solid(Vector2 position, int width, int height, bool wrap = false)
            : base(position)
        {
            Tag(GameTags.Solid);
            Depth = -150;
            if (wrap)
            {
                ScreenWrap = true;
                Collider = new WrapHitbox(width, height, 0, 0);
            }
            else
                Collider = new Hitbox(width, height, 0, 0);
            SquisherIndex = -1;
        }

        /// <summary>
        /// This constructor sets no collider.
        /// </summary>
        public Solid()
            : base(Vector2.Zero)
        {
            Tag(GameTags.Solid);
            Depth = -150;
            SquisherIndex = -1;
        }

        public Vector2 ActualPosition
        {
            get
            {
                // Includes the fractional remainder that Position does not yet show.
                return Position + counter;
            }
        }

        public Player GetPlayerRiding()
        {
            foreach (Player player in Scene[GameTags.Player])
                if (player.IsRiding(this))
                    return player;
            return null;
        }

        public bool IsPlayerRiding()
        {
            foreach (Player player in Scene[GameTags.Player])
                if (player.IsRiding(this))
                    return true;
            return false;
        }

        public void ReleaseArrows()
        {
            // Arrows stuck in this solid are made to fall.
            foreach (Arrow arrow in Level[GameTags.Arrow])
                if (arrow.StuckTo == this)
                    arrow.EnterFallMode(false, false, true);
        }

        public bool CanAppear
        {
            get
            {
                // True only while no actor overlaps the solid.
                return !CollideCheck(GameTags.Actor);
            }
        }

        public void Move(Vector2 moveAmount)
        {
            Mover = this;
            // Example: a counter of 0.3 plus a move of 0.4 makes 0.7, which rounds to 1; the solid
            // moves one unit and keeps -0.3.
            counter += moveAmount;
            int intX = (int)Math.Round(counter.X);
            int intY = (int)Math.Round(counter.Y);
            if (intX != 0 || intY != 0)
            {
                // Riders are collected before moving, because after the move they may no longer
                // count as riding.
                riding.Clear();
                Actor actor;
                foreach (Entity e in Scene[GameTags.Actor])
                {
                    actor = (Actor)e;
                    if (actor.IsRiding(this))
                    {
                        riding.Add(actor);
                        if (actor.FinishPushOnSquishRiding == this)
                            actor.FinishPushOnSquish = true;
                    }
                }
                // The solid turns its own collision off so that moving actors are not stopped by
                // the solid that is moving them.
                Collidable = false;
                if (intX != 0)
                {
                    // Horizontal movement is fully applied before vertical movement.
                    counter.X -= intX;
                    X += intX;
                    if (intX > 0)
                    {
                        foreach (Entity e in Scene[GameTags.Actor])
                        {
                            actor = (Actor)e;
                            actor.EnableSolids();
                            // An actor the solid now overlaps is pushed exactly to its edge. For
                            // example, with the solid's right edge at 105 and the actor's left at
                            // 103, it moves 2 and calls OnSquishRight if blocked. A push takes
                            // priority over carrying a rider.
                            if (actor.Pushable && CollideCheck(actor))
                            {
                                if (actor.NaivePush)
                                    actor.X += intX;
                                else
                                    actor.MoveExactH((int)(Right - actor.Left), actor.OnSquishRight);
                            }
                            else if (riding.Contains(actor))
                                actor.MoveExactH(intX);
                            actor.DisableSolids();
                        }
                    }
                    else
                    {
                        foreach (Entity e in Scene[GameTags.Actor])
                        {
                            actor = (Actor)e;
                            actor.EnableSolids();
                            if (actor.Pushable && CollideCheck(actor))
                            {
                                if (actor.NaivePush)
                                    actor.X += intX;
                                else
                                    actor.MoveExactH((int)(Left - actor.Right), actor.OnSquishLeft);
                            }
                            else if (riding.Contains(actor))
                                actor.MoveExactH(intX);
                            actor.DisableSolids();
                        }
                    }
                }
                if (intY != 0)
                {
                    counter.Y -= intY;
                    Y += intY;
                    if (intY > 0)
                    {
                        foreach (Entity e in Scene[GameTags.Actor])
                        {
                            actor = (Actor)e;
                            actor.EnableSolids();
                            if (actor.Pushable && CollideCheck(actor))
                            {
                                if (actor.NaivePush)
                                    actor.Y += intY;
                                else
                                    actor.MoveExactV((int)(Bottom - actor.Top), actor.OnSquishDown);
                            }
                            else if (riding.Contains(actor))
                            {
                                actor.MoveExactV(intY);
                            }
                            actor.DisableSolids();
                        }
                    }
                    else
                    {
                        foreach (Entity e in Scene[GameTags.Actor])
                        {
                            actor = (Actor)e;
                            actor.EnableSolids();
                            if (actor.Pushable && CollideCheck(actor))
                            {
                                if (actor.NaivePush)
                                    actor.Y += intY;
                                else
                                    actor.MoveExactV((int)(Top - actor.Bottom), actor.OnSquishUp);
                            }
                            else if (riding.Contains(actor))
                                actor.MoveExactV(intY);
                            actor.DisableSolids();
                        }
                    }
                }
                foreach (Actor rider in riding)
                    if (rider.FinishPushOnSquishRiding)
                        rider.FinishPushOnSquish = false;
                Collidable = true;
            }
            Mover = null;
        }

        public void MoveTo(Vector2 target)
        {
            // Measuring from Position plus the counter means repeated calls land on the target
            // without rounding drift building up.
            this.Move(target - (this.Position + counter));
        }

        public void MoveTowards(Vector2 target, float maxAmount)
        {
            // Each step is capped at maxAmount.
            this.MoveTo(Calc.Approach(this.Position + counter, target, maxAmount));
        }

        public static Tilemap TileRect(Subtexture tileset, int width, int height)
        {
            // TileRectContinue leaves tiling open so a caller can draw more tiles before ending
            // it; this wrapper ends it at once.
            Tilemap map = TileRectContinue(tileset, width, height);
            map.EndTiling();
            return map;
        }

        public static Tilemap TileRectContinue(Subtexture tileset, int width, int height)
        {
            Tilemap map = new Tilemap(width, height);
            map.SetTileset(tileset, 10, 10, 0);

            map.BeginTiling(BlendState.AlphaBlend);

            // Tiles 0, 2, 6 and 8 go at the corners, 1 and 7 along the top and bottom, 3 and 5
            // down the sides, and 4 fills the inside. A 30-wide rectangle gets corners at 0 and 20
            // and one edge tile at 10.
            map.DrawTile(0, 0, 0);
            map.DrawTile(2, width - 10, 0);
            map.DrawTile(6, 0, height - 10);
            map.DrawTile(8, width - 10, height - 10);
            for (int i = 10; i < width - 10; i += 10)
            {
                map.DrawTile(1, i, 0);
                map.DrawTile(7, i, height - 10);
            }
            for (int i = 10; i < height - 10; i += 10)
            {
                map.DrawTile(3, 0, i);
                map.DrawTile(5, width - 10, i);
            }
            for (int x = 10; x < width - 10; x += 10)
            {
                for (int y = 10; y < height - 10; y += 10)
                {
                    map.DrawTile(4, x, y);
                }
            }
            return map;
        }

        public static Tilemap TilePlat(Subtexture tileset, int width)
        {
            Tilemap map = new Tilemap(width, 10);
            map.SetTileset(tileset, 10, 10, 0);

            map.BeginTiling(BlendState.AlphaBlend);

            // The ends use tiles 0 and 2 with tile 1 between them.
            map.DrawTile(0, 0, 0);
            map.DrawTile(2, width - 10, 0);
            for (int i = 10; i < width - 10; i += 10)
            {
                map.DrawTile(1, i, 0);
            }
            map.EndTiling();
            return map;
        }
    }

    public class CataclysmBlock : Solid
    {
        private Image image;
        private Vector2 start;
        private Vector2 end;
        private SineWave nodeWave;
        private float sink;
        private bool shake;
        /// <summary>
        /// Keeps the block sunk for 10 steps after the player leaves, so short hops do not make it
        /// bob.
        /// </summary>
        private float sinkCounter;
        public CataclysmBlock(Vector2 position, int width, int height, Vector2 node)
            : base(position, width, height, false)
        {
            Active = true;
            // Only 40×10, 20×30 and 30×10 are accepted; any other size throws.
            if (width == 40 && height == 10)
                image = new Image(TFGame.BossAtlas["cataclysm/block4x1"]);
            else if (width == 20 && height == 30)
                image = new Image(TFGame.BossAtlas["cataclysm/block2x3"]);
            else if (width == 30 && height == 10)
                image = new Image(TFGame.BossAtlas["cataclysm/block3x1"]);
            else
                throw new Exception("Prism Block size not recognized!");
            Add(image);
            start = Position;
            end = node;
            // The wave has a 300-step period and is started with StartDown.
            Add(nodeWave = new SineWave(300));
            nodeWave.StartDown();
        }

        public CataclysmBlock(XmlElement xml)
            : this(Calc.Position(xml), Calc.AttrInt(xml, "width"), Calc.AttrInt(xml, "height"), Calc.FirstNode(xml))
        {
        }

        public override void Update()
        {
            base.Update();
            bool player = false;
            foreach (Player p in Level[GameTags.Player])
            {
                if (p.IsRiding(this))
                {
                    player = true;
                    break;
                }
            }
            if (player)
                sinkCounter = 10;
            else if (sinkCounter > 0)
                sinkCounter -= Engine.TimeMult;
            // At 0.25 per step the block takes 20 steps to sink its full 5 units.
            sink = Calc.Approach(sink, player || sinkCounter > 0 ? 5 : 0, 0.25f * Engine.TimeMult);
            // Mapping the wave through 0.5 + 0.5 × value gives start at -1, end at 1 and the
            // midpoint at 0. Going through MoveTo carries riders along.
            MoveTo(Vector2.Lerp(start, end, .5f + .5f * nodeWave.Value) + Vector2.UnitY * sink);

            if (shake)
                image.Position = Calc.Range(Calc.Random, -Vector2.One * 2, Vector2.One * 4);
        }

        public void Shake()
        {
            shake = true;
        }

        public void Break()
        {
            var mid = Position + new Vector2(Width / 2, Height / 2);
            // Particles are spawned on a 5-unit grid, each flying away from the centre, so a 40×10
            // block emits 8 × 2 = 16.
            for (int x = 0; x < Width; x +=5)
            {
                for (int y = 0; y < Height; y+=5)
                {
                    var p = TopLeft + new Vector2(x + 2, y + 2);
                    Level.Particles.Emit(Particles.EnCataBLockShatter, 1, p, Vector2.One * 3, Calc.Angle(p - mid));
                }
            }
            Sounds.en_finalbossPlatformShatter.Play(X);
            // Stuck arrows are released before removal so they fall instead of vanishing with the
            // block.
            ReleaseArrows();
            RemoveSelf();
        }
    }
}
