/*
 * Loads the player's save from the fixed save path, or builds a fresh one, then fills any section
 * the file lacked with defaults. Load also counts the launch and passes the stored version to the
 * variant check. Verify must run before achievements are checked, and Clear calls it after wiping
 * progress. Save stamps the running version before writing and hands back the writer's error text.
 */
using System;
using System.IO;
using Monocle;

namespace TowerFall
{
	[Serializable]
	public class SaveData
	{

		static readonly string FILE_NAME = Path.Combine(TFGame.OSSaveDir, "tf_saveData");
		/// <summary>
		/// Set only when no usable file was loaded and a fresh SaveData was built.
		/// </summary>
		public static bool NewDataCreated = false;

		public static SaveData Instance;
		/// <summary>
		/// Static gate for AchievementCheck; only Verify sets it.
		/// </summary>
		public static bool Verified;

		public string Version;
		/// <summary>
		/// Returns the error text from LoadFile, or null when no file exists.
		/// </summary>
		public static string Load()
		{
			string ret = null;
			Instance = null;
			string file = FILE_NAME;
			if (Calc.FileExists(file))
				Instance = Calc.LoadFile<SaveData>(file, out ret);
			if (Instance == null)
			{
				Instance = new SaveData();
				NewDataCreated = true;
			}
			// A file from an older layout can deserialize with sections left null, so each one is
			// replaced with a default.
			if (Instance.Options == null)
				Instance.Options = new Options();
			if (Instance.Stats == null)
				Instance.Stats = new GameStats();
			if (Instance.Quest == null)
				Instance.Quest = new QuestStats();
			if (Instance.DarkWorld == null)
				Instance.DarkWorld = new DarkWorldStats();
			if (Instance.Trials == null)
				Instance.Trials = new TrialsStats();
			if (Instance.Unlocks == null)
				Instance.Unlocks = new UnlockData();
			if (Instance.Keyboard == null)
				Instance.Keyboard = KeyboardConfig.GetDefaults();

			Instance.Options.AfterLoad();
			Instance.Stats.TimesLaunched++;

			MatchVariants.CheckForNewVariants(new Version(Instance.Version));

			return ret;
		}

		public Options Options;
		public GameStats Stats;
		public QuestStats Quest;
		public DarkWorldStats DarkWorld;
		public TrialsStats Trials;
		public UnlockData Unlocks;
		public KeyboardConfig[] Keyboard;

		public SaveData()
		{
			Options = new Options();
			Stats = new GameStats();
			Quest = new QuestStats();
			DarkWorld = new DarkWorldStats();
			Trials = new TrialsStats();
			Unlocks = new UnlockData();
			Keyboard = KeyboardConfig.GetDefaults();
			Version = TFGame.Version.ToString();
		}

		public void Verify()
		{
			Stats.Verify(new Version(Version));
			Quest.Verify();
			DarkWorld.Verify();
			Trials.Verify();
			Unlocks.Verify();
			// Brings the keyboard configs to exactly four entries.
			Keyboard = Calc.VerifyLength<KeyboardConfig>(Keyboard, 4);
			Verified = true;
		}

		/// <summary>
		/// Wipes progress only; Options and Keyboard survive the reset.
		/// </summary>
		public void Clear()
		{
			Stats = new GameStats();
			Quest = new QuestStats();
			DarkWorld = new DarkWorldStats();
			Trials = new TrialsStats();
			Unlocks = new UnlockData();
			// Counts as a first launch rather than zero.
			Stats.TimesLaunched = 1;
			Verify();
			for (int i = 0; i < 4; i++)
				TFGame.Characters[i] = i;
		}

		/// <summary>
		/// A non-null return is an error message, which Saver treats as a failed write.
		/// </summary>
		public string Save()
		{
			Version = TFGame.Version.ToString();
			string ret = Calc.SaveFile<SaveData>(this, FILE_NAME);
			AchievementCheck();
			return ret;
		}

		public void AchievementCheck()
		{
			if (Verified)
			{
				Stats.AchievementCheck();
				Quest.AchievementCheck();
				DarkWorld.AchievementCheck();
				Trials.AchievementCheck();
			}
		}
	}
}
