/*
 * Versus entry of the main menu, drawn with the last-man-standing mode icon. Its action installs
 * the versus match settings and opens roll call in versus mode.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class FightButton : MainModeButton
	{
		private Image image;

		public FightButton(Vector2 position, Vector2 tweenFrom)
			: base(position, tweenFrom, "VERSUS", "2-4 ARCHERS")
		{
			image = new Image(TFGame.MenuAtlas["gameModes/lastManStanding"]);
			image.CenterOrigin();
			Add(image);
		}

		public override void Render()
		{
			image.DrawOutline();
			base.Render();
		}

		protected override void MenuAction()
		{
			MainMenu.CurrentMatchSettings = MainMenu.VersusMatchSettings;
			MainMenu.RollcallMode = MainMenu.RollcallModes.Versus;
			MainMenu.State = MainMenu.MenuState.Rollcall;
		}

		public override float ImageScale
		{
			get { return image.Scale.X; }
			set { image.Scale = Vector2.One * value; }
		}

		public override float ImageRotation
		{
			get { return image.Rotation; }
			set { image.Rotation = value; }
		}

		public override float ImageY
		{
			get { return image.Y; }
			set { image.Y = value; }
		}

		public override float BaseScale
		{
			get { return 2; }
		}
	}
}
