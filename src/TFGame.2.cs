/*
 * Holds the program entry point and the Engine subclass that loads the texture atlases and font,
 * picks the first scene, registers console commands and starts a background task to load the
 * remaining data. Static fields hold state shared across the game: which of the four player slots
 * have joined, each slot's character and input device, the Steam handle and the loaded assets.
 * Loading finishes in two steps. GameLoaded is set at the end of the background task.
 * MainMenuLoadWait, run as a coroutine, waits for that flag, finishes save setup and then sets
 * Loaded. Fatal errors from the main loop or the loader are written newest-first to an error log
 * file, which is then opened.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace TowerFall;

public class TFGame : Engine
{
    public static readonly Version Version = new Version(1, 1, 15, 3);
    /// <summary>
    /// One frame at 60 frames per second, about 16.67 milliseconds.
    /// </summary>
    public static readonly TimeSpan FrameTime = TimeSpan.FromSeconds(0.016666666666666666);
    public const int CHARACTERS = 8;
    /// <summary>
    /// Draw depths for each layer of the scene, ordered from -1000 up to 120. A new kind of object
    /// takes its place in the stack by picking a value between these.
    /// </summary>
    public const int DEPTH_FLOAT_TEXT = -1000;
    public const int DEPTH_MIASMA = -600;
    public const int DEPTH_LAVA = -500;
    public const int DEPTH_PARTICES_FG = -490;
    public const int DEPTH_FINAL_BOSS = -300;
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
    /// Four-entry tables indexed by player slot. Players marks which slots have joined, and
    /// Characters holds each slot's character index, which CharacterTaken compares.
    /// </summary>
    public static PlayerInput[] PlayerInputs;
    public static bool[] Players = new bool[4];
    public static int[] Characters = new int[4];
    public static bool[] StartNoHat = new bool[4];
    /// <summary>
    /// Null when Steam gave no handle; Update and OnExiting check for null before touching it.
    /// </summary>
    public static ManagedSteam.Steam Steam;
    /// <summary>
    /// Set by the loader task after its last step. OnSceneTransition and MainMenuLoadWait read it
    /// to learn whether data is ready.
    /// </summary>
    public static bool GameLoaded;
    private bool noIntro;
    private const string FILENAME = "error_log.txt";

    /// <summary>
    /// Separates the fixed header of the error log from its entries. Log treats a file that lacks
    /// this marker as having no header.
    /// </summary>
    private const string MARKER = ">>>>>";

    public static bool Loaded { get; private set; }
    public static Atlas Atlas { get; private set; }
    public static SpriteData SpriteData { get; private set; }
    public static Atlas MenuAtlas { get; private set; }
    public static SpriteData MenuSpriteData { get; private set; }
    public static Atlas BGAtlas { get; private set; }
    public static SpriteData BGSpriteData { get; private set; }
    public static SpriteFont Font { get; private set; }
    public static Effect LightingEffect { get; private set; }
    public static EffectParameter LightingAlpha { get; private set; }

    /// <summary>
    /// Passes a 320x240 playfield at scale 3 to the engine. The intro flag is only read later, in
    /// Initialize.
    /// </summary>
    public TFGame(bool noIntro)
      : base(320, 240, 3.0f, "TowerFall Ascension")
    {
        TFGame.Loaded = false;
        this.noIntro = noIntro;
    }

    /// <summary>
    /// Loads the three atlases with their sprite data, plus the font. Draw.Pixel is cut as the
    /// top-left 1x1 texel of the particle image, so anything drawn with it depends on that corner
    /// pixel.
    /// </summary>
    protected override void LoadContent()
    {
        base.LoadContent();
        TFGame.Atlas = new Atlas("Atlas/atlas.xml", "Atlas/atlas.png", true);
        TFGame.SpriteData = new SpriteData("Atlas/spriteData.xml", TFGame.Atlas);
        TFGame.MenuAtlas = new Atlas("Atlas/menuAtlas.xml", "Atlas/menuAtlas.png", true);
        TFGame.MenuSpriteData = new SpriteData("Atlas/menuSpriteData.xml", TFGame.MenuAtlas);
        TFGame.BGAtlas = new Atlas("Atlas/bgAtlas.xml", "Atlas/bgAtlas.png", true);
        TFGame.BGSpriteData = new SpriteData("Atlas/bgSpriteData.xml", TFGame.BGAtlas);
        TFGame.Font = base.Content.Load<SpriteFont>("Misc/Archer");
        Draw.Particle = TFGame.Atlas["particle"];
        Draw.Pixel = new Subtexture(Draw.Particle, 0, 0, 1, 1);
    }


    /// <summary>
    /// Sets up the screen, loads save data, chooses the first scene and starts the asynchronous
    /// loader before registering console commands. The aspect-bar images come from TFGame.Atlas, so
    /// this relies on LoadContent having already run inside base.Initialize.
    /// </summary>
    protected override void Initialize()
    {
        base.Initialize();
        Screen.Scale = 3f;
        Screen.LeftImage = TFGame.Atlas["aspectBarLeft"];
        Screen.RightImage = TFGame.Atlas["aspectBarRight"];
        // The result of SaveData.Load is kept in MainMenu.LoadError. MainMenuLoadWait later checks
        // it before saving newly created data.
        MainMenu.LoadError = SaveData.Load();
        TFGame.PlayerInputs = new PlayerInput[4];
        // The scene is set before Load starts, so the intro or loading menu runs while the
        // background task fills in the rest of the data.
        if (noIntro)
            Scene = new MainMenu(MainMenu.MenuState.Loading);
        else
            Scene = new IntroScene();
        TFGame.Load();
        // test starts a session from two integer arguments, and the second defaults to -1 when it
        // is missing.
        Commands.RegisterCommand("test", (System.Action<string[]>)(args => new Session(Monocle.Commands.ParseInt(args, 0), Monocle.Commands.ParseInt(args, 1, -1), Player.HatState.Normal, Allegiance.Neutral).StartGame()));
        Commands.RegisterCommand("kill", (System.Action<string[]>)(args =>
        {
            // The gameplay commands below act only when the current scene is a Level; otherwise
            // they log a message.
            if (!(Scene is Level scene))
            {
                Commands.Log("Command can only be used during gameplay!");
            }
            else
            {
                foreach (Player player in scene.Players)
                    player.Die(DeathCause.Curse);
            }
        }));
        Commands.RegisterCommand("menu", (System.Action<string[]>)(args => Scene = new MainMenu(MainMenu.MenuState.Main)));
        Commands.RegisterCommand("awards", (System.Action<string[]>)(args => Commands.Log(VersusAwards.Awards.Length.ToString() + " Total Awards")));
        Commands.RegisterCommand("variants", (System.Action<string[]>)(args => Commands.Log(MatchVariants.Count.ToString() + " Total Variants")));
        Commands.RegisterCommand("dark", (System.Action<string[]>)(args =>
        {
            if (Scene is Level scene)
                scene.OrbLogic.DoDarkOrb();
            else
                Commands.Log("Command can only be used during gameplay!");
        }));
        Commands.RegisterCommand("lava", (System.Action<string[]>)(args =>
        {
            if (Scene is Level scene)
                scene.OrbLogic.DoLavaOrb();
            else
                Commands.Log("Command can only be used during gameplay!");
        }));
        Commands.RegisterCommand("time", (System.Action<string[]>)(args =>
        {
            if (Scene is Level scene)
            {
                scene.OrbLogic.DoTimeOrb(false);
            }
            else
            {
                Commands.Log("Command can only be used during gameplay!");
            }
        }));
        Commands.RegisterCommand("space", (System.Action<string[]>)(args =>
        {
            if (Scene is Level scene)
                scene.OrbLogic.DoSpaceOrb();
            else
                Commands.Log("Command can only be used during gameplay!");
        }));
        Commands.RegisterCommand("wings", (System.Action<string[]>)(args =>
        {
            if (Scene is Level scene)
            {
                foreach (Player player in scene.Players)
                    player.HasWings = true;
            }
            else
                Commands.Log("Command can only be used during gameplay!");
        }));
        Commands.RegisterCommand("arrows", (System.Action<string[]>)(args =>
        {
            if (Scene is Level scene)
            {
                int arrowIndex = Monocle.Commands.ParseInt(args, 0);
                // Accepts 0 through 8, the nine ArrowTypes values. Anything else is refused before
                // the cast.
                if (arrowIndex < 0 || arrowIndex > 8)
                {
                    Commands.Log("Invalid arrow type!");
                }
                else
                {
                    ArrowTypes arrowTypes = (ArrowTypes)arrowIndex;
                    foreach (Player player in scene.Players)
                        player.Arrows.AddArrows(arrowTypes, arrowTypes);
                }
            }
            else
                Commands.Log("Command can only be used during gameplay!");
        }));
    }

    protected override void Update(GameTime gameTime)
    {
        // Steam is updated before the engine's own update on every frame.
        if (TFGame.Steam != null)
            TFGame.Steam.Update();
        base.Update(gameTime);
    }

    protected override void OnExiting(object sender, EventArgs args)
    {
        if (TFGame.Steam != null)
            TFGame.Steam.Shutdown();
        base.OnExiting(sender, args);
    }

    /// <summary>
    /// Resets global state so that time rate, screen offsets, screen effects and pending menu input
    /// do not carry into the next scene. Audio is stopped only once loading has finished.
    /// </summary>
    protected override void OnSceneTransition()
    {
        if (TFGame.GameLoaded)
        {
            Audio.Stop();
            Audio.MasterPitch = 0f;
        }
        ScreenEffects.Reset();
        MenuInput.Clear();
        Engine.TimeRate = 1f;
        Screen.Offset = Vector2.Zero;
        Screen.OffsetAdd = Vector2.Zero;
        base.OnSceneTransition();
    }

    /// <summary>
    /// Counts the joined slots; for example, Players = {true, false, true, false} gives 2.
    /// </summary>
    public static int PlayerAmount
    {
        get
        {
            int playerAmount = 0;
            foreach (bool player in Players)
            {
                if (player)
                    ++playerAmount;
            }
            return playerAmount;
        }
    }

    /// <summary>
    /// Only joined slots count, so a character left in Characters by an absent player stays free.
    /// </summary>
    public static bool CharacterTaken(int characterIndex)
    {
        for (int index = 0; index < 4; ++index)
        {
            if (TFGame.Players[index] && TFGame.Characters[index] == characterIndex)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Maps the eight character indices to a gender, and any index outside 0 to 7 falls to Female.
    /// </summary>
    public static TFGame.Genders CharacterGender(int characterIndex)
    {
        switch (characterIndex)
        {
            case 0:
            case 1:
            case 4:
            case 7:
                return TFGame.Genders.Female;
            case 2:
            case 3:
            case 5:
                return TFGame.Genders.Male;
            case 6:
                return TFGame.Genders.Other;
            default:
                return TFGame.Genders.Female;
        }
    }

    /// <summary>
    /// Adds an exception to the log with the newest entry first. If the file holds the marker,
    /// everything up to and including the first marker is kept, followed by a blank line, the new
    /// entry and the old remainder. A missing file, or one without the marker, is rewritten from
    /// scratch with the header, which drops its previous contents.
    /// </summary>
    public static void Log(Exception e)
    {
        string existing = "";
        if (System.IO.File.Exists("error_log.txt"))
        {
            TextReader textReader = (TextReader)new StreamReader("error_log.txt");
            existing = textReader.ReadToEnd();
            textReader.Close();
            if (!existing.Contains(">>>>>"))
                existing = "";
        }
        new System.Diagnostics.StackTrace(e, true);
        // Each entry is the version, the local time and the exception text, each followed by CRLF.
        string entry = "Ver " + TFGame.Version?.ToString() + "\r\n" + DateTime.Now.ToString() + "\r\n" + e.ToString() + "\r\n";
        TextWriter textWriter = (TextWriter)new StreamWriter("error_log.txt", false);
        if (existing == "")
        {
            textWriter.WriteLine("TowerFall Error Log");
            textWriter.WriteLine("Please send to support@game-studio.example");
            textWriter.WriteLine("==========================================");
            textWriter.WriteLine(">>>>>");
            textWriter.WriteLine();
            textWriter.Write(entry);
        }
        else
        {
            int length = existing.IndexOf(">>>>>") + ">>>>>".Length;
            string head = existing.Substring(0, length);
            string tail = existing.Substring(length);
            textWriter.Write(head + "\r\n\r\n" + entry + tail);
        }
        textWriter.Close();
    }

    /// <summary>
    /// Hands the log path to the operating system to open with its default program, and does
    /// nothing when no log exists.
    /// </summary>
    public static void OpenLog()
    {
        if (!System.IO.File.Exists("error_log.txt"))
            return;
        System.Diagnostics.Process.Start("error_log.txt");
    }

    /// <summary>
    /// Rebuilds the four input slots. XInput is used alone when every joystick is also an XInput
    /// pad (equal counts) or when at least four XInput pads are present; otherwise DirectInput
    /// devices are used. Pads fill the slots from 0, the keyboard takes the next free slot if one
    /// remains, and the rest are null. For example, 2 XInput pads and 2 joysticks give pad, pad,
    /// keyboard, null, while four pads leave no slot for the keyboard.
    /// </summary>
    public static void AssignInputs()
    {
        TFGame.PlayerInputs = new PlayerInput[4];
        int count = 0;
        if (MInput.XGamepads.Count == MInput.Joysticks.Count || MInput.XGamepads.Count >= 4)
        {
            MInput.UpdateDirectInput = false;
            MInput.UpdateXInput = true;
            for (int index = 0; index < 4 && MInput.XGamepads.Count > index; ++index)
            {
                TFGame.PlayerInputs[count] = (PlayerInput)new XGamepadInput(index);
                ++count;
            }
        }
        else
        {
            MInput.UpdateDirectInput = true;
            MInput.UpdateXInput = false;
            for (int index = 0; index < 4 && MInput.Joysticks.Count > index; ++index)
            {
                TFGame.PlayerInputs[count] = (PlayerInput)new NewGamepadInput(index);
                ++count;
            }
        }
        if (count <= 3)
        {
            PlayerInputs[count] = new KeyboardInput();
            ++count;
        }
        for (int index = count; index < 4; ++index)
            TFGame.PlayerInputs[index] = (PlayerInput)null;
        MenuButtons.Update();
    }

    public static void Main(string[] args)
    {
        try
        {
            // If Steam initialization throws, Main returns before the game is created. A null
            // handle, by contrast, still lets the game run, just without stats requests.
            TFGame.Steam = ManagedSteam.Steam.Initialize();
        }
        catch
        {
            return;
        }
        if (TFGame.Steam != null)
        {
            TFGame.Steam.Stats.RequestCurrentStats();
            TFGame.Steam.Stats.RequestGlobalStats(7);
        }
        bool noIntro = false;
        // Arguments are matched case-insensitively: nointro skips the intro scene, and noquit sets
        // MainMenu.NoQuit.
        foreach (string arg in args)
        {
            if (arg.ToLower() == "nointro")
                noIntro = true;
            else if (arg.ToLower() == "noquit")
                MainMenu.NoQuit = true;
        }
        using (TFGame theGame = new TFGame(noIntro))
        {
            // Exceptions escaping the main loop are logged and the log is opened before the game
            // object is disposed.
            try
            {
                theGame.Run();
            }
            catch (Exception ex)
            {
                TFGame.Log(ex);
                TFGame.OpenLog();
            }
        }
    }

    public static void Load()
    {
        // Runs data loading on a thread-pool task so the first scene keeps drawing. The steps run
        // in a fixed order, and each is announced with Calc.Log.
        Task.Factory.StartNew((Action)(() =>
        {
            Loader.Message = "LOADING";
            Calc.Log("=== LOADING DATA ===");
            Calc.Log("...Input");
            NewGamepadInput.Init();
            TFGame.AssignInputs();
            // Each slot starts on the character with its own index, 0 to 3.
            for (int index = 0; index < 4; ++index)
                TFGame.Characters[index] = index;
            Calc.Log("...Music");
            Music.Initialize();
            Calc.Log("...Level Data");
            GameData.Load();
            MainMenu.VersusMatchSettings = MatchSettings.GetDefaultVersus();
            MainMenu.TrialsMatchSettings = MatchSettings.GetDefaultTrials();
            MainMenu.QuestMatchSettings = MatchSettings.GetDefaultQuest();
            Calc.Log("...Awards and Tips");
            VersusAwards.Initialize();
            GameTips.Initialize();
            Calc.Log("...Save Data");
            SaveData.Instance.Verify();
            Calc.Log("...Entity Caching");
            Arrow.Initialize();
            Cache.Init<CatchShine>();
            Cache.Init<LightFade>();
            Cache.Init<Explosion>();
            Cache.Init<PlayerBreath>();
            Cache.Init<ShockCircle>();
            Cache.Init<SmallShock>();
            Cache.Init<QuestScorePopup>();
            Cache.Init<EnemyAttack>();
            Calc.Log("...Particles and Lighting");
            Particles.Initialize();
            LightingLayer.Initialize();
            // Skipped when Sounds already reports being loaded.
            if (!Sounds.Loaded)
            {
                Calc.Log("...SFX");
                Sounds.Load();
            }
            Calc.Log("...Shaders (1/2)");
            // Shader setup comes back as an enumerator. Draining it here runs every step on the
            // loader thread in one go, without spreading the steps over frames.
            IEnumerator enumerator = ScreenEffects.Initialize();
            while (enumerator.MoveNext())
            {
            }
            Calc.Log("...Shaders (2/2)");
            TFGame.LightingEffect = Engine.Instance.Content.Load<Effect>("Misc\\LightingEffect");
            TFGame.LightingAlpha = TFGame.LightingEffect.Parameters["Alpha"];
            Calc.Log("=== LOADING COMPLETE ===");
            Loader.Message = "";
            // Set last, after every step above has completed.
            TFGame.GameLoaded = true;
        })).ContinueWith((Action<Task>)(t =>
        {
            // Runs only if the task faulted: the aggregated exception is logged, the log is opened
            // and the game is told to exit.
            TFGame.Log(t.Exception);
            TFGame.OpenLog();
            Engine.Instance.Exit();
        }), TaskContinuationOptions.OnlyOnFaulted);
    }

    /// <summary>
    /// Coroutine that yields once per frame until GameLoaded is set. Then, if a new save was
    /// created and SaveData.Load reported no error, it adds a Saver and waits for it to finish.
    /// After that it starts menu music, enables the console according to the save's option, plays
    /// the ascension transition if it is unlocked, and finally sets Loaded. The ascension step
    /// casts the current scene to MainMenu, so it expects to run in that scene.
    /// </summary>
    public static IEnumerator MainMenuLoadWait()
    {
        while (!TFGame.GameLoaded)
            yield return (object)0;
        if (SaveData.NewDataCreated && MainMenu.LoadError == null)
        {
            Saver scene = new Saver(true, (Action)null);
            Engine.Instance.Scene.Add((Entity)scene);
            scene.CanHandleError = true;
            while (!scene.Finished)
                yield return (object)0;
        }
        MainMenu.PlayMenuMusic();
        Engine.ConsoleEnabled = SaveData.Instance.Options.DevConsole;
        if (SaveData.Instance.Unlocks.Ascension)
            (Engine.Instance.Scene as MainMenu).Background.AscensionTransition();
        TFGame.Loaded = true;
    }

    public enum Genders
    {
        Male,
        Female,
        Other,
    }
}
