/*
 * Describes one tower on the versus map, either a built-in tower from LevelData or a custom tower
 * read from its XML file. The custom path streams only the fields the map needs and draws a 16×16
 * icon with BuildIcon. The full CustomLevelSystem is built only when GetLevelSystem is called. The
 * Should* properties compare the tower's recommended mode and variant preset with the menu's
 * current settings and player count.
 */
using System;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using TowerFall.Editor;

namespace TowerFall
{
	public class TowerMapData : IDisposable
	{
		public Point ID;
		public string Title;
		public string Author;
		public MapButton.TowerType IconTile;
		public Subtexture Icon;
		public Vector2 Position;
		public int MaxFFAPlayers;
		public bool AllowTeams;
		public bool DarkWorldDLC;
		public RecommendedModes RecommendedMode;
		public VariantPresetData Variants;
		public bool WorkshopDarkWorld;
		
		/// <summary>
		/// Exactly one of levelData and customTowerFilename is set, depending on which constructor
		/// ran, and GetLevelSystem branches on which one it is.
		/// </summary>
		LevelData levelData;
		string customTowerFilename;
		Texture2D texture;
		
		public TowerMapData(LevelData data)
		{
			levelData = data;
			ID = data.ID;
			TowerTheme theme = data.Theme;
			Title = theme.Name;
			IconTile = theme.TowerType;
			Icon = theme.Icon;
			Position = theme.MapPosition;
			Author = "";
			MaxFFAPlayers = 4;
			AllowTeams = true;
			
			// An ID.Y of 0 keeps the title, 1 appends " II", and any higher value appends " III".
			if (ID.Y == 1)
				Title += " II";
			else if (ID.Y > 1)
				Title += " III";
		}

		public TowerMapData(string customTowerFilename)
		{
			this.customTowerFilename = customTowerFilename;
			string data;
			
			// XmlReader only moves forward, so the elements must appear in the file in the order
			// they are read here; each ReadToFollowing skips past anything before its element.
			using (XmlReader xml = XmlReader.Create(customTowerFilename))
			{
				// Title
				{
					xml.ReadToFollowing("title");
					Title = xml.ReadElementContentAsString();
					Title = Title.Trim();
				}
				
				// Author
				{
					xml.ReadToFollowing("author");
					Author = xml.ReadElementContentAsString();
					Author = Author.Trim();
				}
				
				// Icon
				{
					xml.ReadToFollowing("data");
					data = xml.ReadElementContentAsString();
					xml.ReadToFollowing("tile");
					IconTile = Calc.StringToEnum<MapButton.TowerType>(xml.ReadElementContentAsString());
				}
				
				// Map Pos
				{
					xml.ReadToFollowing("map");
					// The map position comes from the first two attributes of the map element,
					// read as X then Y by position, not by name.
					xml.MoveToFirstAttribute();
					Position.X = Convert.ToSingle(xml.Value);
					xml.MoveToNextAttribute();
					Position.Y = Convert.ToSingle(xml.Value);
				}
				
				// Variables
				{
					xml.ReadToFollowing("players");
					xml.MoveToFirstAttribute();
					MaxFFAPlayers = Convert.ToInt32(xml.Value);
					xml.MoveToNextAttribute();
					AllowTeams = Convert.ToBoolean(xml.Value);
					
					xml.ReadToFollowing("mode");
					RecommendedMode = Calc.StringToEnum<RecommendedModes>(xml.ReadElementContentAsString());
					xml.ReadToFollowing("variants");
					Variants = new VariantPresetData(xml.ReadElementContentAsString());
				}
				
				// DLC state
				if (xml.ReadToFollowing("darkWorldDLC"))
				{
					// When the darkWorldDLC element is missing, DarkWorldDLC defaults to true and
					// WorkshopDarkWorld stays false.
					DarkWorldDLC = Convert.ToBoolean(xml.ReadElementContentAsString());
					xml.ReadToFollowing("world");
					this.WorkshopDarkWorld = xml.ReadElementContentAsString() == "Dark";
				}
				else
					DarkWorldDLC = true;
			}

			// load texture
			texture = BuildIcon(data, IconTile);
			Monocle.Texture t = new Monocle.Texture(texture);
			Icon = new Monocle.Subtexture(t);
		}
		
		public void Dispose()
		{
			if (texture != null)
				texture.Dispose();
		}

		public LevelSystem GetLevelSystem()
		{
			if (levelData != null)
				return levelData.GetLevelSystem();
			else
			{
				CustomLevelSystem system = new CustomLevelSystem(customTowerFilename);
				return system;
			}
		}

		public bool ShouldOfferRecommendedMode
		{
			get
			{
				// Free-for-all modes are not offered when more players are present than the tower
				// allows, and teams need at least three players and a tower that allows them.
				switch (RecommendedMode)
				{
					case RecommendedModes.LastManStanding:
					case RecommendedModes.HeadHunters:
						if (MaxFFAPlayers < TFGame.PlayerAmount)
							return false;
						break;
					case RecommendedModes.TeamDeathmatch:
						if (TFGame.PlayerAmount <= 2 || !AllowTeams)
							return false;
						break;
				}
				
				MatchSettings matchSettings = MainMenu.VersusMatchSettings;
				// Otherwise the offer is made only if it would change something: the tower has a
				// variant preset that is not already active, or its mode differs from the current
				// one.
				return (Variants.Variants.Length > 0 && !matchSettings.Variants.IsPresetActive(Variants))
					|| WorkshopModeOverlay.ModeFromRecommended(RecommendedMode, matchSettings.Mode) != matchSettings.Mode;
			}
		}
		
		public bool ShouldPickTeams
		{
			get
			{
				return RecommendedMode == RecommendedModes.TeamDeathmatch && MainMenu.VersusMatchSettings.Mode != Modes.TeamDeathmatch;
			}
		}
		
		public bool ShouldDiscoverRecommendedMode
		{
			get { return ShouldOfferRecommendedMode && !ShouldPickTeams; }
		}

		public static Texture2D BuildIcon(string data, MapButton.TowerType iconTile)
		{
			Color colorA, colorB;
			if (iconTile == MapButton.TowerType.Cataclysm)
			{
				colorA = Calc.HexToColor("E0E0D0");
				colorB = Color.Black;
			}
			else
			{
				colorA = Color.Black;
				colorB = Calc.HexToColor("E7E3E7");
			}
			
			// data is read as 256 characters, row-major, 16 per row. A '1' pixel gets colorA, and
			// a pixel directly below a '1' gets colorB, e.g. a '1' at index 5 and none at 21
			// colors pixel 21 with colorB.
			Color[] dataColors = new Color[256];
			for (int i = 0; i < 256; i++)
			{
				if (data[i] == '1')
					dataColors[i] = colorA;
				else if (i >= 16 && data[i - 16] == '1')
					dataColors[i] = colorB;
				else
					dataColors[i] = Color.Transparent;
			}
			Texture2D result = new Texture2D(Engine.Instance.GraphicsDevice, 16, 16);
			result.SetData(dataColors);
			return result;
		}

		public enum RecommendedModes
		{
			Any,
			HeadHunters,
			LastManStanding,
			TeamDeathmatch,
		}
	}
}
