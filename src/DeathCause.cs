/*
 * Names thirteen causes of death and, separately, three death types whose zero default is Normal.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public enum DeathCause
	{
		Arrow,
		Explosion,
		Brambles,
		JumpedOn,
		Lava,
		Shock,
		SpikeBall,
		FallingObject,
		Squish,
		Curse,
		Miasma,
		Enemy,
		Chalice
	}
	public enum DeathType
	{
		Normal,
		Self,
		Team
	}
}
