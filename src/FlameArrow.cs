/*
 * Defines an arrow with its own flame sprite, a buried variant and a trail of fire particles. It
 * reports the Flame type and cannot be collected.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class FlameArrow : Arrow
	{
		private Image image;

		public FlameArrow(LevelEntity owner, Vector2 position, float direction)
			: base(owner, position, direction, 4f)
		{
			Tag(GameTags.Pickup);
		}

		protected override void InitImage()
		{
			if (Graphics != null)
			{
				// Removes any earlier images first, so calling this again does not stack sprites.
				Remove(Graphics);
			}
			image = new Image(Game.Atlas["arrows/flameArrow"]);
			image.Origin = new Vector2(11, 3);
			Graphics = new Image[] { image };
			Add(Graphics);
		}

		protected override void InitBuriedImage()
		{
			// Depends on InitImage having already created the image.
			image.SwapSubtexture(Game.Atlas["arrows/flameArrowBuried"]);
		}

		public override void Update()
		{
			base.Update();
			// Emits every second frame, 6 pixels behind the tip along the flight direction. The
			// spread box is rotated to match the direction, and Abs keeps its extents positive.
			if (Level.OnInterval(2))
				Level.Particles.Emit(Particles.FlameArrowFire, 1, Position + Calc.AngleToVector(Direction, -6f) + new Vector2(0, 1), Calc.Abs(Calc.Rotate(new Vector2(4, 2), Direction)));
		}

		public override ArrowTypes ArrowType
		{
			get
			{
				return ArrowTypes.Flame;
			}
		}

		public override bool IsCollectible
		{
			get
			{
				return false;
			}
		}
	}
}
