/*
 * Loops a drip cycle: the drop is hidden for a random 60 to 300 alarm ticks, then animation 0
 * plays at the start position. When that animation completes, the drop falls until it touches
 * solid ground, a player or an arrow. Either hit plays a splash animation, and when that completes
 * the drop hides and the wait restarts.
 */
using System;
using System.Linq;
using System.Xml;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class WaterDrop : LevelEntity
	{
		Sprite<int> sprite;
		private Alarm dripAlarm;
		private Vector2 startPosition;
		private bool falling;
		private float vSpeed;

		public WaterDrop(Vector2 position)
			:base(position)
		{
			this.startPosition = position;
			ScreenWrap = true;
			Collider = new Hitbox(4,4, -2, -2);
			sprite = TFGame.SpriteData.GetSpriteInt("WaterDrop");
			sprite.OnAnimationComplete = AnimationComplete;
			Add(sprite);

			dripAlarm = Alarm.Create(Alarm.AlarmMode.Persist, Drip, 1);
			Add(dripAlarm);
			Disappear();
		}

		public WaterDrop(XmlElement xml)
			: this(Calc.Position(xml))
		{

		}

		public override void Update()
		{
			base.Update();
			if (falling)
			{
				// Accelerates by 0.2 per frame up to 4, so from rest the cap is reached after 20
				// frames.
				vSpeed = Math.Min(vSpeed + 0.2f * Engine.TimeMult, 4);
				Y += vSpeed * Engine.TimeMult;

				if (CollideCheck(GameTags.Solid))
				{
					// Snaps to a whole pixel, rises up to 4 pixels out of the solid, then lifts 3
					// more.
					Y = (float)Math.Floor(Y);
					int tries = 0;
					while (tries < 4 && CollideCheck(GameTags.Solid))
					{
						tries += 1;
						Y -= 1;
					}
					Y -= 3;
					Sounds.env_sunkenDrip.Play(X,1);
					falling = false;
					sprite.Play(1);
				}
				else if (CollideCheck(GameTags.Player) || CollideCheck(GameTags.Arrow))
				{
					Sounds.env_sunkenDrip.Play(X, 1);
					falling = false;
					sprite.Play(2);
				}
			}
		}

		private void Drip()
		{
			sprite.Visible = true;
			this.Position = startPosition;
			sprite.Play(0);
		}

		private void Drop()
		{
			falling = true;
		}

		private void Disappear()
		{
			dripAlarm.Start(Calc.Range(Calc.Random,60, 300));
			sprite.Visible = false;
		}

		private void AnimationComplete(Sprite<int> s)
		{
			if (sprite.CurrentAnimID == 0)
				Drop();
			else
				Disappear();
		}
	}
}
