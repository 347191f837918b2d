/*
 * Holds one slide's two caption lines, a scroll direction and its screen images, which are looked
 * up in the menu atlas once at construction.
 */
using Monocle;

namespace TowerFall
{
	public class SlideData
	{
		public string TextA;
		public string TextB;
		public int Dir;
		public Subtexture[] Screens;

		/// <summary>
		/// Defaults the direction to 1. Slideshow reads Dir only when it plays a lone single-screen
		/// slide.
		/// </summary>
		public SlideData(string textA, string textB, params string[] images) : this(textA, textB, 1, images)
		{

		}

		public SlideData(string textA, string textB, int dir, params string[] images)
		{
			TextA = textA;
			TextB = textB;
			Dir = dir;
			Screens = new Subtexture[images.Length];
			for (int i = 0; i < Screens.Length; i++)
				Screens[i] = TFGame.MenuAtlas[images[i]];
		}
	}
}
