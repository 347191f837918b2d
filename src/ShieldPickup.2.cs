/*
 * A shield pickup that gives a shield to a touching player who lacks one and then removes itself.
 * Its sprite wobbles via a SineWave. With more than one player it cycles colors on a looping
 * alarm.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
    public class ShieldPickup : Pickup
    {
        private Sprite<int> sprite;
        private SineWave sine;
        private int colorIndex;

        public ShieldPickup(Vector2 position, Vector2 targetPosition)
            : base(position, targetPosition)
        {
            Collider = new Hitbox(16, 16, -8, -8);
            Tag(GameTags.PlayerCollectible, GameTags.LightSource);

            Add(sine = new SineWave(120));

            sprite = TFGame.SpriteData.GetSpriteInt("Shield");
            sprite.Play(0);
            Add(sprite);
        }

        public override void Added()
        {
            base.Added();
            // Starting at -1 makes the first ChangeColor land on index 0.
            colorIndex = -1;
            ChangeColor();
            if (TFGame.PlayerAmount > 1)
                Alarm.Set(this, 12, ChangeColor, Alarm.AlarmMode.Looping);
        }

        /// <summary>
        /// Outside team mode the index steps modulo 4 and skips inactive slots. With players in
        /// slots 0 and 2 it goes 0, then 2, then back to 0. The loop needs a true entry in
        /// TFGame.Players to end.
        /// </summary>
        private void ChangeColor()
        {
            if (Level.Session.MatchSettings.TeamMode)
            {
                colorIndex = (colorIndex + 1) % 2;
                sprite.Color = Player.TeamColors[colorIndex];
                return;
            }
            colorIndex = (colorIndex + 1) % 4;
            while (!TFGame.Players[colorIndex])
                colorIndex = (colorIndex + 1) % 4;
            sprite.Color = Player.LightColors[TFGame.Characters[colorIndex]];
        }

        public override void Update()
        {
            base.Update();
            if (Collidable)
            {
                // Wobbles around a base scale of 0.5, but only while Collidable.
                sprite.Scale.X = 0.5f + 0.05f * sine.ValueOverTwo;
                sprite.Scale.Y = 0.5f + 0.05f * sine.Value;
            }
            sprite.Position = new Vector2(3 * sine.Value, 3 * sine.ValueOverTwo);
        }

        public override void OnPlayerCollide(Player player)
        {
            if (!player.HasShield)
            {
                DoCollectStats(player.PlayerIndex);
                player.HasShield = true;
                RemoveSelf();
            }
        }

        /// <summary>
        /// Reaches the 0.5 base scale at full ease.
        /// </summary>
        protected override void TweenUpdate(Tween tween)
        {
            sprite.Scale = Vector2.One * tween.Eased * 0.5f;
        }
    }
}
