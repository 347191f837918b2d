/*
 * Names two game modes; Quest, value zero, is the default.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public enum GameMode
	{
		Quest,
		Versus
	}
}
