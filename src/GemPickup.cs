/*
 * A trials-only gem that spins and grows in during the unpack, then bobs on a sine wave. Added
 * picks its sprite and rejects any other mode by throwing; touching it records the level ID among
 * found yellow gems, floats the running count, plays a sound and removes the gem.
 */
using Microsoft.Xna.Framework;
using System;
using Monocle;

namespace TowerFall
{
    public class GemPickup : Pickup
    {
        Sprite<int> sprite;
        SineWave sine;

        public GemPickup(Vector2 position, Vector2 targetPosition)
            : base(position, targetPosition)
        {
            this.Collider = new Hitbox(16, 16, -8, -8);
            this.Tag(GameTags.PlayerCollectible, GameTags.LightSource);
            this.Add(sine = new SineWave(120));
        }

        public override void Added()
        {
            base.Added();

            if (Level.Session.MatchSettings.Mode == Modes.Trials)
            {
                sprite = TFGame.SpriteData.GetSpriteInt("Gem5");
            }
            else { throw new Exception("Gems can only spawn in Quest or Trials modes!"); }
            
            sprite.Play(0, false);
            this.Add(sprite);
        }

        public override void Update()
        {
            base.Update();

            // Only the sprite is offset, by up to 3 pixels, so the hitbox stays at the entity
            // position.
            sprite.Position = new Vector2(3 * sine.Value, 3 * sine.ValueOverTwo);
        }

        public override void OnPlayerCollide(Player player)
        {
            if (Level.Session.MatchSettings.Mode == Modes.Trials)
            {
                var levelPos = Level.Session.MatchSettings.LevelSystem.ID;
                SaveData.Instance.Unlocks.YellowGemsFound.Add(levelPos);
                // The total is fixed at 7, so a count of 3 shows "3 / 7".
                var text = SaveData.Instance.Unlocks.YellowGemsFound.Count.ToString() + " / " + 7;
                Level.Add(new FloatText(Position, text, Player.Colors[5], Player.LightColors[5], 1f, .5f, false));
            }
            else { 
                throw new Exception( "Gems should only spawn in Trials mode"); 
            }

            Sounds.sfx_gemCollect.Play(this.X, 1f);
            this.RemoveSelf();

        }

        protected override void TweenUpdate(Monocle.Tween tween)
        {
            // Rotation follows CubeOut of the raw percent for one full turn, while scale uses the
            // tween's own eased value.
            sprite.Rotation = MathHelper.Lerp(0f, (float)(Math.PI * 2.0), Monocle.Ease.CubeOut(tween.Percent));
            sprite.Scale = Vector2.One * tween.Eased;
        }
    }
}
