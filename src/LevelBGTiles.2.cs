/*
 * Builds a level's background tile layer into a 320x240 tilemap canvas and rebuilds it whenever
 * graphics are reset. The constructor reads the BG and Solids bit grids and an optional BGTiles
 * grid of override tile IDs from the level XML. LoadTiles then autotiles from the theme's data,
 * draws the overrides on top and adds orb holders. Light data is registered only on the first
 * build. The level's LoadSeed is pushed as the random state, so every rebuild makes the same tile
 * choices.
 */
using System.Xml;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
	public class LevelBGTiles : Entity
	{
		public LevelBGTiles(XmlDocument xml)
			: base(-3)
		{
			this.xml = xml;
			Depth = 10000;
			Active = false;

			bgData = Calc.GetBitData(xml["level"]["BG"].InnerText, '\n');
			solidsData = Calc.GetBitData(xml["level"]["Solids"].InnerText, '\n');
			// BGTiles is optional; the empty 0x0 grid makes the override loop in LoadTiles run
			// zero times.
			if (xml["level"]["BGTiles"] != null)
				overwriteData = Calc.ReadCSVIntGrid(xml["level"]["BGTiles"].InnerText);
			else
				overwriteData = new int[0, 0];
		}

		public override void Added()
		{
			base.Added();

			HandleGraphicsReset();
		}

		public override void HandleGraphicsReset()
		{
			base.HandleGraphicsReset();

			// The tilemap is created once. Later resets clear its canvas so the redraw does not
			// layer over old pixels.
			if (tilemap == null)
			{
				tilemap = new Tilemap(320, 240);
				Add(tilemap);
			}
			else
				tilemap.Canvas.Clear();
			LoadTiles(tilemap);
		}

		private void LoadTiles(Tilemap tiles)
		{
			// Seeding from LoadSeed makes the autotile picks repeat on every reset. PopRandom at
			// the end restores the previous generator.
			Calc.PushRandom((Scene as Level).LoadSeed);

			TowerTheme theme = (Scene as Level).Session.MatchSettings.LevelSystem.Theme;
			tiles.SetTileset(theme.BGTileset, 10, 10);

			tiles.BeginTiling();
			int[,] bgTileIDs = Tiler.Tile(bgData, solidsData, theme.BGAutotileData, tiles, 10, 10, true);
			// Override cells are 10 px, so cell (3,2) draws at (30,20). A value of -1 keeps the
			// autotiled tile.
			for (int x = 0; x < overwriteData.GetLength(0); x++)
			{
				for (int y = 0; y < overwriteData.GetLength(1); y++)
				{
					if (overwriteData[x, y] != -1)
						tiles.DrawTile(overwriteData[x, y], x * 10, y * 10);
				}
			}

			// Orbs
			Draw.SpriteBatch.End();
			// The batch is restarted with alpha blending so the orb holders are drawn into the
			// canvas over the tiles, before EndTiling closes it.
			Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
			if (xml["level"]["Entities"] != null)
			{
				foreach (XmlElement elem in xml["level"]["Entities"])
				{
					switch (elem.Name)
					{
						case "Orb":
							Draw.SpriteBatch.Draw(TFGame.Atlas.Texture2D, Calc.Position(elem), TFGame.Atlas["details/orbHolder"].Rect, Color.White, 0f, new Vector2(8f, -6f), 1f, SpriteEffects.None, 0f);
							break;
					}
				}
			}

			tiles.EndTiling();

			// Lights are added only on the first build, so a graphics reset does not register them
			// twice.
			if (first)
			{
				LevelTiles.AddTileIDLights(Scene, theme.BGAutotileData.TileLightDatas, bgTileIDs);
				first = false;
			}

			Calc.PopRandom();
		}

		private XmlDocument xml;

		private bool[,] bgData;
		private bool[,] solidsData;
		private int[,] overwriteData;
		private Tilemap tilemap;
		private bool first = true;
	}
}
