/*
 * Defines a toy arrow that never sticks in anything. When it hits a wall or a target it switches
 * to falling and rebounds at a fixed speed of 2. It also wiggles, pulses its sprite's scale and
 * plays a squeak. It uses one sprite whether buried or not, so the graphics swap hooks do nothing.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class ToyArrow : Arrow
    {
        Monocle.Image image;

        /// <summary>
        /// Drives a scale pulse from 1 toward 1.5. The callback reads image only when it runs, so
        /// CreateGraphics must have set it before Start is called.
        /// </summary>
        private Wiggler scaleWiggler;
        
        public ToyArrow()
            : base()
        {
            this.scaleWiggler = Wiggler.Create(20, 4f, null,
                (v) => this.image.Scale = Vector2.One * (1f + 0.5f * v), false, false);
            this.Add(this.scaleWiggler);
        }

        protected override void CreateGraphics()
        {
            this.image = new Monocle.Image(TFGame.Atlas["arrows/squeakyArrow"]);
            this.image.Origin = new Vector2(11, 3);
            this.Add(this.image);
            this.Graphics = new Monocle.Image[]
            {
                this.image
            };
        }

        protected override void InitGraphics()
        {
        }

        protected override void SwapToUnburiedGraphics()
        {
        }

        protected override void SwapToBuriedGraphics()
        {
        }

        protected override void HitWall(Solid solid)
        {
            // On a horizontal hit, Y is flipped here and the negative length below reverses the
            // whole vector, so the net effect reverses X and keeps Y: (3, 4) becomes (3, -4), then
            // (-1.2, 1.6).
            if (this.CollidedH)
                this.Speed.Y *= -1f;
            else
                this.Speed.X *= -1f;

            this.Speed = Calc.SafeNormalize(this.Speed, -2f);
            this.State = ArrowStates.Falling;
            this.StartWiggle();
            this.scaleWiggler.Start();
            Sounds.env_arrowToyWall.Play(this.X, 1f);
        }

        protected override bool CheckForTargetCollisions()
        {
            foreach (LevelEntity entity in this.Level[Monocle.GameTags.Target])
            {
                if (entity.ArrowCheck(this) && entity != this.CannotHit)
                {
                    // Points from the arrow's previous position to the target, and the speed set
                    // below sends the arrow back the opposite way at length 2. Only the first
                    // matching target is handled per call.
                    Vector2 dir = Calc.SafeNormalize(entity.Position - (this.Position - this.Speed));
                    entity.OnSqueakyBounce(this, dir);
                    this.State = ArrowStates.Falling;
                    this.Speed = dir * (-2f);
                    this.StartWiggle();
                    this.scaleWiggler.Start();
                    Sounds.env_arrowToyChar.Play(this.X, 1f);

                    return true;
                }
            }

            return false;
        }

        public override ArrowTypes ArrowType
        {
            get
            {
                return ArrowTypes.Toy;
            }
        }
    }
}
