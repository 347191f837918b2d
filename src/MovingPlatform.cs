/*
 * Moves a solid tile block back and forth between its spawn position and one node: it rests,
 * shakes with a start sound, glides to the other end, then shakes with an end sound and rests
 * before turning back. One counter times the rest, and another times the tile jitter applied to
 * the tilemap that HandleGraphicsReset builds.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;
using System.Xml;

namespace TowerFall
{
	public class MovingPlatform : Solid
	{
		private const int REST_TIME = 120;
		private const int SHAKE_TIME = 20;
		private const float MOVE_SPEED = 0.4f;

		private bool cataclysm;
		private Tilemap tilemap;

		private Vector2 moveTarget;
		private Counter counter;

		private Vector2 start;
		private Vector2 end;

		private Counter shakeCounter;

		public MovingPlatform(Vector2 position, int width, int height, Vector2 node, bool cataclysm)
			: base(position, width, height, false)
		{
			start = Position;
			moveTarget = end = node;
			this.cataclysm = cataclysm;

			counter = new Counter();
			// The platform starts at rest, so its first move waits REST_TIME ticks.
			counter.Set(REST_TIME);

			shakeCounter = new Counter();

			HandleGraphicsReset();
		}

		public MovingPlatform(XmlElement xml, bool cataclysm)
			: this(Calc.Position(xml), Calc.AttrInt(xml, "width"), Calc.AttrInt(xml, "height"), Calc.FirstNode(xml), cataclysm)
		{
		}

		public override void Update()
		{
			base.Update();

			if (shakeCounter)
			{
				shakeCounter.Update();
				if (shakeCounter)
					tilemap.Position = Calc.Range(Calc.Random, Vector2.One * -1, Vector2.One * 2);
				else
					tilemap.Position = Vector2.Zero;
			}

			if (counter)
			{
				counter.Update();
				if (!counter)
				{
					Sounds.env_movingBlockStart.Play(X);
					shakeCounter.Set(SHAKE_TIME);
				}
			}
			else
			{
				MoveTowards(moveTarget, MOVE_SPEED * Engine.TimeMult);
				if (Position == moveTarget)
				{
					if (moveTarget == end)
						moveTarget = start;
					else
						moveTarget = end;

					shakeCounter.Set(SHAKE_TIME);
					counter.Set(REST_TIME);
					Sounds.env_movingBlockEnd.Play(X);
				}
			}
		}

		public override void HandleGraphicsReset()
		{
			base.HandleGraphicsReset();

			Subtexture subtex = cataclysm ? TFGame.Atlas["cataclysmMovingTiles"] : TFGame.Atlas["movingTiles"];
			// Removing the old tilemap first keeps repeated resets from stacking copies; the
			// constructor relies on this call to create the first one, which Update then jitters.
			if (tilemap)
				Remove(tilemap);
			Add(tilemap = TileRect(subtex, (int)Width, (int)Height));
		}
	}
}
