/*
 * Sets up a single-player trial. It adds the trial start and control entities, then spawns the
 * lowest active slot at the level's first PlayerSpawn with the inventory stored for this trial
 * level. It also places the level's treasure chests from their XML attributes and counts an
 * attempt in the saved statistics.
 */
using System.Xml;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class TrialsRoundLogic : RoundLogic
	{
		public TrialsRoundLogic(Session session)
			: base(session, false)
		{
		}

		public override void OnLevelLoadFinish()
		{
			base.OnLevelLoadFinish();

			Point id = MainMenu.TrialsMatchSettings.LevelSystem.ID;
			
			Session.CurrentLevel.Add(new TrialsStart(Session));
			Session.CurrentLevel.Add(new TrialsControl());

			Players = 1;
			int index = 0;
			for (; index < 4; index++)
			{
				if (TFGame.Players[index])
					break;
			}

			var spawns = Session.CurrentLevel.GetXMLPositions("PlayerSpawn");
            // The inventory comes from GameData.TrialsLevels at the level's ID coordinates, and
            // both allegiances are Neutral.
            var player = new Player(index, spawns[0] + (Vector2.UnitY * 2), Allegiance.Neutral, Allegiance.Neutral, new PlayerInventory(GameData.TrialsLevels[id.X, id.Y]), Player.HatState.Normal, true);
			Session.CurrentLevel.Add(player);

			foreach (XmlElement chest in Session.CurrentLevel.GetXMLEntities("TreasureChest"))
			{
				// Each chest's type, appear mode and contents are read from its XML attributes.
				Session.CurrentLevel.Add(new TreasureChest(Calc.Position(chest), Calc.AttrEnum<TreasureChest.Types>(chest, "Type"), Calc.AttrEnum<TreasureChest.AppearModes>(chest, "Mode"), Calc.AttrEnum<Pickups>(chest, "Treasure"), 0));
			}

			// Stats Tracking
			SaveData.Instance.Trials.Levels[id.X][id.Y].Attempts += 1;
		}
	}
}
