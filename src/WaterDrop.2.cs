/*
 * Runs a repeating drip cycle. After a random alarm delay the drop reappears at its start point
 * and plays its forming animation. When that animation ends, the drop falls. Landing on a solid,
 * or touching a player or arrow, plays a splash animation. When that animation ends, Disappear
 * re-arms the alarm.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;
using System.Xml;

namespace TowerFall
{
	public class WaterDrop : Entity
	{
		private Sprite<int> sprite;
		private Alarm dripAlarm;
		
		private Vector2 startPosition;
		private bool falling;
		private float vSpeed;
		
		public WaterDrop(Vector2 position) : base(position)
		{
			startPosition = position;
			Collider = new Hitbox(4, 4, -2, -2);
			sprite = TFGame.SpriteData.GetSpriteInt("WaterDrop");
			sprite.OnAnimationComplete = AnimationComplete;
			Add(sprite);
			dripAlarm = Alarm.Create(Alarm.AlarmMode.Persist, Drip);
			Add(dripAlarm);
			Disappear();
		}
		
		public WaterDrop(XmlElement xml) : this(Calc.Position(xml))
		{
		}
		
		public override void Update()
		{
			base.Update();
			
			if (falling)
			{
				// Speed gains 0.2 per frame, scaled by TimeMult, and is capped at 4; at TimeMult 1
				// it reaches 1.0 after five frames.
				vSpeed = Math.Min(vSpeed + 0.2f * Engine.TimeMult, 4f);
				Y += vSpeed;
				if (CollideCheck(GameTags.Solid))
				{
					Y = (float)Math.Floor(Y);
					// Lifts the drop one pixel at a time, at most four times, until it no longer
					// overlaps a solid.
					for (int i = 0; i < 4f; i ++)
					{
						if (!CollideCheck(GameTags.Solid))
							break;
						Y -= 1;
					}
					Y -= 3;
					Sounds.env_sunkenDrip.Play(X);
					falling = false;
					sprite.Play(1);
				}
				else if (CollideCheck(GameTags.Player) || CollideCheck(GameTags.Arrow))
				{
					Sounds.env_sunkenDrip.Play(X);
					falling = false;
					sprite.Play(2);
				}
			}
		}
		
		private void Drip()
		{
			sprite.Visible = true;
			Position = startPosition;
			sprite.Play(0);
		}
		
		private void Drop()
		{
			falling = true;
		}
		
		private void Disappear()
		{
			dripAlarm.Start(Calc.Range(Calc.Random, 60, 300));
			sprite.Visible = false;
		}
		
		private void AnimationComplete(Sprite<int> s)
		{
			// Animation 0 is the forming drip, so only its end starts the fall; animations 1 and 2
			// are the splashes, and their end hides the drop.
			if (sprite.CurrentAnimID == 0)
				Drop();
			else
				Disappear();
		}
	}
}
