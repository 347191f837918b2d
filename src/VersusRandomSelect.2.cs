/*
 * The map's random-tower tile. StartMatch stops the music and either runs a scripted reveal of
 * versus tower 8 when the save asks for it, or asks the map for a random tower. It stores the
 * choice in VersusMatchSettings, walks the selection rightward to that tower and then zooms in.
 */
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class VersusRandomSelect : MapButton
	{
		public VersusRandomSelect()
			: base((VersusTowerData)null)
		{
		}

		public override bool StartMatch()
		{
			Music.Stop();
			if (SaveData.Instance.Unlocks.ShouldSelectSunkenCity)
			{
				Add(new Coroutine(UnlockSunkenCitySequence()));
				return true;
			}
			MapButton randomTower = Map.GetRandomTower();
			MainMenu.VersusMatchSettings.LevelSystem = randomTower.LevelSystem;
			MainMenu.VersusMatchSettings.RandomVersusTower = true;
			Map.ScrollToButton(randomTower);
			MapButton mapButton = (base.Scene as MapScene).Selection;
			int num = 0;
			// Walks RightButton from the current selection until it reaches the chosen tower,
			// scheduling one selection every 6 ticks. With three steps the alarms fire at 1, 7 and
			// 13, and the zoom at 3 × 6 + 30 = 48.
			while (mapButton != randomTower)
			{
				mapButton = mapButton.RightButton;
				// A fresh local per pass, so each delegate keeps its own button instead of the
				// shared mapButton, which keeps changing.
				MapButton button = mapButton;
				Alarm.Set(this, num * 6 + 1, delegate
				{
					Map.SelectLevel(button);
				});
				num++;
			}
			Alarm.Set(this, num * 6 + 30, delegate
			{
				Map.TweenOutButtons();
				Map.DoEnterAreaZoom(MainMenu.VersusMatchSettings.LevelSystem.Theme.MapPosition);
			});
			return true;
		}

		private IEnumerator UnlockSunkenCitySequence()
		{
			// Settles the match on tower 8 before the tiles leave. Selection is cleared so no tile
			// stays highlighted while the camera scrolls there.
			VersusTowerData sunkenCity = GameData.VersusTowers[8];
			MainMenu.VersusMatchSettings.LevelSystem = new VersusLevelSystem(sunkenCity);
			MainMenu.VersusMatchSettings.RandomVersusTower = false;
			OnDeselect();
			(base.Scene as MapScene).Selection = null;
			(base.Scene as MapScene).TweenOutButtons();
			(base.Scene as MapScene).ScrollToPosition(sunkenCity.Theme.MapPosition);
			yield return 60;
			(base.Scene as MapScene).Renderer.RevealSunkenCity();
			yield return 60;
			UnlockTowerIcon icon = new UnlockTowerIcon(8, (base.Scene as MapScene).Renderer, 0);
			icon.Position = new Vector2(160f, 100f);
			Scene.Add(icon);
			// Waits for the unlock icon to report Finished before the final pause and zoom.
			while (!icon.Finished)
			{
				yield return 0;
			}
			yield return 100;
			(base.Scene as MapScene).DoEnterAreaZoom(sunkenCity.Theme.MapPosition);
		}

		/// <summary>
		/// Jitters the camera by up to one pixel for 10 steps, then puts it back where it started.
		/// </summary>
		private IEnumerator DoShake()
		{
			Vector2 start = Scene.Camera.Position;
			for (int i = 0; i < 10; i++)
			{
				Scene.Camera.Position = start + new Vector2(Calc.Choose<int>(Calc.Random, -1, 0, 1), Calc.Choose<int>(Calc.Random, -1, 0, 1));
				yield return 0;
			}
			Scene.Camera.Position = start;
		}
	}
}
