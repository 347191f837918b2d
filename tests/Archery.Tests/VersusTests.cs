using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Monocle;
using TowerFall;
using Xunit;

namespace Archery.Tests
{
	[Collection("Game")]
	public class VersusTests
	{
		private readonly GameFixture fixture;

		public VersusTests(GameFixture fixture)
		{
			this.fixture = fixture;
		}

		/// <summary>
		/// The keyboard with its menu confirm held down while a test asks for it.
		/// </summary>
		private class Pressing : KeyboardInput
		{
			public static bool Confirm;

			public override bool MenuConfirm { get { return Confirm; } }
		}

		private static void Join(int players)
		{
			for (int i = 0; i < 4; i++)
				TFGame.Players[i] = i < players;
		}

		/// <summary>
		/// Plays a match of the mode on the tower (the second unless given) with the given players joined, then
		/// returns to the main menu.
		/// </summary>
		private void Match(Modes mode, int players, MatchSettings.MatchLengths length, Action<MatchSettings> setup, Action<Session> play, int tower = 1)
		{
			PlayerInput[] inputs = TFGame.PlayerInputs;
			Join(players);
			TFGame.PlayerInputs = new PlayerInput[] { new Pressing(), null, null, null };
			try
			{
				MatchSettings settings = new MatchSettings(GameData.VersusTowers[tower].GetLevelSystem(), mode, length);
				setup(settings);
				Session session = new Session(settings);
				session.StartGame();
				NextRound(session);
				play(session);
			}
			finally
			{
				Pressing.Confirm = false;
				TFGame.PlayerInputs = inputs;
				Join(0);
				fixture.Game.Commands.Execute("menu");
				fixture.Frames(1);
			}
		}

		private void Until(Func<bool> done, bool confirm)
		{
			Pressing.Confirm = confirm;
			for (int i = 0; i < 3000 && !done(); i++)
				fixture.Frames(1);
			Pressing.Confirm = false;
			Assert.True(done());
		}

		/// <summary>
		/// Confirms through the round results (if any) and the level's intro until a new round has started.
		/// </summary>
		private void NextRound(Session session)
		{
			RoundLogic old = session.RoundLogic;
			Until(() => session.RoundLogic != old && session.RoundLogic.RoundStarted && fixture.Game.Scene == session.CurrentLevel, true);
		}

		private static T Hud<T>(Session session) where T : Entity
		{
			return session.CurrentLevel.Layers[3].GetFirst<T>();
		}

		private static void Kill(Session session, int playerIndex, int killerIndex)
		{
			session.CurrentLevel.GetPlayer(playerIndex).Die(DeathCause.Arrow, killerIndex);
		}

		/// <summary>
		/// Waits out the round's end and its results, and checks the match ended with the winner.
		/// </summary>
		private void AssertMatchWon(Session session, int winnerScoreIndex)
		{
			int matches = SaveData.Instance.Stats.MatchesPlayed;
			Until(() => Hud<VersusMatchResults>(session) != null, false);
			Assert.Equal(winnerScoreIndex, session.GetWinner());
			Assert.Equal(matches + 1, SaveData.Instance.Stats.MatchesPlayed);
			// The results are drawn over the round scoreboard's darkening, not under it.
			List<Entity> hud = session.CurrentLevel.Layers[3].Entities;
			Assert.True(hud.IndexOf(Hud<VersusRoundResults>(session)) < hud.IndexOf(Hud<VersusPlayerMatchResults>(session)));
			for (int i = 0; i < 4; i++)
				Assert.Equal(TFGame.Players[i] && session.GetScoreIndex(i) == winnerScoreIndex, session.MatchStats[i].Won);
		}

		[Fact]
		public void LastManStandingGivesTheSurvivorTheRoundAndTheMatchAtTheGoal()
		{
			Match(Modes.LastManStanding, 3, MatchSettings.MatchLengths.Quick, settings => settings.Variants.MaxArrows[1] = true, session =>
			{
				Assert.Equal(2, session.MatchSettings.GoalScore);
				Assert.Equal(new[] { 3, 6, 3 }, Enumerable.Range(0, 3).Select(i => session.CurrentLevel.GetPlayer(i).Arrows.Count));
				// A drill arrow that an archer drops lands on the floor to be picked up, and does not drill through it.
				Player archer = session.CurrentLevel.GetPlayer(0);
				Arrow dropped = Arrow.Create(ArrowTypes.Drill, archer, archer.Position, -MathHelper.PiOver2);
				dropped.Drop(1);
				session.CurrentLevel.Add(dropped);
				Until(() => dropped.State == Arrow.ArrowStates.LayingOnGround || dropped.State == Arrow.ArrowStates.Drilling, false);
				Assert.Equal(Arrow.ArrowStates.LayingOnGround, dropped.State);

				// A cracked platform that an explosion breaks while it shakes comes back after its dead time.
				CrackedPlatform platform = new CrackedPlatform(new Vector2(140f, -40f), 40);
				session.CurrentLevel.Add(platform);
				platform.Shift();
				fixture.Frames(20);
				platform.OnExplodePush(null, Vector2.Zero);
				fixture.Frames(125);
				Assert.True(platform.Collidable);

				Kill(session, 1, 0);
				fixture.Frames(120);
				Assert.Null(Hud<VersusRoundResults>(session));
				Kill(session, 2, 2);
				Until(() => Hud<VersusRoundResults>(session) != null, false);
				Assert.Equal(new[] { 1, 0, 0, 0 }, session.Scores);
				Assert.Equal(1, session.RoundLogic.Kills[0]);
				Assert.Equal(-1, session.GetWinner());

				NextRound(session);
				Assert.Equal(1, session.RoundIndex);
				Assert.Equal(Player.HatStates.Crown, session.CurrentLevel.GetPlayer(0).HatState);
				Kill(session, 1, 0);
				Kill(session, 2, 0);
				AssertMatchWon(session, 0);
				Assert.Equal(new[] { 2, 0, 0, 0 }, session.Scores);
			});
		}

		[Fact]
		public void HeadhuntersScoresKillsAndTakesAPointForSelfKills()
		{
			Match(Modes.HeadHunters, 3, MatchSettings.MatchLengths.Quick, settings => { }, session =>
			{
				Assert.Equal(4, session.MatchSettings.GoalScore);
				session.Scores[0] = 2;
				session.Scores[1] = 1;
				Kill(session, 1, 1);
				Assert.Equal(new[] { 2, 0, 0, 0 }, session.Scores);
				Kill(session, 2, 0);
				Assert.Equal(new[] { 3, 0, 0, 0 }, session.Scores);
				Until(() => Hud<VersusRoundResults>(session) != null, false);
				Assert.Equal(-1, session.GetWinner());

				NextRound(session);
				Kill(session, 1, 0);
				Kill(session, 2, 2);
				AssertMatchWon(session, 0);
				Assert.Equal(new[] { 4, 0, 0, 0 }, session.Scores);
			});
		}

		[Fact]
		public void TeamDeathmatchGivesTheSurvivingTeamThePoint()
		{
			Match(Modes.TeamDeathmatch, 3, MatchSettings.MatchLengths.Instant, settings =>
			{
				settings.Teams[0] = Allegiance.Red;
				settings.Teams[1] = Allegiance.Blue;
				settings.Teams[2] = Allegiance.Red;
				// The slot of an archer who played the last match and has left.
				settings.Teams[3] = Allegiance.Blue;
			}, session =>
			{
				Assert.False(session.MatchSettings.Teams.HasEvenTeams);
				Kill(session, 0, 1);
				fixture.Frames(120);
				Assert.Null(Hud<VersusRoundResults>(session));
				Kill(session, 1, -1);
				AssertMatchWon(session, (int)Allegiance.Red);
				Assert.Equal(new[] { 0, 1 }, session.Scores);
			});
		}

		[Fact]
		public void AnArcherInTheLavaBurnsAndTheRoundGoesOnToItsEnd()
		{
			Match(Modes.LastManStanding, 2, MatchSettings.MatchLengths.Standard, settings => settings.Variants.AlwaysLava.Value = true, session =>
			{
				Player player = session.CurrentLevel.GetPlayer(1);
				Lava lava = null;
				Until(() => (lava = session.CurrentLevel.Layers.Values.Select(l => l.GetFirst<Lava>()).FirstOrDefault(e => e != null)) != null && lava.Collidable, false);
				// The archer is held at the point of the lava nearest the middle of the screen, whichever side it rises on.
				for (int i = 0; i < 600 && !player.Dead; i++)
				{
					Vector2 inLava = lava.Position + lava.Collider.Center;
					player.Position = new Vector2(Math.Clamp(inLava.X, 4f, 316f), Math.Clamp(inLava.Y, 4f, 236f));
					fixture.Frames(1);
				}
				Assert.True(player.Dead);

				// The body that the lava death leaves burns away before it is in the level.
				fixture.Frames(1);
				Assert.Empty(session.CurrentLevel[GameTags.Corpse]);
				Until(() => Hud<VersusRoundResults>(session) != null, false);
			});
		}

		[Fact]
		public void AGhostOutlivesItsSpawnAnimation()
		{
			Match(Modes.LastManStanding, 3, MatchSettings.MatchLengths.Standard, settings => settings.Variants.ReturnAsGhosts[0] = true, session =>
			{
				Kill(session, 0, 1);
				PlayerGhost ghost = null;
				Until(() => (ghost = session.CurrentLevel.Layers.Values.Select(l => l.GetFirst<PlayerGhost>()).FirstOrDefault(e => e != null)) != null, false);
				fixture.Frames(60);
				Assert.NotNull(ghost.Scene);
				// Once spawned, the ghost does not bump into itself and lose its speed.
				ghost.Speed = Vector2.UnitX * 2f;
				fixture.Frames(1);
				Assert.NotEqual(Vector2.Zero, ghost.Speed);
			});
		}

		[Fact]
		public void MoonBreaksAtTheEndOfItsLevelOnceEveryDefaultTowerWasPlayed()
		{
			UnlockData unlocks = SaveData.Instance.Unlocks;
			ulong[] plays = SaveData.Instance.Stats.VersusTowerPlays;
			ulong[] before = (ulong[])plays.Clone();
			for (int i = 0; i < 8; i++)
				plays[i] = Math.Max(plays[i], 1);
			try
			{
				Match(Modes.LastManStanding, 2, MatchSettings.MatchLengths.Standard, settings => ((VersusLevelSystem)settings.LevelSystem).StartOnLevel(0), session =>
				{
					MoonBreakSequence moon = session.CurrentLevel.Layers[3].GetFirst<MoonBreakSequence>();
					Assert.NotNull(moon);
					Kill(session, 1, 0);
					Until(() => moon.Finished, false);
					Assert.True(unlocks.Moonstone);
					Until(() => Hud<VersusRoundResults>(session) != null, false);
					Assert.Equal(new[] { 1, 0, 0, 0 }, session.Scores);
				}, 0);
			}
			finally
			{
				unlocks.Moonstone = false;
				before.CopyTo(plays, 0);
			}
		}

		[Fact]
		public void TowerTreasureListSetsTheRatesAndTheArrowShare()
		{
			string dir = Path.Combine(GameFixture.SaveHome, "tower");
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "tower.xml"), "<tower><treasure arrows=\"0.5\">BombArrows,BombArrows,LaserArrows,Shield,Wings</treasure></tower>");
			VersusTowerData tower = new VersusTowerData();
			tower.Load(99, dir);
			MatchSettings settings = new MatchSettings(tower.GetLevelSystem(), Modes.LastManStanding, MatchSettings.MatchLengths.Standard);
			TreasureSpawner spawner = new Session(settings).TreasureSpawner;
			float[] rates = spawner.TreasureRates;
			Assert.Equal(2f * rates[(int)Pickups.LaserArrows], rates[(int)Pickups.BombArrows], 4);
			Assert.Equal(rates[(int)Pickups.Shield] + rates[(int)Pickups.Wings], rates[(int)Pickups.BombArrows] + rates[(int)Pickups.LaserArrows], 4);
			HashSet<Pickups> drawn = new HashSet<Pickups>();
			for (int i = 0; i < 500; i++)
				drawn.Add(spawner.GetTreasureSpawn());
			Assert.Equal(new[] { Pickups.BombArrows, Pickups.LaserArrows, Pickups.Shield, Pickups.Wings }, drawn.OrderBy(p => p));

			settings.Variants.IgnoreTowerItemSet.Value = true;
			Assert.True(new Session(settings).TreasureSpawner.TreasureRates[(int)Pickups.SpeedBoots] > 0);
		}

		[Fact]
		public void AwardsGoToTheLeadingPlayerAndTheRestGetAtLeastOne()
		{
			Join(3);
			try
			{
				MatchSettings settings = new MatchSettings(GameData.VersusTowers[1].GetLevelSystem(), Modes.LastManStanding, MatchSettings.MatchLengths.Standard);
				MatchStats[] stats = new MatchStats[4];
				stats[0].Kills.Kills = 6;
				stats[0].Won = true;
				stats[1].Kills.Kills = 4;
				stats[2].Kills.Kills = 1;
				AwardInfo lethal = VersusAwards.Awards.First(a => a.Name == "Most Lethal");
				ulong before = SaveData.Instance.Stats.Awards[lethal.ID][TFGame.Characters[0]];
				List<AwardInfo>[] awards = VersusAwards.GetAwards(settings, stats);
				Assert.Contains(lethal, awards[0]);
				Assert.Equal(before + 1, SaveData.Instance.Stats.Awards[lethal.ID][TFGame.Characters[0]]);
				Assert.Contains(awards[2], a => a.Name == "Mostly Harmless");
				Assert.All(awards.Take(3), list => Assert.InRange(list.Count, 1, 3));
				Assert.Null(awards[3]);

				stats[1].Kills.Kills = 5;
				Assert.DoesNotContain(lethal, VersusAwards.GetAwards(settings, stats)[0]);
			}
			finally
			{
				Join(0);
			}
		}

		[Fact]
		public void VariantPresetsSurviveTheSaveFileAndApplyPerPlayer()
		{
			SaveData saved = SaveData.Instance;
			Join(2);
			try
			{
				MatchVariants variants = new MatchVariants();
				variants.MaxArrows[1] = true;
				variants.NoTimeLimit.Value = true;
				SaveData.Instance.Stats.VariantPresets[2] = variants.GetPreset();
				Assert.Null(SaveData.Instance.Save());
				SaveData.Load();

				MatchVariants loaded = new MatchVariants();
				Assert.True(loaded.ApplyPreset(SaveData.Instance.Stats.VariantPresets[2]));
				Assert.True(loaded.IsPresetActive(variants.GetPreset()));
				Assert.True(loaded.NoTimeLimit);
				Assert.True(loaded.MaxArrows[0] && loaded.MaxArrows[1] && !loaded.MaxArrows[2]);
				variants.DisableAll();
				Assert.False(loaded.IsPresetActive(variants.GetPreset()));
			}
			finally
			{
				SaveData.Instance = saved;
				Join(0);
			}
		}
	}
}
