/*
 * Picks options at random with a probability proportional to each option's weight.
 */
using System;
using System.Collections.Generic;

namespace Monocle
{
	public class WeightedList<T>
	{
		public WeightedList()
		{
			options = new List<T>();
			weights = new List<float>();
		}

		public void Add(T option, float weight)
		{
			options.Add(option);
			weights.Add(weight);
			totalWeight += weight;
		}

		public T GetChoice(Random random)
		{
			// Draws a value in the total weight and subtracts weights until it falls inside one.
			// For weights 1 and 3 and a draw of 2.5: 2.5 is not below 1, so 1.5 is left, the loop
			// ends and the second option is returned. The last option is the fallback.
			float weight = Calc.NextFloat(random, totalWeight);
			int i;

			for (i = 0; i < options.Count - 1; i++)
			{
				if (weight < weights[i])
					return options[i];
				weight -= weights[i];
			}
			return options[options.Count - 1];
		}

		public T GetChoice()
		{
			return GetChoice(Calc.Random);
		}

		private List<T> options;
		private List<float> weights;
		private float totalWeight;
	}
}
