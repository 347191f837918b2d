/*
 * Plays the wave banner: every wave numeral rises into a row, the current one grows with a shield
 * behind it, then all of them fall away and the entity removes itself. The coroutine starts one
 * tween per numeral, five frames apart, and sets Finished just before removal, so a caller can
 * poll it.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections;

namespace TowerFall
{
	public class QuestWavesHUD : Entity
	{
		public bool Finished { get; private set; }

		public QuestWavesHUD(int currentWave, int totalWaves) : base(3)
		{
			Depth = -100;
			Add(new Coroutine(Sequence(currentWave, totalWaves)));
		}

		private IEnumerator Sequence(int currentWave, int totalWaves)
		{
			bool hardcore = (Scene as Level).Session.MatchSettings.QuestHardcoreMode;
			Image shield = new Image(TFGame.Atlas[hardcore ? "quest/shieldHardcore" : "quest/shield"], null);
			shield.CenterOrigin();
			shield.Color = Color.Transparent;
			shield.Scale = Vector2.One * 0.5f;
			shield.X = GetWaveX(currentWave, totalWaves);
			Add(shield);

			// currentWave must lie in 0..totalWaves-1, or indexing numerals throws.
			Sprite<int>[] numerals = new Sprite<int>[totalWaves];
			Sounds.sfx_waveAppear.Play(160f, 1f);
			for (int i = 0; i < totalWaves; i++)
			{
				bool isCurrentWave = i == currentWave;
				Sprite<int> sprite = (numerals[i] = TFGame.SpriteData.GetSpriteInt("WaveNumerals"));
				sprite.CurrentFrame = i;
				sprite.X = GetWaveX(i, totalWaves);
				sprite.Color = Color.Transparent;
				if (!isCurrentWave)
				{
					Add(sprite);
				}
			}
			// The current numeral is added after the others so it renders on top of them.
			Add(numerals[currentWave]);
			for (int i = 0; i < totalWaves; i++)
			{
				bool isCurrent = i == currentWave;
				// n and isCurrent are declared inside the loop, so each tween's delegate captures
				// its own numeral and flag.
				Sprite<int> n = numerals[i];
				Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.BackOut, 30, true);
				tween.OnUpdate = delegate(Tween t)
				{
					n.Y = MathHelper.Lerp(130f, 100f, t.Eased);
					n.Color = Color.White * t.Eased;
					if (isCurrent)
					{
						// The shield copies the current numeral's position and fade, so the two
						// move as one.
						shield.Y = n.Y;
						shield.Color = n.Color;
					}
				};
				Add(tween);
				yield return 5;
			}
			yield return 30;
			Sounds.sfx_waveScale.Play(160f, 1f);
			Sprite<int> n2 = numerals[currentWave];
			Tween t2 = Tween.Create(Tween.TweenMode.Oneshot, Ease.BackOut, 20, true);
			t2.OnUpdate = delegate(Tween t)
			{
				n2.Scale = Vector2.One * MathHelper.Lerp(1f, 2f, t.Eased);
				shield.Scale = Vector2.One * MathHelper.Lerp(0.5f, 1f, t.Eased);
			};
			Add(t2);
			yield return 40;
			Sounds.sfx_waveDisappear.Play(160f, 1f);
			for (int i = 0; i < numerals.Length; i++)
			{
				Sprite<int> n = numerals[i];
				bool doShield = i == currentWave;
				Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.BackIn, 30, true);
				tween.OnUpdate = delegate(Tween t)
				{
					n.Y = MathHelper.Lerp(100f, 130f, t.Eased);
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
			yield break;
		}

		private float GetWaveX(int waveNum, int totalWaves)
		{
			// Centres the row on x 160 with 24 pixels between numerals: for 3 waves diff is 48,
			// which gives 136, 160 and 184.
			int diff = (totalWaves - 1) * 24;
			return (float)(160 - diff / 2 + waveNum * 24);
		}
	}
}
