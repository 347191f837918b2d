/*
 * Supplies the levels and visuals used when an editor tower is played as a test. The constructor
 * turns the tower into XML once and collects its level elements in document order. It also decodes
 * any custom background and tileset images into textures. GetNextRoundLevel then steps through
 * that list in a loop. The background, foreground and tileset overrides use the tower's custom
 * data when its setting is "Custom" and otherwise defer to the base LevelSystem. Dispose releases
 * the decoded textures after the base cleanup.
 */
using System.Collections.Generic;
using System.Xml;
using Monocle;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall.Editor
{
    public class EditorTestLevelSystem : LevelSystem
    {
        /// <summary>
        /// Each of these three textures is decoded in the constructor only when its matching tower
        /// setting is "Custom", and stays null otherwise, which is why Dispose checks each one.
        /// </summary>
        private Texture2D customBackground;
        private Texture2D customTileset;
        private Texture2D customBGTileset;

        public Tower Tower { get; private set; }
        public XmlDocument XML { get; private set; }
        public List<XmlElement> Levels { get; private set; }
        public int CurrentLevelIndex { get; private set; }
        public EditorScene TestFrom { get; private set; }

        public EditorTestLevelSystem(Tower tower, EditorScene testFrom = null)
        {
            Tower = tower;
            // The XML is built once here, so later edits to the tower are not reflected in Levels
            // during this test.
            XML = tower.ToXML();
            Theme = tower.GetTestTheme();
            TestFrom = testFrom;

            this.Levels = new List<XmlElement>();
            foreach (XmlElement e in XML["tower"]["levels"].GetElementsByTagName("level"))
                this.Levels.Add(e);

            if (TestFrom != null)
                CurrentLevelIndex = TestFrom.LevelIndex - 1;

            if (tower.Background == "Custom")
                customBackground = CustomData.StringToTexture(tower.CustomBackground.Data);
            if (tower.Tileset == "Custom")
                customTileset = CustomData.StringToTexture(tower.CustomTileset.Data);
            if (tower.BGTileset == "Custom")
                customBGTileset = CustomData.StringToTexture(tower.CustomBGTileset.Data);
        }

        public override XmlElement GetNextRoundLevel(MatchSettings matchSettings, int roundIndex, out int randomSeed)
        {
            // The modulo wraps the index, so with 4 levels index 3 goes back to 0. Levels must not
            // be empty, since its Count is the divisor.
            CurrentLevelIndex = (CurrentLevelIndex + 1) % Levels.Count;
            // The level's LoadSeed child element becomes the round's random seed.
            randomSeed = Calc.ChildInt(Levels[CurrentLevelIndex], "LoadSeed");
            return Levels[CurrentLevelIndex];
        }

        public void PrepForPrevious()
        {
            // This steps back two, so that the next GetNextRoundLevel call, which advances by one,
            // lands on the previous level. Adding Count before the modulo keeps the sum
            // non-negative. For example, with 4 levels at index 0, (0+4-2)%4 = 2, and the next
            // call loads index 3.
            CurrentLevelIndex = (CurrentLevelIndex + Levels.Count - 2) % Levels.Count;
        }

        public override TreasureSpawner GetTreasureSpawner(Session session)
        {
            return new TreasureSpawner(session, Tower.TreasureMask, Tower.TreasureArrowChance, false);
        }

        public override Background GetBackground(TowerFall.Level level)
        {
            if (Tower.Background == "Custom")
                return new Background(level, customBackground, Tower.CustomBackground);
            return base.GetBackground(level);
        }

        public override Background GetForeground(TowerFall.Level level)
        {
            if (Tower.Background == "Custom")
                return new Background(level, Tower.CustomBackground);
            return base.GetForeground(level);
        }

        public override TilesetData GetTileset()
        {
            if (Tower.Tileset == "Custom")
                return new TilesetData(customTileset, Tower.CustomTileset.Autotiling);
            return base.GetTileset();
        }

        public override TilesetData GetBGTileset()
        {
            if (Tower.BGTileset == "Custom")
                return new TilesetData(customBGTileset, Tower.CustomBGTileset.Autotiling);
            return base.GetBGTileset();
        }

        public override void Dispose()
        {
            base.Dispose();
            if (this.customBackground != null)
                this.customBackground.Dispose();
            if (this.customTileset != null)
                this.customTileset.Dispose();
            if (this.customBGTileset != null)
                this.customBGTileset.Dispose();
        }

        public override bool CustomTower
        {
            get { return true; }
        }
    }
}
