/*
 * Shows the nine digit icons of a procedural match's level seed in a row at the top centre of the
 * screen, so the players can note the seed while the match results are up.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class VersusSeedDisplay : HUD
	{
		private const float ICON_SEP = 14f;

		public VersusSeedDisplay(Subtexture[] icons)
		{
			Position = new Vector2(160f, 12f);
			Depth = -10000;
			for (int i = 0; i < icons.Length; i++)
			{
				Image digit = new Image(icons[i]);
				digit.CenterOrigin();
				digit.X = ICON_SEP * (i - (icons.Length - 1) / 2f);
				Add(digit);
			}
		}
	}
}
