/*
 * Holds the shield, wings, invisibility and arrows a player starts with. Every constructor funnels
 * into the four-argument one, either copying a live player's state or starting bare with a given
 * or trial-defined count of normal arrows.
 */
namespace TowerFall
{
	public struct PlayerInventory
	{
		public static readonly PlayerInventory Default = new PlayerInventory(false, false, false, new ArrowList(3, ArrowTypes.Normal));

		public ArrowList Arrows;
		public bool Shield;
		public bool Wings;
		public bool Invisible;
		public bool SpeedBoots;

		public PlayerInventory(bool shield, bool wings, bool invisible, ArrowList arrows)
		{
			this.Shield = shield;
			this.Wings = wings;
			this.Invisible = invisible;
			this.Arrows = arrows;
		}
		
		public PlayerInventory(Player player) : this(player.HasShield, player.HasWings, player.Invisible, player.Arrows)
		{
			SpeedBoots = player.HasSpeedBoots;
		}

		public PlayerInventory(ArrowList arrows) : this(false, false, false, arrows)
		{
		}

		public PlayerInventory(TrialsLevelData trialData) : this(false, false, false, new ArrowList(trialData.Arrows, ArrowTypes.Normal))
		{
		}

		/// <summary>
		/// A copy with its own arrow list, so filling one inventory leaves the other untouched.
		/// </summary>
		public PlayerInventory Clone()
		{
			PlayerInventory clone = new PlayerInventory(Shield, Wings, Invisible, new ArrowList(Arrows));
			clone.SpeedBoots = SpeedBoots;
			return clone;
		}
	}
}
