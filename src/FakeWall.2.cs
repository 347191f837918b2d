/*
 * A tile-drawn wall that fades out while a player overlaps it or ForceOpen is set, and fades back
 * in otherwise. At SceneBegin, walls touching the screen edge find the wall across the wrap seam.
 * The pair then fades together when either one is entered. Tiles are reloaded from the level grid
 * on each graphics reset.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Monocle;
using System.Xml;

namespace TowerFall
{
	public class FakeWall : LevelEntity
	{
		public bool ForceOpen;

		Tilemap tilemap;
		float alpha = 1;
		FakeWall[] friends;

		public FakeWall(Vector2 position, int width, int height)
			: base(position)
		{
			Depth = -151;
			Collider = new Hitbox(width, height);
			tilemap = new Tilemap(width, height);
			Add(tilemap);
		}

		public FakeWall(XmlElement xml)
			: this(Calc.Position(xml), Calc.AttrInt(xml, "width"), Calc.AttrInt(xml, "height"))
		{
		}

		public override void Added()
		{
			base.Added();
			HandleGraphicsReset();
		}

		public override void SceneBegin()
		{
			base.SceneBegin();
			// Only walls touching the 320x240 screen edge look for partners. The search probes 5
			// pixels inside the opposite edge, near both ends of this wall's span. It keeps the
			// first wall found, so there is at most one partner per axis.
			if (Left == 0 || Right == 320 || Top == 0 || Bottom == 240)
			{
				var list = Level.Layers[0].GetList<FakeWall>();
				var fakeFriends = new List<FakeWall>();
				if (Left == 0)
				{
					foreach (var wall in list)
						if (wall.CollideCheck(new Vector2(315, Y + 5)) || wall.CollideCheck(new Vector2(315, Y + Height - 5)))
						{
							fakeFriends.Add(wall);
							break;
						}
				}
				else if (Right == 320)
				{
					foreach (var wall in list)
						if (wall.CollideCheck(new Vector2(5, Y + 5)) || wall.CollideCheck(new Vector2(5, Y + Height - 5)))
						{
							fakeFriends.Add(wall);
							break;
						}
				}

				if (Top == 0)
				{
					foreach (var wall in list)
						if (wall.CollideCheck(new Vector2(X + 5, 235)) || wall.CollideCheck(new Vector2(X + Width - 5, 235)))
						{
							fakeFriends.Add(wall);
							break;
						}
				}
				else if (Bottom == 240)
				{
					foreach (var wall in list)
						if (wall.CollideCheck(new Vector2(X + 5, 5)) || wall.CollideCheck(new Vector2(X + Width - 5, 5)))
						{
							fakeFriends.Add(wall);
							break;
						}
				}

				if (fakeFriends.Count > 0)
					friends = fakeFriends.ToArray();
			}
		}

		public override void HandleGraphicsReset()
		{
			// Pixel positions and sizes are divided by 10 to get tile cells. For example, a wall
			// at x=40 that is 30 wide loads 3 columns starting at column 4.
			Level.Tiles.LoadTilesSquare(tilemap, (int)(X / 10), (int)(Y / 10), (int)(tilemap.Width / 10), (int)(tilemap.Height / 10));
		}

		public override void Update()
		{
			bool open = ForceOpen || CollideCheck(GameTags.Player);
			if (!open && friends != null)
			{
				foreach (var p in friends)
					if (p.ForceOpen || p.CollideCheck(GameTags.Player))
					{
						open = true;
						break;
					}
			}
			// Alpha moves 0.05 per frame, so a full fade takes about 20 frames.
			alpha = Calc.Approach(alpha, open ? 0 : 1, 0.05f * Engine.TimeMult);
			tilemap.Color = Color.White * alpha;
		}
	}
}
