/*
 * The settings of one kind of particle: its texture (the engine's particle dot when Source is
 * null), colour (switching to Color2 every ColorSwitch frames, once or in a loop), speed and
 * direction with their random ranges, per-frame acceleration and speed multiplier, life in frames,
 * size, whether it shrinks as it dies and how it is rotated. Speed, size and life get up to
 * their range added at random; the direction is spread by DirectionRange around Direction.
 */
using System;
using Microsoft.Xna.Framework;

namespace Monocle
{
	public class ParticleType
	{
		public Subtexture Source;
		public Color Color = Color.White;
		public Color Color2 = Color.White;
		public int ColorSwitch;
		public bool ColorSwitchLoop = true;
		public float Speed;
		public float SpeedRange;
		public float SpeedMultiplier = 1f;
		public float Direction;
		public float DirectionRange;
		public Vector2 Acceleration;
		public int Life = 30;
		public int LifeRange;
		public float Size = 1f;
		public float SizeRange;
		public bool ScaleOut;
		public bool Rotated;
		public bool RandomRotate;

		public ParticleType()
		{
		}

		public ParticleType(ParticleType copy)
		{
			Source = copy.Source;
			Color = copy.Color;
			Color2 = copy.Color2;
			ColorSwitch = copy.ColorSwitch;
			ColorSwitchLoop = copy.ColorSwitchLoop;
			Speed = copy.Speed;
			SpeedRange = copy.SpeedRange;
			SpeedMultiplier = copy.SpeedMultiplier;
			Direction = copy.Direction;
			DirectionRange = copy.DirectionRange;
			Acceleration = copy.Acceleration;
			Life = copy.Life;
			LifeRange = copy.LifeRange;
			Size = copy.Size;
			SizeRange = copy.SizeRange;
			ScaleOut = copy.ScaleOut;
			Rotated = copy.Rotated;
			RandomRotate = copy.RandomRotate;
		}
	}
}
