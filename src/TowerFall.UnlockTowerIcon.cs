/*
 * Tower unlock cutscene. It runs as one coroutine that first sets the unlock flag and music for
 * versus tower IDs 8 to 11. It then animates the tower graphics spinning in, shows the tower name,
 * and starts a Saver on the scene. Finally it sweeps everything downward, applies the variant and
 * achievement handling for that unlock, and waits for the save to finish. The caller can watch
 * Finished, which becomes true just before the entity removes itself. Numbers yielded are frame
 * waits, and tween lengths are in frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class UnlockTowerIcon : Entity
	{
		/// <summary>
		/// Becomes true only after the Saver reports finished, so observers know both the animation
		/// and the save are done.
		/// </summary>
		public bool Finished { get; private set; }

		public UnlockTowerIcon(int versusTowerID, MapRenderer map, int layerIndex = 0) : base(layerIndex)
		{
			Depth = -1000000;
			Add(new Coroutine(Sequence(versusTowerID, map)));
		}

		private IEnumerator Sequence(int versusTowerID, MapRenderer map)
		{
			switch (versusTowerID)
			{
			case 8:
				SaveData.Instance.Unlocks.SunkenCity = true;
				Music.Play("UnlockSunkenCity");
				break;
			case 9:
				SaveData.Instance.Unlocks.Moonstone = true;
				Music.Play("UnlockMoonstone");
				break;
			case 10:
				SaveData.Instance.Unlocks.TowerForge = true;
				Music.Play("UnlockTowerForge");
				break;
			case 11:
				SaveData.Instance.Unlocks.Ascension = true;
				Music.Play("UnlockAscension");
				break;
			// Other IDs get no unlock flag or music, and the coroutine continues.
			default:
				Calc.Log("Music missing in UnlockTowerIcon.Sequence()!");
				break;
			}
			yield return 30;
			Vector2 imageTarget = new Vector2(0f, -50f);
			List<Image> images = MapButton.InitVersusGraphics(versusTowerID);
			foreach (Image item in images)
			{
				Add(item);
			}
			// Picks a random sign so the graphics tilt in from either +10 or -10 degrees.
			int choice = Calc.Choose<int>(Calc.Random, 1, -1);
			Tween spin = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 10);
			spin.OnUpdate = delegate(Tween t)
			{
				foreach (Image item2 in images)
				{
					// Over 10 frames with CubeIn, each image shrinks from 6x to 2x, straightens to
					// 0 rotation and drops from (5, -70) to its resting spot at (0, -50).
					item2.Scale = Vector2.One * MathHelper.Lerp(6f, 2f, t.Eased);
					item2.Rotation = MathHelper.Lerp((float)Math.PI / 180f * 10f * (float)choice, 0f, t.Eased);
					item2.Position = Vector2.Lerp(imageTarget + new Vector2(5f, -20f), imageTarget, t.Eased);
				}
			};
			Add(spin);
			yield return spin.Wait();
			// The sound, map shake and rumble land once the spin has finished, as an impact.
			Sounds.sfx_trainingStartLevelStone.Play();
			map.Shake(10);
			MenuInput.RumbleAll();
			yield return 30;
			Vector2 titleTarget = imageTarget + new Vector2(0f, 30f);
			OutlineText title = new OutlineText(TFGame.Font, GameData.VersusTowers[versusTowerID].Theme.Name);
			title.Scale = Vector2.One * 2f;
			title.Color = Color.Transparent;
			title.OutlineColor = Color.Transparent;
			Add(title);
			Tween fade = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 180);
			fade.OnUpdate = delegate(Tween t)
			{
				title.Position = Vector2.Lerp(titleTarget + new Vector2(0f, 40f), titleTarget, t.Eased);
				title.Color = Color.White * t.Eased;
				// Cubing the eased value makes the black outline appear much later than the white
				// text. At eased 0.5 the text is at 50% while the outline is at 12.5%.
				title.OutlineColor = Color.Black * t.Eased * t.Eased * t.Eased;
			};
			Add(fade);
			yield return fade.Wait();
			// The Saver is added before the sweep-out so that saving overlaps the remaining 150 or
			// more frames of animation.
			Saver saver = new Saver(!(base.Scene is Level));
			base.Scene.Add(saver);
			yield return 120;
			Sounds.sfx_trainingStartLevelOut.Play();
			Tween swirlOut = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 30);
			swirlOut.OnUpdate = delegate(Tween t)
			{
				foreach (Image item2 in images)
				{
					item2.Position = Vector2.Lerp(imageTarget, imageTarget + new Vector2(0f, 300f), t.Eased);
				}
				title.Position = Vector2.Lerp(titleTarget, titleTarget + new Vector2(0f, 300f), t.Eased);
			};
			Add(swirlOut);
			yield return swirlOut.Wait();
			// Runs after the swirl-out and before the Saver may handle errors. IDs outside 8 to 11
			// skip this step.
			switch (versusTowerID)
			{
			case 8:
				SaveData.Instance.Unlocks.HandleVariantsAndAchievements(UnlockData.Unlocks.SunkenCity);
				break;
			case 9:
				SaveData.Instance.Unlocks.HandleVariantsAndAchievements(UnlockData.Unlocks.Moonstone);
				break;
			case 10:
				SaveData.Instance.Unlocks.HandleVariantsAndAchievements(UnlockData.Unlocks.TowerForge);
				break;
			case 11:
				SaveData.Instance.Unlocks.HandleVariantsAndAchievements(UnlockData.Unlocks.Ascension);
				break;
			}
			saver.CanHandleError = true;
			// Polls every frame until the save completes. The entity is removed only then.
			while (!saver.Finished)
			{
				yield return 0;
			}
			Finished = true;
			RemoveSelf();
		}
	}
}
