/*
 * Holds an enemy's arrows as an ordered list used from the front. UseArrow and Next read index 0,
 * while AddArrow puts special arrows at the front and normal ones at the back, so specials are
 * used first.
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
            Arrows = new List<ArrowTypes>(arrows);
		}

        public EnemyArrowList()
        {
            Arrows = new List<ArrowTypes>();
        }

        public ArrowTypes? Next
        {
            get
            {
                if (Arrows.Count == 0)
                    return null;
                return Arrows[0];
            }
        }

        public bool Full
        {
            get
            {
                // True at three or more arrows; AddArrow does not check it.
                return Arrows.Count >= MAX_ARROWS;
            }
        }

        public bool Empty
        {
            get
            {
                return Arrows.Count == 0;
            }
        }

        public void AddArrow(ArrowTypes arrow)
        {
            if (arrow == ArrowTypes.Normal)
                Arrows.Add(arrow);
            else
                Arrows.Insert(0, arrow);
        }

        public ArrowTypes UseArrow()
        {
            // On an empty list the List indexer throws, so check Empty before calling.
            ArrowTypes arrow = Arrows[0];
            Arrows.RemoveAt(0);
            return arrow;
        }
	}
}
