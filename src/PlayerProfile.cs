/*
 * Serializable player record holding a name, the local time it was created and accumulated stats,
 * plus a shared guest profile.
 */
using System;


namespace TowerFall
{
	[Serializable]
	public class PlayerProfile
	{
		public static PlayerProfile Guest = new PlayerProfile("GUEST");

		public string Name;
		public DateTime CreationDate;
		public Stats Stats;

		public PlayerProfile(string name)
		{
			Name = name;
			CreationDate = DateTime.Now;
		}
	}
}
