/*
 * Flips every switch block on layer 0 on a countdown that only runs once the round has started,
 * and warns them first as the timer passes WARNING. In Trials the length comes from the level's
 * data and the control removes itself after one switch; elsewhere it repeats every SWITCH_TIME
 * ticks.
 */
using System.Collections.Generic;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class SwitchBlockControl : Entity
	{
		private const int SWITCH_TIME = 300;
		private const int WARNING = 40;

		private Session session;

		private Counter timer;
		private List<SwitchBlock> blocks;

		public SwitchBlockControl(Session session)
			: base(0)
		{
			Visible = false;

			this.session = session;

			timer = new Counter();
			if (session.MatchSettings.Mode == Modes.Trials)
			{
				Active = false;
				Point id = MainMenu.TrialsMatchSettings.LevelSystem.ID;
				timer.Set(GameData.TrialsLevels[(int)id.X, (int)id.Y].SwitchBlockTimer);
			}
			else
				timer.Set(SWITCH_TIME);
		}

		public override void SceneBegin()
		{
			base.SceneBegin();

			// The blocks are collected once here, so blocks added after the scene begins are not
			// switched.
			blocks = Scene.Layers[0].GetList<SwitchBlock>();
		}

		public override void Update()
		{
			if (session.RoundLogic.RoundStarted && timer)
			{
				timer.Update();

				if (!timer)
				{
					foreach (SwitchBlock block in blocks)
						block.Switch();

					Sounds.env_blockSwitch.Play(X);

					if (session.MatchSettings.Mode == Modes.Trials)
						RemoveSelf();
					else
						timer.Set(SWITCH_TIME);
				}
				else if (timer.JustPassed(WARNING))
				{
					foreach (SwitchBlock block in blocks)
						block.StartWarning();
				}
			}
		}
	}
}
