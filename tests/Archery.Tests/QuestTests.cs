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

		// Starts a tower (tower 0 by default) in solo quest as the program does, skipping the title
		// (as a restart does).
		private QuestRoundLogic StartQuest(Action<QuestRoundLogic> play, int tower = 0)
		{
			Scene menu = fixture.Game.Scene;
			TFGame.Players[0] = true;
			QuestTowerStats saved = SaveData.Instance.Quest.Towers[tower];
			SaveData.Instance.Quest.Towers[tower] = new QuestTowerStats { Revealed = true };
			RoundLogic.Restarted = true;
			try
			{
				Assert.IsType<KeyboardInput>(TFGame.PlayerInputs[0]);
				new Session(new MatchSettings(GameData.QuestLevels[tower].GetLevelSystem(), Modes.Quest, MatchSettings.MatchLengths.Standard)).StartGame();
				fixture.StepUntil(() => Level != null && Level.Session.RoundLogic.RoundStarted, null, 3000);
				QuestRoundLogic quest = Assert.IsType<QuestRoundLogic>(Level.Session.RoundLogic);
				Assert.Equal(1ul, SaveData.Instance.Quest.Towers[tower].TotalAttempts);
				play(quest);
				return quest;
			}
			finally
			{
				fixture.Game.Scene = menu;
				fixture.Frames(1);
				TFGame.Players[0] = false;
				RoundLogic.Restarted = false;
				SaveData.Instance.Quest.Towers[tower] = saved;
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
		public void TheReaperWaveTurnsTheKingIntoTheReaperWhichDiesToArrowsAndTheQuestCompletes()
		{
			const int tower = 11;
			StartQuest(quest =>
			{
				KingIntro intro = Level.KingIntro;
				Assert.NotNull(intro);
				fixture.StepUntil(() => quest.CurrentWave == quest.TotalWaves - 1, fixture.KillEnemies, 5000);

				// The reaper wave: the king transforms, then the reaper takes his place.
				KingReaper reaper = null;
				fixture.StepUntil(() => (reaper = Level.Layers[0].GetFirst<KingReaper>()) != null, null, 1000);
				Assert.True(intro.Transformed);

				// Arrows of the shielded archer from all sides (the reaper's shield turns some away) until it dies.
				float angle = 0f;
				int frame = 0;
				fixture.StepUntil(() => !reaper.Alive, () =>
				{
					Player player = Level.GetPlayer(0);
					if (player == null || player.Dead)
						return;
					player.HasShield = true;
					if (frame++ % 12 == 0)
						Level.Add(Arrow.Create(ArrowTypes.Normal, player, reaper.Position + Calc.AngleToVector(angle += 2.4f, 36f), angle + MathHelper.Pi));
				}, 5000);
				Assert.Equal(0, reaper.KillerIndex);

				// Its death drops the crown, and the quest completes and is saved.
				fixture.StepUntil(() => Has<Crown>(), null, 1000);
				fixture.StepUntil(() => Has<QuestComplete>(), null, 1000);
				fixture.StepUntil(() => Has<PauseMenu>(), null, 2000);
				Assert.True(SaveData.Instance.Quest.Towers[tower].CompletedNormal);
			}, tower);
		}

		[Fact]
		public void ASkeletonFallsAndOnlyFlamingGhostsSetTheArrowsThatHitThemOnFire()
		{
			StartQuest(quest =>
			{
				// A skeleton without wings, let go over an open drop, falls.
				int x = Enumerable.Range(2, 28).Select(i => i * 10).First(i => !Level.CollideCheck(new Vector2(i, 20f), new Vector2(i, 100f), GameTags.Solid));
				Skeleton skeleton = new Skeleton(new Vector2(x, 20f), Facing.Right);
				Level.Add(skeleton);
				fixture.Frames(30);
				Assert.True(skeleton.Y > 40f);

				foreach (Ghost.GhostTypes type in new[] { Ghost.GhostTypes.Blue, Ghost.GhostTypes.Fire })
				{
					Ghost ghost = new Ghost(new Vector2(x, 60f), Facing.Right, new Vector2[0], type);
					Arrow arrow = Arrow.Create(ArrowTypes.Normal, Level.GetPlayer(0), new Vector2(x, 20f), MathHelper.PiOver2);
					Level.Add(ghost);
					Level.Add(arrow);
					fixture.Frames(1);
					ghost.OnArrowHit(arrow);
					Assert.Equal(type == Ghost.GhostTypes.Fire, arrow.Fire.OnFire);
				}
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
				// revive brings the archer back, until a death with none left ends the game. The
				// first death burns the body in lava, so the archer respawns instead.
				fixture.StepUntil(() => Level.Ending, () =>
				{
					Assert.Equal(lives - quest.Deaths[0], quest.ExtraLives[0]);
					Player player = Level.GetPlayer(0);
					if (player != null && !player.Dead)
					{
						PlayerCorpse corpse = player.Die(DeathCause.Arrow, -1);
						if (quest.Deaths[0] == 1)
							corpse.LavaCollide(false);
					}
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
