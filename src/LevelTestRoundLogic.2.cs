/*
 * Spawns one player for each connected input onto shuffled spawn points, using the session's test
 * team and hat with a default inventory, and skips to the next round when F1 is pressed; no Miasma
 * is ever set up.
 */
using Monocle;
using Microsoft.Xna.Framework;
using SharpDX.DirectInput;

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
			var spawnList = Session.CurrentLevel.GetXMLPositions("PlayerSpawn");
			spawnList.Shuffle(new System.Random());
			for (int i = 0; i < 4; i++)
			{
				if (TFGame.PlayerInputs[i] != null && spawnList.Count > i)
				{
					Player player = new Player(i, spawnList[i] + Vector2.UnitY * 2, Session.TestTeam, Session.TestTeam, PlayerInventory.Default, Session.TestHatState, false);
					Session.CurrentLevel.Add(player);
					Alarm.Set(player, 30, player.RemoveIndicator, Alarm.AlarmMode.Oneshot);
				}
			}
		}

		/// <summary>
		/// Does not call the base update, so neither lifetime play time nor round time is counted
		/// here.
		/// </summary>
		public override void OnUpdate()
		{
			if (MInput.Keyboard.Pressed(Key.F1))
				Session.GotoNextRound();
		}
	}
}
