/*
 * Holds a whole custom tower: title, author, map icon and position, match rules, treasure mask,
 * theme choices with optional custom assets, workshop data and the ordered list of levels. A tower
 * is built from defaults, from a saved XML document or from a built-in versus tower, and ToXML
 * writes the layout the XML constructor reads. Unsaved changes come from the tower's own flag for
 * level-list edits and from each level's undo stack, and ConfirmSave clears both. Player counts,
 * tags and the reasons dark-world content is required are derived on demand from the current
 * settings and the actors in the levels.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using System.IO;
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace TowerFall.Editor
{
    public class Tower
    {
        public string Title;
        public string Author;
        public IconData IconData;
        public Vector2 MapPosition;
        public TowerMapData.RecommendedModes RecommendedMode;
        public MatchVariants Variants;
        /// <summary>
        /// The save format writes each entry as its decimal text and reads each character back as
        /// one entry. A round trip therefore needs every value to be 0 to 9, and
        /// GetDarkWorldReasons reads indexes 8 and 9.
        /// </summary>
        public int[] TreasureMask;
        public float TreasureArrowChance;
        public string Tileset, BGTileset;
        public string Background, Music;
        public TowerTheme.LanternTypes Lanterns;
        public float DarknessOpacity;
        public bool Cold;
        public TowerTheme.Worlds World;

        /// <summary>
        /// Custom asset data is kept even when unused; ToXML writes each block only when its
        /// matching name field is "Custom".
        /// </summary>
        public CustomBackgroundData CustomBackground;
        public CustomTilesetData CustomTileset;
        public CustomTilesetData CustomBGTileset;
        public CustomMusicData CustomMusic;

        /// <summary>
        /// May stay null; it is created only when a loaded tower has a "workshop" element.
        /// </summary>
        public WorkshopSubmissionData Workshop;

        public string LastSavedFilename;

        public List<Level> Levels { get; private set; }
        /// <summary>
        /// Set by level-list changes or SetDirty; edits inside a level are tracked by that level's
        /// own undo stack.
        /// </summary>
        private bool dirty;

        public Tower()
        {
            // Must run before any Level is built, because loading actors looks their names up in
            // ActorData.Data.
            ActorData.Init();
            
            Title = "UNTITLED TOWER";
            Author = "";

            IconData = new IconData();
            MapPosition = new Vector2(71, 114);
            Variants = new MatchVariants(true);
            // Twenty entries, covering the indexes 8 and 9 read by GetDarkWorldReasons.
            TreasureMask = new int[] { 0, 1, 0, 0, 0, 0, 0, 0, 0, 0, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 };
            TreasureArrowChance = 0.6f;

            Tileset = "SacredGround";
            BGTileset = "SacredGroundBG";
            Background = "SacredGround";
            Music = "SacredGround";

            Lanterns = TowerTheme.LanternTypes.CathedralTorch;
            DarknessOpacity = 0.2f;
            Cold = false;
            World = TowerTheme.Worlds.Normal;
            
            CustomBackground = new CustomBackgroundData();
            CustomTileset = new CustomTilesetData(false);
            CustomBGTileset = new CustomTilesetData(true);
            CustomMusic = new CustomMusicData();
            
            Levels = new List<Level>();
            // A new tower always starts with one empty level.
            Levels.Add(new Level());
        }

        /// <summary>
        /// Builds a theme for test play from the current settings, with the darkness colour fixed
        /// to white.
        /// </summary>
        public TowerTheme GetTestTheme()
        {
            TowerTheme theme = new TowerTheme();
            theme.Name = Title;
            theme.Music = Music;
            theme.TowerType = IconData.Tile;
            theme.Tileset = Tileset;
            theme.BGTileset = BGTileset;
            theme.BackgroundID = Background;
            // Built-in backgrounds take their background and foreground data from GameData.BGs;
            // for "Custom" these two fields are left unset here.
            if (Background != "Custom")
            {
                theme.BackgroundData = GameData.BGs[Background]["Background"];
                theme.ForegroundData = GameData.BGs[Background]["Foreground"];
            }
            
            theme.Cold = Cold;
            theme.Lanterns = Lanterns;
            theme.World = World;
            theme.DarknessOpacity = DarknessOpacity;
            theme.DarknessColor = Color.White;
            return theme;
        }

        public XmlDocument ToXML()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("tower");
            doc.AppendChild(root);

            Calc.CreateChild(root, "title").InnerText = Title;
            Calc.CreateChild(root, "author").InnerText = Author;
            root.AppendChild(IconData.ToXML(doc));

            XmlElement map = Calc.CreateChild(root, "map");
            Calc.SetAttr(map, "x", MapPosition.X);
            Calc.SetAttr(map, "y", MapPosition.Y);

            // Takes the largest free-for-all spawn count of any level and then clamps it. Levels
            // with 1 and 6 spawns give 6, saved as 4; a best of 1 is saved as 0.
            int ffaPlayers = 0;
            bool teams = false;
            foreach (Level level in Levels)
            {
                ModesInfo modes = level.GetModesInfo();
                ffaPlayers = Math.Max(ffaPlayers, modes.FFAPlayers);
                // Team play is advertised if any single level supports it.
                if (modes.Teams)
                    teams = true;
            }
            if (ffaPlayers > 4)
                ffaPlayers = 4;
            if (ffaPlayers < 2)
                ffaPlayers = 0;
            XmlElement players = Calc.CreateChild(root, "players");
            Calc.SetAttr(players, "ffa", ffaPlayers);
            Calc.SetAttr(players, "teams", teams);

            XmlElement mode = Calc.CreateChild(root, "mode");
            mode.InnerText = RecommendedMode.ToString();
                        
            XmlElement variants = Calc.CreateChild(root, "variants");
            // Saves only the active preset's variant list, comma-separated; the loader rebuilds
            // Variants from it with ApplyPreset.
            variants.InnerText = String.Join(",", Variants.GetPreset().Variants);

            XmlElement darkDLC = Calc.CreateChild(root, "darkWorldDLC");
            darkDLC.InnerText = GetDarkWorldRequired().ToString();

            Calc.CreateChild(root, "world").InnerText = World.ToString();

            XmlElement treasure = Calc.CreateChild(root, "treasure");
            StringBuilder treasureData = new StringBuilder();
            // Each entry is appended as its decimal text, so a mask starting 0, 1, 0 starts "010".
            for (int i = 0; i < TreasureMask.Length; i++)
                treasureData.Append(TreasureMask[i].ToString());
            treasure.InnerText = treasureData.ToString();
            // Invariant formatting with two decimals, so 0.6 is written as "0.60" whatever the
            // current culture.
            Calc.SetAttr(treasure, "arrows", Calc.ToStringInvariant(TreasureArrowChance, ".00"));

            Calc.CreateChild(root, "tileset").InnerText = Tileset;
            Calc.CreateChild(root, "bgtileset").InnerText = BGTileset;
            Calc.CreateChild(root, "background").InnerText = Background;
            Calc.CreateChild(root, "music").InnerText = Music;

            Calc.CreateChild(root, "lanterns").InnerText = Lanterns.ToString();
            Calc.CreateChild(root, "darkOpacity").InnerText = Calc.ToStringInvariant(DarknessOpacity);
            Calc.CreateChild(root, "cold").InnerText = Cold.ToString();

            // Each custom block is written only when its name field selects "Custom"; when a block
            // is absent, the loader falls back to default data.
            if (Tileset == "Custom")
            {
                XmlElement customTile = CustomTileset.ToXML(doc);
                root.AppendChild(customTile);
            }

            if (BGTileset == "Custom")
            {
                XmlElement customBGTile = CustomBGTileset.ToXML(doc);
                root.AppendChild(customBGTile);
            }
            
            if (Background == "Custom")
            {
                XmlElement customBG = CustomBackground.ToXML(doc);
                root.AppendChild(customBG);
            }

            if (Music == "Custom")
            {
                XmlElement customMusic = CustomMusic.ToXML(doc);
                root.AppendChild(customMusic);
            }

            XmlElement levels = doc.CreateElement("levels");
            root.AppendChild(levels);
            foreach (Level level in Levels)
                levels.AppendChild(level.ToXML(doc));

            // Workshop data is written only when present and its ShouldSave is true.
            if (Workshop != null && Workshop.ShouldSave)
                root.AppendChild(Workshop.ToXML(doc));
            
            return doc;
        }

        public Tower(XmlDocument xml)
        {
            ActorData.Init();

            Title = "UNTITLED TOWER";
            Author = "";

            // The document must contain "tower" with "icon", "map", "treasure" and "levels"
            // children. The other settings fall back to the same defaults as the default
            // constructor.
            XmlElement root = xml["tower"];
            Title = Calc.ChildText(root, "title");
            Author = Calc.ChildText(root, "author");
            IconData = new IconData(root["icon"]);
            MapPosition = Calc.ChildPosition(root, "map");
            RecommendedMode = Calc.ChildEnum<TowerMapData.RecommendedModes>(root, "mode", TowerMapData.RecommendedModes.Any);
            Variants = new MatchVariants(true);
            Variants.ApplyPreset(new VariantPresetData(Calc.ChildText(root, "variants", "")));

            string treasure = root["treasure"].InnerText;
            TreasureMask = new int[treasure.Length];
            // Each character becomes one entry, so "0100" gives 0, 1, 0, 0. The mask length
            // follows the text, and GetDarkWorldReasons needs at least ten entries.
            for (int i = 0; i < treasure.Length; i++)
                TreasureMask[i] = Convert.ToInt32(treasure[i] + "");
            TreasureArrowChance = Calc.AttrFloat(root["treasure"], "arrows", 0.6f);

            Tileset = Calc.ChildText(root, "tileset", "SacredGround");
            BGTileset = Calc.ChildText(root, "bgtileset", "SacredGroundBG");
            Background = Calc.ChildText(root, "background", "SacredGround");
            Music = Calc.ChildText(root, "music", "SacredGround");

            Lanterns = Calc.ChildEnum<TowerTheme.LanternTypes>(root, "lanterns", TowerTheme.LanternTypes.CathedralTorch);
            DarknessOpacity = Calc.ChildFloat(root, "darkOpacity", 0.2f);
            Cold = Calc.ChildBool(root, "cold", false);
            World = Calc.ChildEnum<TowerTheme.Worlds>(root, "world", TowerTheme.Worlds.Normal);
            
            if (root["customtileset"] != null)
                CustomTileset = new CustomTilesetData(false, root["customtileset"]);
            else
                CustomTileset = new CustomTilesetData(false);

            if (root["custombgtileset"] != null)
                CustomBGTileset = new CustomTilesetData(true, root["custombgtileset"]);
            else
                CustomBGTileset = new CustomTilesetData(true);

            if (root["custombg"] != null)
                CustomBackground = new CustomBackgroundData(root["custombg"]);
            else
                CustomBackground = new CustomBackgroundData();

            if (root["custommusic"] != null)
                CustomMusic = new CustomMusicData(root["custommusic"]);
            else
                CustomMusic = new CustomMusicData();

            Levels = new List<Level>();
            // GetElementsByTagName matches "level" elements at any depth under "levels", in
            // document order.
            XmlNodeList levels = root["levels"].GetElementsByTagName("level");
            foreach (XmlElement level in levels)
                Levels.Add(new Level(level));

            if (root["workshop"] != null)
                Workshop = new WorkshopSubmissionData(root["workshop"]);
        }

        /// <summary>
        /// Call after a successful save: it records each level's current undo ID, so IsDirty turns
        /// false until the next edit.
        /// </summary>
        public void ConfirmSave()
        {
            dirty = false;
            foreach (Level level in Levels)
                level.ConfirmSave();
        }

        public Level this[int index]
        {
            get { return Levels[index]; }
        }

        public int LevelCount
        {
            get { return Levels.Count; }
        }

        /// <summary>
        /// Appends a blank level at the end and flags the tower as changed.
        /// </summary>
        public void AddLevel()
        {
            Levels.Add(new Level());
            dirty = true;
        }
        
        public void RemoveLevel(Level level)
        {
            // The tower is flagged dirty even when the level was not in the list.
            Levels.Remove(level);
            dirty = true;
        }

        public void SetDirty()
        {
            dirty = true;
        }

        public bool IsDirty
        {
            get
            {
                // A tower-level change returns at once; otherwise any one level whose undo stack
                // moved since its last save is enough.
                if (dirty)
                    return true;
                foreach (Level level in Levels)
                    if (level.IsDirty)
                        return true;
                return false;
            }
        }

        public bool GetDarkWorldRequired()
        {
            // The requirement is exactly whether any reason was found, so it always agrees with
            // the reasons list.
            return GetDarkWorldReasons().Count > 0;
        }

        /// <summary>
        /// Reasons are listed in a fixed order: world, variants, treasure entries, theme assets,
        /// then actors in level order.
        /// </summary>
        public List<string> GetDarkWorldReasons()
        {
            List<string> reasons = new List<string>();

            if (World == TowerTheme.Worlds.Dark)
                reasons.Add("TAKES PLACE IN THE DARK WORLD");

            // Only variants that are switched on and flagged DarkWorldDLC count, one reason each.
            foreach (Variant variant in Variants.Variants)
                if (variant.Value && variant.DarkWorldDLC)
                    reasons.Add("USES VARIANT: " + variant.Title);

            if (TreasureMask[8] > 0)
                reasons.Add("INCLUDES TRIGGER ARROW TREASURE");
            if (TreasureMask[9] > 0)
                reasons.Add("INCLUDES PRISM ARROW TREASURE");
            
            // Each of the four theme fields is checked against its own fixed list of names, adding
            // at most one reason per field.
            if (Tileset == "TheAmaranth" || Tileset == "Dreadwood" || Tileset == "Darkfang" || Tileset == "Cataclysm")
                reasons.Add("USES A DARK WORLD SOLID TILESET");
            if (BGTileset == "TheAmaranthBG" || BGTileset == "DreadwoodBG" || BGTileset == "DarkfangBG" || BGTileset == "CataclysmBG")
                reasons.Add("USES A DARK WORLD BG TILESET");
            if (Background == "TheAmaranth" || Background == "Dreadwood" || Background == "Darkfang" || Background == "Cataclysm")
                reasons.Add("USES A DARK WORLD BACKGROUND");
            if (Music == "TheAmaranth" || Music == "Dreadwood" || Music == "Darkfang" || Music == "Cataclysm")
                reasons.Add("USES A DARK WORLD MUSIC TRACK");
            
            // Each distinct actor data entry is reported once across all levels, however many
            // times it is placed.
            HashSet<ActorData> reported = new HashSet<ActorData>();
            foreach (Level level in Levels)
            {
                foreach (Actor actor in level.ActorsLayer.Actors)
                {
                    if (actor.Data.DarkWorldDLC && !reported.Contains(actor.Data))
                    {
                        reported.Add(actor.Data);
                        reasons.Add("USES ACTOR: " + actor.Data.Title);
                    }
                }
            }

            return reasons;
        }

        public List<string> GetTags()
        {
            List<string> tags = new List<string>();

            // Uses the same player-count rule as ToXML, so the tags agree with the saved "players"
            // element.
            int ffaPlayers = 0;
            bool teams = false;
            foreach (Level level in Levels)
            {
                ModesInfo modes = level.GetModesInfo();
                ffaPlayers = Math.Max(ffaPlayers, modes.FFAPlayers);
                if (modes.Teams)
                    teams = true;
            }
            if (ffaPlayers > 4)
                ffaPlayers = 4;
            if (ffaPlayers < 2)
                ffaPlayers = 0;

            // Tags are cumulative: a clamped count of 4 yields the 2-, 3- and 4-player tags.
            if (ffaPlayers >= 2)
                tags.Add("2-Player");
            if (ffaPlayers >= 3)
                tags.Add("3-Player");
            if (ffaPlayers >= 4)
                tags.Add("4-Player");
            if (teams)
                tags.Add("Team Deathmatch");
            
            if (Variants.AnyActive)
                tags.Add("Custom Game Mode");
            else
                tags.Add("Standard Rules");

            // The level count is bucketed; for example, 12 levels give "10-19 Levels".
            if (Levels.Count == 1)
                tags.Add("Single Level");
            else if (Levels.Count < 10)
                tags.Add("2-9 Levels");
            else if (Levels.Count < 20)
                tags.Add("10-19 Levels");
            else
                tags.Add("20+ Levels");

            if (Background == "Custom")
                tags.Add("Custom Background");
            // One tag covers either tileset being custom.
            if (Tileset == "Custom" || BGTileset == "Custom")
                tags.Add("Custom Tileset");
            if (Music == "Custom")
                tags.Add("Custom Music");
            
            if (GetDarkWorldRequired())
                tags.Add("Dark World DLC");

            return tags;
        }

        /// <summary>
        /// Builds an editable copy of built-in versus tower id, copying its theme settings and icon
        /// and leaving the custom asset data at defaults.
        /// </summary>
        public static Tower FromVersusTower(int id)
        {
            VersusTowerData data = GameData.VersusTowers[id];
            TowerTheme theme = data.Theme;

            Tower tower = new Tower();
            tower.Title = theme.Name;
            tower.Author = "TOWERFALL TEAM";
            tower.World = theme.World;
            tower.Cold = theme.Cold;
            tower.DarknessOpacity = theme.DarknessOpacity;
            tower.Music = theme.Music;
            tower.Tileset = theme.Tileset;
            tower.BGTileset = theme.BGTileset;
            tower.Background = theme.BackgroundID;
            tower.Lanterns = theme.Lanterns;
            tower.MapPosition = theme.MapPosition;
            // Traces the icon from the theme's texture region, then takes the theme's tower type
            // so the icon colours match.
            tower.IconData.FromSubtexture(theme.Icon);
            tower.IconData.Tile = theme.TowerType;

            // Removes the empty level the constructor added before loading the built-in levels.
            tower.Levels.Clear();
            foreach (VersusLevelData level in data.Levels)
            {
                // Each built-in level file is expected to have a "level" root element.
                XmlDocument xml = Calc.LoadXML(level.Path);
                XmlElement e = xml["level"];
                tower.Levels.Add(new Level(e));
            }
            return tower;
        }
    }
}
