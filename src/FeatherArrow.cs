/*
 * Arrow with start speed 6 that seeks with its own turn rate and weaves side to side in flight,
 * trailing feathers. A SineWave component built with 30 is added once and restarted on each Init.
 * Each ShootUpdate moves the arrow along the unit perpendicular of its velocity by the wave value
 * times 0.4, and recomputes that perpendicular whenever seeking changes the heading. Feather
 * particles and image colours follow the shooter: an enemy, a neutral archer or a team.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
    public class FeatherArrow : Arrow
    {
        /// <summary>
        /// Turn rate, in radians, handed to the base seeking through SeekTurnRate.
        /// </summary>
        private const float SEEK_TURN = 0.05235988f;

        private const float SPEED = 6f;

        private SineWave moveSine;

        /// <summary>
        /// Unit vector at right angles to the velocity; the sideways weave moves along it.
        /// </summary>
        private Vector2 perpendicular;

        private ParticleType particleType;

        private Image image;

        private Image buriedImage;

        public FeatherArrow()
        {
            Add(moveSine = new SineWave(30));
        }

        protected override void Init(LevelEntity owner, Vector2 position, float direction)
        {
            base.Init(owner, position, direction);
            moveSine.Restart();
            perpendicular = Calc.SafeNormalize(Calc.Perpendicular(Speed));
        }

        protected override void CreateGraphics()
        {
            image = new Image(TFGame.Atlas["arrows/featherArrow"]);
            image.Origin = new Microsoft.Xna.Framework.Vector2(11f, 3f);
            buriedImage = new Image(TFGame.Atlas["arrows/featherArrowBuried"]);
            buriedImage.Origin = new Microsoft.Xna.Framework.Vector2(11f, 3f);
            Graphics = new Image[2]
            {
                image,
                buriedImage
            };
            Add(Graphics);
        }

        protected override void InitGraphics()
        {
            image.Visible = true;
            buriedImage.Visible = false;
            // A CharacterIndex of -1 takes the enemy colour and TeamFeathers[1]. Otherwise a
            // neutral arrow uses its archer's colour and feathers, and a team arrow uses its
            // team's.
            if (CharacterIndex == -1)
            {
                particleType = Particles.TeamFeathers[1];
                image.Color = (buriedImage.Color = ArcherData.Enemies.ColorB);
            }
            else if (TeamColor == Allegiance.Neutral)
            {
                particleType = Particles.PlayerFeathers[CharacterIndex];
                image.Color = (buriedImage.Color = ArcherData.Archers[CharacterIndex].ColorB);
            }
            else
            {
                particleType = Particles.TeamFeathers[(int)TeamColor];
                image.Color = (buriedImage.Color = ArcherData.Teams[(int)TeamColor].ColorB);
            }
        }

        protected override void SwapToBuriedGraphics()
        {
            image.Visible = false;
            buriedImage.Visible = true;
        }

        protected override void SwapToUnburiedGraphics()
        {
            image.Visible = true;
            buriedImage.Visible = false;
        }

        protected override float SeekTurnRate
        {
            get
            {
                return SEEK_TURN;
            }
        }

        public override void ShootUpdate()
        {
            // Recomputing the perpendicular after a heading change keeps the weave sideways to the
            // new direction.
            if (UpdateSeeking())
            {
                perpendicular = Calc.SafeNormalize(Calc.Perpendicular(Speed));
            }
            // The sideways step is added on top of normal movement and scaled by Engine.TimeMult;
            // for example, a wave value of 0.5 moves the arrow 0.2 units sideways at TimeMult 1.
            Move(perpendicular * moveSine.Value * 0.4f * Engine.TimeMult);
            // Emits one feather particle per interval while in flight.
            if (Level.OnInterval(1))
            {
                Level.Particles.Emit(particleType, Position);
            }
        }

        public override ArrowTypes ArrowType
        {
            get
            {
                return ArrowTypes.Feather;
            }
        }

        protected override float StartSpeed
        {
            get
            {
                return 6f;
            }
        }
    }
}
