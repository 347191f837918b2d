/*
 * A 40x40 solid that collects push directions and moves only when resolved. Push adds to a running
 * total, and ResolvePushBlocks runs Resolve on every tagged block and then zeroes each total, so a
 * frame's pushes must come before that call.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;
using System.Xml;

namespace TowerFall
{
	public class PushBlock : Solid
	{
		private const float PUSH_ACCEL = 0.1f;
		private const float MAX_PUSH = 0.5f;
		private const float GRAVITY = 0.3f;
		private const float MAX_FALL = 2f;

		private int pushAmount;
		private Vector2 speed;

		public PushBlock(Vector2 position)
			: base(position, 40, 40, true)
		{
			Tag(GameTags.PushBlock);
			Add(new Image(Game.Atlas["pushBlock"]));
		}

		public PushBlock(XmlElement xml)
			: this(Calc.Position(xml))
		{
		}

		public void Push(int dir)
		{
			pushAmount += dir;
		}

		public void Resolve()
		{
			// Only a block with a solid one pixel below is driven, easing toward 0.5 in the sign
			// of the net push; opposite pushes of +1 and -1 sum to zero and slow it to a stop.
			if (CollideCheck(GameTags.Solid, Position + Vector2.UnitY))
				speed.X = Calc.Approach(speed.X, 0.5f * Math.Sign(pushAmount), PUSH_ACCEL);
			else
			{
				speed.X = Calc.Approach(speed.X, 0f, PUSH_ACCEL);
				speed.Y = Math.Min(speed.Y + GRAVITY, MAX_FALL);
			}

			MoveCollide(speed, CollideH, CollideV);
		}

		private void CollideH(Solid solid)
		{
			speed.X = 0f;
		}

		private void CollideV(Solid solid)
		{
			speed.Y = 0f;
		}

		public static void ResolvePushBlocks(Level level)
		{
			foreach (PushBlock pushBlock in level[GameTags.PushBlock])
			{
				pushBlock.Resolve();
				pushBlock.pushAmount = 0;
			}
		}
	}
}
