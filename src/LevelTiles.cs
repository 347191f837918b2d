/*
 * Turns a grid of solid cells into a collidable, drawn block of terrain and places lights on tiles
 * whose IDs ask for them. The constructor builds the collision grid from the cell flags and reads
 * optional per-tile overrides. When the entity is added, it creates a 320 by 240 tilemap and draws
 * it through LoadTiles. That same call redraws the tiles after a graphics reset or dispose.
 * LoadTiles autotiles the cells, stamps the overrides on top, and adds lights only on its first
 * run. LoadTilesSquare draws one region, with extra cells filled in, into a separate tilemap.
 */
namespace TowerFall
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Monocle;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;

    public class LevelTiles : Solid
    {
        private bool[,] bitData;
        private int[,] overwriteData;
        private Tilemap tilemap;
        public Grid Grid { get; private set; }

        private bool first = true;

        public LevelTiles(XmlElement xml, bool[,] solidsBitData)
            : base()
        {
            this.Depth = -150;
            this.Active = false;

            this.bitData = solidsBitData;
            if (xml["SolidTiles"] != null)
            {
                // The override grid is 32 by 24 cells, which at 10 pixels per cell matches the 320
                // by 240 tilemap.
                this.overwriteData = Calc.ReadCSVIntGrid(xml["SolidTiles"].InnerText, 32, 24);
            }
            else
            {
                // With an empty array, the override loops in LoadTiles run zero times, so only
                // autotiled tiles are drawn.
                this.overwriteData = new int[0, 0];
            }

            // The collider and the public Grid are the same object, so collision and the grid
            // queries below read the same cell flags.
            this.Collider = this.Grid = new Grid(10f, 10f, this.bitData);
        }

        public override void Added()
        {
            base.Added();

            this.tilemap = new Tilemap(320, 240);
            this.Add(this.tilemap);
            this.HandleGraphicsReset();
        }

        public override void SceneEnd()
        {
            base.SceneEnd();

            this.tilemap.Canvas.Unload();
        }

        public override void HandleGraphicsReset()
        {
            base.HandleGraphicsReset();
            this.LoadTiles(this.tilemap);
        }

        public override void HandleGraphicsDispose()
        {
            base.HandleGraphicsDispose();
            this.Remove(this.tilemap);

            // The old tilemap is dropped and a new one is built and redrawn in its place.
            this.tilemap = new Tilemap(320, 240);
            this.Add(this.tilemap);
            this.LoadTiles(this.tilemap);
        }

        public void LoadTiles(Tilemap tilemap)
        {
            // The shared random source is seeded with the level's load seed and popped at the end,
            // so each redraw starts from the same seed.
            Calc.PushRandom(this.Level.LoadSeed);

            var tileset = (this.Scene as Level).Session.MatchSettings.LevelSystem.GetTileset();
            tilemap.SetTileset(tileset.Texture, 10, 10);
            tilemap.BeginTiling(BlendState.Opaque);
            var data = Tiler.Tile(this.bitData, tileset.AutotileData, tilemap, 10, 10, Tiler.EdgeBehavior.Wrap);
            for (int x = 0; x < this.overwriteData.GetLength(0); x++)
            {
                for (int y = 0; y < this.overwriteData.GetLength(1); y++)
                {
                    // An entry of -1 keeps the autotiled tile. Any other value is drawn over it
                    // and written into data, so the lights below see the override's tile ID.
                    if (this.overwriteData[x, y] != -1)
                    {
                        tilemap.DrawTile(this.overwriteData[x, y], x * 10, y * 10);
                        data[x, y] = this.overwriteData[x, y];
                    }
                }
            }
            tilemap.EndTiling();

            // Lights are added only on the first load; without this flag every graphics reset
            // would add a duplicate set.
            if (this.first)
            {
                AddTileIDLights(this.Level, tileset.AutotileData.TileLightDatas, data);
                this.first = false;
            }

            Calc.PopRandom();
        }

        public void LoadTilesSquare(Tilemap tilemap, int x, int y, int width, int height)
        {
            // The region is marked solid in a clone, so the level's real cell flags and collision
            // stay unchanged.
            bool[,] data = (bool[,])this.bitData.Clone();
            for (int i = x; i < x + width; i++)
            {
                for (int j = y; j < y + height; j++)
                {
                    data[i, j] = true;
                }
            }
            Calc.PushRandom(this.Level.LoadSeed);
            var tileset = (this.Scene as Level).Session.MatchSettings.LevelSystem.GetTileset();
            tilemap.SetTileset(tileset.Texture, 10, 10);
            // The drawing offset moves the region's corner to the tilemap origin; for x=2, y=3 the
            // offset is (-20, -30), so cell (2,3) draws at (0,0).
            tilemap.BeginTiling(BlendState.AlphaBlend, -x * 10, -y * 10);
            Tiler.Tile(data, tileset.AutotileData, tilemap, 10, 10, Tiler.EdgeBehavior.Wrap);
            tilemap.EndTiling();
            Calc.PopRandom();
        }

        public bool BlocksTopAndBottomLava
        {
            get
            {
                // True only when both row 1 and the second-to-last row pass Grid.CheckRow; with 24
                // rows these are rows 1 and 22.
                return this.Grid.CheckRow(1) && this.Grid.CheckRow(this.Grid.CellsY - 2);
            }
        }

        /// <summary>
        /// Each light data adds one light per cell whose tile ID it lists, so a cell listed by two
        /// light datas gets two lights.
        /// </summary>
        public static void AddTileIDLights(Scene scene, TileLightData[] lightDatas, int[,] tileData)
        {
            foreach (var lightData in lightDatas)
            {
                for (int x = 0; x < tileData.GetLength(0); x++)
                {
                    for (int y = 0; y < tileData.GetLength(1); y++)
                    {
                        if (lightData.Tiles.Contains(tileData[x, y]))
                        {
                            var entity = new LevelEntity();
                            entity.Active = entity.Visible = false;
                            entity.ScreenWrap = true;
                            entity.Tag(GameTags.LightSource);
                            // The light is centred in its 10-pixel cell: cell (3,4) gives (35,45).
                            entity.Position = new Vector2(x * 10 + 5, y * 10 + 5);
                            entity.LightRadius = lightData.Radius;
                            entity.LightColor = Calc.Invert(lightData.Color);
                            scene.Add(entity);
                        }
                    }
                }
            }
        }
    }
}
