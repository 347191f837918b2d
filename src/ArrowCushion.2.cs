/*
 * Keeps arrows stuck in a moving entity. Each added arrow is buried, and its offset and angle are
 * stored relative to the owner. Every Update moves each arrow to follow the owner's position plus
 * the cushion offset. Setting Rotation or Offset reapplies the value to all held arrows at once.
 * ReleaseArrows unburies them all with one shared speed, and removing the owner removes the arrows
 * from the scene.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class ArrowCushion : Component
	{
		public ArrowCushion(bool lockOffset, bool lockDirection) : base(true, false)
		{
			this.lockOffset = lockOffset;
			this.lockDirection = lockDirection;
			this.arrowDatas = new List<ArrowCushion.ArrowData>();
		}

		public void AddArrow(Arrow arrow)
		{
			arrow.Bury(this, 0f, false);
			ArrowCushion.ArrowData arrowData = default(ArrowCushion.ArrowData);
			arrowData.Arrow = arrow;
			if (!this.lockOffset)
			{
				// With lockOffset set, the stored offset stays zero, so the arrow snaps to the
				// owner's position plus the cushion offset.
				arrowData.Offset = arrow.Position - (Entity.Position + this.offset);
			}
			// Takes a random whole number of degrees from Calc.Range and turns it into radians by
			// multiplying by pi/180.
			arrowData.Rotation = (float)Calc.Range(Calc.Random, -22, 44) * 0.017453292f;
			if (!this.lockDirection)
			{
				arrowData.Rotation += arrow.Direction - this.rotation;
			}
			this.UpdateArrowRotation(arrowData);
			this.arrowDatas.Add(arrowData);
		}

		public void ReleaseArrows(Vector2 speed)
		{
			foreach (ArrowCushion.ArrowData arrowData in this.arrowDatas)
			{
				arrowData.Arrow.Speed = speed;
				arrowData.Arrow.Unbury();
			}
			this.arrowDatas.Clear();
		}

		public float Rotation
		{
			get
			{
				return this.rotation;
			}
			set
			{
				if (value != this.rotation)
				{
					this.rotation = value;
					foreach (ArrowCushion.ArrowData data in this.arrowDatas)
					{
						this.UpdateArrowRotation(data);
					}
				}
			}
		}

		public Vector2 Offset
		{
			get
			{
				return this.offset;
			}
			set
			{
				if (value != this.offset)
				{
					this.offset = value;
					foreach (ArrowCushion.ArrowData data in this.arrowDatas)
					{
						this.UpdateArrowPosition(data);
					}
				}
			}
		}

		public int Count
		{
			get
			{
				return this.arrowDatas.Count;
			}
		}

		public void Wiggle()
		{
			foreach (ArrowCushion.ArrowData arrowData in this.arrowDatas)
			{
				arrowData.Arrow.StartWiggle();
			}
		}

		public override void Update()
		{
			for (int i = 0; i < this.arrowDatas.Count; i++)
			{
				if (this.arrowDatas[i].Arrow.Scene == null)
				{
					this.arrowDatas.RemoveAt(i);
					i--;
				}
				else
				{
					this.UpdateArrowPosition(this.arrowDatas[i]);
				}
			}
		}

		private void UpdateArrowRotation(ArrowCushion.ArrowData data)
		{
			data.Arrow.Direction = this.rotation + data.Rotation;
		}

		private void UpdateArrowPosition(ArrowCushion.ArrowData data)
		{
			data.Arrow.Position = Entity.Position + this.offset + data.Offset;
		}

		public override void EntityRemoved()
		{
			foreach (ArrowCushion.ArrowData arrowData in this.arrowDatas)
			{
				arrowData.Arrow.RemoveSelf();
			}
			this.arrowDatas.Clear();
		}

		private List<ArrowCushion.ArrowData> arrowDatas;

		private float rotation;

		private Vector2 offset;

		private bool lockOffset;

		private bool lockDirection;

		/// <summary>
		/// Stored by value in the list. Only the Arrow reference is changed through the copies, so
		/// updates still reach the arrow itself.
		/// </summary>
		private struct ArrowData
		{
			public Arrow Arrow;
			public Vector2 Offset;
			public float Rotation;
		}
	}
}
