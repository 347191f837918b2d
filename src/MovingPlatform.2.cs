/*
 * A tiled solid that shuttles between its start position and a single node, resting REST_TIME
 * frames at each end. Update runs the rest counter first. When it expires, a start sound plays and
 * the tilemap shakes for SHAKE_TIME frames while the platform moves toward its target at
 * MOVE_SPEED scaled by Engine.TimeMult. On arrival the target swaps between start and end, the
 * rest counter restarts and an end sound plays.
 */
using System;
using System.Xml;
using Microsoft.Xna.Framework;

using Monocle;

namespace TowerFall
{
	public class MovingPlatform : Solid
	{
		private const int REST_TIME = 120;
		private const int SHAKE_TIME = 20;
		private const float MOVE_SPEED = 0.4f;

		private Tilemap tilemap;
		private Vector2 moveTarget;
		private Counter counter;
		private Vector2 start;
		private Vector2 end;
		private Counter shakeCounter;
		
		public MovingPlatform(Vector2 position, int width, int height, Vector2 node) : base(position, width, height, false)
		{
			this.start = this.Position;
			this.moveTarget = this.end = node;
			this.counter = new Counter();
			this.counter.Set(REST_TIME);
			this.shakeCounter = new Counter();
			HandleGraphicsReset();
		}

		public MovingPlatform(XmlElement xml) : this(Calc.Position(xml), Calc.AttrInt(xml, "width"), Calc.AttrInt(xml, "height"), Calc.FirstNode(xml))
		{
		}
		
		public override void Update()
		{
			base.Update();
			if ((bool)this.counter)
			{
				this.counter.Update();
				if (!(bool)this.counter)
				{
					Sounds.env_movingBlockStart.Play(this.X);
					this.shakeCounter.Set(SHAKE_TIME);
				}
			}
			else
			{					
				if ((bool)this.shakeCounter)
				{
					this.shakeCounter.Update();
					if ((bool)this.shakeCounter)
					{
						// Only the drawn tilemap's offset is jittered, so the solid's position and
						// collision stay unchanged during the shake.
						this.tilemap.Position = Calc.Range(Calc.Random, Vector2.One * -1f, Vector2.One * 2f);
					}
					else
					{
						this.tilemap.Position = Vector2.Zero;
					}
				}
				MoveTowards(this.moveTarget, MOVE_SPEED * Engine.TimeMult);
				if (this.Position == this.moveTarget)
				{
					if (this.moveTarget == this.end)
					{
						this.moveTarget = this.start;
					}
					else
					{
						this.moveTarget = this.end;
					}
					this.counter.Set(REST_TIME);
					Sounds.env_movingBlockEnd.Play(this.X);
				}
			}
		}
		
		public override void HandleGraphicsReset()
		{
			base.HandleGraphicsReset();
			if ((bool)this.tilemap)
			{
				Remove(this.tilemap);
			}
			// Any previous tilemap is removed before a fresh one sized to the platform is added,
			// so repeated graphics resets never stack tilemaps.
			Add(this.tilemap = Solid.TileRect(TFGame.Atlas["movingTiles"], (int)this.Width, (int)this.Height));
		}
	}
}
