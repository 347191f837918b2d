/*
 * Stores a team allegiance for each of four players, all set to the same starting value, and
 * exposes them by player index.
 */
using System;

namespace TowerFall
{
	public class MatchTeams
	{
		public Allegiance player1Team;
		public Allegiance player2Team;
		public Allegiance player3Team;
		public Allegiance player4Team;

		public MatchTeams(Allegiance start)
		{
			this.player1Team = this.player2Team = this.player3Team = this.player4Team = start;
		}

		/// <summary>
		/// Maps indexes 0 to 3 onto the four fields; any other index throws on both get and set.
		/// </summary>
		public Allegiance this[int index]
		{
			get
			{
				switch (index)
				{
					case 0:
						return this.player1Team;
					case 1:
						return this.player2Team;
					case 2:
						return this.player3Team;
					case 3:
						return this.player4Team;
					default:
						throw new Exception("Index out of bounds!");
				}
			}
			set
			{
				switch (index)
				{
					case 0:
						this.player1Team = value;
						break;
					case 1:
						this.player2Team = value;
						break;
					case 2:
						this.player3Team = value;
						break;
					case 3:
						this.player4Team = value;
						break;
					default:
						throw new Exception("Index out of bounds!");
				}
			}
		}
	}
}
