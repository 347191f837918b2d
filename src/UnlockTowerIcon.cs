/*
 * Plays a scripted tower-unlock sequence in a single coroutine. It marks the tower unlocked and
 * starts its music, slams the tower graphics in with a shake and rumble, then fades the tower name
 * up. Next it starts a Saver, slides everything down, applies variant and achievement handling,
 * and waits for the save to finish. Owners can poll Finished to learn when the sequence is over
 * and the entity has removed itself.
 */
using System;
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class UnlockTowerIcon : Entity
	{
		/// <summary>
		/// Becomes true only at the very end of Sequence, after the Saver reports Finished.
		/// </summary>
		public bool Finished { get; private set; }
		
		public UnlockTowerIcon(int versusTowerID, MapRenderer map, int layerIndex = 0)
		: base(layerIndex)
		{
			this.Depth = -1000000;
			this.Add(new Coroutine(this.Sequence(versusTowerID, map)));
		}
		
		private IEnumerator Sequence(int versusTowerID, MapRenderer map)
		{
			// Only IDs 8 to 11 are handled. Any other ID logs a message and the sequence carries
			// on without an unlock or music, and the later switch does nothing for it.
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
				default:
					Calc.Log(new object[]
					{
						"Music missing in UnlockTowerIcon.Sequence()!"
					});
					break;
			}
			yield return 30;
			Vector2 imageTarget = new Vector2(0f, -50f);
			Image[] images = MapButton.InitVersusGraphics(versusTowerID);
			this.Add(images);
			// Random sign for the starting tilt. 0.17453294 rad is 10 degrees, so the graphics
			// begin tilted 10 degrees one way or the other.
			int choice = Calc.Choose<int>(Calc.Random, new int[]
			{
				1,
				-1
			});
			// Over 10 frames the graphics shrink from scale 6 to 2, untilt, and drop from an
			// offset of (5,-20) onto their target.
			Tween slam = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 10, true);
			slam.OnUpdate = delegate(Tween t)
			{
				foreach (Image image in images)
				{
					image.Scale = Vector2.One * MathHelper.Lerp(6f, 2f, t.Eased);
					image.Rotation = MathHelper.Lerp(0.17453294f * (float)choice, 0f, t.Eased);
					image.Position = Vector2.Lerp(imageTarget + new Vector2(5f, -20f), imageTarget, t.Eased);
				}
			};
			this.Add(slam);
			yield return slam.Wait();
			// Sound, shake and rumble fire only after the slam tween completes.
			Sounds.sfx_trainingStartLevelStone.Play(160f, 1f);
			map.Shake(10);
			MenuInput.RumbleAll(1f, 30);
			yield return 30;
			Vector2 titleTarget = imageTarget + new Vector2(0f, 30f);
			OutlineText title = new OutlineText(TFGame.Font, GameData.VersusTowers[versusTowerID].Theme.Name);
			title.Scale = Vector2.One * 2f;
			title.Color = Color.Transparent;
			title.OutlineColor = Color.Transparent;
			this.Add(title);
			Tween titleUp = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 180, true);
			titleUp.OnUpdate = delegate(Tween t)
			{
				title.Position = Vector2.Lerp(titleTarget + new Vector2(0f, 40f), titleTarget, t.Eased);
				title.Color = Color.White * t.Eased;
				// The outline alpha is cubed, so it lags the text. At eased 0.5 the text is at 0.5
				// alpha and the outline at 0.125.
				title.OutlineColor = Color.Black * t.Eased * t.Eased * t.Eased;
			};
			this.Add(titleUp);
			yield return titleUp.Wait();
			// The first argument is true unless the current scene is a Level. Saving starts here
			// and overlaps the following pause.
			Saver saver = new Saver(!(this.Scene is Level), null);
			this.Scene.Add(saver);
			yield return 120;
			Sounds.sfx_trainingStartLevelOut.Play(160f, 1f);
			Tween slideOut = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 30, true);
			slideOut.OnUpdate = delegate(Tween t)
			{
				foreach (Image image in images)
				{
					image.Position = Vector2.Lerp(imageTarget, imageTarget + new Vector2(0f, 300f), t.Eased);
				}
				title.Position = Vector2.Lerp(titleTarget, titleTarget + new Vector2(0f, 300f), t.Eased);
			};
			this.Add(slideOut);
			yield return slideOut.Wait();
			// Runs after the slide-out, for the same four IDs as the first switch.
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
			// Polls once per coroutine step until the save completes.
			while (!saver.Finished)
			{
				yield return 0;
			}
			this.Finished = true;
			this.RemoveSelf();
			yield break;
		}
	}
}
