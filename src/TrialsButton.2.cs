/*
 * A main-menu button that enters trials: confirming switches the shared match settings to the
 * trials settings and sends the menu to rollcall in trials mode. Its icon uses one of two textures
 * depending on whether any trials level has a recorded attempt. It passes its image scale,
 * rotation and height to the MainModeButton base through overridden properties.
 */
using Microsoft.Xna.Framework;
using Monocle;


namespace TowerFall
{
	public class TrialsButton : MainModeButton
	{
		private Image image;

		public TrialsButton(Vector2 position, Vector2 tweenFrom)
			: base(position, tweenFrom, "TRIALS", "")
		{
			bool anyAttempts = false;
			// The break leaves only the inner loop, so the outer loop keeps scanning after an
			// attempt is found, which doesn't change the result.
			foreach (TrialsLevelStats[] levels in SaveData.Instance.Trials.Levels)
				foreach (TrialsLevelStats level in levels)
				{
					if (level.Attempts > 0)
					{
						anyAttempts = true;
						break;
					}
				}
			image = new Image(TFGame.MenuAtlas[anyAttempts ? "trialsMode" : "trialsModeClear"]);
			image.CenterOrigin();
			Add(image);
		}

		public override void Render()
		{
			// The outline is drawn before the base class renders.
			image.DrawOutline();
			base.Render();
		}

		protected override void MenuAction()
		{
			MainMenu.CurrentMatchSettings = MainMenu.TrialsMatchSettings;
			MainMenu.RollcallMode = MainMenu.RollcallModes.Trials;
			MainMenu.State = MainMenu.MenuState.Rollcall;
		}

		public override float ImageScale
		{
			get { return image.Scale.X; }
			// Scale is set uniformly on both axes, so the getter reports X alone.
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

		/// <summary>
		/// These fixed values keep the icon at unit scale and unrotated with no sound, and give the
		/// base a 0.4 vertical multiplier.
		/// </summary>
		public override float BaseScale
		{
			get { return 1; }
		}

		public override float AddYMult
		{
			get { return 0.4f; }
		}

		public override float BaseTextScale
		{
			get { return 1f; }
		}

		public override bool Rotate
		{
			get { return false; }
		}

		public override bool PlaySound
		{
			get { return false; }
		}


	}
}
