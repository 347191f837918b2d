/*
 * Abstract base for a dropped hat actor that wraps at screen edges and keeps its owner's player
 * index. CreateHat picks the subclass from the hat state and the archer's hat material, and
 * returns null whenever no hat should appear.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public abstract class Hat : Actor
	{
		/// <summary>
		/// Hides the inherited member; subclasses move using this field.
		/// </summary>
		public new Vector2 Speed;

		public Hat(Vector2 position, int ownerIndex) : base(position)
		{
			Depth = -52;
			ScreenWrap = true;
			Tag(GameTags.Hat);
			PlayerIndex = ownerIndex;
		}

		public static Hat CreateHat(ArcherData data, Allegiance teamColor, Player.HatStates hatState, Vector2 position, Arrow arrow, bool flipped, int ownerIndex)
		{
			switch (hatState)
			{
			case Player.HatStates.NoHat:
				return null;
			case Player.HatStates.Normal:
				if (data.StartNoHat)
				{
					return null;
				}
				// No hat is created when the archer has no texture for this team colour.
				if (data.Hat[teamColor] == null)
				{
					return null;
				}
				// The fall sound plays only when an arrow knocked the hat off.
				if (arrow != null)
				{
					Sounds.char_hatFall.Play(position.X, 1f);
				}
				switch (data.Hat.Material)
				{
				case ArcherData.HatMaterials.Default:
					return new DefaultHat(data, teamColor, position, flipped, arrow, ownerIndex);
				case ArcherData.HatMaterials.Wood:
					return new WoodenHat(data, teamColor, position, flipped, arrow, ownerIndex);
				case ArcherData.HatMaterials.Steel:
					return new SteelHat(data, teamColor, position, flipped, arrow, ownerIndex);
				// Any unlisted material falls back to the default hat.
				default:
					return new DefaultHat(data, teamColor, position, flipped, arrow, ownerIndex);
				}
			case Player.HatStates.Crown:
				if (arrow != null)
				{
					Sounds.char_crownFall.Play(position.X, 1f);
				}
				return new Crown(position, arrow, ownerIndex);
			default:
				return null;
			}
		}

		public int PlayerIndex
		{
			get;
			private set;
		}

		public abstract Player.HatStates HatState
		{
			get;
		}

		public abstract bool CanPickUp(ArcherData archerData);
	}
}
