using System;
using System.Linq;
using Monocle;
using TowerFall;
using Xunit;

namespace Archery.Tests
{
	[Collection("Game")]
	public class QuestTests
	{
		private readonly GameFixture fixture;

		public QuestTests(GameFixture fixture)
		{
			this.fixture = fixture;
		}

		private Level Level => fixture.Game.Scene as Level;

		private bool Has<T>() where T : Entity => Level.Layers.Values.Any(l => l.GetFirst<T>() != null);

		// Starts tower 0 in solo quest as the program does, skipping the title (as a restart does).
		private QuestRoundLogic StartQuest(Action<QuestRoundLogic> play)
		{
			Scene menu = fixture.Game.Scene;
			TFGame.Players[0] = true;
			QuestTowerStats saved = SaveData.Instance.Quest.Towers[0];
			SaveData.Instance.Quest.Towers[0] = new QuestTowerStats { Revealed = true };
			RoundLogic.Restarted = true;
			try
			{
				Assert.IsType<KeyboardInput>(TFGame.PlayerInputs[0]);
				new Session(MatchSettings.GetDefaultQuest()).StartGame();
				fixture.StepUntil(() => Level != null && Level.Session.RoundLogic.RoundStarted, null, 3000);
				QuestRoundLogic quest = Assert.IsType<QuestRoundLogic>(Level.Session.RoundLogic);
				Assert.Equal(1ul, SaveData.Instance.Quest.Towers[0].TotalAttempts);
				play(quest);
				return quest;
			}
			finally
			{
				fixture.Game.Scene = menu;
				fixture.Frames(1);
				TFGame.Players[0] = false;
				RoundLogic.Restarted = false;
				SaveData.Instance.Quest.Towers[0] = saved;
			}
		}

		[Fact]
		public void WavesAdvanceWhenTheirEnemiesDieAndTheLastCompletesTheQuest()
		{
			int waves = Calc.LoadXML(GameData.QuestLevels[0].DataPath)["quest"]["normal"].GetElementsByTagName("wave").Count;
			StartQuest(quest =>
			{
				Assert.False(quest.HardcoreMode);
				Assert.Equal(waves, quest.TotalWaves);
				for (int wave = 0; wave < waves; wave++)
				{
					Assert.Equal(wave, quest.CurrentWave);
					// The wave stays while its enemies live.
					fixture.StepUntil(() => !quest.BetweenWaves && Level[GameTags.Enemy].Count > 0, null, 3000);
					fixture.Frames(100);
					Assert.Equal(wave, quest.CurrentWave);
					Assert.False(Has<QuestComplete>());
					int kills = quest.EnemyKills[0];
					if (wave < waves - 1)
						fixture.StepUntil(() => quest.CurrentWave == wave + 1, fixture.KillEnemies, 3000);
					else
						fixture.StepUntil(() => Has<QuestComplete>(), fixture.KillEnemies, 3000);
					Assert.True(quest.EnemyKills[0] > kills);
				}
				Assert.True(Level.Ending);

				// QuestComplete records the tower and saves it to the file.
				fixture.StepUntil(() => Has<PauseMenu>(), null, 2000);
				Assert.True(SaveData.Instance.Quest.Towers[0].CompletedNormal);
				SaveData file = Calc.LoadFile<SaveData>(System.IO.Path.Combine(TFGame.OSSaveDir, "tf_saveData"), out string error);
				Assert.Null(error);
				Assert.True(file.Quest.Towers[0].CompletedNormal);
			});
		}

		[Fact]
		public void EachDeathCostsALifeAndTheLastDeathEndsTheQuest()
		{
			StartQuest(quest =>
			{
				int lives = quest.ExtraLives[0];
				Assert.Equal(QuestRoundLogic.SOLO_LIVES, lives);
				// Killed whenever alive (enemies may do it too): each death spends a life and the
				// revive brings the archer back, until a death with none left ends the game.
				fixture.StepUntil(() => Level.Ending, () =>
				{
					Assert.Equal(lives - quest.Deaths[0], quest.ExtraLives[0]);
					Player player = Level.GetPlayer(0);
					if (player != null && !player.Dead)
						player.Die(DeathCause.Arrow, -1);
				}, 3000);
				int wave = quest.CurrentWave;
				Assert.Equal(lives + 1, quest.Deaths[0]);
				Assert.True(Has<QuestGameOver>());
				Assert.Equal((ulong)quest.Deaths[0], SaveData.Instance.Quest.Towers[0].TotalDeaths);

				// Nothing advances the waves or completes the quest after game over.
				fixture.Frames(600);
				Assert.Equal(wave, quest.CurrentWave);
				Assert.False(Has<QuestComplete>());
			});
		}
	}
}
