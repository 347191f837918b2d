/*
 * Implements a floating prison that bobs around its spawn point, recoils from players and arrows,
 * and breaks after three hits. Arrow hits drive it through the states Normal, BreakPrep, Breaking
 * and Dead: an alarm starts the break animation, and its frame callbacks disable the prison,
 * record the unlock and spawn the freed archer. When the unlock is already saved, Spawn creates
 * the broken version instead.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;
using System.Xml;
using System.Collections.Generic;

namespace TowerFall
{
	public class WhiteArcherPrison : LevelEntity
	{
		/// <summary>
		/// Added to the spawn position in the constructor and subtracted again when the freed
		/// archer is placed, so the archer appears at the original spawn x.
		/// </summary>
		private const int X_OFFSET = 2;
		
		private Vector2 speed;
		private Vector2 startPosition;
		private Sprite<int> sprite;
		private States state;
		private SineWave sine;
		private int health;
		private Wiggler wiggler;
		private bool shaking;
		private Counter[] damageCounters;

		public static Entity Spawn(XmlElement xml)
		{
			if (SaveData.Instance.Unlocks.WhiteArcherRevealed)
				return new WhiteArcherPrisonBroken(Calc.Position(xml));
			return new WhiteArcherPrison(Calc.Position(xml));
		}

		public WhiteArcherPrison(Vector2 position)
			: base(position + Vector2.UnitX * X_OFFSET)
		{
			// Every movement state steers back toward this point.
			startPosition = Position;
			Collider = new Hitbox(30, 30, -15, -15);
			Depth = -95;

			Tag(GameTags.LightSource, GameTags.PlayerCollider);
			LightColor = Calc.Invert(Calc.HexToColor("EED6FA"));
			LightRadius = 50f;

			EnableTarget(true, 50, Allegiance.Neutral);

			sprite = TFGame.SpriteData.GetSpriteInt("WhiteArcherPrison");
			sprite.OnAnimationComplete = FinishBreak;
			sprite.OnAnimate = OnAnimate;
			Add(sprite);

			// There is one cooldown per player index; while a player's counter is running, further
			// arrows from that player fall off without effect.
			damageCounters = new Counter[4];
			for (int i = 0; i < 4; i++)
				damageCounters[i] = new Counter();

            sine = new SineWave(240);
			Add(sine);

			// For 30 steps after each arrow hit, the wiggler swings the sprite's rotation by up to
			// 30 degrees.
			wiggler = Wiggler.Create(30, 4, null, v =>
			{
				sprite.Rotation = v * 30 * Calc.DEG_TO_RAD;
			}, false, false);
			Add(wiggler);

			health = 3;
		}

		public override void SceneBegin()
		{
			base.SceneBegin();

			// Hides and removes every moonglass block within 50 pixels horizontally of the prison
			// when the scene begins.
			foreach (MoonGlassBlock block in Level[GameTags.Moonglass])
			{
				if (Math.Abs(block.X - X) <= 50f)
				{
					block.Visible = false;
					Level.Remove(block);
				}
			}
		}

        public override void Update()
        {
            base.Update();

			// Only counters that are still running are advanced.
			foreach (Counter c in damageCounters)
				if (c)
					c.Update();

            switch (state)
            {
                case States.Normal:
                    // The velocity approaches the offset to a target that bobs ±10 pixels
                    // vertically on the sine wave, so the prison drifts and overshoots smoothly
                    // instead of snapping.
                    speed = Calc.Approach(speed, startPosition + new Vector2(0, 10 * sine.Value) - Position, 0.3f * Engine.TimeMult);
                    Position += speed;
                    break;
                case States.BreakPrep:
                    // BreakPrep and Breaking pull back to the start point with stronger
                    // accelerations, 0.5 and 0.8, than the 0.3 used while bobbing.
                    speed = Calc.Approach(speed, startPosition - Position, 0.5f * Engine.TimeMult);
                    Position += speed;
                    break;
                case States.Breaking:
                    speed = Calc.Approach(speed, startPosition - Position, 0.8f * Engine.TimeMult);
                    Position += speed;
                    break;
            }

			if (shaking)
			{
				// While shaking, the sprite jitters randomly in position and rotates by multiples
				// of 5 degrees, up to ±10.
				sprite.Position = Calc.Range(Calc.Random, Vector2.One * -2, Vector2.One * 4);
				sprite.Rotation = Calc.Choose(Calc.Random, 2, 1, 0, -1, -2) * Calc.DEG_TO_RAD * 5;
			}
			else
			{
				sprite.Position = Vector2.Zero;
				// In Normal state the rotation is left alone so the wiggler can keep animating it.
				if (state != States.Normal)
					sprite.Rotation = 0;
			}
        }

        public override void OnPlayerCollide(Player player)
        {
            // Treats the player as landing on top when their previous-step bottom was within 5
            // pixels below the top edge.
            if (player.Bottom - player.Speed.Y < Top + 5f)
            {
                player.Bounce(Top);
                if (state == States.Normal)
                    speed.Y = 2;
            }
            else
            {
                // Side hits push the player away at speed 3, and in Normal state push the prison
                // the opposite way at speed 2.
                Vector2 dir = player.Position - Position;
                dir.Normalize();
                player.Speed = dir * 3;
                if (state == States.Normal)
                    speed = dir * -2;
            }
        }

        public override bool OnArrowHit(Arrow arrow)
        {
			if (arrow.PlayerIndex != -1)
			{
				// A player still on cooldown only has the arrow dropped; they deal no damage and
				// cause no recoil.
				if (damageCounters[arrow.PlayerIndex])
				{
					arrow.EnterFallMode(true, false, true);
					return true;
				}
				else
					damageCounters[arrow.PlayerIndex].Set(20);
			}

            // The prison recoils at speed 3 in the arrow's direction.
            speed = arrow.Speed;
            speed.Normalize();
            speed *= 3;
            wiggler.Start();
            arrow.EnterFallMode(true, false, true);

            // Damage counts only in Normal state, so hits during the break still knock the prison
            // about but cannot trigger a second break.
            if (state == States.Normal)
            {
                Sounds.event_whiteArcherHit.Play(160, 1);

                health--;
                if (health <= 0)
                    StartBreakPrep();
            }

            return true;
        }

        private void StartBreakPrep()
        {
            state = States.BreakPrep;
            shaking = true;

            Sounds.event_whiteArcherBreak.Play(160, 1);
            Level.Add(new ScreenFlash(Color.White, 1));
            Music.Play("WhiteArcherReveal");

            // After 30 steps of shaking, the break animation starts.
            Alarm.Set(this, 30, StartBreak);
        }

        private void StartBreak()
        {
            state = States.Breaking;
            sprite.Play(0, true);
        }

        private void OnAnimate(Sprite<int> s)
        {
            // Frame 8 of the break animation is where the prison stops colliding and targeting,
            // moves 10000 deeper in draw order, saves the unlock and spawns the freed archer.
            if (s.CurrentFrame == 8)
            {
                Collidable = false;
                DisableTarget();
				shaking = false;
				Depth += 10000;

				SaveData.Instance.Unlocks.WhiteArcherRevealed = true;

				Level.Add(new WhiteArcherFreed(startPosition - Vector2.UnitX * X_OFFSET));
            }
        }

        /// <summary>
        /// Runs when the break animation completes; Update has no movement case for Dead, so the
        /// prison stays where it is.
        /// </summary>
        private void FinishBreak(Sprite<int> s)
        {
            state = States.Dead;
        }

        private enum States
        {
            Normal,
            BreakPrep,
            Breaking,
            Dead
        }
    }
}
