using Monocle;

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
		}

		public override string GetNextRoundLevel(MatchSettings matchSettings, int roundIndex)
		{
			return TrialsLevelData.Path;
		}
	}
}
