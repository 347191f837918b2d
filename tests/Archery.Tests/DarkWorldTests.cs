using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Monocle;
using TowerFall;
using KeyboardInput = TowerFall.KeyboardInput;
using Xunit;

namespace Archery.Tests
{
	[Collection("Game")]
	public class DarkWorldTests
	{
		private readonly GameFixture fixture;

		public DarkWorldTests(GameFixture fixture)
		{
			this.fixture = fixture;
		}

		private Level Level => fixture.Game.Scene as Level;

		private T Find<T>() where T : Entity => Level.Layers.Values.Select(l => l.GetFirst<T>()).FirstOrDefault(e => e != null);

		// Waits until the level of the given round has started, and returns its round logic.
		private DarkWorldRoundLogic StartedRound(int round)
		{
			fixture.StepUntil(() => Level != null && Level.Session.RoundIndex == round && Level.Session.RoundLogic.RoundStarted);
			return Assert.IsType<DarkWorldRoundLogic>(Level.Session.RoundLogic);
		}

		// Plays the given tower on its default settings with player 1 from fresh tower stats, then puts the
		// menu, the player and the stats back.
		private void OnTower(int tower, Action<MatchSettings, DarkWorldLevelSystem> play)
		{
			Scene menu = fixture.Game.Scene;
			TFGame.Players[0] = true;
			DarkWorldTowerStats saved = SaveData.Instance.DarkWorld.Towers[tower];
			SaveData.Instance.DarkWorld.Towers[tower] = new DarkWorldTowerStats();
			RoundLogic.Restarted = true;
			try
			{
				MatchSettings settings = MatchSettings.GetDefaultDarkWorld();
				settings.LevelSystem = GameData.DarkWorldTowers[tower].GetLevelSystem();
				DarkWorldLevelSystem system = Assert.IsType<DarkWorldLevelSystem>(settings.LevelSystem);
				play(settings, system);
			}
			finally
			{
				fixture.Game.Scene = menu;
				fixture.Frames(1);
				TFGame.Players[0] = false;
				RoundLogic.Restarted = false;
				SaveData.Instance.DarkWorld.Towers[tower] = saved;
			}
		}

		// Starts the given tower's boss level, and returns its round logic.
		private DarkWorldRoundLogic StartedBossLevel(MatchSettings settings, DarkWorldLevelSystem system)
		{
			Session session = new Session(settings);
			session.StartGame();
			while (system.GetLevelData(settings.DarkWorldDifficulty, session.RoundIndex).LevelMode != DarkWorldTowerData.LevelData.BossModes.Boss)
				session.GotoNextRound();
			return StartedRound(session.RoundIndex);
		}

		// Arrows of the shielded archer, while it may shoot, from all sides at all that seeking arrows go for or
		// arrows hit (the boss's parts once out of their intro, its shields and shots, what it spawns; some turn
		// arrows away) until done.
		private void ShootUntil(Func<bool> done)
		{
			float angle = 0f;
			int frame = 0;
			fixture.StepUntil(done, () =>
			{
				Player player = Level.GetPlayer(0);
				if (player == null || player.Dead)
					return;
				player.HasShield = true;
				if (frame++ % 12 == 0 && !Player.ShootLock)
					foreach (LevelEntity target in Level[GameTags.Target].Cast<LevelEntity>().Where(e => (e.Seek || e.Collidable) && !(e is Player)).ToList())
						Level.Add(Arrow.Create(ArrowTypes.Normal, player, target.Position + Calc.AngleToVector(angle += 2.4f, 36f), angle + MathHelper.Pi));
			}, 20000);
		}

		// Each boss fights through its phases: what it spawns comes out of the level's portals along their paths.
		[Theory]
		[InlineData(0)]
		[InlineData(1)]
		[InlineData(2)]
		[InlineData(3)]
		public void TheBossBecomesActiveDiesToArrowsAndTheTowerIsCompleted(int tower)
		{
			OnTower(tower, (settings, system) =>
			{
				DarkWorldRoundLogic logic = StartedBossLevel(settings, system);
				ShootUntil(() => Find<DarkWorldComplete>() != null);
				Assert.Equal(0, logic.BossHealth);
				fixture.StepUntil(() => SaveData.Instance.DarkWorld.Towers[tower].CompletedNormal, null, 300);
			});
		}

		// Hurt to two thirds of its health, the cyclops gets mad (state 2): left alone, it rises to the top of the
		// screen and goes back to its fists and shots (state 1).
		[Fact]
		public void TheMadCyclopsRisesAndFightsOn()
		{
			OnTower(2, (settings, system) =>
			{
				DarkWorldRoundLogic logic = StartedBossLevel(settings, system);
				CyclopsEye boss = Find<CyclopsEye>();
				ShootUntil(() => boss.State == 2);
				fixture.StepUntil(() => boss.State == 1, null, 600);
				Assert.True(logic.BossHealth > 0);
			});
		}

		// Two archers in any slots take the two spawns sorted first for two (the level's spawns share one height:
		// those farthest from the middle).
		[Fact]
		public void ArchersInAnySlotsTakeTheSpawnsSortedForTheirNumber()
		{
			OnTower(0, (settings, system) =>
			{
				TFGame.Players[2] = true;
				try
				{
					new Session(settings).StartGame();
					StartedRound(0);
					float[] farthest = Level.GetXMLPositions("PlayerSpawn").Select(p => p.X).OrderByDescending(x => Math.Abs(x - 161)).Take(2).OrderBy(x => x).ToArray();
					Assert.Equal(farthest, new[] { Level.GetPlayer(0).X, Level.GetPlayer(2).X }.OrderBy(x => x));
				}
				finally
				{
					TFGame.Players[2] = false;
				}
			});
		}

		[Fact]
		public void LevelsLeadThroughTheExitPortalToTheBossAndAContinueReplaysIt()
		{
			OnTower(0, (settings, system) =>
			{
				Assert.True(GameData.DarkWorldDLC);
				KeyboardInput input = Assert.IsType<KeyboardInput>(TFGame.PlayerInputs[0]);
				int round = 0;
				while (system.GetLevelData(settings.DarkWorldDifficulty, round + 1).LevelMode != DarkWorldTowerData.LevelData.BossModes.Boss)
					round++;
				Assert.True(round > 0);
				Session session = new Session(settings);
				session.StartGame();
				// Straight to the last level before the boss, as each earlier level's exit hands over.
				while (session.RoundIndex < round)
					session.GotoNextRound();

				// The level opens its exit portal once its waves are cleared; entering it carries the
				// archer's inventory to the boss level.
				DarkWorldRoundLogic logic = StartedRound(round);
				fixture.Frames(200);
				Assert.Null(logic.Control.Portal);
				int kills = session.DarkWorldState.EnemyKills[0];
				fixture.StepUntil(() => logic.Control.Portal != null, fixture.KillEnemies);
				Assert.True(session.DarkWorldState.EnemyKills[0] > kills);
				Player archer = Level.GetPlayer(0);
				archer.Arrows.Arrows.Clear();
				archer.Arrows.AddArrows(ArrowTypes.Bomb);
				fixture.StepUntil(() => logic.Control.PlayerEnteredPortal, () => archer.Position = logic.Control.Portal.Position);
				fixture.StepUntil(() => session.RoundIndex != round);
				Assert.Equal(++round, session.RoundIndex);
				Assert.Equal(ArrowTypes.Bomb, session.DarkWorldState.StartOfLevelInventories[0].Arrows.Arrows[0]);

				// The boss level sets up its boss, which starts the boss fight after the intro.
				DarkWorldRoundLogic boss = StartedRound(round);
				int lives = session.DarkWorldState.ExtraLives;
				int deaths = session.DarkWorldState.Deaths[0];
				Assert.NotNull(Find<AmaranthBoss>());
				fixture.StepUntil(() => boss.MaxBossHealth > 0, null, 1000);
				Assert.Equal(boss.MaxBossHealth, boss.BossHealth);

				// Deaths spend the lives (the boss may take one first); the last one ends in game over, whose
				// continue (player 1's confirm, let go between presses) replays the boss level with lives and
				// inventory back.
				fixture.StepUntil(() => Find<DarkWorldGameOver>() != null, () =>
				{
					Player player = Level.GetPlayer(0);
					if (player != null && !player.Dead)
						player.Die(DeathCause.Arrow, -1);
				});
				Assert.Equal(0, session.DarkWorldState.ExtraLives);
				Assert.Equal(deaths + lives + 1, session.DarkWorldState.Deaths[0]);
				Assert.Equal((ulong)session.DarkWorldState.Deaths[0], SaveData.Instance.DarkWorld.Towers[0].Deaths);
				fixture.StepUntil(() => Find<PauseMenu>() != null, null, 1000);
				PauseMenu pause = Find<PauseMenu>();
				Level over = Level;
				for (int i = 0; i < 60 && session.DarkWorldState.Continues == 0; i++)
				{
					MInput.Keyboard.PreviousState = new KeyboardState();
					MInput.Keyboard.CurrentState = i % 2 == 0 ? new KeyboardState() : new KeyboardState(input.Config.Jump[0]);
					pause.Update();
				}
				MInput.Keyboard.PreviousState = MInput.Keyboard.CurrentState = new KeyboardState();
				Assert.Equal(1, session.DarkWorldState.Continues);
				fixture.StepUntil(() => fixture.Game.Scene != over, null, 10);
				boss = StartedRound(round);
				Assert.Equal(3, session.DarkWorldState.ExtraLives);
				Assert.Equal(ArrowTypes.Normal, Level.GetPlayer(0).Arrows.Arrows[0]);
				Assert.NotNull(Find<AmaranthBoss>());
			});
		}
	}
}
