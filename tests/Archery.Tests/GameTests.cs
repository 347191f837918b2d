using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using TowerFall;
using Xunit;

namespace Archery.Tests
{
	[Collection("Game")]
	public class GameTests
	{
		private readonly GameFixture fixture;

		public GameTests(GameFixture fixture)
		{
			this.fixture = fixture;
		}

		private class Walker : Actor
		{
			public Walker(Vector2 position) : base(position)
			{
				Collider = new WrapHitbox(8, 10, -4, -5);
			}
		}

		private class Wall : Solid
		{
			public Wall(Vector2 position, int width, int height) : base(position, width, height)
			{
			}
		}

		private class Counting : Entity
		{
			public int Updates;

			public Counting() : base(0)
			{
			}

			public override void Update()
			{
				Updates++;
				base.Update();
			}
		}

		[Fact]
		public void StartPathLoadsContentGameDataAndSave()
		{
			Assert.True(TFGame.Loaded);
			Assert.True(GameData.DarkWorldDLC);
			Assert.IsType<MainMenu>(fixture.Game.Scene);
			Assert.NotNull(SaveData.Instance);
			Assert.True(File.Exists(Path.Combine(TFGame.OSSaveDir, "tf_saveData")));
			Assert.False(File.Exists(Path.Combine(TFGame.OSSaveDir, "error_log.txt")));
			Assert.NotNull(TFGame.Font);
			Assert.NotNull(TFGame.LightingEffect);
			Assert.True(GameData.Themes.ContainsKey("SacredGround"));
			Assert.Equal(14, GameData.QuestLevels.Length);
			Assert.Equal(GameData.VersusTowers.Count, GameData.TrialsLevels.GetLength(0));
		}

		[Fact]
		public void GameDataLoadsEveryVersusTowerWithItsLevels()
		{
			string[] folders = Directory.GetDirectories(Path.Combine("Content", "Levels", "Versus")).OrderBy(f => f).ToArray();
			Assert.Equal(folders.Length, GameData.VersusTowers.Count);
			for (int i = 0; i < folders.Length; i++)
			{
				VersusTowerData tower = GameData.VersusTowers[i];
				Assert.Equal(i, tower.ID.X);
				Assert.Equal(Directory.GetFiles(folders[i], "*.oel").Length, tower.Levels.Count);
			}
		}

		[Fact]
		public void AtlasAndSpriteDataReadTheirXml()
		{
			XmlDocument atlasXml = Calc.LoadXML(Path.Combine("Content", "Atlas", "atlas.xml"));
			XmlElement sub = atlasXml.DocumentElement.ChildNodes.OfType<XmlElement>().First();
			Subtexture texture = TFGame.Atlas[sub.Attr("name")];
			Assert.Equal(new Rectangle(sub.AttrInt("x"), sub.AttrInt("y"), sub.AttrInt("w"), sub.AttrInt("h")), texture.Rect);
			Assert.False(TFGame.Atlas.Contains("no/such/name"));

			XmlDocument spriteXml = Calc.LoadXML(Path.Combine("Content", "Atlas", "SpriteData", "spriteData.xml"));
			XmlElement sprite = spriteXml.DocumentElement.ChildNodes.OfType<XmlElement>().First(e => e["Anim"] != null && e["Anim"].Attr("id").All(char.IsDigit));
			Sprite<int> made = TFGame.SpriteData.GetSpriteInt(sprite.Attr("id"));
			Assert.Equal(sprite.AttrInt("frameWidth"), made.Width);
			Assert.True(made.ContainsAnimation(int.Parse(sprite["Anim"].Attr("id"))));
		}

		[Fact]
		public void AnOffsetPictureWrapsAroundTheScreenEdges()
		{
			// A white picture moved by half a screen, drawn into a window of twice its size as the engine's Draw does.
			Monocle.Screen screen = fixture.Game.Screen;
			GraphicsDevice device = fixture.Game.GraphicsDevice;
			bool fullscreen = fixture.Game.Graphics.IsFullScreen;
			screen.DisableFullscreen(2f);
			fixture.Frames(3);
			device.SetRenderTarget(screen.RenderTarget);
			device.Clear(Color.White);
			screen.Offset = new Vector2(screen.Width / 2, screen.Height / 2);
			typeof(Monocle.Screen).GetMethod("Render", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(screen, null);
			screen.Offset = Vector2.Zero;

			// Every pixel of the window is white: no black where the picture was moved away.
			Color[] window = new Color[screen.Width * 2 * screen.Height * 2];
			device.GetBackBufferData(window);
			if (fullscreen)
				screen.EnableFullscreen(Monocle.Screen.FullscreenMode.LargestScale);
			Assert.All(window, pixel => Assert.Equal(Color.White, pixel));
		}

		[Fact]
		public void AlarmAndTweenRunForTheirFrameCount()
		{
			Counting counting = new Counting();
			int alarmAt = -1;
			float percentAtEnd = -1;
			Alarm.Set(counting, 5, () => alarmAt = counting.Updates);
			Tween.Set(counting, 10, Ease.CubeIn, t => { if (t.Percent >= 1f && percentAtEnd < 0) percentAtEnd = counting.Updates; });
			fixture.Game.Scene.Add(counting);
			fixture.Frames(14);
			fixture.Game.Scene.Remove(counting);
			Assert.Equal(5, alarmAt);
			Assert.Equal(10, percentAtEnd);
		}

		[Fact]
		public void SessionScoresDecideTheWinnerAndOvertime()
		{
			TFGame.Players[0] = TFGame.Players[1] = true;
			TFGame.Players[2] = TFGame.Players[3] = false;
			try
			{
				MatchSettings settings = MatchSettings.GetDefaultVersus();
				settings.Mode = Modes.LastManStanding;
				Session session = new Session(settings);
				int goal = settings.GoalScore;
				session.Scores[0] = goal - 1;
				Assert.Equal(-1, session.GetWinner());
				Assert.False(session.IsInOvertime);
				session.Scores[1] = goal;
				Assert.Equal(1, session.GetWinner());
				Assert.Equal(1, session.GetScoreLead(1));
				session.Scores[0] = goal;
				Assert.Equal(-1, session.GetWinner());
				Assert.True(session.IsInOvertime);
				session.Scores[3] = goal + 5;
				Assert.Equal(-1, session.GetWinner());
			}
			finally
			{
				TFGame.Players[0] = TFGame.Players[1] = false;
			}
		}

		[Fact]
		public void ConsoleCommandsReachTheirMethods()
		{
			Commands commands = fixture.Game.Commands;
			commands.Execute("test 2");
			LevelLoader loader = Assert.IsType<LevelLoader>(fixture.Game.NextScene);
			Assert.Equal(Modes.LevelTest, loader.Session.MatchSettings.Mode);
			Assert.Equal(2, ((VersusLevelSystem)loader.Session.MatchSettings.LevelSystem).VersusTowerData.ID.X);
			commands.Execute("menu");
			Assert.IsType<MainMenu>(fixture.Game.NextScene);
			fixture.Frames(1);
			for (int i = 0; i < 4; i++)
				TFGame.Players[i] = false;
		}

		private static int[] GifSizeAndFrames(string file)
		{
			byte[] gif = File.ReadAllBytes(file);
			int width = gif[6] | gif[7] << 8, height = gif[8] | gif[9] << 8, frames = 0;
			int at = 13 + ((gif[10] & 0x80) != 0 ? 3 << ((gif[10] & 7) + 1) : 0);
			while (gif[at] != 0x3B)
			{
				if (gif[at] == 0x2C)
				{
					frames++;
					byte flags = gif[at + 9];
					at += 10 + ((flags & 0x80) != 0 ? 3 << ((flags & 7) + 1) : 0) + 1;
				}
				else
					at += 2;
				while (gif[at] != 0)
					at += gif[at] + 1;
				at++;
			}
			return new[] { width, height, frames };
		}

		[Fact]
		public void GifExporterWritesTheRecordedReplay()
		{
			ReplayRecorder recorder = new ReplayRecorder(null);
			for (int i = 0; i < 60; i++)
			{
				recorder.RecordUpdate();
				recorder.RecordRender();
			}
			recorder.End();
			Assert.Equal(60, recorder.Data.Frames.Length);

			Scene menu = fixture.Game.Scene;
			Scene watching = new Scene();
			watching.SetLayer(3, new Layer());
			GifExporter exporter = new GifExporter(recorder.Data, completed => { });
			watching.Add(exporter);
			fixture.Game.Scene = watching;
			for (int i = 0; i < 200 && !exporter.Finished; i++)
				fixture.Frames(1);
			fixture.Game.Scene = menu;
			fixture.Frames(1);

			Assert.True(File.Exists(Path.Combine(TFGame.OSSaveDir, "ReplayExport_Config.xml")));
			Assert.Equal(Path.Combine(TFGame.OSSaveDir, "TowerFall Replays"), GifExportOptions.ExportTo);
			int[] gif = GifSizeAndFrames(Path.Combine(GifExportOptions.ExportTo, "replay0.gif"));
			Assert.Equal(new[] { 320 * GifExportOptions.Scale, 240 * GifExportOptions.Scale, 15 }, gif);
		}

		[Fact]
		public void ActorsStopAgainstSolidsAndLandOnJumpThrus()
		{
			Scene scene = new Scene();
			scene.SetLayer(0, new Layer());
			Solid wall = new Wall(new Vector2(100, 0), 10, 240);
			JumpThru ledge = new JumpThru(new Vector2(0, 150), 80);
			Walker walker = new Walker(new Vector2(80, 100));
			scene.Add(wall, ledge, walker);
			scene.UpdateEntityLists();

			walker.MoveH(30f);
			Assert.Equal(96, walker.X);
			walker.MoveH(-6.4f);
			Assert.Equal(90, walker.X);

			walker.X = 40;
			walker.Y = 170;
			walker.MoveV(-80f);
			Assert.Equal(90, walker.Y);
			walker.MoveV(80f);
			Assert.Equal(145, walker.Y);
			Assert.True(walker.CheckBelow());
		}
	}
}
