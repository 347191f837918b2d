/*
 * Builds the versus awards list once, when the page is constructed, then scrolls and draws it. For
 * each award the constructor sums the saved counts over all archers and keeps that total as text.
 * It takes its colour from the archer with the highest count and picks a sprite variant depending
 * on whether the total is zero. Update moves scrollY while the page is on screen, and Render lays
 * out rows from scrollY and fades them near the top and bottom edges. The tween callbacks set
 * masterAlpha, which scales every colour drawn.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Linq;
using System.Globalization;

namespace TowerFall
{
	public class ArchivesAwardsPage : ArchivesPage
	{
		public ArchivesAwardsPage()
			: base("AWARDS")
		{
			titles = new string[VersusAwards.Awards.Length];
			numbers = new string[VersusAwards.Awards.Length];
			totals = new string[VersusAwards.Awards.Length];
			colors = new Color[VersusAwards.Awards.Length];
			sprites = new Sprite<int>[VersusAwards.Awards.Length];
			this.locked = TFGame.MenuAtlas["awards/locked"];
			// A fixed seed makes tie-breaks between archers come out the same every time the page
			// is built; PopRandom at the end restores the previous generator.
			Calc.PushRandom(0);
			for (int i = 0; i < this.totals.Length; i++)
			{
				ulong total = 0UL;
				ulong highest = 0UL;
				// -1 means no archer has been picked yet, so the first entry is always taken as
				// the leader.
				int leader = -1;
				for (int j = 0; j < SaveData.Instance.Stats.Awards[i].Length; j++)
				{
					ulong count = SaveData.Instance.Stats.Awards[i][j];
					if (leader == -1 || count > highest)
					{
						highest = count;
						leader = j;
					}
					else if (count == highest)
					{
						// On an equal count the leader is swapped at random, so archers tied for
						// the top share the colour choice.
						leader = Calc.Choose<int>(Calc.Random, leader, j);
					}
					total += count;
				}
				this.titles[i] = VersusAwards.Awards[i].Name.ToUpper(CultureInfo.InvariantCulture);
				this.numbers[i] = (i + 1).ToString() + ".";
				this.totals[i] = total.ToString();
				this.colors[i] = ArcherData.Archers[leader].ColorA;
				// The sprite variant is chosen by whether the award has never been earned by
				// anyone.
				this.sprites[i] = VersusAwards.Awards[i].GetSprite(total == 0UL);
			}
			// Rows are 24 apart but the limit uses 21.6 per award; for example, 10 awards allow
			// scrolling to 216.
			this.maxScrollY = (float)VersusAwards.Awards.Length * 21.6f;
			base.Add(this.arrowSine = new SineWave(120));
			Calc.PopRandom();
		}
		public override void Update()
		{
			base.Update();
			if (this.IsOnscreen)
			{
				if (MenuInput.DownCheck)
				{
					// Scrolls 4 units per frame scaled by TimeMult. The return makes down win when
					// both directions are held.
					this.scrollY = Math.Min(this.maxScrollY, this.scrollY + 4f * Engine.TimeMult);
					return;
				}
				if (MenuInput.UpCheck)
				{
					this.scrollY = Math.Max(0f, this.scrollY - 4f * Engine.TimeMult);
				}
			}
		}
		public override void Render()
		{
			for (int i = 0; i < VersusAwards.Awards.Length; i++)
			{
				Vector2 rowPosition = this.Position + new Vector2(-35f, 5f);
				rowPosition.Y += (float)(i * 24) - this.scrollY;
				// Rows above 62 are skipped, and the loop stops past 235 because every later row
				// sits lower still.
				if (rowPosition.Y >= 62f)
				{
					if (rowPosition.Y > 235f)
					{
						break;
					}
					float alpha;
					if (rowPosition.Y < 120f)
					{
						// Fades in over the 8 units below 62, so a row at y 66 gets alpha 0.5.
						alpha = (rowPosition.Y - 62f) / 8f;
						alpha = MathHelper.Clamp(alpha, 0f, 1f) * this.masterAlpha;
					}
					else
					{
						// Fades out between 220 and 235; y 227.5 gives 0.5, and y 200 clamps to 1.
						alpha = 1f - (rowPosition.Y - 220f) / 15f;
						alpha = MathHelper.Clamp(alpha, 0f, 1f) * this.masterAlpha;
					}
					// The total is stored as text, so "0" marks an award nobody has earned, which
					// is drawn as the locked icon without title or banner.
					if (this.totals[i] != "0")
					{
						Draw.TextJustify(TFGame.Font, this.titles[i], rowPosition + new Vector2(-6f, 0f), Color.White * alpha, new Vector2(0f, 0.5f));
						Draw.TextureCentered(TFGame.MenuAtlas["awardBanner"], rowPosition + new Vector2(145f, 0f), this.colors[i] * alpha);
						Draw.OutlineTextCentered(TFGame.Font, this.totals[i], rowPosition + new Vector2(145f, -2f), Color.White * alpha, Color.Black * alpha);
						this.sprites[i].Position = rowPosition + new Vector2(-40f, 0f);
						this.sprites[i].Color = Color.White * alpha;
						this.sprites[i].Render();
					}
					else
					{
						Draw.TextureCentered(this.locked, rowPosition + new Vector2(-40f, 0f), Color.White * alpha);
					}
					Draw.TextCentered(TFGame.Font, this.numbers[i], rowPosition + new Vector2(-78f, 0f), Color.White * alpha);
				}
			}
			Subtexture arrow = TFGame.MenuAtlas["portraits/arrow"];
			if (this.scrollY > 0f)
			{
				// The arrow is rotated by -pi/2 to point up while the list is scrolled down, and
				// it bobs with the sine wave.
				Draw.TextureCentered(arrow, this.Position + new Vector2(-130f, 0f + this.arrowSine.Value * 4f), Color.White * this.masterAlpha, 1f, -1.57079637f);
			}
			if (this.scrollY < this.maxScrollY)
			{
				// The downward arrow shows until scrollY reaches maxScrollY.
				Draw.TextureCentered(arrow, this.Position + new Vector2(-130f, 148f + this.arrowSine.Value * 4f), Color.White * this.masterAlpha, 1f, 1.57079637f);
			}
		}
		public override void TweeningIn(float percent)
		{
			this.masterAlpha = percent;
		}
		public override void TweeningOut(float percent)
		{
			this.masterAlpha = 1f - percent;
		}
		private string[] titles;
		private string[] numbers;
		private string[] totals;
		private Color[] colors;
		private Sprite<int>[] sprites;
		private Subtexture locked;
		private float scrollY;
		private float maxScrollY;
		private SineWave arrowSine;
		private float masterAlpha = 1f;
	}
}
