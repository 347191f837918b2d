/*
 * Orb pickups of five kinds bob and pulse on a shared sine wave and flash a colored border. When
 * collected, each triggers its matching arena effect through the level's orb logic, plays a sound
 * and emits particles, then removes itself. The orb type chosen at construction picks the sprite,
 * border color and light color. The chaos orb starts with the dark color and cycles its border
 * through all four colors; the index it has reached when collected also picks its particles.
 * Collecting a chaos orb runs the dark, time and lava effects at once and the space effect
 * delayed, unless scroll effects are turned off in the options.
 */
namespace TowerFall
{
    public class OrbPickup : Pickup
    {
        public enum OrbTypes
        {
            Dark,
            Time,
            Lava,
            Space,
            Chaos
        }

        private OrbTypes orbType;
        private Monocle.Sprite<int> sprite;
        private Monocle.Image border;
        private Monocle.SineWave sine;
        private int chaosIndex;
        /// <summary>
        /// The table is indexed by the integer value of an orb type, so Dark, Time, Lava and Space
        /// each map to one entry and Chaos has no entry of its own.
        /// </summary>
        private static readonly Microsoft.Xna.Framework.Color[] BorderColors = new Microsoft.Xna.Framework.Color[]
        {
            Monocle.Calc.HexToColor("F8B8F8"),
            Monocle.Calc.HexToColor("FFFFFF"),
            Monocle.Calc.HexToColor("F8B800"),
            Monocle.Calc.HexToColor("FFFFFF")
        };

        public OrbPickup(Microsoft.Xna.Framework.Vector2 position, Microsoft.Xna.Framework.Vector2 targetPosition, OrbTypes orbType)
            : base(position, targetPosition)
        {
            this.orbType = orbType;
            Collider = new Monocle.Hitbox(16f, 16f, -8f, -8f);
            Tag(Monocle.GameTags.PlayerCollectible, Monocle.GameTags.LightSource);
            Add(sine = new Monocle.SineWave(120));
            border = new Monocle.Image(TFGame.Atlas["pickups/orbBorder"]);
            border.CenterOrigin();
            Add(border);
            // Chaos has value 4, which would run past the four-entry color table, so it starts on
            // Dark's color at index 0. This matches chaosIndex's starting value of 0.
            int colorIndex = (int)(orbType == OrbTypes.Chaos ? OrbTypes.Dark : orbType);
            switch (orbType)
            {
                case OrbTypes.Dark:
                    sprite = TFGame.SpriteData.GetSpriteInt("DarkOrb");
                    break;
                case OrbTypes.Time:
                    sprite = TFGame.SpriteData.GetSpriteInt("TimeOrb");
                    break;
                case OrbTypes.Lava:
                    sprite = TFGame.SpriteData.GetSpriteInt("FireOrb");
                    break;
                case OrbTypes.Space:
                    sprite = TFGame.SpriteData.GetSpriteInt("SpaceOrb");
                    break;
                case OrbTypes.Chaos:
                    sprite = TFGame.SpriteData.GetSpriteInt("ChaosOrb");
                    break;
            }
            sprite.Play(0, false);
            Add(sprite);
            LightColor = Monocle.Calc.Invert(BorderColors[colorIndex]);
            border.Color = BorderColors[colorIndex];
        }

        public override void Update()
        {
            base.Update();
            // The pulsing squash runs only while the orb is collidable, so the scale set by the
            // tween is not overwritten when it is not.
            if (Collidable)
            {
                sprite.Scale.X = 1f + 0.05f * sine.ValueOverTwo;
                sprite.Scale.Y = 1f + 0.05f * sine.Value;
            }
            sprite.Position = new Microsoft.Xna.Framework.Vector2(3f * sine.Value, 3f * sine.ValueOverTwo);
            sprite.Rate = 1f + sine.Value * 0.3f;
            border.Scale = sprite.Scale;
            border.Position = sprite.Position;
            // Border visibility flips on each Level.OnInterval(3) hit, which makes the border
            // blink.
            if (Level.OnInterval(3))
                border.Visible = !border.Visible;
            if (orbType == OrbTypes.Chaos && Scene.OnInterval(6))
            {
                // The chaos border steps through indexes 0, 1, 2, 3, and from 3 the modulo wraps
                // back to 0.
                chaosIndex = (chaosIndex + 1) % BorderColors.Length;
                border.Color = BorderColors[chaosIndex];
            }
        }

        public override void OnPlayerCollide(Player player)
        {
            DoCollectStats(player.PlayerIndex);
            switch (orbType)
            {
                case OrbTypes.Dark:
                    Sounds.pu_darkOrbCollect.Play(X);
                    Level.OrbLogic.DoDarkOrb();
                    Level.Particles.Emit(Particles.DarkOrbCollect, 12, Position, Microsoft.Xna.Framework.Vector2.One * 4f);
                    break;
                case OrbTypes.Time:
                    Sounds.pu_darkOrbCollect.Play(X);
                    Level.OrbLogic.DoTimeOrb(false);
                    Level.Particles.Emit(Particles.TimeOrbCollect, 12, Position, Microsoft.Xna.Framework.Vector2.One * 4f);
                    break;
                case OrbTypes.Lava:
                    Sounds.pu_lava.Play(X);
                    Level.OrbLogic.DoLavaOrb(player.PlayerIndex);
                    Level.Particles.Emit(Particles.LavaOrbCollect, 12, Position, Microsoft.Xna.Framework.Vector2.One * 4f);
                    break;
                case OrbTypes.Space:
                    // Stopping the sound first restarts it instead of layering a second copy, and
                    // it plays at a fixed 160 rather than at the orb's X.
                    Sounds.pu_spaceOrb.Stop(true);
                    Sounds.pu_spaceOrb.Play(160f);
                    Level.OrbLogic.DoSpaceOrb();
                    Level.Particles.Emit(Particles.SpaceOrbCollect, 12, Position, Microsoft.Xna.Framework.Vector2.One * 4f);
                    break;
                case OrbTypes.Chaos:
                    Sounds.pu_darkOrbCollect.Play(X);
                    Level.OrbLogic.DoDarkOrb();
                    Level.OrbLogic.DoTimeOrb(true);
                    Level.OrbLogic.DoLavaOrb(player.PlayerIndex);
                    if (!SaveData.Instance.Options.RemoveScrollEffects)
                        Level.OrbLogic.DoSpaceOrbDelayed();
                    // The particles match the border color showing at collection; for example,
                    // chaosIndex 2 gives the lava particles.
                    var emitType = Monocle.Calc.GiveMe(chaosIndex, Particles.DarkOrbCollect, Particles.TimeOrbCollect, Particles.LavaOrbCollect, Particles.SpaceOrbCollect);
                    Level.Particles.Emit(emitType, 12, Position, Microsoft.Xna.Framework.Vector2.One * 4f);
                    break;
            }
            RemoveSelf();
        }

        protected override void TweenUpdate(Monocle.Tween tween)
        {
            sprite.Scale = border.Scale = Microsoft.Xna.Framework.Vector2.One * tween.Eased;
        }
    }
}
