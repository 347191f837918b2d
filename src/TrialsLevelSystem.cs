/*
 * Level source for one trial, reloading the trial's file each round.
 */
using Monocle;
using System.Xml;
using System.IO;

namespace TowerFall
{
	public class TrialsLevelSystem : LevelSystem
	{
		public TrialsLevelData TrialsLevelData { get; private set; }

		public TrialsLevelSystem(TrialsLevelData trial)
		{
			TrialsLevelData = trial;
			
			ID = trial.ID;
			Theme = trial.Theme;
			ShowControls = (ID.X == 0 && ID.Y == 0);
			ShowTriggerControls = (ID.X == 14 && ID.Y != 0);
		}

		public override XmlElement GetNextRoundLevel(MatchSettings matchSettings, int roundIndex, out int randomSeed)
		{
			// The seed is ID.X * 10 + ID.Y, e.g. ID (2, 3) gives 23, the same for every round.
			randomSeed = TrialsLevelData.ID.X * 10 + TrialsLevelData.ID.Y;
			XmlDocument doc = Calc.LoadXML(TrialsLevelData.Path);
			return doc["level"];
		}
	}
}
