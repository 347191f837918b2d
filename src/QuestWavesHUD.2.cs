/*
 * Plays a timed display of the quest's wave numerals: they rise and fade in one after another, the
 * current wave's numeral grows with a shield behind it, then all sink and fade out before the
 * entity removes itself. A single coroutine, started in the constructor, runs the whole sequence
 * by adding one-shot tweens whose update callbacks move and tint the images. The shield copies the
 * current numeral's position and colour. Finished becomes true only after the last fade, so a
 * caller can poll it to wait for the display to end.
 */
using System.Collections;
using System.Collections.Generic;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class QuestWavesHUD : Entity
	{
		public bool Finished { get; private set; }

		public QuestWavesHUD(int currentWave, int totalWaves)
			: base(3)
		{
			Depth = -100;
			Add(new Coroutine(Sequence(currentWave, totalWaves)));
		}

		private IEnumerator Sequence(int currentWave, int totalWaves)
		{
			// Reads the hardcore flag through Scene as Level, so the entity must already be in a
			// Level when the coroutine first steps.
			var shield = new Image(TFGame.Atlas[(Scene as Level).Session.MatchSettings.QuestHardcoreMode ? "quest/shieldHardcore" : "quest/shield"]);
			shield.CenterOrigin();
			shield.Color = Color.Transparent;
			shield.Scale = Vector2.One * 0.5f;
			shield.X = GetWaveX(currentWave, totalWaves);
			Add(shield);

			var images = new Sprite<int>[totalWaves];
			Sounds.sfx_waveAppear.Play(160, 1f);

			for (int i = 0; i < totalWaves; i++)
			{
				bool isCurrent = i == currentWave;
				var img = TFGame.SpriteData.GetSpriteInt("WaveNumerals");
				images[i] = img;
				img.CurrentFrame = i;
				img.X = GetWaveX(i, totalWaves);
				img.Color = Color.Transparent;
				if (!isCurrent)
					Add(img);
			}
			Add(images[currentWave]);

			for (int i = 0; i < totalWaves; i++)
			{
				bool isCurrent = i == currentWave;
				var n = images[i];

				Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.BackOut, 30, true);
				tween.OnUpdate = delegate(Tween t)
				{
					// n and isCurrent are declared inside the loop, so each callback captures its
					// own numeral, and the 5 yielded after each tween staggers the starts.
					n.Y = MathHelper.Lerp(130, 100, t.Eased);
					n.Color = Color.White * t.Eased;
					if (isCurrent)
					{
						shield.Y = n.Y;
						shield.Color = n.Color;
					}
				};
				Add(tween);

				yield return 5;
			}

			yield return 30;

			{
				Sounds.sfx_waveScale.Play(160, 1f);
				var n = images[currentWave];

				Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.BackOut, 20, true);
				tween.OnUpdate = delegate(Tween t)
				{
					n.Scale = Vector2.One * MathHelper.Lerp(1f, 2f, t.Eased);
					shield.Scale = Vector2.One * MathHelper.Lerp(0.5f, 1f, t.Eased);
				};
				Add(tween);
			}

			yield return 40;

			Sounds.sfx_waveDisappear.Play(160, 1f);

			for (int i = 0; i < images.Length; i++)
			{
				var n = images[i];
				bool doShield = i == currentWave;

				Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.BackIn, 30, true);
				tween.OnUpdate = delegate(Tween t)
				{
					n.Y = MathHelper.Lerp(100, 130, t.Eased);
					n.Color = Color.White * (1f - t.Eased);
					if (doShield)
					{
						shield.Y = n.Y;
						shield.Color = n.Color;
					}
				};
				Add(tween);

				yield return 5;
			}

			yield return 30;

			Finished = true;
			RemoveSelf();
		}

		/// <summary>
		/// Centres the row on x 160 with 24 between numerals: with 3 waves the span is 48, so the
		/// numerals sit at 136, 160 and 184.
		/// </summary>
		private float GetWaveX(int waveNum, int totalWaves)
		{
			int length = (totalWaves - 1) * 24;
			return 160 - length / 2 + waveNum * 24;
		}
	}
}
