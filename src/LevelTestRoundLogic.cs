/*
 * Runs a level-test round: spawns the connected players at shuffled spawn points, then polls F1,
 * F2 and Space to skip, reseed or open the editor.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using TowerFall.Editor;
using System.Collections.Generic;

namespace TowerFall
{
	public class LevelTestRoundLogic : RoundLogic
	{
		public LevelTestRoundLogic(Session session)
			: base(session, false)
		{
		}

		public override void OnLevelLoadFinish()
		{
			// Falls back to both team spawn lists when the level has no PlayerSpawn points.
			List<Vector2> list = Session.CurrentLevel.GetXMLPositions("PlayerSpawn");
			if (list.Count == 0)
			{
				list.AddRange(Session.CurrentLevel.GetXMLPositions("TeamSpawnA"));
				list.AddRange(Session.CurrentLevel.GetXMLPositions("TeamSpawnB"));
			}
			Calc.Shuffle(list, new Random());

			for (int i = 0; i < 4; i++)
			{
				// Spawn i goes to player slot i, so a player whose index is not below the spawn
				// count gets no body.
				if (TFGame.PlayerInputs[i] != null &&
					list.Count > i)
				{
					Player player = new Player(
						i,
						list[i] + Vector2.UnitY * 2,
						Session.TestTeam,
						Session.TestTeam,
						PlayerInventory.Default,
						Session.TestHatState,
						false,
						false,
						false);
					Session.CurrentLevel.Add(player);
					Alarm.Set(player, 30, player.RemoveIndicator);
				}
			}
			Session.StartRound();
		}

		public override void OnUpdate()
		{
			// The else-if chain handles only one key per frame, and F1 is checked first.
			if (MInput.Keyboard.Pressed(Keys.F1))
			{
				Session.GotoNextRound();
			}
			else if (MInput.Keyboard.Pressed(Keys.F2))
			{
				// A fresh seed together with StartOnSameLevel restarts the match on this same
				// level.
				Session.MatchSettings.RandomLevelSeed = new Random().Next(1000000000);
				(Session.MatchSettings.LevelSystem as VersusLevelSystem).StartOnSameLevel();
				Session.StartGame();
			}
			else if (MInput.Keyboard.Pressed(Keys.Space))
			{
				Engine.Instance.Scene = new EditorScene(null);
			}
		}
	}
}
