/*
 * Sets up a single-player trial when the level loads. It adds the start sequence and a
 * TrialsControl, which it keeps in Control, then spawns the first active player at the first spawn
 * point with the inventory set for this level. It also places each treasure chest the level lists
 * and records one more attempt for the level.
 */
using Monocle;
using System.Xml;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class TrialsRoundLogic : RoundLogic
	{
		public TrialsControl Control { get; private set; }

		public TrialsRoundLogic(Session session) : base(session, false)
		{
		}

		public override void OnLevelLoadFinish()
		{
			base.OnLevelLoadFinish();

			var level = MainMenu.TrialsMatchSettings.LevelSystem.ID;

			Session.CurrentLevel.Add(new TrialsStart(Session));
			Session.CurrentLevel.Add(Control = new TrialsControl());

			Players = 1;
			int playerIndex = 0;
			// The loop leaves playerIndex at the lowest active slot.
			for (; playerIndex < 4; playerIndex++)
				if (TFGame.Players[playerIndex])
					break;

			var spawns = Session.CurrentLevel.GetXMLPositions("PlayerSpawn");
			Session.CurrentLevel.Add(new Player(
				playerIndex,
				spawns[0] + Vector2.UnitY * 2f,
				Allegiance.Neutral,
				Allegiance.Neutral,
				new PlayerInventory(GameData.TrialsLevels[level.X, level.Y]),
				Player.HatStates.Normal,
				true,
				true,
				true
			));

			foreach (XmlElement chest in Session.CurrentLevel.GetXMLEntities("TreasureChest"))
				Session.CurrentLevel.Add(new TreasureChest(
					chest.Position(),
					chest.AttrEnum<TreasureChest.Types>("Type"),
					chest.AttrEnum<TreasureChest.AppearModes>("Mode"),
					chest.AttrEnum<Pickups>("Treasure"),
					0
				));

			SaveData.Instance.Trials.Levels[level.X][level.Y].Attempts++;
		}
	}
}
