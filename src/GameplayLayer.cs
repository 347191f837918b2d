/*
 * Draws the HUD marks of enemies holding arrows, of players, of respawn statues and of team
 * revivers. For enemies and players it draws two more copies, shifted by a full 320 or 240 screen,
 * so marks near an edge also show on the wrapped side.
 */
using Monocle;

namespace TowerFall
{
	public class GameplayLayer : Layer
	{
		public override void BatchedRender()
		{
			foreach (Enemy e in Scene[GameTags.Enemy])
			{
				if (e.HoldsArrows)
				{
					e.HUDRender();
					// The copy is shifted toward the centre: an entity at X 300 is also drawn at
					// -20, one at X 10 at 330. The position is restored at once, so only the draw
					// sees the shift.
					if (e.X > 160)
					{
						e.X -= 320;
						e.HUDRender();
						e.X += 320;
					}
					else
					{
						e.X += 320;
						e.HUDRender();
						e.X -= 320;
					}
					if (e.Y > 120)
					{
						e.Y -= 240;
						e.HUDRender();
						e.Y += 240;
					}
					else
					{
						e.Y += 240;
						e.HUDRender();
						e.Y -= 240;
					}
				}
			}
			
			foreach (Player p in Scene[GameTags.Player])
			{
				p.HUDRender(false);
				if (p.X > 160)
				{
					p.X -= 320;
					// Players pass true for the wrapped copies and false for the real one.
					p.HUDRender(true);
					p.X += 320;
				}
				else
				{
					p.X += 320;
					p.HUDRender(true);
					p.X -= 320;
				}
				if (p.Y > 120)
				{
					p.Y -= 240;
					p.HUDRender(true);
					p.Y += 240;
				}
				else
				{
					p.Y += 240;
					p.HUDRender(true);
					p.Y -= 240;
				}
			}

			foreach (QuestRespawnStatue r in Scene[GameTags.RespawnStatue])
				r.HUDRender();

			foreach (TeamReviver r in Scene[GameTags.TeamReviver])
				r.HUDRender();
		}
	}
}
