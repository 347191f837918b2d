/*
 * Hands out items tier by tier in random order. GetNext always draws from the first tier and drops
 * that tier once its pool is empty or its choose count reaches zero, which moves draws on to the
 * next tier. A choose count of -1 never reaches zero, so that tier lasts until its pool is used
 * up. Clone copies every pool, so drawing from a clone leaves the original untouched.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Monocle
{
	public class TieredList<T>
	{
		private struct Tier
		{
			public int ChooseAmount;
			public List<T> Data;

			public T Get()
			{
				// Only positive counts are decremented, so -1 means no limit.
				if (ChooseAmount > 0)
					ChooseAmount--;

				// Shuffling and then taking the first item picks uniformly at random and removes
				// that item from the pool.
				Calc.Shuffle<T>(Data, new Random());
				var result = Data[0];
				Data.RemoveAt(0);
				return result;
			}
		}

		private List<Tier> tiers;

		public TieredList()
		{
			tiers = new List<Tier>();
		}

		public void ReadTiersFromXML(XmlElement xml, Func<string, T> converter)
		{
			foreach (XmlElement e in xml.GetElementsByTagName("tier"))
			{
				// Example: choose="2" over five items gives two draws before the tier is dropped,
				// and its other three items are never returned.
				int choosen = Calc.AttrInt(e, "choose", -1);
				var set = Calc.ReadCSV(e.InnerText);
				var data = new T[set.Length];
				for (var i = 0; i < data.Length; i++)
					data[i] = converter(set[i]);

				AddTier(data, choosen);
			}
		}

		public void AddTier(T[] data, int chooseAmount = -1)
		{
			tiers.Add(new Tier()
			{
				Data = new List<T>(data),
				ChooseAmount = chooseAmount
			});
		}

		public bool Empty
		{
			get
			{
				return tiers.Count == 0;
			}
		}

		/// <summary>
		/// Precondition: the list must not be Empty, or tiers[0] throws.
		/// </summary>
		public T GetNext()
		{
			var tier = tiers[0];
			var result = tier.Get();
			// Tier is a struct, so the copy changed by Get must be written back, or the
			// ChooseAmount decrement would be lost.
			tiers[0] = tier;
			if (tiers[0].ChooseAmount == 0 || tiers[0].Data.Count == 0)
				tiers.RemoveAt(0);
			return result;
		}

		public List<T> GetAll()
		{
			var list = new List<T>();
			while (!Empty)
				list.Add(GetNext());
			return list;
		}

		public TieredList<T> Clone()
		{
			var clone = new TieredList<T>();
			clone.tiers = new List<Tier>();
			foreach (Tier tier in tiers)
			{
				clone.tiers.Add(new Tier()
				{
					ChooseAmount = tier.ChooseAmount,
					Data = new List<T>(tier.Data)
				});
			}
			return clone;
		}
	}
}
