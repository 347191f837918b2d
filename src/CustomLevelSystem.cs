/*
 * Loads one custom tower from an XML file and serves it to a versus match as a level system. The
 * constructor reads the levels, treasure odds and theme, parses any custom tileset, background or
 * music, and then turns their encoded data into textures and sounds. Rounds draw levels from a
 * shuffled pool that GenLevels rebuilds whenever GetNextRoundLevel empties it, after a one-time
 * filter by mode and player count. The art and music getters fall back to the base class unless
 * the setting is "Custom", and Dispose frees the loaded assets and restores saved menu settings.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Monocle;
using TowerFall.Editor;

namespace TowerFall
{
	public class CustomLevelSystem : LevelSystem
	{
		public string Author { get; private set; }
		
		/// <summary>
		/// Every level element in the tower; GenLevels removes the ones that fail its filter, so
		/// after the first refill this list holds only levels that pass.
		/// </summary>
		private List<XmlElement> allLevels;
		/// <summary>
		/// One integer per character of the treasure text, e.g. "1020" gives {1, 0, 2, 0}; it is
		/// passed unchanged to each TreasureSpawner.
		/// </summary>
		private int[] treasureMask;
		private float treasureArrowChance;
		
		private CustomBackgroundData customBackgroundData;
		private CustomTilesetData customTilesetData, customBGTilesetData;
		private CustomMusicData customMusicData;
		
		private List<XmlElement> levelPool;
		private bool prunedLevels;
		/// <summary>
		/// The level most recently handed out, kept so a fresh shuffle does not open with it.
		/// </summary>
		private XmlElement lastLevel;
		
		private Texture2D icon;
		private Texture2D customBackground;
		private Texture2D customTileset, customBGTileset;
		private SoundEffect customMusic;
		private SoundEffectInstance customMusicInstance;

		/// <summary>
		/// When set, Dispose writes these back to the main menu's versus settings.
		/// </summary>
		public Modes? OldMode;
		public VariantPresetData OldVariants;
		
		public CustomLevelSystem(string file)
		{
			XmlDocument levels = Calc.LoadXML(file);
			XmlElement xml = levels["tower"];

			allLevels = new List<XmlElement>();
			foreach (XmlElement level in xml.GetElementsByTagName("level"))
				allLevels.Add(level);
			
			string treasure = xml["treasure"].InnerText;
			treasureMask = new int[treasure.Length];
			for (int i = 0; i < treasure.Length; i++)
				treasureMask[i] = Convert.ToInt32("" + treasure[i]);
			treasureArrowChance = Calc.AttrFloat(xml["treasure"], "arrows", 0.6f);
			
			Author = Calc.ChildText(xml, "author");
			
			Theme = new TowerTheme();
			Theme.Name = Calc.ChildText(xml, "title");
			Theme.TowerType = Calc.ChildEnum<MapButton.TowerType>(xml["icon"], "tile");
			Theme.Music = Calc.ChildText(xml, "music");
			Theme.Lanterns = Calc.ChildEnum<TowerTheme.LanternTypes>(xml, "lanterns");
			Theme.DarknessOpacity = Calc.ChildFloat(xml, "darkOpacity");
			Theme.DarknessColor = Color.White;
			Theme.World = Calc.ChildEnum<TowerTheme.Worlds>(xml, "world");
			Theme.Cold = Calc.ChildBool(xml, "cold");
			Theme.Tileset = Calc.ChildText(xml, "tileset");
			if (Theme.Tileset == "Custom")
				customTilesetData = new CustomTilesetData(false, xml["customtileset"]);
			Theme.BGTileset = Calc.ChildText(xml, "bgtileset");
			if (Theme.BGTileset == "Custom")
				customBGTilesetData = new CustomTilesetData(true, xml["custombgtileset"]);
			Theme.BackgroundID = Calc.ChildText(xml, "background");
			// Built-in backgrounds are looked up in GameData; a custom one is only parsed here,
			// and its texture is made further down.
			if (Theme.BackgroundID != "Custom")
			{
				Theme.BackgroundData = GameData.BGs[Theme.BackgroundID]["Background"];
				Theme.ForegroundData = GameData.BGs[Theme.BackgroundID]["Foreground"];
			}
			else
				customBackgroundData = new CustomBackgroundData(xml["custombg"]);
			if (Theme.Music == "Custom")
				customMusicData = new CustomMusicData(xml["custommusic"]);
			
			// All custom data objects are parsed before any texture or sound is built, because the
			// steps below read their Data strings.
			icon = TowerMapData.BuildIcon(Calc.ChildText(xml["icon"], "data"), Theme.TowerType);
			Monocle.Texture texture = new Monocle.Texture(icon);
			Theme.Icon = new Subtexture(texture);
			if (Theme.Tileset == "Custom")
				customTileset = CustomData.StringToTexture(customTilesetData.Data);
			if (Theme.BGTileset == "Custom")
				customBGTileset = CustomData.StringToTexture(customBGTilesetData.Data);
			if (Theme.BackgroundID == "Custom")
				customBackground = CustomData.StringToTexture(customBackgroundData.Data);
			if (Theme.Music == "Custom")
				CustomData.StringToSounds(customMusicData.Data, out customMusic, out customMusicInstance);

			levelPool = new List<XmlElement>();
		}

		public override TreasureSpawner GetTreasureSpawner(Session session)
		{
			return new TreasureSpawner(session, treasureMask, treasureArrowChance, false);
		}

		public override Background GetBackground(Level level)
		{
			if (Theme.BackgroundID == "Custom")
				return new Background(level, customBackground, customBackgroundData);
			else
				return base.GetBackground(level);
		}
		
		public override Background GetForeground(Level level)
		{
			if (Theme.BackgroundID == "Custom")
				return new Background(level, customBackgroundData);
			else
				return base.GetForeground(level);
		}

		public override TilesetData GetTileset()
		{
			if (Theme.Tileset == "Custom")
				return new TilesetData(customTileset, customTilesetData.Autotiling);
			else
				return base.GetTileset();
		}
		
		public override TilesetData GetBGTileset()
		{
			if (Theme.BGTileset == "Custom")
				return new TilesetData(customBGTileset, customBGTilesetData.Autotiling);
			else
				return base.GetBGTileset();
		}
		
		void GenLevels(MatchSettings matchSettings)
		{
			// The filter runs once per instance and permanently shrinks allLevels, using the mode
			// and player count of the first call. Team matches keep levels marked teams; other
			// modes keep levels whose ffa value is at least the player count, e.g. with 3 players,
			// ffa values 2, 4, 3 leave the last two.
			if (!prunedLevels)
			{
				prunedLevels = true;
				if (matchSettings.Mode == Modes.TeamDeathmatch)
				{
					for (int i = 0; i < allLevels.Count; i++)
					{
						if (!Calc.AttrBool(allLevels[i], "teams", false))
						{
							allLevels.RemoveAt(i);
							// Step back so the element that shifted into slot i is checked next.
							i--;
						}
					}
				}
				else
				{
					for (int i = 0; i < allLevels.Count; i++)
					{
						if (Calc.AttrInt(allLevels[i], "ffa", 0) < TFGame.PlayerAmount)
						{
							allLevels.RemoveAt(i);
							i--;
						}
					}
				}
			}
			
			levelPool = new List<XmlElement>(allLevels);
			{
				Random shuffleRandom = new Random();
				Calc.Shuffle(levelPool, shuffleRandom);
			}

			// If the new order would open with the level just played, that level is moved to the
			// end.
			if (levelPool[0] == lastLevel)
			{
				levelPool.RemoveAt(0);
				levelPool.Add(lastLevel);
			}
		}
		
		public override XmlElement GetNextRoundLevel(MatchSettings matchSettings, int roundIndex, out int randomSeed)
		{
			// An empty pool triggers a refill and reshuffle, so each level is played once per
			// cycle.
			if (levelPool.Count == 0)
				GenLevels(matchSettings);

			XmlElement xml = levelPool[0];
			lastLevel = xml;
			levelPool.RemoveAt(0);
			// The out seed comes from the level's LoadSeed child, not from roundIndex.
			randomSeed = Calc.ChildInt(xml, "LoadSeed");
			return xml;
		}
		
		public override void PlayVersusMusic(bool overtime)
		{
			// Overtime stops the custom track and switches to the boss theme, using the dark
			// variant in the Dark world.
			if (overtime)
			{
				if (customMusicInstance != null)
					customMusicInstance.Stop();
				if (Theme.World == TowerTheme.Worlds.Dark)
					Music.Play("DarkBoss");
				else
					Music.Play("Boss");
			}
			else if (Theme.Music != "Custom")
				Music.Play(Theme.Music);
			else
				customMusicInstance.Play();
		}
		
		public override void StopVersusMusic()
		{
			if (customMusicInstance != null)
				customMusicInstance.Stop();
			Music.Stop();
		}
		
		/// <summary>
		/// The custom track plays outside Music, so its volume is copied from the master volume
		/// here.
		/// </summary>
		public override void OnMusicVolumeChange()
		{
			if (customMusicInstance != null)
				customMusicInstance.Volume = Music.MasterVolume;
		}

		/// <summary>
		/// Frees every texture and sound this instance created, then restores the saved variants
		/// and mode if they were recorded.
		/// </summary>
		public override void Dispose()
		{
			icon.Dispose();
			if (customBackground != null)
				customBackground.Dispose();
			if (customTileset != null)
				customTileset.Dispose();
			if (customBGTileset != null)
				customBGTileset.Dispose();
			if (customMusic != null)
			{
				customMusic.Dispose();
				customMusicInstance.Dispose();
			}
			if (OldVariants != null)
				MainMenu.VersusMatchSettings.Variants.ApplyPreset(OldVariants);
			
			if (OldMode != null)
				MainMenu.VersusMatchSettings.Mode = OldMode.Value;
		}
		
		public override bool CustomTower
		{
			get { return true; }
		}
	}
}
