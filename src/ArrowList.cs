/*
 * Per-player quiver: an ordered list of arrow types where Arrows[0] is the next one fired, capped
 * at MaxArrows, which is 6 by default. The order comes from sortSet. Sorter puts types that sit
 * later in sortSet first, so special types appended there come before Normal and Toy, which
 * AddSortType keeps at the front of sortSet. When the quiver is full, adding pushes out Toy and
 * then Normal arrows before special ones. ToggleSort rotates sortSet to bring a different type to
 * the front.
 */
using System;
using System.Collections.Generic;

namespace TowerFall
{
	public class ArrowList
	{
		public int MaxArrows { get; private set; }
		public List<ArrowTypes> Arrows { get; private set; }
		private List<ArrowTypes> sortSet;

		public ArrowList()
		{
			Arrows = new List<ArrowTypes>();
			sortSet = new List<ArrowTypes>();
			MaxArrows = 6;
		}

		public ArrowList(int startArrows, ArrowTypes arrowType = ArrowTypes.Normal)
			: this()
		{
			for (int i = 0; i < startArrows; i++)
				Arrows.Add(arrowType);

			sortSet.Add(arrowType);
		}

		public ArrowList(ArrowTypes[] arrows)
			: this()
		{
			Arrows = new List<ArrowTypes>(arrows);
			sortSet = new List<ArrowTypes>();

			foreach (ArrowTypes arrow in arrows)
				AddSortType(arrow);

			Arrows.Sort(Sorter);
		}

		public ArrowList(ArrowList list)
		{
			// MaxArrows goes back to 6 here rather than copying the cap from list.
			Arrows = new List<ArrowTypes>(list.Arrows);
			sortSet = new List<ArrowTypes>(list.sortSet);
			MaxArrows = 6;
		}

		public void SetMaxArrows(int max)
		{
			MaxArrows = max;
			// Excess arrows are dropped from the front through UseArrow, which also prunes
			// sortSet.
			while (Arrows.Count > max)
				UseArrow();
		}

		private void AddSortType(ArrowTypes type)
		{
			if (!sortSet.Contains(type))
			{
				if (type == ArrowTypes.Toy)
					sortSet.Insert(0, ArrowTypes.Toy);
				else if (type == ArrowTypes.Normal)
				{
					if (sortSet.Count > 0 && sortSet[0] == ArrowTypes.Toy)
						sortSet.Insert(1, ArrowTypes.Normal);
					else
						sortSet.Insert(0, ArrowTypes.Normal);
				}
				else
					sortSet.Add(type);
			}
		}

		public bool ToggleSort()
		{
			if (sortSet.Count <= 1)
				return false;
			ArrowTypes arrowType = sortSet[sortSet.Count - 1];
			sortSet.RemoveAt(sortSet.Count - 1);
			// Moving the last sortSet type to the front sends it to the back of Arrows. With
			// sortSet [Normal, Bomb, Laser], the order Laser, Bomb, Normal becomes Bomb, Normal,
			// Laser.
			sortSet.Insert(0, arrowType);
			Arrows.Sort(Sorter);
			return true;
		}

		public bool CanAddArrow(ArrowTypes arrow)
		{
			if (Arrows.Count < MaxArrows)
				return true;
			if (IsLowPriorityArrow(arrow))
				return false;
			// A type not yet in sortSet has index -1, so Sorter ranks it above every existing type
			// and it can always replace one.
			foreach (ArrowTypes existing in Arrows)
				if (IsLowPriorityArrow(existing) || Sorter(arrow, existing) > 0)
					return true;
			return false;
		}

		public bool CanForceAddArrow(ArrowTypes arrow)
		{
			if (Arrows.Count < MaxArrows)
				return true;
			
			foreach (ArrowTypes element in Arrows)
				if (element != arrow)
					return true;
			return false;
		}

		public bool CanAddArrows(ArrowTypes[] arrows)
		{
			if (Arrows.Count < MaxArrows)
				return true;
			foreach (ArrowTypes newArrow in arrows)
			{
				if (IsLowPriorityArrow(newArrow))
					continue;
				foreach (ArrowTypes existing in Arrows)
					if (IsLowPriorityArrow(existing) || Sorter(newArrow, existing) > 0)
						return true;
			}
			return false;
		}

		private bool IsLowPriorityArrow(ArrowTypes arrow)
		{
			return arrow == ArrowTypes.Normal || arrow == ArrowTypes.Toy;
		}

		private int GetFirstLowPriority()
		{
			ArrowTypes lowest = ArrowTypes.Normal;
			if (Arrows.Contains(ArrowTypes.Toy))
				lowest = ArrowTypes.Toy;
			for (int i = 0; i < Arrows.Count; i++)
				if (Arrows[i] == lowest)
					return i;
			return -1;
		}

		public void AddArrows(params ArrowTypes[] arrows)
		{
			foreach (ArrowTypes arrow in arrows)
				AddSortType(arrow);

			Arrows.AddRange(arrows);
			Arrows.Sort(Sorter);

			while (Arrows.Count > MaxArrows)
			{
				// Example: six Normals plus one Bomb sort to Bomb followed by six Normals, and the
				// first Normal, at index 1, is removed. With no Toy or Normal left, the entry at
				// index MaxArrows, just past the kept range, is removed.
				int lowP = GetFirstLowPriority();
				if (lowP != -1)
					Arrows.RemoveAt(lowP);
				else
					Arrows.RemoveAt(MaxArrows);
			}
		}

		public void ForceAddArrow(ArrowTypes arrow)
		{
			AddSortType(arrow);

			Arrows.Add(arrow);
			Arrows.Sort(Sorter);

			// The first arrow of a different type in sorted order is evicted. Only a quiver
			// entirely of this type falls through and loses Arrows[0].
			if (Arrows.Count > MaxArrows)
			{
				foreach (ArrowTypes element in Arrows)
				{
					if (element != arrow)
					{
						Arrows.Remove(element);
						return;
					}
				}
			}
			if (Arrows.Count > MaxArrows)
				Arrows.RemoveAt(0);
		}

		public bool HasArrows
		{
			get
			{
				return Arrows.Count > 0;
			}
		}

		public int Count
		{
			get
			{
				return Arrows.Count;
			}
		}

		public ArrowTypes UseArrow()
		{
			// An empty list makes the indexer throw here.
			ArrowTypes arrowType = Arrows[0];
			Arrows.RemoveAt(0);
			if (!Arrows.Contains(arrowType))
				sortSet.Remove(arrowType);
			return arrowType;
		}

		private int Sorter(ArrowTypes a, ArrowTypes b)
		{
			return sortSet.IndexOf(b) - sortSet.IndexOf(a);
		}

		public bool EvenCounts(ArrowList other)
		{
			// A gap of one or less counts as even. Otherwise one arrow moves, a Normal if the
			// longer list has one, else its last and lowest-sorted arrow, so 5 against 2 becomes 4
			// against 3.
			if (Math.Abs(Count - other.Count) <= 1)
				return false;

			ArrowList shorter, longer;
			if (Count < other.Count)
			{
				shorter = this;
				longer = other;
			}
			else
			{
				shorter = other;
				longer = this;
			}

			if (longer.Arrows.Contains(ArrowTypes.Normal))
			{
				longer.Arrows.Remove(ArrowTypes.Normal);
				shorter.AddArrows(ArrowTypes.Normal);
			}
			else
			{
				ArrowTypes lastType = longer.Arrows[longer.Arrows.Count - 1];
				longer.Arrows.RemoveAt(longer.Arrows.Count - 1);
				shorter.AddArrows(lastType);
			}
			return true;
		}

		internal void Clear()
		{
			Arrows.Clear();
		}
	}
}
