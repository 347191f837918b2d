/*
 * Bakes a level's background into one 320x240 tilemap canvas, drawn as autotiled background cells,
 * then per-cell overwrite tiles, then orb holder sprites for Orb entries in the level XML. The
 * canvas is built when the entity is added, rebuilt after a graphics reset or dispose, and
 * unloaded at scene end. Randomness is seeded from the level's load seed during each build.
 */
using System.Xml;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
	public class LevelBGTiles : Entity
	{
		private XmlElement xml;

		private bool[,] bgData;
		private bool[,] solidsData;
		private int[,] overwriteData;

		private Tilemap tilemap;
		private bool first = true;

		public LevelBGTiles(XmlElement xml, bool[,] data, bool[,] solids, int[,] overwriteData)
			: base(-3)
		{
			this.xml = xml;
			Depth = 10000;
			// Inactive, so it is never updated and only draws its baked canvas.
			Active = false;

			bgData = data;
			solidsData = solids;
			this.overwriteData = overwriteData;
		}

		public override void Added()
		{
			base.Added();
			tilemap = new Tilemap(320, 240);
			Add(tilemap);
			LoadTiles(tilemap);
		}

		public override void SceneEnd()
		{
			base.SceneEnd();
			tilemap.Canvas.Unload();
		}

		public override void HandleGraphicsReset()
		{
			base.HandleGraphicsReset();
			tilemap.Canvas.Clear();
			LoadTiles(tilemap);
		}

		public override void HandleGraphicsDispose()
		{
			base.HandleGraphicsDispose();
			Remove(tilemap);
			// After a dispose the old tilemap is replaced by a new one rather than cleared.
			tilemap = new Tilemap(320, 240);
			Add(tilemap);
			LoadTiles(tilemap);
		}

		private void LoadTiles(Tilemap tiles)
		{
			Calc.PushRandom((Scene as Level).LoadSeed);

			TilesetData tileset = (Scene as Level).Session.MatchSettings.LevelSystem.GetBGTileset();
			tiles.SetTileset(tileset.Texture, 10, 10, 0);

			tiles.BeginTiling(BlendState.Opaque);
			var tileIDs = Tiler.Tile(bgData, solidsData, tileset.AutotileData, tiles, 10, 10, Tiler.EdgeBehavior.Wrap);

			for (int tx = 0; tx < overwriteData.GetLength(0); tx++)
			{
				for (int ty = 0; ty < overwriteData.GetLength(1); ty++)
				{
					// -1 keeps the autotiled tile; any other value is a tile index placed at cell
					// times 10 pixels, e.g. cell (3,2) at (30,20).
					if (overwriteData[tx, ty] != -1)
					{
						tiles.DrawTile(overwriteData[tx, ty], tx * 10, ty * 10);
					}
				}
			}

			Draw.SpriteBatch.End();
			// Alpha blending lets the orb holder's transparent pixels leave the tiles beneath
			// visible.
			Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);

			if (xml["Entities"] != null)
			{
				foreach (XmlElement e in xml["Entities"])
				{
					switch (e.Name)
					{
						case "Orb":
							Draw.SpriteBatch.Draw(TFGame.Atlas.Texture2D, Calc.Position(e), TFGame.Atlas["details/orbHolder"].Rect, Color.White, 0, new Vector2(8, -6), 1, SpriteEffects.None, 0);
							break;
					}
				}
			}

			tiles.EndTiling();

			// Lights are added only on the first build, so rebuilds after a graphics reset don't
			// add them again.
			if (first)
			{
				LevelTiles.AddTileIDLights(Scene, tileset.AutotileData.TileLightDatas, tileIDs);
				first = false;
			}

			Calc.PopRandom();
		}
	}
}
