/*
 * Random versus button. On confirm it either plays a one-time unlock sequence for a newly earned
 * tower, or picks a random tower, steps the selection right to it and zooms in. Each unlock
 * coroutine sets the match settings, clears the selection, scrolls the map, plays reveal effects
 * and waits for the UnlockTowerIcon to finish before zooming. The alt action calls ClearNoRandoms
 * on the map.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections;

namespace TowerFall
{
	public class VersusRandomSelect : MapButton
	{

		public VersusRandomSelect()
			: base("RANDOM")
		{
		}


		protected override List<Image> InitImages()
		{
			return InitRandomVersusGraphics();
		}


		public override void OnConfirm()
		{
			Music.Stop();
			// Pending unlocks come before a random pick, and the sunken-city unlock is checked
			// first.
			if (SaveData.Instance.Unlocks.ShouldSelectSunkenCity)
			{
				Add(new Coroutine(UnlockSunkenCitySequence()));
			}
			else if (SaveData.Instance.Unlocks.ShouldSelectTowerForgeInVersus)
			{
				Add(new Coroutine(UnlockTowerforgeSequence()));
			}
			else
			{
				MapButton mapButton = Map.GetRandomVersusTower();
				MainMenu.VersusMatchSettings.LevelSystem = mapButton.Data.GetLevelSystem();
				MainMenu.VersusMatchSettings.RandomVersusTower = true;
				// A procedural tower gets a fresh seed before the match starts.
				if (MainMenu.VersusMatchSettings.LevelSystem.Procedural)
					Map.SetSeed(false);
				Map.ScrollToButton(mapButton);
				MapButton current = (Scene as MapScene).Selection;
				int i = 0;
				// Walks right from the current selection with one alarm per step, 6 frames apart.
				// Three steps right fire at 1, 7 and 13, and the zoom fires at 3*6+30 = 48; if the
				// selection is already on the target, only the zoom fires, at 30.
				while (current != mapButton)
				{
					current = current.RightButton;
					// Copying into c gives each alarm its own button; capturing current would make
					// every alarm select the last one.
					MapButton c = current;

					Alarm.Set(this, i * 6 + 1, () =>
					{
						Map.SelectLevel(c, false);
					});
					i++;
				}
				Alarm.Set(this, i * 6 + 30, () =>
				{
					Map.TweenOutButtons();
					Map.DoEnterAreaZoom(MainMenu.VersusMatchSettings.LevelSystem.Theme.MapPosition);
				});
			}
		}

		IEnumerator UnlockSunkenCitySequence()
		{
			VersusTowerData towerData = GameData.VersusTowers[8];
			MainMenu.VersusMatchSettings.LevelSystem = new VersusLevelSystem(towerData);
			MainMenu.VersusMatchSettings.RandomVersusTower = false;
			this.OnDeselect();
			(Scene as MapScene).Selection = null;
			(Scene as MapScene).TweenOutButtons();
			(Scene as MapScene).ScrollToPosition(towerData.Theme.MapPosition);

			yield return 60;

			(Scene as MapScene).Renderer.RevealSunkenCity();

			yield return 60;

			var unlockTowerIcon = new UnlockTowerIcon(8, Map.Renderer, 0);
			unlockTowerIcon.Position = new Vector2(160f, 100f);
			Scene.Add(unlockTowerIcon);
			// Polls until the icon reports Finished, then holds before zooming in.
			while (!unlockTowerIcon.Finished)
			{
				yield return null;
			}

			yield return 100;

			(Scene as MapScene).DoEnterAreaZoom(towerData.Theme.MapPosition);
		}

		IEnumerator UnlockTowerforgeSequence()
		{
			VersusTowerData towerData = GameData.VersusTowers[10];		// Towerforge
			MainMenu.VersusMatchSettings.LevelSystem = new VersusLevelSystem(towerData);
			MainMenu.VersusMatchSettings.RandomVersusTower = false;
			this.OnDeselect();
			(Scene as MapScene).Selection = null;
			(Scene as MapScene).TweenOutButtons();
			(Scene as MapScene).ScrollToPosition(towerData.Theme.MapPosition);

			// Effects build up: shakes of 30, 60, 20 and 60 with rumbles, and the tower is
			// revealed at the third shake.
			Sounds.sfx_unlockTowerForge.Play(160f, 1f);

			yield return 40;

			Map.Renderer.Shake(30);

			yield return 160;

			Map.Renderer.Shake(60);
			MenuInput.RumbleAll(0.5f, 60);

			yield return 120;

			Map.Renderer.Shake(20);
			MenuInput.RumbleAll(1f, 20);

			Map.Renderer.RevealTowerForge();

			yield return 100;

			Map.Renderer.Shake(60);
			MenuInput.RumbleAll(1f, 60);

			yield return 110;

			UnlockTowerIcon unlockTowerIcon = new UnlockTowerIcon(10, Map.Renderer, 0);
			unlockTowerIcon.Position = new Vector2(160f, 100f);
			Scene.Add(unlockTowerIcon);
			while (!unlockTowerIcon.Finished)
			{
				yield return null;
			}

			yield return 100;

			(Scene as MapScene).DoEnterAreaZoom(towerData.Theme.MapPosition);
		}

		IEnumerator DoShake()
		{
			Vector2 cameraPosition = Scene.Camera.Position;
			for (int i = 0; i < 10; i++)
			{
				Scene.Camera.Position = cameraPosition + new Vector2(Calc.Random.Choose(-1, 0, 1), Calc.Random.Choose(-1, 0, 1));
				yield return 0;
			}
			Scene.Camera.Position = cameraPosition;
		}


		public override bool HasAltAction
		{
			get
			{
				return true;
			}
		}


		public override void AltAction()
		{
			Map.ClearNoRandoms();
		}
	}
}
