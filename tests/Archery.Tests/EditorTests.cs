using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.Xna.Framework;
using Monocle;
using TowerFall;
using TowerFall.Editor;
using Xunit;
using EditorLevel = TowerFall.Editor.Level;
using EditorActor = TowerFall.Editor.Actor;

namespace Archery.Tests
{
	[Collection("Game")]
	public class EditorTests
	{
		private readonly GameFixture fixture;

		public EditorTests(GameFixture fixture)
		{
			this.fixture = fixture;
		}

		/// <summary>
		/// A tower of two levels, each with a floor, a solid block and a background block at a
		/// place of its own, and two player spawns; saved as the editor saves it.
		/// </summary>
		private static Tower SaveTower(string path)
		{
			Tower tower = new Tower();
			tower.Title = "ROUND TRIP";
			tower.AddLevel();
			for (int i = 0; i < 2; i++)
			{
				EditorLevel level = tower[i];
				for (int x = 4; x < 28; x++)
					level.SolidsLayer[x, 20] = true;
				level.SolidsLayer[6 + i * 10, 10] = true;
				level.BGLayer[8 + i * 10, 12] = true;
				level.ActorsLayer.Actors.Add(new EditorActor(level, ActorData.Data["PlayerSpawn"], new Vector2(60 + i * 20, 180)));
				level.ActorsLayer.Actors.Add(new EditorActor(level, ActorData.Data["PlayerSpawn"], new Vector2(240, 180)));
			}
			tower.ToXML().Save(path);
			return tower;
		}

		private static IEnumerable<string> ActorsOf(EditorLevel level)
		{
			return level.ActorsLayer.Actors.Select(a => a.Data.Name + a.Position);
		}

		[Fact]
		public void TowerFileLoadsBackWithItsLevelsSolidsAndActors()
		{
			string path = Path.Combine(GameFixture.SaveHome, "roundtrip.tower");
			Tower saved = SaveTower(path);
			Tower loaded = new Tower(Calc.LoadXML(path));

			Assert.Equal("ROUND TRIP", loaded.Title);
			Assert.Equal(2, loaded.LevelCount);
			for (int i = 0; i < 2; i++)
			{
				Assert.True(loaded[i].SolidsLayer[6 + i * 10, 10]);
				Assert.False(loaded[i].SolidsLayer[16 - i * 10, 10]);
				Assert.True(loaded[i].BGLayer[8 + i * 10, 12]);
				Assert.Equal(saved[i].SolidsLayer.BitData.Cast<bool>(), loaded[i].SolidsLayer.BitData.Cast<bool>());
				Assert.Equal(ActorsOf(saved[i]), ActorsOf(loaded[i]));
				Assert.Equal(saved[i].LoadSeed, loaded[i].LoadSeed);
				Assert.Equal(2, loaded[i].GetModesInfo().FFAPlayers);
			}
			Assert.Equal(saved.ToXML().OuterXml, loaded.ToXML().OuterXml);
		}

		[Fact]
		public void AgentStackUndoesAndRedoesEditorStepsInOrder()
		{
			Scene menu = fixture.Game.Scene;
			Tower tower = new Tower();
			EditorScene editor = new EditorScene(tower);
			fixture.Game.Scene = editor;
			fixture.Frames(1);
			try
			{
				EditorLevel level = editor.CurrentLevel;
				AgentStack stack = level.AgentStack;
				Assert.Same(tower[0], level);
				Assert.False(stack.CanUndo);

				// A stroke is pushed on its first change and grows while the mouse moves, as SolidsLayerUI does.
				SolidDrawAgent stroke = new SolidDrawAgent();
				stack.Do(stroke);
				stroke.AddChange(new Point(4, 5));
				stroke.AddChange(new Point(5, 5));
				stack.Do(new ActorAddAgent(new Vector2(40, 30), ActorData.Data["PlayerSpawn"]));
				Assert.True(level.SolidsLayer[4, 5] && level.SolidsLayer[5, 5]);
				EditorActor spawn = Assert.Single(level.ActorsLayer.Actors);
				Assert.True(tower.IsDirty);

				stack.Undo();
				Assert.Empty(level.ActorsLayer.Actors);
				Assert.True(level.SolidsLayer[4, 5]);
				stack.Undo();
				Assert.False(level.SolidsLayer[4, 5] || level.SolidsLayer[5, 5]);
				Assert.False(stack.CanUndo);
				Assert.False(tower.IsDirty);

				stack.Redo();
				Assert.True(level.SolidsLayer[4, 5] && level.SolidsLayer[5, 5]);
				Assert.Empty(level.ActorsLayer.Actors);
				stack.Redo();
				// A redo brings back the same actor, which later steps such as a move still hold.
				Assert.Same(spawn, Assert.Single(level.ActorsLayer.Actors));
				Assert.False(stack.CanRedo);

				// A new step after an undo drops what could have been redone.
				stack.Undo();
				stack.Do(new SolidDrawAgent());
				Assert.False(stack.CanRedo);
				Assert.True(stack.CanUndo);
			}
			finally
			{
				fixture.Game.Scene = menu;
				fixture.Frames(1);
			}
		}

		private static void Drag(EditorUI ui, Vector2 from, Vector2 to)
		{
			ui.OnMouseClick(from);
			ui.Clicked = true;
			ui.OnMouseOver(to);
			ui.Clicked = false;
			ui.OnMouseOver(to);
		}

		[Fact]
		public void ActorsLayerPlacesMovesResizesAndRemovesActorsWithTheirNodes()
		{
			Scene menu = fixture.Game.Scene;
			EditorScene editor = new EditorScene(new Tower());
			fixture.Game.Scene = editor;
			fixture.Frames(1);
			try
			{
				ActorsLayerUI ui = editor.ActorsLayerUI;
				AgentStack stack = editor.CurrentLevel.AgentStack;
				editor.ActorBrush = ActorData.Data["MovingPlatform"];
				ui.OnMouseClick(new Vector2(71, 69));
				EditorActor platform = Assert.Single(editor.CurrentLevel.ActorsLayer.Actors);
				Assert.Null(editor.ActorBrush);
				Assert.Equal(new Vector2(70, 70), platform.Position);
				Assert.Equal(new Vector2(90, 70), platform.Node);

				// The node, then the right edge, then the box; the node follows the box's moves.
				Drag(ui, new Vector2(92, 70), new Vector2(142, 38));
				Assert.Equal(new Vector2(140, 40), platform.Node);
				Drag(ui, new Vector2(78, 70), new Vector2(101, 90));
				Assert.Equal(new Vector2(40, 20), new Vector2(platform.Width, platform.Height));
				Assert.Equal(new Vector2(80, 70), platform.Position);
				Assert.Equal(new Vector2(150, 40), platform.Node);
				Drag(ui, new Vector2(70, 65), new Vector2(50, 85));
				Assert.Equal(new Vector2(60, 90), platform.Position);
				Assert.Equal(new Vector2(130, 60), platform.Node);
				Assert.Contains("<node x=\"110\" y=\"50\"", editor.CurrentLevel.ActorsLayer.ToXML(new XmlDocument()).InnerXml);

				stack.Undo();
				Assert.Equal(new Vector2(80, 70), platform.Position);
				Assert.Equal(new Vector2(150, 40), platform.Node);

				int weight = editor.CurrentLevel.ActorsLayer.TotalWeight;
				ui.OnMouseRightClick(new Vector2(80, 70));
				Assert.Empty(editor.CurrentLevel.ActorsLayer.Actors);
				Assert.Equal(0, editor.CurrentLevel.ActorsLayer.TotalWeight);
				stack.Undo();
				Assert.Same(platform, Assert.Single(editor.CurrentLevel.ActorsLayer.Actors));
				Assert.Equal(weight, editor.CurrentLevel.ActorsLayer.TotalWeight);
			}
			finally
			{
				fixture.Game.Scene = menu;
				fixture.Frames(1);
			}
		}

		[Fact]
		public void CustomLevelSystemPlaysEveryLevelOfASavedTower()
		{
			string path = Path.Combine(GameFixture.SaveHome, "custom.tower");
			Tower tower = SaveTower(path);
			TFGame.Players[0] = TFGame.Players[1] = true;
			try
			{
				CustomLevelSystem system = new CustomLevelSystem(path);
				Assert.True(system.CustomTower);
				Assert.Equal("ROUND TRIP", system.Theme.Name);
				MatchSettings settings = new MatchSettings(system, Modes.LastManStanding, MatchSettings.MatchLengths.Standard);
				int seed;
				HashSet<int> seeds = new HashSet<int>();
				for (int i = 0; i < 2; i++)
				{
					XmlElement xml = system.GetNextRoundLevel(settings, i, out seed);
					Assert.Equal(Calc.ChildInt(xml, "LoadSeed"), seed);
					seeds.Add(seed);
				}
				Assert.Equal(new HashSet<int> { tower[0].LoadSeed, tower[1].LoadSeed }, seeds);

				Session session = new Session(settings);
				session.StartGame();
				for (int i = 0; i < 600 && !(fixture.Game.Scene is TowerFall.Level); i++)
					fixture.Frames(1);
				TowerFall.Level played = Assert.IsType<TowerFall.Level>(fixture.Game.Scene);
				Assert.Same(system, played.Session.MatchSettings.LevelSystem);
				int index = played.Tiles.Grid[6, 10] ? 0 : 1;
				Assert.True(played.Tiles.Grid[6 + index * 10, 10]);
				Assert.False(played.Tiles.Grid[16 - index * 10, 10]);
				Assert.True(played.Tiles.Grid[15, 20]);
			}
			finally
			{
				TFGame.Players[0] = TFGame.Players[1] = false;
				fixture.Game.Commands.Execute("menu");
				fixture.Frames(1);
			}
		}
	}
}
