/*
 * Hosts the game on the Monocle engine. Main reads launch switches, can start a plain-text load
 * log, and runs the game, turning a missing graphics device into an SDL message box and any other
 * crash into an error-log entry that is then opened. Initialize loads save data, picks the first
 * scene and calls Load, which runs data, input, audio and cache setup on a background task and
 * then sets GameLoaded. The MainMenuLoadWait coroutine polls that flag, loads shaders on the game
 * thread and sets Loaded. LoadContent fills the shared atlases, sprite data and fonts that other
 * code reads through the static properties.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using Microsoft.Xna.Framework.Input;
using SDL2;
using System.Globalization;
using TowerFall.Editor;

namespace TowerFall
{
	public class TFGame : Engine
	{
		public static readonly Version Version = new Version(1, 3, 3, 1);
		public static readonly TimeSpan FrameTime = TimeSpan.FromSeconds(1.0 / 60.0);

		/// <summary>
		/// Resolved once at type initialization. GetSavePath may create the save directory as a
		/// side effect, and on an unrecognized SDL platform it throws, which fails the type
		/// initializer.
		/// </summary>
		private static readonly string FILENAME = Path.Combine(GetSavePath(), "error_log.txt");
		private static readonly string LOADLOG_FILE = Path.Combine(GetSavePath(), "load_log.txt");
		/// <summary>
		/// Set only by StartLoadLog; while false, both load-log writers do nothing.
		/// </summary>
		private static bool LoadLogOpen = false;

		public enum Genders
		{
			Male,
			Female,
			Other
		}

		/// <summary>
		/// Indexed by player slot 0 to MaxPlayers-1. Players marks joined slots, and Characters
		/// holds each slot's chosen character index, which Load resets to the slot number.
		/// </summary>
		public static bool[] Players = new bool[MaxPlayers];
		public static int[] Characters = new int[MaxPlayers];
		public static bool[] CoOpCrowns = new bool[MaxPlayers];
		public static ArcherData.ArcherTypes[] AltSelect = new ArcherData.ArcherTypes[MaxPlayers];

		public const int GameWidth = 320;
		public const int GameHeight = 240;
		public const int MaxPlayers = 4;

		/// <summary>
		/// Draw depths shared by entities; only their relative order matters, and some sit a few
		/// units apart so that, for example, drilling arrows (-158) sort between pickups (-160) and
		/// ice (-155).
		/// </summary>
		public const int DEPTH_FLOAT_TEXT = -1000;
		public const int DEPTH_MIASMA = -600;
		public const int DEPTH_LAVA = -500;
		public const int DEPTH_PARTICES_FG = -490;
		public const int DEPTH_FINAL_BOSS = -300;
		public const int DEPTH_DW_BOSS = -250;
		public const int DEPTH_PGHOST = -200;
		public const int DEPTH_PICKUP = -160;
		public const int DEPTH_DRILLING_ARROW = -158;
		public const int DEPTH_ICE = -155;
		public const int DEPTH_SOLIDS = -150;
		public const int DEPTH_BRAMBLES = -120;
		public const int DEPTH_FG_DETAIL = -110;
		public const int DEPTH_PLAYER = -100;
		public const int DEPTH_ENEMIES = -90;
		public const int DEPTH_PARTICLES = -80;
		public const int DEPTH_ARROW = -70;
		public const int DEPTH_CORPSE = -50;
		public const int DEPTH_EXPLOSIONS = -40;
		public const int DEPTH_PORTALS = 0;
		public const int DEPTH_ITEMS = 110;
		public const int DEPTH_CHEST = 120;

		/// <summary>
		/// Separates the error log's fixed header from its entries; Log inserts each new entry
		/// directly after it.
		/// </summary>
		private const string MARKER = ">>>>>";
		private bool noIntro;
		public static int PreviousPlayerAmount;

		public static PlayerInput[] PlayerInputs;

		public static bool GameLoaded;
		private static bool loaded;
		private static Atlas atlas;
		private static Atlas menuAtlas;
		private static Atlas bgAtlas;
		private static Atlas bossAtlas;
		private static Atlas editorAtlas;

		public static bool Loaded {
			get => loaded;
			private set => loaded = value;
		}

		public static Atlas Atlas {
			get => atlas;
			private set => atlas = value;
		}

		public static Atlas MenuAtlas {
			get => menuAtlas;
			private set => menuAtlas = value;
		}

		public static Atlas BGAtlas {
			get => bgAtlas;
			private set => bgAtlas = value;
		}

		public static Atlas BossAtlas {
			get => bossAtlas;
			private set => bossAtlas = value;
		}

		public static Atlas EditorAtlas {
			get => editorAtlas;
			private set => editorAtlas = value;
		}

		private static SpriteData spriteData;

		public static SpriteData SpriteData {
			get => spriteData;
			private set => spriteData = value;
		}

		private static SpriteData corpseSpriteData;

		public static SpriteData CorpseSpriteData {
			get => corpseSpriteData;
			private set => corpseSpriteData = value;
		}

		private static SpriteData menuSpriteData;

		public static SpriteData MenuSpriteData {
			get => menuSpriteData;
			private set => menuSpriteData = value;
		}

		private static SpriteData bgSpriteData;

		public static SpriteData BGSpriteData {
			get => bgSpriteData;
			private set => bgSpriteData = value;
		}

		private static SpriteData bossSpriteData;

		public static SpriteData BossSpriteData {
			get => bossSpriteData;
			private set => bossSpriteData = value;
		}

		private static SpriteFont font;

		public static SpriteFont Font {
			get => font;
			private set => font = value;
		}

		private static SpriteFont openSansFont;

		public static SpriteFont OpenSansFont {
			get => openSansFont;
			private set => openSansFont = value;
		}

		private static Effect lightingEffect;

		public static Effect LightingEffect {
			get => lightingEffect;
			private set => lightingEffect = value;
		}

		private static EffectParameter lightingAlpha;

		public static EffectParameter LightingAlpha {
			get => lightingAlpha;
			private set => lightingAlpha = value;
		}

		/// <summary>
		/// DLC presence is checked here, before LoadContent runs during Run, because LoadContent
		/// chooses atlas paths and optional assets from GameData.DarkWorldDLC.
		/// </summary>
		public TFGame(bool noIntro): base(GameWidth, GameHeight, 3f, "TowerFall Ascension")
		{
			Loaded = false;
			this.noIntro = noIntro;
			GameData.CheckForDLC();
		}

		protected override void LoadContent()
		{
			base.LoadContent();

			// Load Atlas
			if (Atlas == null)
			{
				// With Dark World content present, the main atlas comes from that content folder
				// instead of the base one; the boss atlas below uses the same switch.
				if (GameData.DarkWorldDLC)
					Atlas = new Atlas("../DarkWorldContent/Atlas/atlas.xml", "../DarkWorldContent/Atlas/atlas.png", true);
				else
					Atlas = new Atlas("Atlas/atlas.xml", "Atlas/atlas.png", true);
			}
			else
				Atlas.Load();
			// On a repeat call the existing Atlas objects are kept and only reloaded, so their
			// references stay the same; the sprite data further down is rebuilt every time.
			if (MenuAtlas == null)
				MenuAtlas = new Atlas("Atlas/menuAtlas.xml", "Atlas/menuAtlas.png", true);
			else
				MenuAtlas.Load();
			if (BGAtlas == null)
				BGAtlas = new Atlas("Atlas/bgAtlas.xml", "Atlas/bgAtlas.png", true);
			else
				BGAtlas.Load();
			if (BossAtlas == null)
			{
				if (GameData.DarkWorldDLC)
					BossAtlas = new Atlas("../DarkWorldContent/Atlas/bossAtlas.xml", "../DarkWorldContent/Atlas/bossAtlas.png", true);
				else
					BossAtlas = new Atlas("Atlas/bossAtlas.xml", "Atlas/bossAtlas.png", true);
			}
			else
				BossAtlas.Load();
			// EditorAtlas is only loaded with the DLC and otherwise stays null, as does
			// OpenSansFont.
			if (GameData.DarkWorldDLC)
			{
				if (EditorAtlas == null)
				{
					EditorAtlas = new Atlas("../DarkWorldContent/Atlas/editorAtlas.xml", "../DarkWorldContent/Atlas/editorAtlas.png", true);
				}
				else
					EditorAtlas.Load();
			}

			// Load SpriteData
			SpriteData = new SpriteData("Atlas/SpriteData/spriteData.xml", Atlas);
			CorpseSpriteData = new SpriteData("Atlas/SpriteData/corpseSpriteData.xml", Atlas);
			MenuSpriteData = new SpriteData("Atlas/SpriteData/menuSpriteData.xml", MenuAtlas);
			BGSpriteData = new SpriteData("Atlas/SpriteData/bgSpriteData.xml", BGAtlas);
			BossSpriteData = new SpriteData("Atlas/SpriteData/bossSpriteData.xml", BossAtlas);
			// Load Fonts
			Font = Content.Load<SpriteFont>("Misc/Archer");
			if (GameData.DarkWorldDLC)
				OpenSansFont = Content.Load<SpriteFont>("Misc/OpenSans");
			// Assign Draw stuff
			Monocle.Draw.Particle = Atlas["particle"];
			// Pixel is the 1x1 region at the top-left corner of the particle image.
			Monocle.Draw.Pixel = new Subtexture(Monocle.Draw.Particle, 0, 0, 1, 1);
			Screen.LeftImage = Atlas["aspectBarLeft"];
			Screen.RightImage = Atlas["aspectBarRight"];
		}

		protected override void UnloadContent()
		{
			base.UnloadContent();
			Content.Unload();
		}

		protected override void Initialize()
		{
			// SaveData.Load runs synchronously before the background Load task starts, and that
			// task later calls SaveData.Instance.Verify; any load error is stored on MainMenu
			// rather than thrown. The first scene is set before Load so it already exists while
			// data loads in the background.
			base.Initialize();

			// Set Screen Scale to 3x
			Screen.Scale = 3f;

			// Load SaveData
			MainMenu.LoadError = SaveData.Load();

			// Init Players and Input
			PlayerInputs = new PlayerInput[MaxPlayers];

			// Start at first Scene
			if (noIntro)
				Scene = new MainMenu(MainMenu.MenuState.Loading);
			else
				Scene = new IntroScene();

			// Load game data/content
			Load();

			// Initial Debug stuff
			TFCommands.Init();
		}

		/// <summary>
		/// MainMenuLoadWait repeats both calls. LoadLightingEffect unloads any previous effect
		/// first, so each call gets a freshly loaded one.
		/// </summary>
		protected override void OnGraphicsCreated(object sender, EventArgs e)
		{
			base.OnGraphicsCreated(sender, e);
			ScreenEffects.Initialize();
			LoadLightingEffect();
		}

		protected override void Update(GameTime gameTime)
		{
			Music.Update();
			base.Update(gameTime);
		}

		/// <summary>
		/// Toggles the player or corpse in a slot between frozen and running, and applies the same
		/// flag to that slot's arrows, hats and slot-bound prisms so they pause together; prisms
		/// only have Active toggled. Calling it twice restores the earlier state. Assumes the scene
		/// is a Level, and does nothing when the slot has no player or corpse.
		/// </summary>
		private void FreezePlayer(int playerIndex)
		{
			LevelEntity playerOrCorpse = (Scene as Level).GetPlayerOrCorpse(playerIndex);
			if (playerOrCorpse != null)
			{
				bool active = !playerOrCorpse.Active;
				playerOrCorpse.Active = active;
				playerOrCorpse.Collidable = active;
				foreach (Arrow arrow in Scene[GameTags.Arrow])
				{
					if (arrow.PlayerIndex == playerIndex)
					{
						arrow.Active = arrow.Collidable = active;
					}
				}
				foreach (Hat hat in Scene[GameTags.Hat])
				{
					if (hat.PlayerIndex == playerIndex)
					{
						hat.Active = hat.Collidable = active;
					}
				}
				foreach (Prism prism in Scene.Layers[0].GetList<Prism>())
				{
					if (prism.OnlyPlayerIndex == playerIndex)
					{
						prism.Active = active;
					}
				}
			}
		}

		/// <summary>
		/// Kills every Player entity in the scene with DeathCause.Enemy.
		/// </summary>
		private void KillPlayers()
		{
			foreach (Player player in Scene[GameTags.Player])
				player.Die(DeathCause.Enemy, -1, false, false);
		}

		protected override void OnExiting(object sender, EventArgs args)
		{
			base.OnExiting(sender, args);
			// Audio is stopped only if sounds finished loading.
			if (Sounds.Loaded)
				Audio.Stop();
		}

		protected override void OnSceneTransition()
		{
			// Audio is reset only once the background load has finished and while the scene is not
			// an editor. The remaining steps clear per-scene state such as time scaling, screen
			// offsets and the shooting lock, so no scene inherits them.
			if (GameLoaded && !(Scene is EditorBase))
			{
				Audio.Stop();
				Audio.MasterPitch = 0f;
			}
			ScreenEffects.Reset();
			MenuInput.Clear();
			TimeRate = 1f;
			Screen.Offset = Vector2.Zero;
			Screen.OffsetAdd = Vector2.Zero;
			Player.ShootLock = false;
			base.OnSceneTransition();
		}

		/// <summary>
		/// Counts joined slots; 0 when nobody has joined.
		/// </summary>
		public static int PlayerAmount
		{
			get
			{
				int count = 0;
				foreach (bool playing in TFGame.Players)
				{
					if (playing)
						count++;
				}
				return count;
			}
		}

		/// <summary>
		/// Lowest joined slot index, or -1 if none; with only slots 2 and 3 joined it returns 2.
		/// </summary>
		public static int FirstPlayer
		{
			get
			{
				for (int i = 0; i < MaxPlayers; i++)
				{
					if (TFGame.Players[i])
						return i;
				}
				return -1;
			}
		}

		/// <summary>
		/// Only joined slots count, so a character index left in an empty slot's entry is free.
		/// </summary>
		public static bool CharacterTaken(int characterIndex)
		{
			for (int i = 0; i < MaxPlayers; i++)
			{
				if (TFGame.Players[i] && TFGame.Characters[i] == characterIndex)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Keeps the existing log only if it still contains MARKER; otherwise the file is rewritten
		/// with a fresh header. New entries go right after the marker, so the newest comes first:
		/// oldTop ends at the marker and oldBottom holds everything after it, giving header,
		/// marker, a blank line, the new entry, then the older entries. Loading failures get a
		/// ~LOADING ERROR~ prefix.
		/// </summary>
		public static void Log(Exception e, bool whileLoading)
		{
			// Log previous contents
			string previousLog = "";
			if (File.Exists(FILENAME))
			{
				var reader = new StreamReader(FILENAME);
				previousLog = reader.ReadToEnd();
				reader.Close();
				if (!previousLog.Contains(MARKER))
					previousLog = "";
			}

			// Create StackTrace
			StackTrace exception = new StackTrace(e, true);
			// Each entry records the version, local time, debug flag output and the full exception
			// text.
			string message = "Ver " + Version.ToString() + "\r\n" + DateTime.Now.ToString() + "\r\n" + DebugFlags.GetOutput() + "\r\n" + e.ToString() + "\r\n";

			// Write logs
			var writer = new StreamWriter(FILENAME, false);
			if (previousLog == "")
			{
				writer.WriteLine("TowerFall Error Log");
				writer.WriteLine("==========================================");
				writer.WriteLine(MARKER);
				writer.WriteLine();
				if (whileLoading)
					message = "~LOADING ERROR~\r\n" + message;
				writer.Write(message);
			}
			else
			{
				int index = previousLog.IndexOf(MARKER) + MARKER.Length;
				string oldTop = previousLog.Substring(0, index);
				string oldBottom = previousLog.Substring(index);
				string newContent = message;
				if (whileLoading)
					newContent = "~LOADING ERROR~\r\n" + newContent;
				writer.Write(oldTop + "\r\n\r\n" + newContent + oldBottom);
			}
			writer.Close();
		}

		/// <summary>
		/// Opens the error log with the system's default handler for that file type; does nothing
		/// if no log exists.
		/// </summary>
		public static void OpenLog()
		{
			if (File.Exists(FILENAME))
				Process.Start(new ProcessStartInfo(FILENAME) { UseShellExecute = true });
		}

		/// <summary>
		/// Truncates any previous load log, writes a header and enables the load-log writers. Main
		/// calls it when the loadlog switch is given.
		/// </summary>
		public static void StartLoadLog()
		{
			var writer = new StreamWriter(LOADLOG_FILE, false);
			writer.WriteLine("TowerFall Loading Log");
			writer.WriteLine("Support: support@games.example");
			writer.WriteLine(Version.ToString());
			writer.WriteLine("----------------------------------------------");
			writer.Close();
			LoadLogOpen = true;
		}

		public static void WriteToLoadLog(string text)
		{
			if (LoadLogOpen)
			{
				// The file is opened, appended to and closed on every call, so lines already
				// written stay on disk if loading crashes later.
				var writer = new StreamWriter(LOADLOG_FILE, true);
				writer.Write(text);
				writer.Close();
			}
		}

		public static void WriteLineToLoadLog(string text)
		{
			if (LoadLogOpen)
			{
				var writer = new StreamWriter(LOADLOG_FILE, true);
				writer.WriteLine(text);
				writer.Close();
			}
		}

		/// <summary>
		/// Switches are matched case-insensitively, with or without a leading dash, and unknown
		/// arguments are ignored. The using block disposes the game after Run returns.
		/// </summary>
		[STAThread]
		public static void Main(string[] args)
		{
			bool noIntro = false;
			bool startLoadLog = false;
			foreach (string arg in args)
			{
				if (arg.ToLower(CultureInfo.InvariantCulture) == "nointro" || arg.ToLower(CultureInfo.InvariantCulture) == "-nointro")
					noIntro = true;
				else if (arg.ToLower(CultureInfo.InvariantCulture) == "loadlog" || arg.ToLower(CultureInfo.InvariantCulture) == "-loadlog")
					startLoadLog = true;
				else if (arg.ToLower(CultureInfo.InvariantCulture) == "noquit" || arg.ToLower(CultureInfo.InvariantCulture) == "-noquit")
					MainMenu.NoQuit = true;
				else if (arg.ToLower(CultureInfo.InvariantCulture) == "nogamepads" || arg.ToLower(CultureInfo.InvariantCulture) == "-nogamepads")
					MainMenu.NoGamepads = true;
				else if (arg.ToLower(CultureInfo.InvariantCulture) == "nogamepadupdates" || arg.ToLower(CultureInfo.InvariantCulture) == "-nogamepadupdates")
					MainMenu.NoGamepadUpdates = true;
			}
			if (startLoadLog)
				StartLoadLog();

			WriteLineToLoadLog("Initializing game window...");
			try
			{
				using (var tfGame = new TFGame(noIntro))
				{
					WriteLineToLoadLog("Starting game...");
					tfGame.Run();
				}
			}
			catch (NoSuitableGraphicsDeviceException)
			{
				// A missing graphics device gets a message box instead of an error-log entry.
				SDL.SDL_ShowSimpleMessageBox(
					SDL.SDL_MessageBoxFlags.SDL_MESSAGEBOX_ERROR,
					"SAVE THIS MESSAGE!",
					"No suitable graphics card found!",
					IntPtr.Zero
				);
			}
			catch (Exception exception)
			{
				// Any other exception escaping Run is written to the error log, which is then
				// opened.
				Log(exception, false);
				OpenLog();
			}
		}

		/// <summary>
		/// Starts the loading work on a background task and returns at once. No handle to the task
		/// is kept, so GameLoaded is the only completion signal, and MainMenuLoadWait polls it. The
		/// steps run in order and the first exception stops them: it is logged as a loading error,
		/// the log is opened and the engine exits, which leaves GameLoaded false.
		/// </summary>
		public static void Load()
		{
			Task loadTask = Task.Factory.StartNew(delegate()
			{
				try
				{
					Loader.Message = "LOADING";

					// Init Input
					Calc.Log("=== LOADING DATA ===");
					Calc.Log("...Input");
					WriteLineToLoadLog("Initializing Input...");
					XGamepadInput.Init();
					PlayerInput.AssignInputs();
					// Each slot starts on the character matching its own index, so slot 2 starts
					// on character 2.
					for (int i = 0; i < MaxPlayers; i++)
						Characters[i] = i;

					// Load Audio
					Calc.Log("...Music");
					WriteLineToLoadLog("Loading Music...");
					Music.Initialize();

					// Load Archer Data
					Calc.Log("...Archer Data");
					ArcherData.Initialize();

					// Load Level Data
					Calc.Log("...Level Data");
					GameData.Load();

					// Default sessions
					WriteLineToLoadLog("Initialize Default Sessions...");
					MainMenu.VersusMatchSettings = MatchSettings.GetDefaultVersus();
					MainMenu.TrialsMatchSettings = MatchSettings.GetDefaultTrials();
					MainMenu.QuestMatchSettings = MatchSettings.GetDefaultQuest();
					MainMenu.DarkWorldMatchSettings = MatchSettings.GetDefaultDarkWorld();

					// Load Versus Awards and Tips
					Calc.Log("...Awards and Tips");
					WriteLineToLoadLog("Loading Versus Awards...");
					VersusAwards.Initialize();
					WriteLineToLoadLog("Loading Versus Tips...");
					GameTips.Initialize();

					// Save data
					Calc.Log("...Save Data");
					WriteLineToLoadLog("Verifying Save Data...");
					SaveData.Instance.Verify();
					SessionStats.Initialize();

					// Entity caching
					Calc.Log("...Entity Caching");
					WriteLineToLoadLog("Initializing Entity Caching...");
					Arrow.Initialize();
					Cache.Init<CatchShine>();
					Cache.Init<LightFade>();
					Cache.Init<Explosion>();
					Cache.Init<PlayerBreath>();
					Cache.Init<ShockCircle>();
					Cache.Init<SmallShock>();
					Cache.Init<QuestScorePopup>();
					Cache.Init<EnemyAttack>();
					Cache.Init<Prism>();
					Cache.Init<PrismVanish>();
					Cache.Init<PrismParticle>();
					Cache.Init<CrumbleWallChunk>();
					Cache.Init<AmaranthShot>();
					Cache.Init<BrambleSpore>();
					Cache.Init<CyclopsShot>();
					Cache.Init<CataclysmBullet>();
					Cache.Init<WorkshopPortal>();

					// Load particles and lighting
					Calc.Log("...Particles and Lighting");
					WriteLineToLoadLog("Initializing Particle Systems...");
					Particles.Initialize();
					WriteLineToLoadLog("Initializing Lighting Systems...");
					LightingLayer.Initialize();

					// Load sounds unless they are already loaded
					if (!Sounds.Loaded)
					{
						// Skipped when Sounds.Loaded is already true, so a second Load does not
						// load the sounds again.
						Calc.Log("...SFX");
						WriteLineToLoadLog("Loading Sounds...");
						Sounds.Load();
					}

					// Finish up
					GameLoaded = true;
				}
				catch (Exception e)
				{
					Log(e, true);
					OpenLog();
					Engine.Instance.Exit();
				}
			});
		}

		public static void LoadLightingEffect()
		{
			if (LightingEffect != null)
				Engine.Instance.Content.UnloadAsset("Misc\\LightingEffect");
			LightingEffect = Engine.Instance.Content.Load<Effect>("Misc\\LightingEffect");
			LightingAlpha = LightingEffect.Parameters["Alpha"];
		}

		/// <summary>
		/// Coroutine that yields one frame at a time until the background task sets GameLoaded. It
		/// then finishes shader setup here on the thread running the coroutine rather than inside
		/// the task.
		/// </summary>
		public static IEnumerator MainMenuLoadWait()
		{
			while (!GameLoaded)
				yield return 0;

			XNAFileDialog.GraphicsDevice = Engine.Instance.GraphicsDevice;

			// Finish up loading
			Calc.Log("...Shaders (1/2)");
			WriteLineToLoadLog("Initializing Shaders (1 of 2)...");
			ScreenEffects.Initialize();
			Calc.Log("...Shaders (2/2)");
			WriteLineToLoadLog("Initializing Shaders (2 of 2)...");
			LoadLightingEffect();
			Calc.Log("=== LOADING COMPLETE ===");
			WriteLineToLoadLog("Loading Complete!");
			Loader.Message = "";

			// Show save loaded
			if (SaveData.NewDataCreated && MainMenu.LoadError == null)
			{
				// A freshly created save is written once through a Saver, but only when loading
				// reported no error; the coroutine waits until the Saver finishes.
				Saver saver = new Saver(true, null);
				Engine.Instance.Scene.Add(saver);
				saver.CanHandleError = true;
				while (!saver.Finished)
					yield return 0;
			}

			// From here on the current scene is expected to be a MainMenu, because with Ascension
			// unlocked its background transition is started through a cast to that type.
			MainMenu.PlayMenuMusic(false, false);
			Engine.ConsoleEnabled = SaveData.Instance.Options.DevConsole;
			if (SaveData.Instance.Unlocks.Ascension)
				(Engine.Instance.Scene as MainMenu).Background.AscensionTransition();
			// Set last, after music and console setup, to mark the whole startup as done;
			// GameLoaded covers only the background task.
			TFGame.Loaded = true;
		}

		/// <summary>
		/// On Linux it uses XDG_DATA_HOME, or else HOME plus /.local/share, and then appends the
		/// game folder; with only HOME=/home/a set, the result is /home/a/.local/share plus that
		/// folder. On macOS it uses HOME plus Library/Application Support, and on Windows the
		/// executable's directory. Missing variables fall back to the current directory, the Unix
		/// folders are created if absent, and any other platform throws.
		/// </summary>
		private static string GetSavePath()
		{
			string platform = SDL.SDL_GetPlatform();
			if (platform.Equals("Linux")) {
				// Info from http://standards.freedesktop.org/basedir-spec/basedir-spec-latest.html#variables
				var savePath = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
				if (string.IsNullOrEmpty(savePath))
				{
					savePath = Environment.GetEnvironmentVariable("HOME");
					if (string.IsNullOrEmpty(savePath))
					{
						return ".";
					}
					savePath += "/.local/share";
				}
				savePath += "/TowerFall";
				if (!Directory.Exists(savePath))
				{
					Directory.CreateDirectory(savePath);
				}
				return savePath;
			}
			else if (platform.Equals("Mac OS X")) {
				var savePath = Environment.GetEnvironmentVariable("HOME");
				if (string.IsNullOrEmpty(savePath))
				{
					return ".";
				}
				savePath += "/Library/Application Support/TowerFall";
				if (!Directory.Exists(savePath))
				{
					Directory.CreateDirectory(savePath);
				}
				return savePath;
			}
			else if (platform.Equals("Windows")) {
				return AppDomain.CurrentDomain.BaseDirectory;
			}
			else
			{
				throw new Exception("SDL2 platform not handled!");
			}
		}

		/// <summary>
		/// Computed once at type initialization, like the two log paths.
		/// </summary>
		public static readonly string OSSaveDir = GetSavePath();

		/// <summary>
		/// Plays the click sound and opens the DLC store page through the shell's default handler;
		/// always returns true.
		/// </summary>
		public static bool OpenStoreDarkWorldDLC()
		{
			Sounds.ui_click.Play(160f, 1f);
			Process.Start(new ProcessStartInfo("http://store.games.example/towerfall-dark-world") { UseShellExecute = true });
			return true;
		}
	}
}
