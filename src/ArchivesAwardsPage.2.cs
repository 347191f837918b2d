/*
 * Lists every award from saved versus statistics as a scrolling column of rows: rank number, icon,
 * title, times won, and a banner tinted with the colour that won it most. The constructor works
 * out every string, colour and sprite once. Update only moves scrollY, and Render places and fades
 * the rows from it. masterAlpha, set by the tween callbacks, scales every colour drawn.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System;

namespace TowerFall
{
	public class ArchivesAwardsPage : ArchivesPage
	{
		private float masterAlpha = 1f;
		
		private string[] titles;

		private string[] descriptions;

		private string[] numbers;

		private string[] totals;

		private Color[] colors;

		private Sprite<int>[] sprites;

		private Subtexture locked;

		private float scrollY;

		private float maxScrollY;

		private SineWave arrowSine;

		public ArchivesAwardsPage() : base("AWARDS")
		{
			titles = new string[VersusAwards.Awards.Length];
			descriptions = new string[VersusAwards.Awards.Length];
			numbers = new string[VersusAwards.Awards.Length];
			totals = new string[VersusAwards.Awards.Length];
			colors = new Color[VersusAwards.Awards.Length];
			sprites = new Sprite<int>[VersusAwards.Awards.Length];
			locked = TFGame.MenuAtlas["awards/locked"];
			// A fixed seed makes the tie-breaks below pick the same colour each time the page is
			// built; PopRandom restores the previous random state.
			Calc.PushRandom(0);
			for (int i = 0; i < totals.Length; i++)
			{
				ulong total = 0uL;
				ulong best = 0uL;
				int bestIndex = -1;
				// Each inner array holds one count per player colour, so j also indexes
				// Player.Colors. For counts 3, 5, 5 the best becomes index 1, then the tie at
				// index 2 keeps 1 or takes 2.
				for (int j = 0; j < SaveData.Instance.Stats.Awards[i].Length; j++)
				{
					ulong count = SaveData.Instance.Stats.Awards[i][j];
					if (bestIndex == -1 || count > best)
					{
						best = count;
						bestIndex = j;
					}
					else if (count == best)
					{
						bestIndex = Calc.Choose(Calc.Random, bestIndex, j);
					}
					total += count;
				}
				titles[i] = VersusAwards.Awards[i].Name.ToUpper();
				descriptions[i] = VersusAwards.Awards[i].Description.ToUpper();
				numbers[i] = i + 1 + ".";
				totals[i] = total.ToString();
				colors[i] = Player.Colors[bestIndex];
				sprites[i] = VersusAwards.Awards[i].GetSprite(total == 0);
			}
			// The list scrolls 21 pixels per award, so 10 awards allow 210 pixels.
			maxScrollY = VersusAwards.Awards.Length * 21;
			Add(arrowSine = new SineWave(120));
			Calc.PopRandom();
		}

		public override void Update()
		{
			base.Update();
			if (IsOnscreen)
			{
				if (MenuInput.DownCheck)
				{
					// Moves 4 pixels per frame, scaled by Engine.TimeMult and clamped to the range
					// 0 to maxScrollY.
					scrollY = System.Math.Min(maxScrollY, scrollY + 4f * Engine.TimeMult);
				}
				else if (MenuInput.UpCheck)
				{
					scrollY = System.Math.Max(0f, scrollY - 4f * Engine.TimeMult);
				}
			}
		}

		public override void Render()
		{
			int i = 0;
			while (i < VersusAwards.Awards.Length)
			{
				Vector2 position = Position + new Vector2(-35f, 5f);
				position.Y = position.Y + (i * 24 - scrollY);
				// Rows above 62 are skipped. Since y grows with i, the first row below 235 ends
				// the loop.
				if (position.Y >= 62f)
				{
					if (position.Y > 235f)
					{
						break;
					}
					float alphaMult = masterAlpha;
					// Upper rows fade in between 62 and 70, and lower rows fade out between 220
					// and 235; a row at y 66 gets alpha 0.5.
					if (position.Y < 120f)
					{
						alphaMult = (position.Y - 62f) / 8f;
						alphaMult = MathHelper.Clamp(alphaMult, 0f, 1f) * masterAlpha;
					}
					else
					{
						alphaMult = 1f - (position.Y - 220f) / 15f;
						alphaMult = MathHelper.Clamp(alphaMult, 0f, 1f) * masterAlpha;
					}
					// Awards never won show only the locked icon and their number.
					if (totals[i] != "0")
					{
						Draw.TextJustify(TFGame.Font, titles[i], position + new Vector2(-6f, 0f), Color.White * alphaMult, new Vector2(0f, 0.5f));
						Draw.TextureCentered(TFGame.MenuAtlas["awardBanner"], position + new Vector2(145f, 0f), colors[i] * alphaMult);
						Draw.OutlineTextCentered(TFGame.Font, totals[i], position + new Vector2(145f, -2f), Color.White * alphaMult, Color.Black * alphaMult);
						sprites[i].Position = position + new Vector2(-40f, 0f);
						sprites[i].Color = Color.White * alphaMult;
						sprites[i].Render();
					}
					else
					{
						Draw.TextureCentered(locked, position + new Vector2(-40f, 0f), Color.White * alphaMult);
					}
					Draw.TextCentered(TFGame.Font, numbers[i], position + new Vector2(-78f, 0f), Color.White * alphaMult);
				}
				i++;
			}
			Subtexture subtexture = TFGame.MenuAtlas["portraits/arrow"];
			// The arrows show while more of the list lies above or below, and both bob 4 pixels
			// with arrowSine.
			if (scrollY > 0f)
			{
				Draw.TextureCentered(subtexture, Position + new Vector2(-130f, 0f + arrowSine.Value * 4f), Color.White * masterAlpha, 1f, -(float)System.Math.PI/2);
			}
			if (scrollY < maxScrollY)
			{
				Draw.TextureCentered(subtexture, Position + new Vector2(-130f, 148f + arrowSine.Value * 4f), Color.White * masterAlpha, 1f, (float)System.Math.PI/2);
			}
		}

		public override void TweeningIn(float percent)
		{
			masterAlpha = percent;
		}

		public override void TweeningOut(float percent)
		{
			masterAlpha = 1f - percent;
		}
	}
}
