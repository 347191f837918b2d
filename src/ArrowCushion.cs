/*
 * Component that holds arrows buried in its entity and moves them with it. AddArrow buries an
 * arrow and records its offset and a random tilt. Update then pins each arrow to the entity
 * position plus the cushion Offset and its stored offset, and drops entries whose arrow has left
 * the scene or is no longer buried. Changing Rotation or Offset reapplies to every held arrow at
 * once, and the release and removal methods empty the list.
 */
using System;
using System.Collections.Generic;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class ArrowCushion : Component
	{
		public List<ArrowData> ArrowDatas { get; private set; }

		private float rotation;
		private Vector2 offset;
		private bool lockOffset, lockDirection;

		public struct ArrowData
		{
			public Arrow Arrow;
			public Vector2 Offset;
			public float Rotation;
		}

		public ArrowCushion(bool lockOffset, bool lockDirection)
			: base(true, false)
		{
			this.lockOffset = lockOffset;
			this.lockDirection = lockDirection;
			ArrowDatas = new List<ArrowData>();
		}

		public void OnCollect()
		{
			if (Entity != null)
			{
				if (Entity is PlayerCorpse)
					(Entity as PlayerCorpse).ArrowTaken();
			}
		}

		public void AddArrow(Arrow arrow, float moveIn = 0f, bool drawHead = false)
		{
			arrow.Bury(this, moveIn, drawHead);

			ArrowData data = new ArrowData();
			data.Arrow = arrow;

			// With lockOffset the stored offset stays zero, so the arrow snaps to the entity
			// position plus the cushion Offset. Entity must already be set here.
			if (!lockOffset)
				data.Offset = arrow.Position - (Entity.Position + offset);
			// Each arrow gets a random tilt. Without lockDirection, the arrow's own direction is
			// added, less the cushion rotation that UpdateArrowRotation adds back.
			data.Rotation = Calc.Range(Calc.Random, -22, 44) * 0.017453292f;
			if (!lockDirection)
				data.Rotation += arrow.Direction - rotation;
			UpdateArrowRotation(data);

			ArrowDatas.Add(data);
		}

		public void ReleaseArrows(Vector2 speed)
		{
			foreach (ArrowData arrowData in ArrowDatas)
			{
				// Speed is set before Unbury, and the list is cleared after the loop so that no
				// released arrow stays pinned.
				arrowData.Arrow.Speed = speed;
				arrowData.Arrow.Unbury();
			}
			ArrowDatas.Clear();
		}

		public void RemoveArrows()
		{
			foreach (ArrowData arrowData in ArrowDatas)
				arrowData.Arrow.RemoveSelf();
			ArrowDatas.Clear();
		}

		public void ReleaseArrows(Vector2 speed, Vector2 randomAdd)
		{
			foreach (ArrowData arrowData in ArrowDatas)
			{
				arrowData.Arrow.Speed = speed + Calc.Range(Calc.Random, Vector2.Zero, randomAdd);
				arrowData.Arrow.Unbury();
			}
			ArrowDatas.Clear();
		}

		public float Rotation
		{
			get
			{
				return rotation;
			}
			set
			{
				if (value != rotation)
				{
					rotation = value;

					foreach (ArrowData arrowData in ArrowDatas)
						UpdateArrowRotation(arrowData);
				}
			}
		}

		public Vector2 Offset
		{
			get
			{
				return offset;
			}
			set
			{
				if (value != offset)
				{
					offset = value;

					foreach (ArrowData arrowData in ArrowDatas)
						UpdateArrowPosition(arrowData);
				}
			}
		}

		public int Count
		{
			get
			{
				return ArrowDatas.Count;
			}
		}

		public void Wiggle()
		{
			foreach (ArrowData arrowData in ArrowDatas)
				arrowData.Arrow.StartWiggle();
		}

		public override void Update()
		{
			// Stepping i back after RemoveAt keeps the next entry from being skipped.
			for (int i = 0; i < ArrowDatas.Count; i++)
			{
				if (ArrowDatas[i].Arrow.Scene == null || ArrowDatas[i].Arrow.State != Arrow.ArrowStates.Buried)
				{
					ArrowDatas.RemoveAt(i);
					i--;
				}
				else
					UpdateArrowPosition(ArrowDatas[i]);
			}
		}

		private void UpdateArrowRotation(ArrowData data)
		{
			data.Arrow.Direction = rotation + data.Rotation;
		}

		private void UpdateArrowPosition(ArrowData data)
		{
			data.Arrow.Position = Entity.Position + offset + data.Offset;
		}

		public override void EntityRemoved()
		{
			foreach (ArrowData arrowData in ArrowDatas)
				arrowData.Arrow.RemoveSelf();
			ArrowDatas.Clear();
		}

		public void ArrowRemoved(Arrow arrow)
		{
			foreach (ArrowData arrowData in ArrowDatas)
			{
				if (arrowData.Arrow == arrow)
				{
					// Returning right after Remove ends the foreach before the changed list is
					// enumerated again.
					ArrowDatas.Remove(arrowData);
					return;
				}
			}
		}
	}
}
