/*
 * A floating key pickup that hands itself to the touching player and then plays a collect
 * animation built from chained tweens and alarms. The steps are a 60-frame spin and rise, a
 * 10-frame pause, a 20-frame squish and a 30-frame wait that ends in Finish. Setting the collected
 * flag stops the idle bobbing in Update, so the spin tween alone controls the image's position and
 * rotation.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
    public class KeyPickup : Pickup
    {
        private bool collected;
        private Image image;
        private SineWave sine;

        public KeyPickup(Vector2 position, Vector2 targetPosition)
            : base(position, targetPosition)
        {
            // A 10 by 12 hitbox, centred on the position.
            this.Collider = new Hitbox(10f, 12f, -5f, -6f);
            base.Tag(Tags.Pickup, Tags.Key);
            this.image = new Image(Game.Atlas["key"]);
            this.image.CenterOrigin();
            base.Add(this.image);
            base.Add(this.sine = new SineWave(120));
        }

        public override void Update()
        {
            base.Update();
            if (!collected)
            {
                this.image.Position = new Vector2(sine.Value * 3f, sine.ValueOverTwo * 3f);
                // The idle tilt is 30 degrees times ValueOverTwo, converted to radians because
                // Image rotation takes radians.
                this.image.Rotation = sine.ValueOverTwo * 30f * Calc.DEG_TO_RAD;
            }
            // Shimmer particles keep appearing every 4th interval while the entity is visible,
            // which includes the time after collection.
            if (this.Visible && this.Level.OnInterval(4))
            {
                this.Level.Particles.Emit(Particles.CoinShimmer, 1, Position, Vector2.One * 12f);
            }
        }

        protected override void TweenUpdate(float value)
        {
            image.Scale = Vector2.One * value;
        }

        public override void OnPlayerCollide(Player player)
        {
            player.CollectKey(this);
            collected = true;
            // Collision is turned off so the player can't collect the key again while the
            // animation plays.
            Collidable = false;

            // spin and spin and spin
            Vector2 startPosition = image.Position;
            // The current offset and angle are captured so the spin starts from wherever the idle
            // bob left the image.
            float startRotation = image.Rotation;
            Tween spinUp = new Tween(Tween.TweenMode.Oneshot, Ease.CubeInOut, 60, true);
            spinUp.OnUpdate = delegate(Tween t)
            {
                // The image rises to 10 pixels above the centre. Its rotation eases to 1.75 full
                // turns (630 degrees) over 60 frames.
                this.image.Position = Vector2.Lerp(startPosition, new Vector2(0, -10), t.Eased);
                this.image.Rotation = MathHelper.Lerp(startRotation, MathHelper.TwoPi * 1.75f, t.Eased);
            };
            spinUp.OnComplete = SpinFinish;
            Add(spinUp);
        }

        private void SpinFinish(Tween t)
        {
            Alarm.Set(this, 10, StartSquish, Alarm.AlarmMode.Oneshot);
        }

        private void StartSquish()
        {
            Tween squishDown = new Tween(Tween.TweenMode.Oneshot, Ease.BackIn, 20, true);
            squishDown.OnUpdate = delegate(Tween t)
            {
                // Scale moves from (1,1) to (0,2), so the key narrows to nothing while it
                // stretches to double height. The BackIn ease gives it a short pull-back at the
                // start.
                this.image.Scale = Vector2.Lerp(Vector2.One, new Vector2(0, 2), t.Eased);
            };
            squishDown.OnComplete = FinishSquish;
            Add(squishDown);
        }

        private void FinishSquish(Tween t)
        {
            // A 30-frame pause follows the squish before Finish runs.
            Alarm.Set(this, 30, Finish, Alarm.AlarmMode.Oneshot);
        }

        private void Finish()
        {
        }
    }
}
