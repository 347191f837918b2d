/*
 * A level system that serves the tower being submitted so preview images can be rendered. The
 * constructor builds the tower icon and any custom tileset, background tileset and background
 * textures. Each getter returns these in place of the theme's assets whenever the theme names them
 * "Custom". GetNextRoundLevel cycles through the tower's levels with their stored seeds, treasure
 * spawning is disabled, and Dispose releases the created textures.
 */
using System.Xml;
using Monocle;
using TowerFall;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall.Editor
{
    public class SubmitPreviewLevelSystem : LevelSystem
    {
        private Texture2D icon;
        private Texture2D customTileset;
        private Texture2D customBGTileset;
        private Texture2D customBackground;

        /// <summary>
        /// This holds the index of the level most recently handed out by GetNextRoundLevel.
        /// </summary>
        private int levelIndex = -1;
        public Tower Tower { get; private set; }

        public SubmitPreviewLevelSystem(Tower tower, int startAtLevel)
        {
            this.Tower = tower;
            // The theme comes from the tower's test theme, and its icon is then replaced by one
            // built from the tower's icon data.
            this.Theme = tower.GetTestTheme();
            
            icon = TowerMapData.BuildIcon(tower.IconData.DataAsString, tower.IconData.Tile);
            Monocle.Texture tex = new Monocle.Texture(icon);
            this.Theme.Icon = new Subtexture(tex);

            if (this.Theme.Tileset == "Custom")
                this.customTileset = CustomData.StringToTexture(Tower.CustomTileset.Data);

            if (this.Theme.BGTileset == "Custom")
                this.customBGTileset = CustomData.StringToTexture(Tower.CustomBGTileset.Data);

            if (this.Theme.BackgroundID == "Custom")
                this.customBackground = CustomData.StringToTexture(Tower.CustomBackground.Data);
            
            // The index is set one before the requested level so the first GetNextRoundLevel lands
            // on startAtLevel. With 3 levels and a start of 0, it becomes (0 + 3 - 1) % 3 = 2, and
            // the next call gives 0. Adding Count keeps the value non-negative, and the tower
            // needs at least one level because an integer % 0 throws.
            levelIndex = (startAtLevel + Tower.Levels.Count - 1) % Tower.Levels.Count;
        }

        public override TreasureSpawner GetTreasureSpawner(Session session)
        {
            return null;
        }

        public override Background GetBackground(TowerFall.Level level)
        {
            if (this.Theme.BackgroundID == "Custom")
                return new Background(level, customBackground, Tower.CustomBackground);

            return base.GetBackground(level);
        }

        public override Background GetForeground(TowerFall.Level level)
        {
            // The custom foreground is built only from the tower's custom background data, without
            // the decoded texture.
            if (this.Theme.BackgroundID == "Custom")
                return new Background(level, Tower.CustomBackground);

            return base.GetForeground(level);
        }

        public override TilesetData GetTileset()
        {
            if (this.Theme.Tileset == "Custom")
                return new TilesetData(this.customTileset, Tower.CustomTileset.Autotiling);
            return base.GetTileset();
        }

        public override TilesetData GetBGTileset()
        {
            if (this.Theme.BGTileset == "Custom")
                return new TilesetData(this.customBGTileset, Tower.CustomBGTileset.Autotiling);
            return base.GetBGTileset();
        }

        public override XmlElement GetNextRoundLevel(MatchSettings matchSettings, int roundIndex, out int randomSeed)
        {
            levelIndex++;
            levelIndex = levelIndex % Tower.Levels.Count;
            // Each level's stored LoadSeed is reused, so rendering the same level gives the same
            // random layout.
            randomSeed = Tower.Levels[levelIndex].LoadSeed;
            XmlDocument doc = new XmlDocument();
            return Tower.Levels[levelIndex].ToXML(doc);
        }

        public override void Dispose()
        {
            this.icon.Dispose();
            if (this.customBackground != null)
                this.customBackground.Dispose();
            if (this.customTileset != null)
                this.customTileset.Dispose();
            if (this.customBGTileset != null)
                this.customBGTileset.Dispose();
        }

        /// <summary>
        /// PreviewLevel exposes the index last loaded, which the preview builder writes back into
        /// the workshop data.
        /// </summary>
        public int PreviewLevel
        {
            get
            {
                return levelIndex;
            }
        }

        public override bool CustomTower
        {
            get
            {
                return true;
            }
        }
    }
}
