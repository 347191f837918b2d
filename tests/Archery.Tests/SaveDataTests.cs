using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using Monocle;
using TowerFall;
using KeyboardInput = TowerFall.KeyboardInput;
using Xunit;

namespace Archery.Tests
{
	[Collection("Game")]
	public class SaveDataTests
	{
		private readonly GameFixture fixture;

		public SaveDataTests(GameFixture fixture)
		{
			this.fixture = fixture;
		}

		/// <summary>
		/// A keyboard input whose menu confirm is set by the test, for menus stepped frame by frame.
		/// </summary>
		private class Pressing : KeyboardInput
		{
			public bool Confirm;

			public Pressing() : base(new KeyboardConfig(), 3)
			{
			}

			public override bool MenuConfirm { get { return Confirm; } }
		}

		private static string SaveFile { get { return Path.Combine(TFGame.OSSaveDir, "tf_saveData"); } }

		private static T Find<T>(Scene scene) where T : Entity
		{
			return scene.Layers.Values.Select(l => l.GetFirst<T>()).FirstOrDefault(e => e != null);
		}

		private MainMenu Show(MainMenu.MenuState state)
		{
			MainMenu menu = new MainMenu(state);
			fixture.Game.Scene = menu;
			fixture.Frames(2);
			return menu;
		}

		private void BackToStart()
		{
			PlayerInput.AssignInputs();
			fixture.Game.Scene = new MainMenu(MainMenu.MenuState.PressStart);
			fixture.Frames(1);
		}

		/// <summary>
		/// Steps frames with confirm pressed every other frame until done says the menu has acted.
		/// </summary>
		private void ConfirmUntil(System.Func<bool> done, int limit)
		{
			Pressing pressing = new Pressing();
			TFGame.PlayerInputs = new PlayerInput[] { pressing, null, null, null };
			for (int i = 0; i < limit && !done(); i++)
			{
				pressing.Confirm = i % 2 == 1;
				fixture.Frames(1);
			}
			pressing.Confirm = false;
		}

		/// <summary>
		/// Sets the keyboard as if key had just gone down, then runs one update of target.
		/// </summary>
		private static void Press(Entity target, Keys key)
		{
			MInput.Keyboard.PreviousState = MInput.Keyboard.CurrentState = new KeyboardState();
			MenuInput.Update();
			MInput.Keyboard.CurrentState = new KeyboardState(key);
			target.Update();
		}

		[Fact]
		public void SaverWritesWhatLoadReadsBackAndADamagedFileIsReported()
		{
			SaveData data = SaveData.Instance;
			bool created = SaveData.NewDataCreated;
			data.Stats.MatchesPlayed = 7;
			data.Unlocks.SunkenCity = true;
			data.Keyboard[2] = new KeyboardConfig { Jump = new[] { Keys.K } };
			try
			{
				Saver saver = new Saver(true) { CanHandleError = true };
				fixture.Game.Scene.Add(saver);
				for (int i = 0; i < 300 && !saver.Finished; i++)
					fixture.Frames(1);
				Assert.True(saver.Finished);

				Assert.Null(SaveData.Load());
				SaveData loaded = SaveData.Instance;
				Assert.NotSame(data, loaded);
				Assert.Equal(7, loaded.Stats.MatchesPlayed);
				Assert.Equal(data.Stats.TimesLaunched + 1, loaded.Stats.TimesLaunched);
				Assert.True(loaded.Unlocks.SunkenCity);
				Assert.Equal(new[] { Keys.K }, loaded.Keyboard[2].Jump);
				Assert.Equal(new[] { Keys.C }, loaded.Keyboard[0].Jump);

				File.WriteAllText(SaveFile, "<SaveData><Stats>");
				Assert.False(string.IsNullOrEmpty(SaveData.Load()));
				Assert.True(SaveData.NewDataCreated);
				Assert.Equal(0, SaveData.Instance.Stats.MatchesPlayed);
				Assert.False(SaveData.Instance.Unlocks.SunkenCity);
			}
			finally
			{
				SaveData.Instance = data;
				SaveData.NewDataCreated = created;
				data.Stats.MatchesPlayed = 0;
				data.Unlocks.SunkenCity = false;
				data.Keyboard[2] = null;
				data.Save();
			}
		}

		[Fact]
		public void SavedOptionsAreAppliedWhenTheSaveLoads()
		{
			SaveData data = SaveData.Instance;
			Options options = data.Options;
			data.Options = new Options { MusicVolume = 0.3f, SFXVolume = 0.5f, GamepadVibration = false, VerticalSync = false, Fullscreen = false };
			try
			{
				data.Save();
				options.AfterLoad();
				Assert.True(fixture.Game.Graphics.IsFullScreen);

				SaveData.Load();
				Assert.Equal(0.3f, Music.MasterVolume, 3);
				Assert.Equal(0.5f, Audio.MasterVolume, 3);
				Assert.False(MInput.GamepadVibration);
				Assert.False(fixture.Game.Graphics.SynchronizeWithVerticalRetrace);
				Assert.True(Coroutine.OneFrameDelay);
				Assert.False(fixture.Game.Graphics.IsFullScreen);
			}
			finally
			{
				SaveData.Instance = data;
				data.Options = options;
				data.Save();
				fixture.Game.Graphics.SynchronizeWithVerticalRetrace = true;
				options.AfterLoad();
				fixture.Frames(1);
			}
		}

		[Fact]
		public void SecondKeyboardConfiguredInTheMenuDrivesMenusAndPlay()
		{
			Keys[] keys = { Keys.K, Keys.J, Keys.L, Keys.A, Keys.D, Keys.W, Keys.F, Keys.G, Keys.H, Keys.U, Keys.I };
			try
			{
				MainMenu menu = Show(MainMenu.MenuState.KeyboardConfig);
				PlayerInput.AssignInputs();
				KeyboardConfigMenu config = Find<KeyboardConfigMenu>(menu);
				Press(config, Keys.Right);
				Press(config, Keys.C);
				foreach (Keys key in keys)
					Press(config, key);

				KeyboardConfig made = SaveData.Instance.Keyboard[1];
				Assert.Equal(new[] { Keys.K }, made.Jump);
				Assert.Equal(new[] { Keys.I }, made.Arrows);
				KeyboardInput second = TFGame.PlayerInputs.OfType<KeyboardInput>().Single(i => i.Config == made);
				Assert.Equal("KEYBOARD 2", second.Name);

				MInput.Keyboard.PreviousState = new KeyboardState();
				MInput.Keyboard.CurrentState = new KeyboardState(Keys.K, Keys.A);
				InputState state = second.GetState();
				Assert.True(state.JumpPressed);
				Assert.Equal(-1, state.MoveX);
				Assert.True(MenuInput.Confirm);
				Assert.False(((KeyboardInput)TFGame.PlayerInputs.First(i => i != second)).GetState().JumpCheck);
			}
			finally
			{
				MInput.Keyboard.PreviousState = MInput.Keyboard.CurrentState = new KeyboardState();
				SaveData.Instance.Keyboard[1] = null;
				BackToStart();
			}
		}

		[Fact]
		public void ClearAllDataEmptiesProgressButKeepsOptionsAndKeys()
		{
			SaveData data = SaveData.Instance;
			GameStats stats = data.Stats;
			QuestStats quest = data.Quest;
			UnlockData unlocks = data.Unlocks;
			MatchSettings versus = MainMenu.VersusMatchSettings;
			data.Stats = new GameStats { MatchesPlayed = 4, TimesLaunched = 9 };
			data.Unlocks = new UnlockData { Ascension = true };
			data.Options.ShowTips = false;
			KeyboardConfig keys = data.Keyboard[0];
			try
			{
				MainMenu menu = Show(MainMenu.MenuState.Options);
				OptionsButton[] rows = menu.Layers[-1].GetList<OptionsButton>().ToArray();
				rows.First(r => r.Selected).Selected = false;
				rows.Last().Selected = true;
				GameStats played = data.Stats;
				ConfirmUntil(() => data.Stats != played, 200);
				fixture.Frames(30);

				Assert.Null(Find<ClearAllData>(menu));
				Assert.True(menu.CanAct);
				Assert.Equal(0, data.Stats.MatchesPlayed);
				Assert.Equal(1, data.Stats.TimesLaunched);
				Assert.False(data.Unlocks.Ascension);
				Assert.False(data.Options.ShowTips);
				Assert.Same(keys, data.Keyboard[0]);
				Assert.NotSame(versus, MainMenu.VersusMatchSettings);
			}
			finally
			{
				data.Stats = stats;
				data.Quest = quest;
				data.Unlocks = unlocks;
				data.Options.ShowTips = true;
				MainMenu.VersusMatchSettings = versus;
				BackToStart();
			}
		}

		[Fact]
		public void RevealedArcherIsIntroducedOnceByTheMainMenu()
		{
			UnlockData unlocks = SaveData.Instance.Unlocks;
			unlocks.PurpleArcherRevealed = true;
			try
			{
				MainMenu menu = Show(MainMenu.MenuState.Main);
				ArcherUnlockPanel panel = Find<ArcherUnlockPanel>(menu);
				Assert.NotNull(panel);
				Assert.True(unlocks.PurpleArcherIntro);

				ConfirmUntil(() => unlocks.NewVariants.Contains("DARK PORTALS"), 1500);
				fixture.Frames(30);
				Assert.Null(panel.Scene);
				Assert.True(menu.CanAct);

				Assert.Null(Find<ArcherUnlockPanel>(Show(MainMenu.MenuState.Main)));
			}
			finally
			{
				unlocks.PurpleArcherRevealed = unlocks.PurpleArcherIntro = false;
				unlocks.NewVariants.Clear();
				BackToStart();
				SaveData.Instance.Save();
			}
		}
	}
}
