/*
 * The game loop. Each Update reads input, runs the developer console and, unless it is open,
 * the current Scene; a scene set during the frame takes over at its end (the old one Ends, the
 * new one Begins). Each Draw renders the scene into the Screen's target and shows that in the
 * window. TimeRate slows or speeds the game; TimeMult is the frame's length in 60ths of a
 * second times TimeRate, which movement and timers multiply by.
 */
using System;
using Microsoft.Xna.Framework;

namespace Monocle
{
	public class Engine : Game
	{
		public static Engine Instance { get; private set; }
		public static bool ConsoleEnabled;
		public static float TimeRate = 1f;
		public static float TimeMult { get; private set; }
		public static float DeltaTime { get; private set; }
		public static long DeltaTicks { get; private set; }

		public GraphicsDeviceManager Graphics { get; private set; }
		public Screen Screen { get; private set; }
		public Commands Commands { get; private set; }
		public Scene PreviousScene { get; private set; }
		public int FramesPerSecond { get; private set; }

		private Scene scene;
		private Scene nextScene;
		private int framesThisSecond;
		private TimeSpan secondCounter;

		public Engine(int width, int height, float scale, string title)
		{
			Instance = this;
			Graphics = new GraphicsDeviceManager(this);
			Graphics.PreferredBackBufferWidth = (int)(width * scale);
			Graphics.PreferredBackBufferHeight = (int)(height * scale);
			Graphics.DeviceCreated += OnGraphicsCreated;
			Graphics.DeviceReset += OnGraphicsReset;
			// The window can end up another size than asked (a fullscreen request the desktop
			// refuses); the picture is fitted to the back buffer it really got.
			Window.ClientSizeChanged += (sender, e) => Screen.HandleFullscreenViewport();
			Screen = new Screen(this, width, height, scale);
			Commands = new Commands();
			Content.RootDirectory = "Content";
			Window.Title = title;
			IsMouseVisible = false;
			IsFixedTimeStep = true;
			TargetElapsedTime = TimeSpan.FromSeconds(1.0 / 60.0);
		}

		/// <summary>
		/// The current scene. Setting it queues the next one, which takes over at the end of the
		/// current Update.
		/// </summary>
		public Scene Scene
		{
			get { return scene; }
			set { nextScene = value; }
		}

		public Scene NextScene
		{
			get { return nextScene; }
		}

		public void SetScreen(Screen screen)
		{
			Screen = screen;
			screen.Apply();
		}

		/// <summary>
		/// A new graphics device exists (the first, or one replacing a lost device): the drawing
		/// batch is remade, and the scene rebuilds what lived on the old device.
		/// </summary>
		protected virtual void OnGraphicsCreated(object sender, EventArgs e)
		{
			Monocle.Draw.Initialize(Graphics.GraphicsDevice);
			if (scene != null)
				scene.HandleGraphicsDispose();
		}

		protected virtual void OnGraphicsReset(object sender, EventArgs e)
		{
			if (scene != null)
				scene.HandleGraphicsReset();
		}

		/// <summary>
		/// Runs between the old scene's End and the new scene's Begin, with Scene already the new
		/// one. Collects garbage, since a scene change leaves the old scene's objects behind.
		/// </summary>
		protected virtual void OnSceneTransition()
		{
			GC.Collect();
		}

		protected virtual void OnExiting(object sender, EventArgs args)
		{
		}

		protected override void OnExiting(object sender, ExitingEventArgs args)
		{
			OnExiting(sender, (EventArgs)args);
			base.OnExiting(sender, args);
		}

		protected override void Update(GameTime gameTime)
		{
			TimeMult = (float)((double)gameTime.ElapsedGameTime.Ticks / TargetElapsedTime.Ticks) * TimeRate;
			DeltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds * TimeRate;
			DeltaTicks = (long)(gameTime.ElapsedGameTime.Ticks * TimeRate);

			MInput.Update();
			Commands.Update();
			if (!Commands.Open && scene != null)
				scene.Update();

			if (nextScene != scene)
			{
				if (scene != null)
					scene.End();
				PreviousScene = scene;
				scene = nextScene;
				OnSceneTransition();
				if (scene != null)
					scene.Begin();
			}

			base.Update(gameTime);
		}

		protected override void Draw(GameTime gameTime)
		{
			framesThisSecond++;
			secondCounter += gameTime.ElapsedGameTime;
			if (secondCounter >= TimeSpan.FromSeconds(1))
			{
				FramesPerSecond = framesThisSecond;
				framesThisSecond = 0;
				secondCounter -= TimeSpan.FromSeconds(1);
			}

			if (scene != null)
				scene.PreRender();
			GraphicsDevice.SetRenderTarget(Screen.RenderTarget);
			GraphicsDevice.Clear(Screen.ClearColor);
			if (scene != null)
				scene.Render();
			Screen.Render();
			Commands.Render();

			base.Draw(gameTime);
		}
	}
}
