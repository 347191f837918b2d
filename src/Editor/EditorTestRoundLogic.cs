/*
 * Runs a playtest round for a level open in the editor. When the level finishes loading, it places
 * players on shuffled spawn points and starts the round. Each update then polls the keyboard:
 * Space or Escape goes back to the editor scene, the bracket keys move between levels through the
 * editor test level system, and keys 1 to 4 spawn chests or dark portals on demand. The chest keys
 * draw from position lists built once per load and used up as they go, so each marked chest spot
 * can be used at most once until the next level load.
 */
using System;
using System.Collections.Generic;
using TowerFall;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TowerFall.Editor
{
	public class EditorTestRoundLogic : RoundLogic
	{
		/// <summary>
		/// Shuffled TreasureChest positions from the level; keys 1 and 2 take from the front of the
		/// list and remove each spot they use.
		/// </summary>
		private List<Vector2> treasureSpawns;
		private List<Vector2> bigTreasureSpawns;
		/// <summary>
		/// Starts true when the level has no Spawner entity, so key 4 spawns portals only on levels
		/// that have one, and only once per load.
		/// </summary>
		private bool hasSpawnedPortal;

		public EditorTestRoundLogic(Session session)
			: base(session, false)
		{
		}

		public override void OnLevelLoadFinish()
		{
			var playerSpawns = Session.CurrentLevel.GetXMLPositions("PlayerSpawn");
			// Maybe switch to TeamSpawn
			if (playerSpawns.Count == 0)
				playerSpawns.AddRange(Session.CurrentLevel.GetXMLPositions("TeamSpawn"));
			// Shuffled with a fresh System.Random rather than the Calc random stack, so which
			// player gets which spawn point can change on each load.
			Calc.Shuffle(playerSpawns, new System.Random());
			for (int i = 0; i < 4; i++)
			{
				// A slot plays only if it has an input device and there is a spawn for its index;
				// with three spawns and four devices, slot 3 is marked absent.
				if (TFGame.PlayerInputs[i] != null && playerSpawns.Count > i)
				{
					TFGame.Players[i] = true;
					Player player = new Player(
						i,
						playerSpawns[i] + Vector2.UnitY * 2,
						Session.TestTeam,
						Session.TestTeam,
						Session.GetPlayerInventory(i),
						Session.TestHatState,
						false, false, false
					);
					Session.CurrentLevel.Add(player);
					// The player's indicator is removed once, 30 frames after it appears.
					Alarm.Set(player, 30, player.RemoveIndicator, Alarm.AlarmMode.Oneshot);
				}
				else
				{
					TFGame.Players[i] = false;
				}
			}

			// We don't want this to affect the actual round.
			Calc.PushRandom();

			// Treasure
			treasureSpawns = Session.CurrentLevel.GetXMLPositions("TreasureChest");
			Calc.Shuffle(treasureSpawns);
			bigTreasureSpawns = Session.CurrentLevel.GetXMLPositions("BigTreasureChest");
			Calc.Shuffle(bigTreasureSpawns);

			Calc.PopRandom();

			this.hasSpawnedPortal = !Session.CurrentLevel.HasXMLEntity("Spawner");

			// Start the round.
			Session.StartRound();
		}

		public void ReturnToEditing()
		{
			// Stops each player's slide sound before the scene is switched away from this level.
			foreach (Player p in Session.CurrentLevel.Players)
				p.StopSlideSound();
			var lvlSystem = Session.MatchSettings.LevelSystem as EditorTestLevelSystem;
			// The editor scene is set before the test level system is disposed, and the index of
			// the level being tested is then passed back to that scene.
			Engine.Instance.Scene = lvlSystem.TestFrom;
			lvlSystem.Dispose();
			lvlSystem.TestFrom.ReturnFromTesting(lvlSystem.CurrentLevelIndex);
		}

		public override void OnUpdate()
		{
			// Back to editing
			if (MInput.Keyboard.Pressed(Keys.Space) || MInput.Keyboard.Pressed(Keys.Escape))
				ReturnToEditing();

			// Cycle levels
			if (MInput.Keyboard.Pressed(Keys.OemOpenBrackets))
			{
				var lvlSystem = Session.MatchSettings.LevelSystem as EditorTestLevelSystem;
				// '[' calls PrepForPrevious on the level system before the same GotoNextRound that
				// ']' uses, so the only difference between the two keys is that call.
				lvlSystem.PrepForPrevious();
				Session.GotoNextRound();
			}
			if (MInput.Keyboard.Pressed(Keys.OemCloseBrackets))
			{
				Session.GotoNextRound();
			}

			// Debug Spawns
			if (MInput.Keyboard.Pressed(Keys.D1))
			{
				if (treasureSpawns.Count > 0)
				{
					Vector2 pos = treasureSpawns[0];
					treasureSpawns.RemoveAt(0);
					// Each normal chest holds one pickup drawn from the session's treasure
					// spawner.
					Pickups pickup = this.Session.TreasureSpawner.GetTreasureSpawn();
					TreasureChest chest = new TreasureChest(
						pos,
						TreasureChest.Types.Normal,
						TreasureChest.AppearModes.Time,
						pickup,
						0
					);
					this.Session.CurrentLevel.Add(chest);
				}
				else
					Sounds.ui_invalid.Play(160, 1);
			}
			if (MInput.Keyboard.Pressed(Keys.D2))
			{
				if (treasureSpawns.Count > 0)
				{
					Vector2 pos = treasureSpawns[0];
					treasureSpawns.RemoveAt(0);
					Pickups pickup = Session.TreasureSpawner.GetTreasureSpawn();
					TreasureChest chest = new TreasureChest(
						pos,
						TreasureChest.Types.Normal,
						TreasureChest.AppearModes.Time,
						pickup,
						0
					);
					this.Session.CurrentLevel.Add(chest);

					// A chest at x 160 is treated as its own mirror. Otherwise the mirrored x is
					// 320 - pos.X, so a chest at x 40 pairs with one at x 280 on the same row.
					// That twin gets the same pickup, and its spot is removed from the list.
					if (pos.X != 160)
					{
						Vector2 backwardsPos = new Vector2(320 - 160 - (pos.X - 160), pos.Y);
						for (int i = 0; i < treasureSpawns.Count; i++)
						{
							if (treasureSpawns[i] == backwardsPos)
							{
								treasureSpawns.RemoveAt(i);
								chest = new TreasureChest(
									backwardsPos,
									TreasureChest.Types.Normal,
									TreasureChest.AppearModes.Time,
									pickup,
									0
								);
								this.Session.CurrentLevel.Add(chest);
							}
						}
					}
				}
				else
					Sounds.ui_invalid.Play(160, 1);
			}
			if (MInput.Keyboard.Pressed(Keys.D3))
			{
				if (bigTreasureSpawns.Count > 0)
				{
					Vector2 pos = bigTreasureSpawns[0];
					bigTreasureSpawns.RemoveAt(0);
					// A large chest holds three pickups, each drawn separately from the treasure
					// spawner.
					Pickups[] pickups = new Pickups[]
					{
						Session.TreasureSpawner.GetTreasureSpawn(),
						Session.TreasureSpawner.GetTreasureSpawn(),
						Session.TreasureSpawner.GetTreasureSpawn()
					};
					TreasureChest chest = new TreasureChest(
						pos,
						TreasureChest.Types.Large,
						TreasureChest.AppearModes.Time,
						pickups,
						0
					);
					this.Session.CurrentLevel.Add(chest);
				}
				else
					Sounds.ui_invalid.Play(160, 1);
			}
			if (MInput.Keyboard.Pressed(Keys.D4))
			{
				if (!hasSpawnedPortal)
				{
					// Set before the portal sequence is added, so later presses only play the
					// invalid sound.
					hasSpawnedPortal = true;
					this.Session.CurrentLevel.Add(new DarkPortalsVariantSequence());
				}
				else
					Sounds.ui_invalid.Play(160, 1);
			}
		}
	}
}
