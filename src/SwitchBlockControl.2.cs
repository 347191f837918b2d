/*
 * An invisible controller that waits for the round to start, then counts down and switches every
 * SwitchBlock on layer 0 when the timer runs out, telling them to warn when the countdown passes
 * WARNING. Outside Trials the countdown restarts at SWITCH_TIME after each switch. In Trials the
 * delay comes from the current level's data, and the controller removes itself after the single
 * switch.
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

		public SwitchBlockControl(Session session) : base(0)
		{
			Visible = false;
			this.session = session;
			this.timer = new Counter();

			if (this.session.MatchSettings.Mode == Modes.Trials)
			{
				Active = false;
				Point id = MainMenu.TrialsMatchSettings.LevelSystem.ID;
				// The Trials delay is looked up per level, indexed by the X and Y of the level
				// system's ID.
				this.timer.Set(GameData.TrialsLevels[id.X, id.Y].SwitchBlockTimer);
			}
			else
				this.timer.Set(SWITCH_TIME);
		}

		public override void SceneBegin()
		{
			base.SceneBegin();
			this.blocks = Scene.Layers[0].GetList<SwitchBlock>();
		}

		public override void Update()
		{
			if (this.session.RoundLogic.RoundStarted)
			{
				if ((bool)this.timer)
				{
					this.timer.Update();
					if (!(bool)this.timer)
					{
						foreach (SwitchBlock block in this.blocks)
						{
							block.Switch();
						}
						Sounds.env_blockSwitch.Play(X);
						if (this.session.MatchSettings.Mode == Modes.Trials)
							RemoveSelf();
						else
							this.timer.Set(SWITCH_TIME);
					}
					else if (this.timer.JustPassed(WARNING))
					{
						foreach (SwitchBlock block in this.blocks)
						{
							block.StartWarning();
						}
					}
				}
			}
		}
	}
}
