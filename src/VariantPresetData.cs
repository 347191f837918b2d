/*
 * Serializable list of variant names, split from a comma-separated string, e.g. "a,b" gives two
 * entries.
 */
using System;

namespace TowerFall
{
	[Serializable]
	public class VariantPresetData
	{
		public String[] Variants;

		public VariantPresetData()
		{
		}

		public VariantPresetData(String data)
		{
			Variants = data.Split(',');
		}
	}
}
