/*
 * A tile wall fades out while a player overlaps it or ForceOpen is set, and fades back in
 * otherwise. At SceneBegin, a wall touching a screen edge links to the wall on the opposite edge
 * at the same height or column, so a player wrapping through one side also reveals its partner.
 * Its tiles load from the level tileset when the wall is added and on each graphics reset.
 */
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace TowerFall
{
	public class FakeWall : LevelEntity
	{
		private float alpha = 1f;
		private Tilemap tilemap;
		private FakeWall[] friends;
		public bool ForceOpen;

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

			// The screen is 320 by 240, and only walls touching an edge search for partners.
			if (Left == 0f || Right == 320f || Top == 0f || Bottom == 240f)
			{
				var list = Level.Layers[0].GetList<FakeWall>();
				var found = new List<FakeWall>();
				FakeWall fakeWall;
				if (Left == 0f)
				{
					foreach (FakeWall fakeWall2 in list)
					{
						fakeWall = fakeWall2;
						// A left-edge wall probes 5 pixels inside the right edge, 5 pixels from
						// its own top and bottom, and takes the first wall containing either
						// point. For example, Y 100 and height 40 probe (315,105) and (315,135).
						if (fakeWall.CollideCheck(new Vector2(315f, Y + 5f)) || fakeWall.CollideCheck(new Vector2(315f, Y + Height - 5f)))
						{
							found.Add(fakeWall);
							break;
						}
					}
				}
				else if (Right == 320f)
				{
					foreach (FakeWall fakeWall3 in list)
					{
						fakeWall = fakeWall3;
						if (fakeWall.CollideCheck(new Vector2(5f, Y + 5f)) || fakeWall.CollideCheck(new Vector2(5f, Y + Height - 5f)))
						{
							found.Add(fakeWall);
							break;
						}
					}
				}

				// This check is separate from the horizontal one, so a corner wall can gain one
				// horizontal and one vertical partner.
				if (Top == 0f)
				{
					foreach (FakeWall fakeWall4 in list)
					{
						fakeWall = fakeWall4;
						if (fakeWall.CollideCheck(new Vector2(X + 5f, 235f)) || fakeWall.CollideCheck(new Vector2(X + Width - 5f, 235f)))
						{
							found.Add(fakeWall);
							break;
						}
					}
				}
				else if (Bottom == 240f)
				{
					foreach (FakeWall fakeWall5 in list)
					{
						fakeWall = fakeWall5;
						if (fakeWall.CollideCheck(new Vector2(X + 5f, 5f)) || fakeWall.CollideCheck(new Vector2(X + Width - 5f, 5f)))
						{
							found.Add(fakeWall);
							break;
						}
					}
				}

				// If no partner is found, friends stays null, which Update checks for.
				if (found.Count > 0)
					friends = found.ToArray();
			}
		}

		public override void HandleGraphicsReset()
		{
			// Tile cells are 10 pixels, so a wall at (40,60) sized 30 by 20 loads 3 by 2 tiles
			// starting at cell (4,6).
			Level.Tiles.LoadTilesSquare(tilemap, (int)(X / 10f), (int)(Y / 10f), (int)(tilemap.Width / 10f), (int)(tilemap.Height / 10f));
		}

		public override void Update()
		{
			bool open = ForceOpen || CollideCheck(GameTags.Player);
			if (!open && friends != null)
			{
				foreach (FakeWall wall in friends)
				{
					if (wall.ForceOpen || wall.CollideCheck(GameTags.Player))
					{
						open = true;
						break;
					}
				}
			}
			// Alpha moves 0.05 per frame, so a full fade in either direction takes 20 frames.
			alpha = Calc.Approach(alpha, open ? 0f : 1f, 0.05f * Engine.TimeMult);
			tilemap.Color = Color.White * alpha;
		}
	}
}
