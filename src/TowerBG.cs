/*
 * A night background that draws a moon and runs a lightning loop on a Scheduler. Added calls
 * FinishLightning, which sets the dark sky and schedules the next strike. TimeLightning plays the
 * thunder sound, flashes the screen clear colour twice, and then calls FinishLightning again, so
 * the cycle repeats.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class TowerBG : Background
	{
		private static readonly Color SkyColor = Calc.HexToColor("080808");
		private static readonly Color LightningColor = Calc.HexToColor("A4E4FC");

		private Subtexture moon;
		private Scheduler scheduler;

		public TowerBG()
		{
			scheduler = new Scheduler();
			Add(scheduler);
			moon = Game.Atlas["bg/moon"];
		}

		public override void Added()
		{
			base.Added();
			FinishLightning();
		}

		public override void Render()
		{
			// The moon is drawn before the base layers, so every other layer of the background
			// appears on top of it.
			Draw.Texture(moon, new Vector2(60, 60), Color.White);
			
			base.Render();
		}

		private void TimeLightning()
		{
			Sounds.env_lightning.Play(160);
			StartLightning();
			// The first flash lasts 6 frames, and the second flash starts after a random delay.
			scheduler.ScheduleAction(StopLightning, 6);

			int time = Calc.Range(Calc.Random, 10, 10);
			scheduler.ScheduleAction(StartLightning, time);
			scheduler.ScheduleAction(FinishLightning, Calc.Range(Calc.Random, (time + 6), 10));
		}

		void FinishLightning()
		{
			StopLightning();
			scheduler.ScheduleAction(TimeLightning, Calc.Range(Calc.Random, 180, 540));
		}

		void StartLightning()
		{
			Engine.Instance.Screen.ClearColor = LightningColor;
		}

		void StopLightning()
		{
			Engine.Instance.Screen.ClearColor = SkyColor;
		}
	}
}
