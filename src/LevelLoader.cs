/*
 * Shows a black screen while a coroutine builds the next round's Level over several frames, then
 * makes that Level the active scene. The constructor takes the level XML and seed from the level
 * system, runs the theme's load hook and wraps Load in a coroutine. Each Update advances that
 * coroutine by one step. Load yields between stages in this order: level creation, seeding,
 * backgrounds, solid and background tiles, entities, and special sequences. It then finishes the
 * session's load and hands control over.
 */
using System;
using System.Collections;
using System.Xml;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
	public class LevelLoader : Scene
	{
		public Session Session { get; private set; }
		public XmlElement XML { get; private set; }
		public Level Level { get; private set; }

		public LevelLoader(Session session)
		{
			Session = session;
			levelFile = session.MatchSettings.LevelSystem.GetNextRoundLevel(session.MatchSettings, session.RoundIndex, out randomSeed);
			Session.MatchSettings.LevelSystem.Theme.OnLoad();
			// Load makes progress only as Update advances this coroutine, once per frame.
			loader = new Coroutine(Coroutine.DoNoFrameSkip(Load()));
		}

		public override void Update()
		{
			loader.Update();
		}

		public override void Render()
		{
			Draw.SpriteBatch.Begin(SpriteSortMode.Texture, BlendState.Opaque, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
			// Fills the 320x240 area with black, so nothing else shows while loading runs.
			Draw.Rect(0, 0, 320, 240, Color.Black);
			Draw.SpriteBatch.End();
		}

		private IEnumerator Load()
		{
			TowerTheme theme = Session.MatchSettings.LevelSystem.Theme;

			// Load level music from theme.
			if (Session.MatchSettings.Mode == Modes.Trials)
				Music.Play(theme.Music);
			else if (Session.MatchSettings.Mode == Modes.LevelTest)
				Music.Play(theme.Music);


			// Each yield returns control until the next Update, which spreads the work across
			// frames.
			yield return 0;

			XML = levelFile;
			yield return 0;

			Level = new Level(Session, XML);
			yield return 0;

			Level.LoadSeed = randomSeed;

			// Calc.Random is reseeded from the round's seed, so the random draws made during the
			// rest of loading follow from that seed.
			Calc.Random = new Random(Level.LoadSeed);
			yield return 0;

			if (theme.BackgroundData != null)
				Level.Background = new Background(Level, theme.BackgroundData);
			yield return 0;

			if (theme.ForegroundData != null)
				Level.Foreground = new Background(Level, theme.ForegroundData);
			yield return 0;

			Session.LevelLoadStart(Level);
			yield return 0;

			LevelTiles tiles;
			// The solids grid is 32x24 cells. At 10 px per tile this covers 320x240, and the same
			// grid is passed to both tile layers.
			bool[,] solids = Calc.GetBitData(XML["Solids"].InnerText, 32, 24);
			Level.Add(tiles = new LevelTiles(XML, solids));
			Level.Tiles = tiles;
			yield return 0;

			LevelBGTiles bg;
			// When BGTiles is absent, an empty grid is passed, so no tiles are overridden.
			Level.Add(bg = new LevelBGTiles(XML, Calc.GetBitData(XML["BG"].InnerText, 32, 24), solids, XML["BGTiles"] != null ? Calc.ReadCSVIntGrid(XML["BGTiles"].InnerText, 32, 24) : new int[0, 0]));
			Level.BGTiles = bg;
			yield return 0;

			
			// Entities load one per frame, in document order.
			foreach (XmlElement elem in XML["Entities"])
			{
				Level.LoadEntity(elem);
				yield return 0;
			}

			// Switch Block control entity?
			if (XML["Entities"].GetElementsByTagName("BlueSwitchBlock").Count > 0 ||
				XML["Entities"].GetElementsByTagName("RedSwitchBlock").Count > 0)
				Level.Add(new SwitchBlockControl(Session));
			yield return 0;

			// Moon break
			if (Calc.AttrBool(XML, "CanUnlockMoonstone", false) && SaveData.Instance.Unlocks.ShouldShowMoonBreakSequence)
				Level.Add(new MoonBreakSequence());
			yield return 0;


			// Purple unlock
			if (Calc.AttrBool(XML, "CanUnlockPurple", false) && SaveData.Instance.Unlocks.ShouldOpenPurpleArcherPortal)
				Level.Add(new PurpleArcherUnlockSequence());
			else if (Session.MatchSettings.Variants.DarkPortals)
				Level.Add(new DarkPortalsVariantSequence());

			// Commits the entities queued by Add so they are in the level before the session's
			// finish hook runs.
			Level.UpdateEntityLists();

			yield return 0;

			Session.OnLevelLoadFinish();

			yield return 0;

			// Setting the scene to Level is the final step, after which this loader is no longer
			// the active scene.
			Engine.Instance.Scene = Level;
		}

		private XmlElement levelFile;
		private int randomSeed;
		private Coroutine loader;
	}
}
