using System;
using System.Linq;
using Microsoft.Xna.Framework;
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

		// Steps frames until done; each frame runs the step first (e.g. killing what spawned).
		private void StepUntil(Func<bool> done, Action step = null, int limit = 3000)
		{
			for (int i = 0; i < limit && !done(); i++)
			{
				step?.Invoke();
				fixture.Frames(1);
			}
			Assert.True(done());
		}

		// Kills each hurtable enemy the way an arrow of player 1 does.
		private void KillEnemies()
		{
			foreach (Enemy enemy in Level[GameTags.Enemy].Cast<Enemy>().ToList())
				if (enemy.Alive && enemy.CanHurt)
					enemy.Hurt(Vector2.UnitX, 10, 0);
		}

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
				StepUntil(() => Level != null && Level.Session.RoundLogic.RoundStarted);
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
					StepUntil(() => !quest.BetweenWaves && Level[GameTags.Enemy].Count > 0);
					fixture.Frames(100);
					Assert.Equal(wave, quest.CurrentWave);
					Assert.False(Has<QuestComplete>());
					int kills = quest.EnemyKills[0];
					if (wave < waves - 1)
						StepUntil(() => quest.CurrentWave == wave + 1, KillEnemies);
					else
						StepUntil(() => Has<QuestComplete>(), KillEnemies);
					Assert.True(quest.EnemyKills[0] > kills);
				}
				Assert.True(Level.Ending);

				// QuestComplete records the tower and saves it to the file.
				StepUntil(() => Has<PauseMenu>(), null, 2000);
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
				StepUntil(() => Level.Ending, () =>
				{
					Assert.Equal(lives - quest.Deaths[0], quest.ExtraLives[0]);
					Player player = Level.GetPlayer(0);
					if (player != null && !player.Dead)
						player.Die(DeathCause.Arrow, -1);
				});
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
