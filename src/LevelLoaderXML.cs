/*
 * Builds a Level from the in-memory level XML that the level system hands out (editor test and
 * workshop preview towers), one step per Update: background, terrain, placed objects, switch
 * block control and the dark portals variant. The level system supplies the backgrounds, so
 * custom tower images are used. When done it switches to the level, unless StartLevelOnFinish was
 * cleared, in which case the caller takes Level and drives it itself.
 */
using System;
using System.Collections;
using System.Xml;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
	public class LevelLoaderXML : Scene
	{
		public Session Session { get; private set; }
		public Level Level { get; private set; }
		public bool StartLevelOnFinish = true;

		private XmlElement xml;
		private int randomSeed;
		private Coroutine loader;

		public LevelLoaderXML(Session session)
		{
			Session = session;
			xml = session.MatchSettings.LevelSystem.GetNextRoundLevel(session.MatchSettings, session.RoundIndex, out randomSeed);
			session.MatchSettings.LevelSystem.Theme.OnLoad();
			loader = new Coroutine(Load());
		}

		public bool Finished
		{
			get { return loader.Finished; }
		}

		public override void Update()
		{
			if (!loader.Finished)
				loader.Update();
		}

		public override void Render()
		{
			Draw.SpriteBatch.Begin(SpriteSortMode.Texture, BlendState.Opaque, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
			Draw.Rect(0, 0, 320, 240, Color.Black);
			Draw.SpriteBatch.End();
		}

		private IEnumerator Load()
		{
			LevelSystem system = Session.MatchSettings.LevelSystem;
			if (Session.MatchSettings.Mode == Modes.EditorTest)
				system.PlayVersusMusic(false);
			Level = new Level(Session, xml);
			Level.LoadSeed = randomSeed;
			Calc.Random = new Random(randomSeed);
			Level.Background = system.GetBackground(Level);
			Level.Foreground = system.GetForeground(Level);
			Session.LevelLoadStart(Level);
			yield return 0;

			bool[,] solids = Calc.GetBitData(xml["Solids"].InnerText, 32, 24);
			Level.Add(Level.Tiles = new LevelTiles(xml, solids));
			Level.Add(Level.BGTiles = new LevelBGTiles(xml, Calc.GetBitData(xml["BG"].InnerText, 32, 24), solids,
				xml["BGTiles"] != null ? Calc.ReadCSVIntGrid(xml["BGTiles"].InnerText, 32, 24) : new int[0, 0]));
			yield return 0;

			foreach (XmlElement e in xml["Entities"])
				Level.LoadEntity(e);
			if (Level.HasXMLEntity("BlueSwitchBlock") || Level.HasXMLEntity("RedSwitchBlock"))
				Level.Add(new SwitchBlockControl(Session));
			if (Session.MatchSettings.Variants.DarkPortals)
				Level.Add(new DarkPortalsVariantSequence());
			Level.UpdateEntityLists();
			yield return 0;

			Session.OnLevelLoadFinish();
			if (StartLevelOnFinish)
				Engine.Instance.Scene = Level;
		}
	}
}
