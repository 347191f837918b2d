/*
 * Holds the save record in a static instance. Load rejects a file whose checksum mismatches, fills
 * missing sections and counts a launch. Save stamps version and checksum before writing, then runs
 * achievement checks, which need Verify to have set the shared flag.
 */
using System;
using Monocle;

namespace TowerFall
{
	[Serializable]
	public class SaveData
	{
		private const string FILE_NAME = "tf_saveData";

		public static SaveData Instance;
		public static bool Verified;
		public static bool NewDataCreated = false;

		// Variables
		public string Version;
		public Options Options;
		public GameStats Stats;
		public QuestStats Quest;
		public TrialsStats Trials;
		public UnlockData Unlocks;
		public int Checksum;

		public static string Load()
		{
			string error = null;
			Instance = null;

			if (Calc.FileExists(FILE_NAME))
			{
				Instance = Calc.LoadFile<SaveData>(FILE_NAME, out error);
				if (Instance != null && Instance.Checksum != Instance.CalculateChecksum() && new Version(Instance.Version) >= new Version(1, 1, 15, 0))
				{
					error = "SAVE DATA IS CORRUPT";
					Instance = null;
				}
			}

			if (Instance == null)
			{
				Instance = new SaveData();
				NewDataCreated = true;
			}
			// Each section is checked on its own, so a loaded file lacking one still gets a usable
			// default.
			if (Instance.Options == null)
			{
				Instance.Options = new Options();
			}
			if (Instance.Stats == null)
			{
				Instance.Stats = new GameStats();
			}
			if (Instance.Quest == null)
			{
				Instance.Quest = new QuestStats();
			}
			if (Instance.Trials == null)
			{
				Instance.Trials = new TrialsStats();
			}
			if (Instance.Unlocks == null)
			{
				Instance.Unlocks = new UnlockData();
			}

			// Cleanup
			Instance.Options.AfterLoad();

			// Increment game launch count
			Instance.Stats.TimesLaunched++;

			return error;
		}

		public SaveData()
		{
			Options = new Options();
			Stats = new GameStats();
			Quest = new QuestStats();
			Trials = new TrialsStats();
			Unlocks = new UnlockData();
		}

		public void Verify()
		{
			Stats.Verify();
			Quest.Verify();
			Trials.Verify();
			Unlocks.Verify();
			Verified = true;
		}

		public void Clear()
		{
			Stats = new GameStats();
			Quest = new QuestStats();
			Trials = new TrialsStats();
			Unlocks = new UnlockData();
			if (TFGame.Steam != null)
				TFGame.Steam.Stats.ResetAllStats(false);
			// Set to 1 rather than 0 because Load already counted the current launch.
			Stats.TimesLaunched = 1;
			Verify();
		}

		public string Save()
		{
			if (TFGame.Steam != null)
				TFGame.Steam.Stats.StoreStats();

			// Set before CalculateChecksum, which reads Version, so the written checksum matches
			// the written version.
			Version = TFGame.Version.ToString();
			Checksum = CalculateChecksum();
			var error = Calc.SaveFile<SaveData>(this, FILE_NAME);
			AchievementCheck();
			return error;
		}

		public void AchievementCheck()
		{
			if (Verified)
			{
				Stats.AchievementCheck();
				Quest.AchievementCheck();
				Trials.AchievementCheck();
			}
		}

		/// <summary>
		/// Weights each Version character by 7 times 1 to 5 by position: for "1.1", 49*7 + 46*14 +
		/// 49*21 = 2016. Stats enters only as the salt TimePlayed, and Options are not covered.
		/// </summary>
		public int CalculateChecksum()
		{
			var csum = 0;
			for (var i = 0; i < Version.Length; i++)
				csum += Version[i] * ((i % 5) + 1) * 7;
			csum += Quest.CalculateChecksum(Stats.TimePlayed);
			csum += Trials.CalculateChecksum(Stats.TimePlayed);
			csum += Unlocks.CalculateChecksum(Stats.TimePlayed);
			return csum;
		}
	}
}
