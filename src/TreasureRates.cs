/*
 * Holds per-chest spawn chances and a weighted pickup table, taken from built-in defaults or
 * parsed from XML, and draws pickups from them. GetTreasureSpawns sets how many pickups to make by
 * chaining chance rolls. It then calls GetTreasureSpawn once for each, which makes a weighted pick
 * that skips excluded entries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Monocle;

namespace TowerFall
{
	public class TreasureRates
	{
		public static readonly TreasureRates Default = new TreasureRates(new float[]
		{
			0.6f,
			0.2f,
			0.05f,
			0.02f,
			0.01f
		}, new Pickups[]
		{
			Pickups.BombArrows,
			Pickups.LaserArrows,
			Pickups.BrambleArrows,
			Pickups.Wings,
			Pickups.Arrows,
			Pickups.Shield,
			Pickups.DarkOrb,
			Pickups.TimeOrb,
			default(Pickups)
		}, new float[]
		{
			1f,
			1f,
			1f,
			1f,
			0.75f,
			0.75f,
			0.5f,
			0.5f,
			0.5f
		});

		public Pickups[] Treasures;

		public float[] Rates;

		public float[] ChestChances;

		public TreasureRates(float[] chestChances, Pickups[] treasures, float[] rates)
		{
			this.ChestChances = chestChances;
			this.Treasures = treasures;
			this.Rates = rates;
		}

		public TreasureRates(XmlElement xml)
		{
			// The chance attribute is a comma-separated list of invariant-culture floats. Without
			// it, the default array reference is shared rather than copied.
			if (xml.HasAttribute("chance"))
			{
				string[] chances = Calc.Attr(xml, "chance").Split(new char[]
				{
					','
				});
				this.ChestChances = new float[chances.Length];
				for (int i = 0; i < chances.Length; i++)
				{
					this.ChestChances[i] = Convert.ToSingle(chances[i].Trim(), CultureInfo.InvariantCulture);
				}
			}
			else
			{
				this.ChestChances = TreasureRates.Default.ChestChances;
			}
			// Inner text is a comma-separated list of Name:rate pairs, such as "Shield:0.75". Each
			// name goes through Calc.StringToEnum and each rate is parsed with the invariant
			// culture.
			string[] entries = xml.InnerText.Split(new char[]
			{
				','
			});
			for (int j = 0; j < entries.Length; j++)
			{
				entries[j] = entries[j].Trim();
			}
			this.Treasures = new Pickups[entries.Length];
			this.Rates = new float[entries.Length];
			for (int k = 0; k < entries.Length; k++)
			{
				string[] parts = entries[k].Split(new char[]
				{
					':'
				});
				this.Treasures[k] = Calc.StringToEnum<Pickups>(parts[0].Trim());
				this.Rates[k] = Convert.ToSingle(parts[1].Trim(), CultureInfo.InvariantCulture);
			}
		}

		public Pickups[] GetTreasureSpawns(int maxAmount, List<Pickups> exclusions)
		{
			int count = 0;
			// Each extra pickup needs one more roll to pass, so with the default chances the odds
			// of at least two are 0.6 * 0.2 = 0.12. The count is capped by maxAmount and by the
			// number of chances.
			while (count < maxAmount && count < this.ChestChances.Length && Calc.Chance(Calc.Random, this.ChestChances[count]))
			{
				count++;
			}
			Pickups[] spawns = new Pickups[count];
			for (int i = 0; i < count; i++)
			{
				spawns[i] = this.GetTreasureSpawn(exclusions);
			}
			return spawns;
		}

		public Pickups GetTreasureSpawn(List<Pickups> exclusions)
		{
			float totalRate = 0f;
			for (int i = 0; i < this.Rates.Length; i++)
			{
				if (!exclusions.Contains(this.Treasures[i]))
				{
					totalRate += this.Rates[i];
				}
			}
			float roll = Calc.NextFloat(Calc.Random, totalRate);
			float cumulative = 0f;
			// The last entry is never tested here, so it is the fallback whenever no earlier entry
			// claims the roll, whether or not it is in exclusions. With the defaults and nothing
			// excluded the total is 7.0, and a roll of 2.5 passes cumulative sums 1 and 2 and
			// stops at 3, giving BrambleArrows.
			for (int j = 0; j < this.Rates.Length - 1; j++)
			{
				if (!exclusions.Contains(this.Treasures[j]))
				{
					cumulative += this.Rates[j];
					if (roll < cumulative)
					{
						return this.Treasures[j];
					}
				}
			}
			return this.Treasures[this.Treasures.Length - 1];
		}
	}
}
