/*
 * Draws a pulsing bubble around a LevelEntity, tinted by the owning player's colour or the enemy
 * colour, and pairs it with a matching particle type. Gain switches the component on and reveals
 * the bubble over 30 frames. Update squashes and stretches it every frame from a shared sine wave.
 * Lose switches it off, emits a ring of particles and plays the impact sound.
 */
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TowerFall
{
    public class PlayerShield : CompositeComponent
    {
        private LevelEntity owner;
        private SpritePart<int> sprite;
        private SineWave sine;
        private ParticleType particleType;

        public PlayerShield(LevelEntity owner)
            : base(false, false)
        {
            this.owner = owner;
            
            // Neutral players get their character's dash particles; players on a team get that
            // team's particles, indexed by the team value.
            sprite = TFGame.SpriteData.GetSpritePartInt("Shield");
            if (owner is Player)
            {
                Player player = owner as Player;
                sprite.Color = ArcherData.GetColorB(player.PlayerIndex, player.TeamColor);
                if (player.TeamColor == Allegiance.Neutral)
                    particleType = Particles.Dash[player.CharacterIndex];
                else
                    particleType = Particles.TeamDash[(int)player.TeamColor];
            }
            else
            {
                sprite.Color = ArcherData.Enemies.ColorB;
                particleType = Particles.TeamDash[1];
            }
            sprite.Play(0);
            Add(sprite);

            // The wave's value drives the opposite X and Y scaling in Update.
            sine = new SineWave(120);
            Add(sine);
        }

        public override void Update()
        {
            // X and Y move in opposite directions around 0.7: at sine.Value 1, X is 0.8 and Y is
            // 0.6, and at -1 they swap.
            sprite.Scale.X = 0.7f + (sine.Value * 0.1f);
            sprite.Scale.Y = 0.7f - (sine.Value * 0.1f);
            base.Update();
        }

        public void Gain()
        {
            Active = Visible = true;
            // The bubble starts hidden, and the tween then drives DrawHeight from its eased value
            // each frame.
            sprite.DrawHeight = 0;
            Tween t = Tween.Create(Tween.TweenMode.Oneshot, Ease.Invert(Ease.CubeInOut), 30, true);
            t.OnUpdate = delegate(Tween t2) { sprite.DrawHeight = t2.Eased; };
            Add(t);
            Sounds.pu_shield.Play(Entity.X);
        }

        public void Lose()
        {
            Active = Visible = false;
            // i runs from 0 to 345 in steps of 15, giving 24 particles, each placed 12 units from
            // the entity's position.
            for (int i = 0; i < 360; i += 15)
            {
                Vector2 add = Calc.AngleToVector(i, 12);
                (Entity.Scene as Level).Particles.Emit(particleType, Entity.Position + add);
            }
            Sounds.pu_shieldImp.Play(Entity.X);
        }
    }
}
