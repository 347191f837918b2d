/*
 * Arrow that passes into an ordinary solid on its first hit, and only stops normally against
 * granite or after it has drilled. Both collision handlers follow the same rule. The sight check
 * lets the arrow seek through walls until drilling is done.
 */
using Microsoft.Xna.Framework;
using Monocle;
using TowerFall;

namespace TowerFall {
	public class DrillArrow : Arrow {
		private Sprite<int> normalSprite;

		private Image buriedImage;

		public override ArrowTypes ArrowType {
			get {
				return ArrowTypes.Drill;
			}
		}

		public override bool CanCatchFire {
			get {
				return false;
			}
		}

		protected override void OnCollideH(Solid solid) {
			// First contact with a non-granite solid, before any drilling, starts drilling and
			// skips the base collision, so the arrow does not stick.
			if (!HasDrilled && State < ArrowStates.Drilling && !(solid is GraniteBlock)) {
				StartDrilling();
				return;
			}
			if (solid is GraniteBlock) {
				Sounds.sfx_drillCollide.Play(X);
			}
			// Freezes the drill animation once the arrow truly collides; InitGraphics sets the
			// rate back to 1.
			normalSprite.Rate = 0f;
			base.OnCollideH(solid);
		}

		protected override void OnCollideV(Solid solid) {
			if (!HasDrilled && State < ArrowStates.Drilling && !(solid is GraniteBlock)) {
				StartDrilling();
				return;
			}
			if (solid is GraniteBlock) {
				Sounds.sfx_drillCollide.Play(X);
			}
			normalSprite.Rate = 0f;
			base.OnCollideV(solid);
		}

		protected override void CreateGraphics() {
			normalSprite = TFGame.SpriteData.GetSpriteInt("drillArrow");
			normalSprite.Play(0, false);
			buriedImage = new Image(TFGame.Atlas["arrows/drillArrowBuried"]);
			buriedImage.Origin = new Vector2(11f, 3f);
			base.Graphics = new Image[2] {
				normalSprite,
				buriedImage
			};
			Add(base.Graphics);
		}

		protected override void InitGraphics() {
			normalSprite.Visible = true;
			normalSprite.Rate = 1f;
			buriedImage.Visible = false;
		}

		protected override void SwapToBuriedGraphics() {
			normalSprite.Visible = false;
			buriedImage.Visible = true;
		}

		protected override void SwapToUnburiedGraphics() {
			normalSprite.Visible = true;
			buriedImage.Visible = false;
		}

		protected override bool SightCheckTarget(Vector2 seekTo) {
			// Until drilling has finished, only granite on the wrapped line blocks sight, so
			// ordinary walls do not stop it from seeking.
			if (HasDrilled && State != ArrowStates.Drilling) {
				return base.SightCheckTarget(seekTo);
			}
			return !WrapMath.WrapLineHit(Level, GameTags.Granite, Position, seekTo);
		}
	}
}
