/*
 * A 10x10 solid block that starts inactive and, once Open is called, removes itself from the scene
 * through a one-shot alarm after OPEN_DELAY frames.
 */
using System;
using System.Xml;
using Microsoft.Xna.Framework;

using Monocle;

namespace TowerFall
{
	public class LockBlock : Solid
	{
		private const int OPEN_DELAY = 30;

		private bool canOpen = true;

		public LockBlock(Vector2 position) : base(position, 10, 10, false)
		{
			Active = false;
			Image block = new Image(TFGame.Atlas["lockBlock"]);
			Add(block);
		}

		public LockBlock(XmlElement xml) : this(Calc.Position(xml))
		{
		}

		public void Open()
		{
			// Clearing canOpen turns any later call into a no-op, so only one alarm is ever set.
			if (this.canOpen)
			{
				this.canOpen = false;
				Alarm.Set(this, OPEN_DELAY, new Action(this.ActuallyOpen), Alarm.AlarmMode.Oneshot);
			}
		}
		
		private void ActuallyOpen()
		{
			RemoveSelf();
		}
	}
}
