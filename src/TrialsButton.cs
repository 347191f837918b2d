/*
 * Shows the Trials entry on the main mode menu. Its icon is picked once, at construction, from
 * save data. Confirming it switches the menu into trials rollcall. Its overrides give the
 * MainModeButton base fixed scaling and no rotation or sound.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class TrialsButton : MainModeButton
	{
		private Image image;

		public TrialsButton(Vector2 position, Vector2 tweenFrom) : base(position, tweenFrom, "TRIALS", "")
		{
			bool played = false;
			// The nested loops stop at the first level stats with a nonzero Attempts value. The
			// "trialsMode" icon is used if any trial was tried, and "trialsModeClear" only if none
			// was.
			foreach (TrialsLevelStats[] thing in SaveData.Instance.Trials.Levels)
			{
				foreach (TrialsLevelStats stats in thing)
				{
					if (stats.Attempts != 0)
					{
						played = true;
						break;
					}
				}
				if (played)
					break;
			}
			image = new Image(TFGame.MenuAtlas[played ? "trialsMode" : "trialsModeClear"]);
			image.CenterOrigin();
			Add(image);
		}

		public override void Render()
		{
			// The outline is drawn before the base render, so the components, including the image,
			// draw over it.
			image.DrawOutline();
			base.Render();
		}

		protected override void MenuAction()
		{
			// Trials match settings are installed and the rollcall mode set before the state
			// changes to Rollcall.
			MainMenu.CurrentMatchSettings = MainMenu.TrialsMatchSettings;
			MainMenu.RollcallMode = MainMenu.RollcallModes.Trials;
			MainMenu.State = MainMenu.MenuState.Rollcall;
		}

		public override float ImageScale
		{
			// The setter always applies uniform scale, so reading X alone is enough.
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
			get { return 1; }
		}

		public override float AddYMult
		{
			get { return 0.4f; }
		}

		public override float BaseTextScale
		{
			get { return 1; }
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
