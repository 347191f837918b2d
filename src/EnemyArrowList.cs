/*
 * Holds an enemy's arrows in firing order. Next and UseArrow read the front, and special arrows
 * are inserted there while Normal arrows go to the back, so specials are fired first. Full reports
 * three or more, but AddArrow adds regardless.
 */
using System.Collections.Generic;

namespace TowerFall
{
	public class EnemyArrowList
	{
		private const int MAX_ARROWS = 3;
		public List<ArrowTypes> Arrows { get; private set; }

		public EnemyArrowList(params ArrowTypes[] arrows)
		{
			this.Arrows = new List<ArrowTypes>(arrows);
		}

		public EnemyArrowList()
		{
			this.Arrows = new List<ArrowTypes>();
		}

		public ArrowTypes? Next
		{
			get
			{
				if (this.Arrows.Count == 0)
				{
					return null;
				}
				return new ArrowTypes?(this.Arrows[0]);
			}
		}

		public bool Full
		{
			get
			{
				// The literal 3 is the same value as MAX_ARROWS.
				return this.Arrows.Count >= 3;
			}
		}

		public bool Empty
		{
			get
			{
				return this.Arrows.Count == 0;
			}
		}

		public void AddArrow(ArrowTypes arrow)
		{
			// For example, holding [Normal] and adding Bomb gives [Bomb, Normal], and adding
			// Normal then gives [Bomb, Normal, Normal].
			if (arrow == ArrowTypes.Normal)
			{
				this.Arrows.Add(arrow);
				return;
			}
			this.Arrows.Insert(0, arrow);
		}

		public ArrowTypes UseArrow()
		{
			// Requires a non-empty list. An empty one throws from the List indexer.
			ArrowTypes result = this.Arrows[0];
			this.Arrows.RemoveAt(0);
			return result;
		}
	}
}
