/*
 * Carries one input snapshot by value, plus a signed two-way facing.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public struct InputState
	{
		public bool JumpCheck;
		public bool JumpPressed;
		public bool ShootCheck;
		public bool ShootPressed;
		public bool AltShootCheck;
		public bool AltShootPressed;
		public bool DodgeCheck;
		public bool DodgePressed;
		public bool ArrowsPressed;
		public int MoveX;
		public int MoveY;
		public Vector2 AimAxis;
	}
	/// <summary>
	/// Right is 1 and Left is -1, yet default(Facing) is 0, matching neither.
	/// </summary>
	public enum Facing
	{
		Right = 1,
		Left = -1
	}
}
