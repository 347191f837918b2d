/*
 * Keeps a player's arrows as a list of at most six types, ordered by sortSet. Types later in
 * sortSet come first in the list and are fired first. Toy and Normal are placed at the front of
 * sortSet, so they are fired last and are the ones dropped when the cap is exceeded. ToggleSort
 * rotates sortSet to bring another type to the front of the list, and a type leaves sortSet when
 * its last arrow is used.
 */
using System;
using System.Collections.Generic;

namespace TowerFall
{
	public class ArrowList
    {
        public const int MAX_ARROWS = 6;

		public List<ArrowTypes> Arrows { get; private set; }

		public ArrowList()
		{
			this.Arrows = new List<ArrowTypes>();
			this.sortSet = new List<ArrowTypes>();
		}

		public ArrowList(int startArrows, ArrowTypes arrowType = ArrowTypes.Normal)
			: this()
		{
			for (int i = 0; i < startArrows; i++)
			{
				this.Arrows.Add(arrowType);
			}
			this.sortSet.Add(arrowType);
		}

		public ArrowList(ArrowTypes[] arrows) : this()
		{
			this.Arrows = new List<ArrowTypes>(arrows);
			this.sortSet = new List<ArrowTypes>();
			foreach (ArrowTypes type in arrows)
			{
				this.AddSortType(type);
			}
			this.Arrows.Sort(new Comparison<ArrowTypes>(this.Sorter));
        }

        public ArrowList(ArrowList list)
        {
            this.Arrows = new List<ArrowTypes>(list.Arrows);
            this.sortSet = new List<ArrowTypes>(list.sortSet);
        }

		/// <summary>
		/// Toy always goes to index 0 and Normal right after it, so these low-priority types sort
		/// to the end of Arrows. Any other type is appended, so it sorts ahead of types added
		/// earlier.
		/// </summary>
		private void AddSortType(ArrowTypes type)
		{
			if (this.sortSet.Contains(type))
			{
				return;
			}
			if (type == ArrowTypes.Toy)
			{
				this.sortSet.Insert(0, ArrowTypes.Toy);
			}
			else if (type == ArrowTypes.Normal)
			{
				if (this.sortSet.Count > 0 && this.sortSet[0] == ArrowTypes.Toy)
				{
					this.sortSet.Insert(1, ArrowTypes.Normal);
				}
				else
				{
					this.sortSet.Insert(0, ArrowTypes.Normal);
				}
			}
			else
			{
				this.sortSet.Add(type);
			}
		}

		public bool ToggleSort()
		{
			if (this.sortSet.Count <= 1)
				return false;
			// Moving the last type to index 0 sends it to the back of Arrows: sortSet [Toy,
			// Normal] with Arrows [Normal, Toy] becomes [Normal, Toy] with Arrows [Toy, Normal].
			ArrowTypes type = this.sortSet[this.sortSet.Count - 1];
			this.sortSet.RemoveAt(this.sortSet.Count - 1);
			this.sortSet.Insert(0, type);
			this.Arrows.Sort(new Comparison<ArrowTypes>(this.Sorter));
			return true;
		}

		public bool CanAddArrow(ArrowTypes arrow)
		{
			if (this.Arrows.Count < MAX_ARROWS)
			{
				return true;
			}
			if (this.IsLowPriorityArrow(arrow))
			{
				return false;
			}
			foreach (ArrowTypes type in this.Arrows)
			{
				// When the list is full, a new type is accepted if some held arrow is low priority
				// or ranks below it. A type not yet in sortSet has index -1, so the comparison is
				// positive for every held type.
				if (this.IsLowPriorityArrow(type) || this.Sorter(arrow, type) > 0)
				{
					return true;
				}
			}
			return false;
		}

		public bool CanAddArrows(ArrowTypes[] arrows)
		{
			if (this.Arrows.Count < MAX_ARROWS)
			{
				return true;
			}
			foreach (ArrowTypes arrow in arrows)
			{
				if (!this.IsLowPriorityArrow(arrow))
				{
					foreach (ArrowTypes type in this.Arrows)
					{
						if (this.IsLowPriorityArrow(type) || this.Sorter(arrow, type) > 0)
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		private bool IsLowPriorityArrow(ArrowTypes arrow)
		{
			return (arrow == ArrowTypes.Normal) || (arrow == ArrowTypes.Toy);
		}

		private int GetFirstLowPriority()
		{
			ArrowTypes lowPriority = ArrowTypes.Normal;
			if (this.Arrows.Contains(ArrowTypes.Toy))
			{
				lowPriority = ArrowTypes.Toy;
			}
			for (int i = 0; i < this.Arrows.Count; i++)
			{
				if (this.Arrows[i] == lowPriority)
				{
					return i;
				}
			}
			return -1;
		}

		public void AddArrows(params ArrowTypes[] arrows)
		{
			foreach (ArrowTypes type in arrows)
			{
				this.AddSortType(type);
			}
			this.Arrows.AddRange(arrows);
			this.Arrows.Sort(new Comparison<ArrowTypes>(this.Sorter));
			// Trims back to six by removing the first Toy if any is held, otherwise the first
			// Normal. If neither is held, it removes index six, the lowest-ranked extra arrow.
			while (this.Arrows.Count > MAX_ARROWS)
			{
				int lowPriority = this.GetFirstLowPriority();
				if (lowPriority != -1)
				{
					this.Arrows.RemoveAt(lowPriority);
				}
				else
				{
					this.Arrows.RemoveAt(MAX_ARROWS);
				}
			}
		}

		public bool HasArrows
		{
			get
			{
				return this.Arrows.Count > 0;
			}
		}

		public int Count
		{
			get
			{
				return this.Arrows.Count;
			}
		}

		public ArrowTypes UseArrow()
		{
			// Throws on an empty list, so check HasArrows first.
			ArrowTypes arrow = this.Arrows[0];
			this.Arrows.RemoveAt(0);
			if (!this.Arrows.Contains(arrow))
				this.sortSet.Remove(arrow);
			return arrow;
		}
				
		private int Sorter(ArrowTypes a, ArrowTypes b)
		{
			return this.sortSet.IndexOf(b) - this.sortSet.IndexOf(a);
        }

		List<ArrowTypes> sortSet;
	}
}
