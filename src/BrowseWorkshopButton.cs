/*
 * Adds a main-menu button that opens the shared-levels folder in the system file browser and then
 * leaves the menu where it is. Its property overrides send the base button's scale, rotation and
 * vertical offset to one centered image, and fix its layout constants.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System.Diagnostics;
using System.IO;
using TowerFall.Editor;

namespace TowerFall
{
	public class BrowseWorkshopButton : MainModeButton
	{
		private Image image;

		public BrowseWorkshopButton(Vector2 position, Vector2 tweenFrom)
			: base(position, tweenFrom, "BROWSE", "")
		{
			image = new Image(TFGame.MenuAtlas["browseWorkshopButton"]);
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
			// If the folder does not exist, nothing opens. Passing a directory path to
			// Process.Start has the shell open it.
			if (Directory.Exists(EditorBase.WorkshopDirectory))
				Process.Start(new ProcessStartInfo(EditorBase.WorkshopDirectory) { UseShellExecute = true });
			// The menu does not change, so the button is deconfirmed and selected again, ready to
			// be pressed once more.
			Deconfirm();
			Selected = true;
		}

		public override float ImageScale
		{
			get
			{
				return image.Scale.X;
			}
			set
			{
				image.Scale = Vector2.One * value;
			}
		}

		public override float ImageRotation
		{
			get
			{
				return image.Rotation;
			}
			set
			{
				image.Rotation = value;
			}
		}

		public override float ImageY
		{
			get
			{
				return image.Y;
			}
			set
			{
				image.Y = value;
			}
		}

		public override float BaseScale
		{
			get
			{
				return 1f;
			}
		}

		public override float AddYMult
		{
			get
			{
				return .4f;
			}
		}

		public override float BaseTextScale
		{
			get
			{
				return 1f;
			}
		}

		public override bool Rotate
		{
			get
			{
				return false;
			}
		}

		public override bool PlaySound
		{
			get
			{
				return false;
			}
		}
	}
}
