/*
 * Arrow that homes at three degrees per update and weaves sideways as it flies, leaving coloured
 * feathers behind. Init takes the perpendicular of the launch velocity, and ShootUpdate keeps it
 * in step with each steer. The sine wave, added as a component, sets the size of each side step.
 */
using Microsoft.Xna.Framework;
using Monocle;
using Microsoft.Xna.Framework.Graphics;
using TowerFall;

namespace TowerFall {
	public class FeatherArrow : Arrow {
		private const float SEEK_TURN = 0.05235988f;

		private const float SPEED = 6f;

		private SineWave moveSine;

		/// <summary>
		/// Unit vector at right angles to Speed; the side steps are taken along it.
		/// </summary>
		private Vector2 perpendicular;

		private ParticleType particleType;

		private Image image;

		private Image buriedImage;

		public override ArrowTypes ArrowType {
			get {
				return ArrowTypes.Feather;
			}
		}

		protected override float StartSpeed {
			get {
				return 6f;
			}
		}

		public FeatherArrow() {
			Add(moveSine = new SineWave(30));
		}

		protected override void Init(LevelEntity owner, Vector2 position, float direction) {
			base.Init(owner, position, direction);
			moveSine.Restart();
			// Must follow base.Init, which sets Speed; SafeNormalize covers a zero vector.
			perpendicular = Calc.SafeNormalize(Calc.Perpendicular(Speed));
		}

		protected override void CreateGraphics() {
			image = new Image(TFGame.Atlas["arrows/featherArrow"]);
			image.Origin = new Vector2(11f, 3f);
			buriedImage = new Image(TFGame.Atlas["arrows/featherArrowBuried"]);
			buriedImage.Origin = new Vector2(11f, 3f);
			base.Graphics = new Image[2] {
				image,
				buriedImage
			};
			Add(base.Graphics);
		}

		protected override void InitGraphics() {
			image.Visible = true;
			buriedImage.Visible = false;
			// The particle type chosen here is used on every shoot update, so InitGraphics must
			// run first. Neutral players get their light colour here, unlike the plain arrow's
			// feather.
			if (CharacterIndex == -1) {
				particleType = Particles.TeamFeathers[1];
				image.Color = (buriedImage.Color = Player.TeamColors[1]);
			}
			else if (TeamColor == Allegiance.Neutral) {
				particleType = Particles.PlayerFeathers[CharacterIndex];
				image.Color = (buriedImage.Color = Player.LightColors[CharacterIndex]);
			}
			else {
				particleType = Particles.TeamFeathers[(int)TeamColor];
				image.Color = (buriedImage.Color = Player.TeamColors[(int)TeamColor]);
			}
		}

		protected override void SwapToBuriedGraphics() {
			image.Visible = false;
			buriedImage.Visible = true;
		}

		protected override void SwapToUnburiedGraphics() {
			image.Visible = true;
			buriedImage.Visible = false;
		}

		public override void ShootUpdate() {
			LevelEntity levelEntity = FindSeekTarget();
			if (levelEntity != null) {
				if (!Level.Session.MatchSettings.Variants.NoSeekingArrows[PlayerIndex]) {
					float num = 0.05235988f * Engine.TimeMult;
					Direction += MathHelper.Clamp(Calc.AngleDiff(Direction, Calc.Angle(Position, levelEntity.Position + levelEntity.SeekOffset)), -num, num);
					Speed = Calc.AngleToVector(Direction, 6f);
					// Recomputed after each steer, so the weave stays across the new heading.
					perpendicular = Calc.SafeNormalize(Calc.Perpendicular(Speed));
				}
				levelEntity.OnArrowSeeking(this);
			}
			// The side step is 0.4 times the current sine value, so the path snakes around the
			// steered line rather than drifting off it.
			Move(perpendicular * moveSine.Value * 0.4f);
			Level.Particles.Emit(particleType, Position);
		}
	}
}
