/*
 * Plain arrow whose shaft swaps between a flying image and a buried image, with a feather image
 * that always shows, tinted for the owner.
 */
using Microsoft.Xna.Framework;
using Monocle;
using TowerFall;

namespace TowerFall {
	public class DefaultArrow : Arrow {
		private Image shaftImage;

		private Image buriedShaftImage;

		private Image featherImage;

		public override ArrowTypes ArrowType {
			get {
				return ArrowTypes.Normal;
			}
		}

		protected override void CreateGraphics() {
			shaftImage = new Image(TFGame.Atlas["arrows/arrow"]);
			shaftImage.Origin = new Vector2(11f, 3f);
			buriedShaftImage = new Image(TFGame.Atlas["arrows/arrowBuried"]);
			buriedShaftImage.Origin = new Vector2(11f, 3f);
			featherImage = new Image(TFGame.Atlas["arrows/arrowFeather"]);
			featherImage.Origin = new Vector2(11f, 3f);
			base.Graphics = new Image[3] {
				shaftImage,
				buriedShaftImage,
				featherImage
			};
			Add(base.Graphics);
		}

		protected override void InitGraphics() {
			shaftImage.Visible = true;
			buriedShaftImage.Visible = false;
			// An index of -1 takes team colour 1 regardless of TeamColor; otherwise the feather
			// uses the character colour when neutral and the team colour when not.
			if (CharacterIndex == -1) {
				featherImage.Color = Player.TeamColors[1];
			}
			else if (TeamColor == Allegiance.Neutral) {
				featherImage.Color = Player.Colors[CharacterIndex];
			}
			else {
				featherImage.Color = Player.TeamColors[(int)TeamColor];
			}
		}

		/// <summary>
		/// Only the shaft swaps; the feather stays visible in both states.
		/// </summary>
		protected override void SwapToBuriedGraphics() {
			shaftImage.Visible = false;
			buriedShaftImage.Visible = true;
		}

		protected override void SwapToUnburiedGraphics() {
			shaftImage.Visible = true;
			buriedShaftImage.Visible = false;
		}
	}
}
