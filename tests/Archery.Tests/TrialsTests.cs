using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Monocle;
using TowerFall;
using Xunit;

namespace Archery.Tests
{
	[Collection("Game")]
	public class TrialsTests
	{
		private readonly GameFixture fixture;

		public TrialsTests(GameFixture fixture)
		{
			this.fixture = fixture;
		}

		private class TestInput : PlayerInput
		{
			public bool Confirm, Back, Down;
			public InputState State;
			private static Subtexture Pic => TFGame.Atlas["target"];

			public override InputState GetState() => State;
			public override bool MenuConfirm => Confirm;
			public override bool MenuConfirmCheck => Confirm;
			public override bool MenuBack => Back;
			public override bool MenuBackCheck => Back;
			public override bool MenuDown => Down;
			public override bool MenuDownCheck => Down;
			public override bool MenuStart => false;
			public override bool MenuStartCheck => false;
			public override bool MenuAlt => false;
			public override bool MenuAlt2 => false;
			public override bool MenuUp => false;
			public override bool MenuRight => false;
			public override bool MenuLeft => false;
			public override bool MenuUpCheck => false;
			public override bool MenuLeftCheck => false;
			public override bool MenuRightCheck => false;
			public override bool MenuAltCheck => false;
			public override bool MenuAlt2Check => false;
			public override bool MenuSkipReplay => false;
			public override bool MenuSaveReplay => false;
			public override Subtexture Icon => Pic;
			public override Subtexture ConfirmIcon => Pic;
			public override Subtexture BackIcon => Pic;
			public override Subtexture AltIcon => Pic;
			public override Subtexture Alt2Icon => Pic;
			public override Subtexture StartIcon => Pic;
			public override Subtexture SkipReplayIcon => Pic;
			public override Subtexture SaveReplayIcon => Pic;
			public override Subtexture MoveIcon => Pic;
			public override Subtexture JumpIcon => Pic;
			public override Subtexture ShootIcon => Pic;
			public override Subtexture DodgeIcon => Pic;
			public override bool Attached => true;
			public override string Name => "TEST";
			public override string ID => "test";
		}

		// Adds up the game time of the updates the level runs until the trial ends.
		private class Clock : Entity
		{
			public long Ticks;

			public Clock() : base(0)
			{
			}

			public override void Update()
			{
				if (!((Level)Scene).Ending)
					Ticks += Engine.DeltaTicks;
				base.Update();
			}
		}

		[Fact]
		public void MenuInputMergesEveryPlayerInputAndClearWaitsForRelease()
		{
			PlayerInput[] real = TFGame.PlayerInputs;
			TestInput first = new TestInput(), third = new TestInput();
			TFGame.PlayerInputs = new PlayerInput[] { first, null, third, null };
			try
			{
				Assert.False(MenuInput.Confirm || MenuInput.Back || MenuInput.Down);
				first.Confirm = third.Back = third.Down = true;
				Assert.True(MenuInput.Confirm && MenuInput.ConfirmCheck && MenuInput.Back && MenuInput.Down);

				MenuInput.Clear();
				Assert.False(MenuInput.Confirm || MenuInput.Back || MenuInput.Down);
				first.Confirm = false;
				Assert.False(MenuInput.Down);
				third.Back = false;
				Assert.True(MenuInput.Down);
				Assert.False(MenuInput.Confirm);
			}
			finally
			{
				TFGame.PlayerInputs = real;
			}
		}

		private void StepUntil(Func<bool> done, TestInput input, bool pressConfirm = false)
		{
			for (int i = 0; i < 1200 && !done(); i++)
			{
				input.Confirm = pressConfirm && i % 2 == 0;
				fixture.Frames(1);
			}
			input.Confirm = false;
			Assert.True(done());
		}

		private static void Shoot(Level level, IEnumerable<Target> targets)
		{
			foreach (Target target in targets)
				level.Add(Arrow.Create(ArrowTypes.Normal, level.Player, target.Position - new Vector2(14, 0), 0f));
		}

		// Plays one trial from its start, waiting the given frames after the clock starts; returns the game time it took.
		private long PlayTrial(TestInput input, int waitFrames, bool firstRun)
		{
			StepUntil(() => fixture.Game.Scene is Level level && level.Session.RoundLogic.RoundStarted, input, firstRun);
			Level level = (Level)fixture.Game.Scene;
			TrialsControl control = ((TrialsRoundLogic)level.Session.RoundLogic).Control;
			List<Target> targets = level.Layers[0].GetList<Target>().ToList();
			int inLevel = Calc.LoadXML(GameData.TrialsLevels[0, 0].Path).GetElementsByTagName("Target").Count;
			Assert.Equal(inLevel, targets.Count);

			fixture.Frames(10);
			Assert.False(control.Started);
			Clock clock = new Clock();
			level.Add(clock);
			input.State.JumpPressed = true;
			fixture.Frames(1);
			input.State.JumpPressed = false;
			Assert.True(control.Started);
			fixture.Frames(waitFrames);

			Shoot(level, targets.Skip(1));
			fixture.Frames(20);
			Assert.All(targets.Skip(1), t => Assert.True(t.Hit));
			Assert.False(targets[0].Hit);
			Assert.False(level.Ending);

			Shoot(level, targets.Take(1));
			StepUntil(() => level.Ending, input);
			return clock.Ticks;
		}

		[Fact]
		public void TrialClockRunsUntilEveryTargetIsHitAndTheBestTimeIsKept()
		{
			Scene menu = fixture.Game.Scene;
			PlayerInput[] real = TFGame.PlayerInputs;
			MatchSettings trials = MainMenu.TrialsMatchSettings;
			TestInput input = new TestInput();
			TFGame.PlayerInputs = new PlayerInput[] { input, null, null, null };
			TFGame.Players[0] = true;
			try
			{
				MainMenu.TrialsMatchSettings = MatchSettings.GetDefaultTrials();
				TrialsLevelStats[] stats = SaveData.Instance.Trials.Levels[0];
				stats[0].BestTime = 0;
				RoundLogic.Restarted = false;
				new Session(MainMenu.TrialsMatchSettings).StartGame();

				long tick = fixture.Game.TargetElapsedTime.Ticks;
				long time = PlayTrial(input, 0, true);
				long best = stats[0].BestTime;
				Assert.InRange(best, time - tick, time + tick);

				// The complete menu opens; a slower run, restarted as its RESTART does, keeps the best time.
				Level level = (Level)fixture.Game.Scene;
				StepUntil(() => level.Layers.Values.Any(l => l.GetList<PauseMenu>().Count > 0), input);
				level.Session.StartGame();
				StepUntil(() => fixture.Game.Scene != level, input);
				Assert.True(PlayTrial(input, 30, false) > best + 20 * tick);
				Assert.Equal(best, stats[0].BestTime);
			}
			finally
			{
				fixture.Game.Scene = menu;
				fixture.Frames(1);
				TFGame.Players[0] = false;
				TFGame.PlayerInputs = real;
				MainMenu.TrialsMatchSettings = trials;
				RoundLogic.Restarted = false;
			}
		}
	}
}
