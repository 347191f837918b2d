/*
 * Places chain links that either stay still or fly up and sideways, slow horizontally, fall, and
 * remove themselves below Y 330.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
    public class SpikeballChain : Entity
    {
        private Vector2 speed;

        public SpikeballChain(Vector2 position, bool move)
            : base(position)
        {
            Depth = -160;

            Image spr = new Image(TFGame.Atlas["spikeBallChain"]);
            spr.CenterOrigin();
            Add(spr);

            // A link that does not move is left inactive, so Update never runs and it keeps zero
            // speed.
            Active = move;
            // Moving links start 0.5–2 left or right and 1–2 upward per step.
            if (move)
                speed = new Vector2(Calc.Range(Calc.Random, 0.5f, 2f) * Calc.Random.Choose(1, -1), Calc.Range(Calc.Random, -1f, -2f));
        }

        public override void Update()
        {
            base.Update();
            speed.X = Calc.Approach(speed.X, 0, 0.02f * Engine.TimeMult);
            // Y speed climbs toward a cap of 4, acting like gravity, while X speed drifts to 0;
            // every step is scaled by TimeMult.
            speed.Y = Calc.Approach(speed.Y, 4, 0.2f * Engine.TimeMult);
            Position += speed * Engine.TimeMult;
            if (Y >= 330)
                RemoveSelf();
        }
    }
}
