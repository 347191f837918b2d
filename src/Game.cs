/*
 * Hosts the engine at 320×240 with a scale of 3 and holds the state shared across scenes: which
 * players have joined, their profiles, their inputs, the atlas and the font. Initialize assigns
 * inputs, creates the save folders and sets up particles and game data before opening the main
 * menu. AssignInputs runs again each time a gamepad change is detected. Main logs any exception
 * that escapes Run to log.txt.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class Game : Engine
	{
		public static readonly Version Version = new Version(0, 7, 0);
		public static readonly TimeSpan FrameTime = TimeSpan.FromSeconds(1.0 / 60.0);

		/// <summary>
		/// Each index is a player slot, and true means that slot has joined. PlayerAmount and
		/// InputPlaying read these flags.
		/// </summary>
		public static bool[] Players = new bool[4];
		public static PlayerProfile[] Profiles = new PlayerProfile[4];
		public static Atlas Atlas { get; private set; }
		public static SpriteFont Font { get; private set; }

		public const int DEPTH_FLOAT_TEXT = -1000;
		public const int DEPTH_LAVA = -500;
		public const int DEPTH_PARTICES_FG = -490;
		public const int DEPTH_PICKUP = -160;
		public const int DEPTH_SOLIDS = -150;
		public const int DEPTH_BRAMBLES = -120;
		public const int DEPTH_PLAYER = -100;
		public const int DEPTH_ENEMIES = -90;
		public const int DEPTH_ARROW = -70;
		public const int DEPTH_CORPSE = -50;
		public const int DEPTH_EXPLOSIONS = -40;
		public const int DEPTH_PARTICLES = -30;
		public const int DEPTH_ITEMS = 110;
		public const int DEPTH_CHEST = 120;
		public const int DEPTH_LADDER = 200;

		public static PlayerInput[] PlayerInputs;

		public Game()
			: base(320, 240, 3f, "TowerFall")
		{

		}

		protected override void LoadContent()
		{
			base.LoadContent();
			Atlas = new Atlas("Content\\Atlas\\atlas.xml", true);
			Font = Content.Load<SpriteFont>("Misc\\Archer");
			ScreenEffects.Init();
			Sounds.Load();
		}

		protected override void Initialize()
		{
			base.Initialize();
			Screen.Scale = 3f;
			Screen.EnableFullscreen(Screen.FullscreenMode.LargestScale);
			// Subscribes before the first assignment so later gamepad changes rebuild the input
			// array.
			Input.OnGamepadChangeDetected += AssignInputs;
			AssignInputs();
			InitializeDirectories();
			Particles.Init();
			GameData.Initialize();
			Engine.Instance.Scene = new MainMenu(MainMenu.MenuState.PressStart);
		}

		protected override void Update(GameTime gameTime)
		{
			base.Update(gameTime);
			ScreenEffects.Update();
		}

		protected override void OnExiting(object sender, EventArgs args)
		{
			base.OnExiting(sender, args);
			Audio.Stop();
		}

		protected override void OnSceneTransition()
		{
			// Clears audio, effects, pitch and frame rate so that anything a scene changed does
			// not carry over into the next one.
			Audio.Stop();
			ScreenEffects.Reset();
			Audio.MasterPitch = 0f;
			Engine.Instance.FramesPerSecond = 60f;
		}

		private void InitializeDirectories()
		{
			if (!Directory.Exists("Replays"))
			{
				Directory.CreateDirectory("Replays");
			}
			if (!Directory.Exists("Replays\\Autosave"))
			{
				Directory.CreateDirectory("Replays\\Autosave");
			}
			if (!Directory.Exists("Profiles"))
			{
				Directory.CreateDirectory("Profiles");
			}
		}

		public static int PlayerAmount
		{
			get
			{
				int num = 0;
				foreach (var num2 in Game.Players)
				{
					if (num2)
					{
						num++;
					}
				}
				return num;
			}
		}

		public static void Log(Exception e)
		{
			// Checked before the writer opens the file, because opening it in append mode creates
			// the file.
			bool flag = !File.Exists("log.txt");
			TextWriter textWriter = new StreamWriter("log.txt", true);
			if (flag)
			{
				textWriter.WriteLine("ERROR LOG");
				textWriter.WriteLine();
			}
			textWriter.WriteLine(Version.ToString());
			textWriter.WriteLine(DateTime.Now.ToString());
			textWriter.WriteLine(e.ToString());
			textWriter.WriteLine();
			textWriter.Close();
		}

		public static void OpenLog()
		{
			if (File.Exists("log.txt"))
			{
				Process.Start("log.txt");
			}
		}

		public static void AssignInputs()
		{
			bool keyboard = false;
			// Builds a new array each time, so previously assigned input objects are dropped.
			PlayerInputs = new PlayerInput[4];
			for (int i = 0; i < 4; i++)
			{
				// Gamepads keep their own slot, and the first slot without one gets the keyboard.
				// For example, pads in slots 0 and 2 give gamepad, keyboard, gamepad, null.
				if (Input.CheckConnected(i))
				{
					PlayerInputs[i] = new GamepadInput(i);
				}
				else if (!keyboard)
				{
					keyboard = true;
					PlayerInputs[i] = new KeyboardInput();
				}
				else
				{
					PlayerInputs[i] = null;
				}
			}
		}

		public static bool InputPlaying<T>() where T : PlayerInput
		{
			for (int i = 0; i < 4; i++)
			{
				// Only joined slots count, so an idle keyboard slot does not make this true.
				if (Game.Players[i] && Game.PlayerInputs[i] is T)
					return true;
			}
			return false;
		}

		//Validate Inputs, assigning new ones if necessary. Returns true if any invalid ones found.
		public static bool ValidateInputs()
		{
			// Stops at the first invalid input, because a single invalid input is enough to
			// reassign all slots.
			bool valid = true;

			for (int i = 0; i < 4; i++)
			{
				if (Game.PlayerInputs[i] != null && !Game.PlayerInputs[i].IsValid)
				{
					valid = false;
					break;
				}
			}

			if (!valid)
			{
				AssignInputs();
				return true;
			}
			return false;
		}

		public static bool CheckInputs()
		{
			// Runs the same check as ValidateInputs but leaves the assignments unchanged.
			for (int i = 0; i < 4; i++)
			{
				if (Game.PlayerInputs[i] != null && !Game.PlayerInputs[i].IsValid)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns the slot indices whose input is no longer valid. Null slots are skipped.
		/// </summary>
		public static List<int> GetInvalidInputs()
		{
			List<int> invalid = new List<int>();
			for (int i = 0; i < 4; i++)
			{
				if (Game.PlayerInputs[i] != null && !Game.PlayerInputs[i].IsValid)
				{
					invalid.Add(i);
				}
			}
			return invalid;
		}

		public static void Main(string[] args)
		{
			using(var engine = new Game())
			{
				try
				{
					engine.Run();
				}
				catch(Exception e)
				{
					// The error is logged and the engine is then disposed by the using block, so a
					// crash ends in a log entry rather than an unhandled exception.
					Log(e);
				}
			}
		}
	}
}
