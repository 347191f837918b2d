/*
 * Registers developer console commands on the engine's Commands instance, each as a lambda that
 * runs when its name is typed. Some replace the current scene with the editor, the input test, the
 * main menu or a test session. Most act on the level in play and log a message instead when the
 * current scene is not a Level. Init must run before any of these names can be used.
 */
using Monocle;

namespace TowerFall
{
	public static class TFCommands
	{
		/// <summary>
		/// This is read on every call, so each command sees the scene that is current when it runs,
		/// not the one from when Init ran.
		/// </summary>
		private static Scene Scene
		{
			get { return Engine.Instance.Scene; }
		}
		
		public static void Init()
		{
			Commands commands = Engine.Instance.Commands;
			commands.RegisterCommand("editor", (args) =>
			{
				Engine.Instance.Scene = new Editor.EditorScene(null);
			});
			commands.RegisterCommand("input_test", (args) =>
			{
				Engine.Instance.Scene = new InputTestScene();
			});
			commands.RegisterCommand("variants_current", (args) =>
			{
				if (Scene is Level)
					(Scene as Level).Session.MatchSettings.Variants.LogVariants();
				else
					commands.Log("Command can only be used during gameplay!");
			});
			commands.RegisterCommand("test", (args) =>
			{
				// Marks each of the four slots as playing exactly when it has an input device.
				for (int i = 0; i < 4; i++)
					TFGame.Players[i] = (TFGame.PlayerInputs[i] != null);
				// Argument 0 picks the versus tower index (default 0) and argument 1 the starting
				// level (default -1); the match runs in LevelTest mode.
				MatchSettings matchSettings = new MatchSettings(GameData.VersusTowers[Commands.ParseInt(args, 0, 0)].GetLevelSystem(), Modes.LevelTest, MatchSettings.MatchLengths.Standard);
				(matchSettings.LevelSystem as VersusLevelSystem).StartOnLevel(Commands.ParseInt(args, 1, -1));
				Session session = new Session(matchSettings);
				session.StartGame();
			});
			commands.RegisterCommand("kill", (args) =>
			{
				if (Scene is Level)
				{
					foreach (Player player in (Scene as Level).Players)
						player.Die(DeathCause.Curse, -1, false, false);
				}
				else
					commands.Log("Command can only be used during gameplay!");
			});
			commands.RegisterCommand("menu", (args) =>
			{
				Engine.Instance.Scene = new MainMenu(MainMenu.MenuState.Main);
			});
			commands.RegisterCommand("awards", (args) =>
			{
				commands.Log(VersusAwards.Awards.Length + " Total Awards");
			});
			commands.RegisterCommand("variants", (args) =>
			{
				commands.Log(MatchVariants.Count + " Total Variants");
			});
			commands.RegisterCommand("dark", (args) =>
			{
				if (Scene is Level)
					(Scene as Level).OrbLogic.DoDarkOrb();
				else
					commands.Log("Command can only be used during gameplay!");
			});
			commands.RegisterCommand("lava", (args) =>
			{
				if (Scene is Level)
					(Scene as Level).OrbLogic.DoLavaOrb(-1);
				else
					commands.Log("Command can only be used during gameplay!");
			});
			commands.RegisterCommand("time", (args) =>
			{
				if (Scene is Level)
					(Scene as Level).OrbLogic.DoTimeOrb(false);
				else
					commands.Log("Command can only be used during gameplay!");
			});
			commands.RegisterCommand("space", (args) =>
			{
				if (Scene is Level)
					(Scene as Level).OrbLogic.DoSpaceOrb();
				else
					commands.Log("Command can only be used during gameplay!");
			});
			commands.RegisterCommand("wings", (args) =>
			{
				if (Scene is Level)
				{
					foreach (Player player in (Scene as Level).Players)
						player.HasWings = true;
				}
				else
					commands.Log("Command can only be used during gameplay!");
			});
			commands.RegisterCommand("shield", (args) =>
			{
				if (Scene is Level)
				{
					foreach (Player player in (Scene as Level).Players)
						player.HasShield = true;
				}
				else
					commands.Log("Command can only be used during gameplay!");
			});
			commands.RegisterCommand("invis", (args) =>
			{
				if (Scene is Level)
				{
					foreach (Player player in (Scene as Level).Players)
						player.Invisible = true;
				}
				else
					commands.Log("Command can only be used during gameplay!");
			});
			commands.RegisterCommand("arrows", (args) =>
			{
				if (Scene is Level)
				{
					int a = Commands.ParseInt(args, 0, 0);
					// Rejects values outside 0 to ARROW_TYPES - 1 before the cast below, so a
					// typed number does not become an undefined ArrowTypes value.
					if (a < 0 || a >= Arrow.ARROW_TYPES)
					{
						commands.Log("Invalid arrow type!");
						return;
					}

					ArrowTypes arrow = (ArrowTypes)a;
					// Each player gets two arrows of the chosen type, e.g. "arrows 2" adds two
					// arrows of ArrowTypes value 2 to every player.
					foreach (Player player in (Scene as Level).Players)
						player.Arrows.AddArrows(new ArrowTypes[]{ arrow, arrow });
				}
				else
					commands.Log("Command can only be used during gameplay!");
			});
		}
	}
}
