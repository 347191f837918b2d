/*
 * Stands in for an FNA-only call: FNA's GamePad.SetLightBarEXT(PlayerIndex, Color) sets the light
 * bar colour of a DualShock-style pad. MonoGame has no light bar API, so the call sites route here
 * and the colour is not shown; nothing else depends on it.
 */
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public static class FNAExtensions
	{
		public static void SetLightBarEXT(PlayerIndex index, Color color)
		{
		}
	}
}
