/*
 * Moves a climbable actor and carries along any player climbing it. Each exact horizontal or
 * vertical step first moves those players by the same amount, using their FallOffChain as the
 * collision callback. It then shifts this entity's own coordinate directly, without running a
 * collision move of its own.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
    public class Climbable : Actor
    {
        public Climbable(Vector2 position)
            : base(position)
        {
            base.Tag(GameTags.Climbable);
            base.Depth = 110;
        }

        public override void MoveExactH(int move, Action<Solid> onCollide = null)
        {
            foreach (Entity entity in base.Scene[GameTags.Player])
            {
                Player player = (Player)entity;
                // Players are moved before this entity, so IsClimbing is checked against its
                // position before the step.
                if (player.IsClimbing(this))
                {
                    player.MoveExactH(move, player.FallOffChain);
                }
            }
            // The position is written directly, so the onCollide argument passed to this method is
            // not used.
            base.X += (float)move;
        }

        public override void MoveExactV(int move, Action<Solid> onCollide = null)
        {
            foreach (Entity entity in base.Scene[GameTags.Player])
            {
                Player player = (Player)entity;
                if (player.IsClimbing(this))
                {
                    player.MoveExactV(move, player.FallOffChain);
                }
            }
            base.Y += (float)move;
        }
    }
}
