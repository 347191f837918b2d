/*
 * Creates bomb blasts that reveal fire sprites in a staggered wave and push or blow up what they
 * reach. Spawn and SpawnSuper reject points inside solids, except moon glass, which gets a grid of
 * fire filling the block. Otherwise Init sets a plain or super blast. Added lays out the sprites,
 * each held back by a counter that grows with distance from the centre. Added then shakes the
 * screen, throws particles and runs a collision pass that pushes every reachable entity and
 * explodes nearer ones. Update attaches each sprite when its counter runs out, each sprite removes
 * itself when its animation completes, and a 120-frame alarm removes the blast.
 */
using System;
using System.Collections.Generic;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
    public class Explosion : LevelEntity
    {
        public const float PUSH_SPEED = 5f;
        private const int RADIUS = 45;
        /// <summary>
        /// RADIUS squared (45 * 45). All the *_SQ values are compared with squared distances to
        /// avoid square roots.
        /// </summary>
        private const int RADIUS_SQ = 2025;
        private const int SIZE = 90;

        /// <summary>
        /// A squared distance of 1225 means a 35-unit radius. Entities inside it are exploded,
        /// while the rest of the 45 radius is only pushed.
        /// </summary>
        private const int HIT_RADIUS_SQ = 1225;
        private const int CORE_RADIUS_SQ = 100;

        private const int SPRITES_ACROSS = 9;
        private const int SPRITES_CENTER = 4;
        /// <summary>
        /// Nine sprites at this spacing span about 84 units, close to SIZE.
        /// </summary>
        private const float SPRITES_SEP = 9.333f;

        private const int SUPER_RADIUS = 75;
        private const int SUPER_RADIUS_SQ = 5625;
        private const int SUPER_SIZE = 150;
        /// <summary>
        /// The super blast is a plus-shaped cross, and each arm is this wide.
        /// </summary>
        private const int SUPER_WIDTH = 30;

        /// <summary>
        /// A 55-unit explode radius for the super blast.
        /// </summary>
        private const int SUPER_HIT_RADIUS_SQ = 3025;
        private const int SUPER_CORE_RADIUS_SQ = 100;

        private const int SUPER_SPRITES_ACROSS = 15;
        private const int SUPER_SPRITES_CENTER = 7;

        private List<Counter> counters;
        private List<Sprite<int>> sprites;

        private Alarm alarm;
        private MoonGlassBlock inMoonglass;
        private bool super;

        public int PlayerIndex;
        public uint Kills;
        // What set the blast off, for the kill stats: a trigger arrow, or a bomb trap.
        public bool TriggerBomb;
        public bool BombTrap;

        /// <summary>
        /// Returns false, with no blast, for a null level or a point inside any solid other than
        /// moon glass. A moon glass block is told to explode from inside and gets a moon glass
        /// blast, which ignores plusOneKill.
        /// </summary>
        public static bool Spawn(Level level, Vector2 at, int playerIndex = -1, bool plusOneKill = false, bool triggerBomb = false, bool bombTrap = false)
        {
            return SpawnGet(level, at, playerIndex, plusOneKill, triggerBomb, bombTrap) != null;
        }

        /// <summary>
        /// Spawn that hands back the blast it made, or null where Spawn returns false.
        /// </summary>
        public static Explosion SpawnGet(Level level, Vector2 at, int playerIndex = -1, bool plusOneKill = false, bool triggerBomb = false, bool bombTrap = false)
        {
            if (level == null)
                return null;

            var entity = level.CollideFirst(at, GameTags.Solid);
            if (entity)
            {
                if (!(entity is MoonGlassBlock))
                    return null;
                (entity as MoonGlassBlock).InsideExplode();
            }

            Explosion explosion;
            if (entity)
                explosion = Cache.Create<Explosion>().InitInMoonglass(playerIndex, at, entity as MoonGlassBlock);
            else
                explosion = Cache.Create<Explosion>().Init(playerIndex, at, false, plusOneKill);
            explosion.TriggerBomb = triggerBomb;
            explosion.BombTrap = bombTrap;
            level.Add(explosion);
            return explosion;
        }

        /// <summary>
        /// Same as Spawn except that the open-air case builds a super blast. A blast inside moon
        /// glass is never super.
        /// </summary>
        public static bool SpawnSuper(Level level, Vector2 at, int playerIndex = -1, bool plusOneKill = false)
        {
            if (level == null)
                return false;

            var entity = level.CollideFirst(at, GameTags.Solid);
            if (entity)
            {
                if (!(entity is MoonGlassBlock))
                    return false;
                (entity as MoonGlassBlock).InsideExplode();
            }

            if (entity)
                level.Add(Cache.Create<Explosion>().InitInMoonglass(playerIndex, at, entity as MoonGlassBlock));
            else
                level.Add(Cache.Create<Explosion>().Init(playerIndex, at, true, plusOneKill));
            return true;
        }

        public Explosion()
            : base(Vector2.Zero)
        {
            Collider = null;
            // A persistent alarm lets one instance be restarted on reuse. Init starts it, and
            // after 120 frames it removes the blast.
            alarm = Alarm.Create(Alarm.AlarmMode.Persist, RemoveSelf, 120, false);
            Add(alarm);
            counters = new List<Counter>();
            sprites = new List<Sprite<int>>();
        }

        private Explosion Init(int playerIndex, Vector2 position, bool super, bool plusOneKill)
        {
            Position = position;
            TriggerBomb = BombTrap = false;
            inMoonglass = null;
            this.super = super;
            // Both hitboxes are square and centred on Position, 150 or 90 units wide.
            if (super)
                Collider = new WrapHitbox(SUPER_SIZE, SUPER_SIZE, -SUPER_RADIUS, -SUPER_RADIUS);
            else
                Collider = new WrapHitbox(SIZE, SIZE, -RADIUS, -RADIUS);
            Depth = -40;
            ScreenWrap = true;
            PlayerIndex = playerIndex;
            // plusOneKill seeds Kills with 1, which feeds the multi-kill stat in Added.
            Kills = plusOneKill ? 1u : 0u;
            alarm.Start();
            counters.Clear();
            sprites.Clear();
            return this;
        }

        private Explosion InitInMoonglass(int playerIndex, Vector2 position, MoonGlassBlock inBlock)
        {
            Position = position;
            TriggerBomb = BombTrap = false;
            inMoonglass = inBlock;
            super = false;
            Depth = -40;
            ScreenWrap = true;
            PlayerIndex = playerIndex;
            Kills = 0;
            // This path leaves Collider as it was, and Added runs no collision pass for it.
            alarm.Start();
            counters.Clear();
            sprites.Clear();
            return this;
        }

        public override void Added()
        {
            base.Added();

            if (inMoonglass)
            {
                // Cells are 10 units apart and one row and column fewer than fit are used.
                // Example: a block 40 wide gives sxMax 3, so sprites sit at x 0, 10 and 20.
                int sxMax = (int)(inMoonglass.Width / 10) - 1;
                int syMax = (int)(inMoonglass.Height / 10) - 1;
                Sprite<int> sprite;
                for (int sy = 0; sy < syMax; sy++)
                {
                    for (int sx = 0; sx < sxMax; sx++)
                    {
                        Vector2 pos = new Vector2(sx * 10, sy * 10);
                        int interval = Math.Max(1, Math.Abs(sx - SPRITES_CENTER) + Math.Abs(sy - SPRITES_CENTER));
                        // Distance is measured from the blast point before Position is moved
                        // below.
                        float dist = WrapMath.WrapDistanceSquared(Position, inMoonglass.Position + pos);
                        if (dist <= CORE_RADIUS_SQ)
                            sprite = GenSprite("ExplosionCore");
                        else if (dist <= HIT_RADIUS_SQ * 2)
                            sprite = GenSprite("ExplosionKill");
                        else
                            sprite = GenSprite("ExplosionPush");
                        sprite.Position = pos + Calc.Range(Calc.Random, -Vector2.One, Vector2.One * 2);
                        sprite.Scale = Vector2.One * Calc.Range(Calc.Random, .44f, .46f);
                        sprite.Rotation = Calc.NextFloat(Calc.Random, MathHelper.PiOver2);
                        sprites.Add(sprite);
                        counters.Add(new Counter(interval));
                    }
                }
                // Position moves after layout, so all sprite positions, which are relative to the
                // entity, shift by (10, 10) onto the block.
                Position = inMoonglass.Position + Vector2.One * 10;
            }
            else if (super)
            {
                for (int sx = 0; sx < SUPER_SPRITES_ACROSS; sx++)
                {
                    for (int sy = 0; sy < 3; sy++)
                    {
                        Sprite<int> sprite = null;
                        Counter counter = new Counter();
                        // Each of the 15 columns puts three sprites on the horizontal arm at y
                        // -9.33, 0 and 9.33. It puts three on the vertical arm at x -4.67, 4.67
                        // and 14 along the same offset.
                        float distX = (sx - SUPER_SPRITES_CENTER) * SPRITES_SEP;
                        float distX2 = distX * distX;
                        // Example: the centre column waits 1 frame and the outer columns wait 8,
                        // so fire runs outward along both arms.
                        int interval = 1 + Math.Abs(sx - SUPER_SPRITES_CENTER);
                        // The farthest column sits 7 * 9.333 = 65.3 units out, which squared is
                        // about 4268, so every column passes this test.
                        if (distX2 <= SUPER_RADIUS_SQ)
                        {
                            Vector2 posX = new Vector2(
                                distX,
                                -SPRITES_SEP + SPRITES_SEP * sy
                            );
                            // Each sprite is placed only if no solid lies on the line from the
                            // centre, so fire stops at walls.
                            if (!WrapMath.WrapLineHit(Level, GameTags.Solid, Position, Position + posX))
                            {
                                // Columns within one step (9.333 squared is about 87, which is 100
                                // or less) are core. Columns up to 5 steps out (46.7 units) are
                                // kill, and columns 6 and 7 steps out (56 and 65 units) are push.
                                if (distX2 <= CORE_RADIUS_SQ)
                                    sprite = GenSprite("ExplosionCore");
                                else if (distX2 <= SUPER_HIT_RADIUS_SQ)
                                    sprite = GenSprite("ExplosionKill");
                                else
                                    sprite = GenSprite("ExplosionPush");
                                sprite.Position = posX + Calc.Range(Calc.Random, -Vector2.One, Vector2.One * 2);
                                sprite.Scale = Vector2.One * Calc.Range(Calc.Random, .44f, .46f);
                                sprite.Rotation = Calc.NextFloat(Calc.Random, MathHelper.PiOver2);
                                counter.Set(interval);
                                sprites.Add(sprite);
                                counters.Add(counter);
                            }

                            counter = new Counter();
                            Vector2 posY = new Vector2(-SPRITES_SEP / 2 + SPRITES_SEP * sy, distX);
                            if (!WrapMath.WrapLineHit(Level, GameTags.Solid, Position, Position + posY))
                            {
                                if (distX2 <= CORE_RADIUS_SQ)
                                    sprite = GenSprite("ExplosionCore");
                                else if (distX2 <= SUPER_HIT_RADIUS_SQ)
                                    sprite = GenSprite("ExplosionKill");
                                else
                                    sprite = GenSprite("ExplosionPush");
                                sprite.Position = posY + Calc.Range(Calc.Random, -Vector2.One, Vector2.One * 2);
                                sprite.Scale = Vector2.One * Calc.Range(Calc.Random, .44f, .46f);
                                sprite.Rotation = Calc.NextFloat(Calc.Random, MathHelper.PiOver2);
                                counter.Set(interval);
                                sprites.Add(sprite);
                                counters.Add(counter);
                            }
                        }
                    }
                }

                Level.ScreenShake(12);
                int angle = Calc.Random.Next(360);
                // Six bomb particles are evenly spaced at 60 degrees from a random starting angle.
                for (int a = angle; a < angle + 360; a += 60)
                    Level.Add(new BombParticle(Position, a, BombParticle.Type.Bomb));

                // Calls DoCollideSuper once for each entity tagged ExplosionCollider that overlaps
                // the hitbox.
                CollideDo(GameTags.ExplosionCollider, DoCollideSuper);
            }
            else
            {
                for (int sy = 0; sy < SPRITES_ACROSS; sy++)
                {
                    for (int sx = 0; sx < SPRITES_ACROSS; sx++)
                    {
                        Sprite<int> sprite = null;
                        Counter counter = new Counter();
                        // A 9x9 grid centred on cell (4, 4). Example: a corner cell sits 37.3
                        // units out on both axes, about 2787 squared, which is more than 2025, so
                        // corners are dropped and the fire is roughly round.
                        Vector2 pos = new Vector2((sx - SPRITES_CENTER) * SPRITES_SEP, (sy - SPRITES_CENTER) * SPRITES_SEP);
                        // Example: the centre cell waits max(1, 0) = 1 frame, the same as its four
                        // neighbours, and cell (0, 0) waits 8.
                        int interval = Math.Max(1, Math.Abs(sx - SPRITES_CENTER) + Math.Abs(sy - SPRITES_CENTER));
                        float dist = WrapMath.WrapDistanceSquared(Position, Position + pos);
                        if (dist <= RADIUS_SQ && !WrapMath.WrapLineHit(Level, GameTags.Solid, Position, Position + pos))
                        {
                            // The centre and its four orthogonal neighbours (about 87, which is
                            // 100 or less) are core. Diagonal neighbours (about 174) are not.
                            if (dist <= CORE_RADIUS_SQ)
                                sprite = GenSprite("ExplosionCore");
                            else if (dist <= HIT_RADIUS_SQ)
                                sprite = GenSprite("ExplosionKill");
                            else
                                sprite = GenSprite("ExplosionPush");
                            sprite.Position = pos + Calc.Range(Calc.Random, -Vector2.One, Vector2.One * 2);
                            sprite.Scale = Vector2.One * Calc.Range(Calc.Random, .44f, .46f);
                            sprite.Rotation = Calc.NextFloat(Calc.Random, MathHelper.PiOver2);
                            counter.Set(interval);
                            sprites.Add(sprite);
                            counters.Add(counter);
                        }
                    }
                }

                Level.ScreenShake(12);
                var angle = Calc.Random.Next(360);
                for (int a = angle; a < angle + 360; a += 60)
                    Level.Add(new BombParticle(Position, a, BombParticle.Type.Bomb));

                CollideDo(GameTags.ExplosionCollider, DoCollide);
            }

            // Adds a LightFade to the level.
            Level.Add(Cache.Create<LightFade>().Init(this, null, 125));

            // Kill counting
            if (PlayerIndex != -1)
                Level.Session.MatchStats[PlayerIndex].BombMultiKill = Math.Max(Kills, Level.Session.MatchStats[PlayerIndex].BombMultiKill);
        }

        public override void Removed()
        {
            base.Removed();
            Cache.Store(this);
        }

        /// <summary>
        /// Every entity in reach is pushed along the direction away from the blast. Only those
        /// within 35 units of the matched point are also exploded.
        /// </summary>
        private void DoCollide(Entity entity)
        {
            var le = entity as LevelEntity;
            Vector2 entityPos = Vector2.Zero;

            if (CanHurt(le, ref entityPos))
            {
                Vector2 diff = WrapMath.Shortest(Position, entityPos);
                Vector2 normal = Calc.SafeNormalize(diff);

                le.OnExplodePush(this, normal);
                if (diff.LengthSquared() <= HIT_RADIUS_SQ)
                    le.OnExplode(this, normal);
            }
        }

        /// <summary>
        /// Same as DoCollide but with the 55-unit super explode radius.
        /// </summary>
        private void DoCollideSuper(Entity entity)
        {
            var le = entity as LevelEntity;
            Vector2 entityPos = Vector2.Zero;

            if (CanHurt(le, ref entityPos))
            {
                Vector2 diff = WrapMath.Shortest(Position, entityPos);
                Vector2 normal = Calc.SafeNormalize(diff);

                le.OnExplodePush(this, normal);
                if (diff.LengthSquared() <= SUPER_HIT_RADIUS_SQ)
                    le.OnExplode(this, normal);
            }
        }

        /// <summary>
        /// A point is reachable only with a clear line to it through solids. For a super blast it
        /// must also lie within 15 units of the centre on one axis (inside a cross arm) and within
        /// 75 units. Otherwise it must lie within 45 units.
        /// </summary>
        private bool CanHurt(Vector2 pos)
        {
            if (WrapMath.WrapLineHit(Level, GameTags.Solid, Position, pos))
                return false;

            if (super)
            {
                return (WrapMath.AbsDiffX(Position.X, pos.X) <= SUPER_WIDTH/2 || WrapMath.AbsDiffY(Position.Y, pos.Y) <= SUPER_WIDTH/2)
                    && WrapMath.WrapDistanceSquared(Position, pos) <= SUPER_RADIUS_SQ;
            }

            return WrapMath.WrapDistanceSquared(Position, pos) <= RADIUS_SQ;
        }

        /// <summary>
        /// Turns the entity's own collision off during the checks so its body does not block its
        /// own line test, then turns it back on. The first ExplosionCheckOffsets point that passes
        /// is written to at; without offsets only the entity's Position is tried.
        /// </summary>
        private bool CanHurt(LevelEntity entity, ref Vector2 at)
        {
            bool collided = false;
            entity.Collidable = false;
            if (entity.ExplosionCheckOffsets != null)
            {
                foreach (var offset in entity.ExplosionCheckOffsets)
                {
                    if (CanHurt(entity.Position + offset))
                    {
                        collided = true;
                        at = entity.Position + offset;
                        break;
                    }
                }
            }
            else if (CanHurt(entity.Position))
            {
                collided = true;
                at = entity.Position;
            }
            entity.Collidable = true;
            return collided;
        }

        public override void Update()
        {
            base.Update();

            for (int i = 0; i < sprites.Count; i++)
            {
                // A counter is only ticked while it still runs. The frame it runs out, its sprite
                // is attached to the entity and starts animating.
                if (sprites[i] != null && counters[i])
                {
                    counters[i].Update();
                    if (!counters[i])
                        Add(sprites[i]);
                }
            }
        }

        /// <summary>
        /// Every fire sprite plays its animation once from the start and removes itself when that
        /// animation completes.
        /// </summary>
        private Sprite<int> GenSprite(string name)
        {
            var sprite = TFGame.SpriteData.GetSpriteInt(name);
            sprite.Play(0);
            sprite.OnAnimationComplete = FinishAnim;
            return sprite;
        }

        private void FinishAnim(Sprite<int> sprite)
        {
            Remove(sprite);
        }

        public override void DebugRender()
        {
            if (super)
            {
                // Outlines the two arms of the cross, because the square hitbox does not show the
                // super blast's real reach.
                Draw.HollowRect(X - SUPER_RADIUS, Y - SUPER_WIDTH / 2, SUPER_SIZE, SUPER_WIDTH, Color.Red);
                Draw.HollowRect(X - SUPER_WIDTH / 2, Y - SUPER_RADIUS, SUPER_WIDTH, SUPER_SIZE, Color.Red);
            }
            else
                base.DebugRender();
        }
    }
}
