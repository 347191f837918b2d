using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Monocle;
using TowerFall;
using Xunit;

namespace Archery.Tests
{
	/// <summary>
	/// Starts the program as Main does (without the intro), in a window of the test's display, with
	/// its save folder in a fresh temporary folder, and steps it frame by frame until loading ends.
	/// </summary>
	public class GameFixture : IDisposable
	{
		public static readonly string SaveHome = Path.Combine(Path.GetTempPath(), "archery-tests-" + Guid.NewGuid().ToString("N"));

		public TFGame Game { get; private set; }

		public GameFixture()
		{
			Directory.CreateDirectory(SaveHome);
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", SaveHome);
			Directory.SetCurrentDirectory(AppContext.BaseDirectory);
			Game = new TFGame(true);
			for (int i = 0; i < 600 && !TFGame.Loaded; i++)
				Game.RunOneFrame();
		}

		public void Frames(int count)
		{
			for (int i = 0; i < count; i++)
				Game.RunOneFrame();
		}

		// Steps frames until done; each frame runs the step first (e.g. killing what spawned).
		public void StepUntil(Func<bool> done, Action step = null, int limit = 5000)
		{
			for (int i = 0; i < limit && !done(); i++)
			{
				step?.Invoke();
				Frames(1);
			}
			Assert.True(done());
		}

		// Kills each hurtable enemy of the level on screen the way an arrow of player 1 does.
		public void KillEnemies()
		{
			foreach (Enemy enemy in (Game.Scene as Level)[GameTags.Enemy].Cast<Enemy>().ToList())
				if (enemy.Alive && enemy.CanHurt)
					enemy.Hurt(Vector2.UnitX, 10, 0);
		}

		public void Dispose()
		{
			Game.Dispose();
		}
	}

	[CollectionDefinition("Game")]
	public class GameCollection : ICollectionFixture<GameFixture>
	{
	}
}
