/*
 * Draws HUD markers for every player and for each enemy that holds arrows. Each marker is drawn at
 * its true position, then once shifted horizontally and once shifted vertically, so a marker near
 * one edge also shows at the opposite edge.
 */
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
	public class GameplayLayer : Layer
	{
		public override void BatchedRender()
		{
			foreach (Enemy item in Scene[GameTags.Enemy])
			{
				if (item.HoldsArrows)
				{
					item.HUDRender();

					// An entity at X 200 is past the midpoint 160, so its copy is drawn at -120;
					// at X 40 the copy goes to 360. The position is restored right after, and no
					// diagonal copy is drawn.
					if (item.X > 160f)
					{
						item.X -= 320f;
						item.HUDRender();
						item.X += 320f;
					}
					else
					{
						item.X += 320f;
						item.HUDRender();
						item.X -= 320f;
					}

					if (item.Y > 120f)
					{
						item.Y -= 240f;
						item.HUDRender();
						item.Y += 240f;
					}
					else
					{
						item.Y += 240f;
						item.HUDRender();
						item.Y -= 240f;
					}
				}
			}
			foreach (Player item2 in Scene[GameTags.Player])
			{
				// Player markers pass false for the true position and true for the shifted copies.
				item2.HUDRender(false);

				if (item2.X > 160f)
				{
					item2.X -= 320f;
					item2.HUDRender(true);
					item2.X += 320f;
				}
				else
				{
					item2.X += 320f;
					item2.HUDRender(true);
					item2.X -= 320f;
				}

				if (item2.Y > 120f)
				{
					item2.Y -= 240f;
					item2.HUDRender(true);
					item2.Y += 240f;
				}
				else
				{
					item2.Y += 240f;
					item2.HUDRender(true);
					item2.Y -= 240f;
				}
			}
		}
	}
}
