/*
 * A solid platform that sinks a few pixels and crumbles once a player rides it, shakes in place,
 * then breaks and vanishes; an explosion breaks it at once. Update advances the states, and two
 * alarms drive the timed steps: the shake alarm calls FinishShaking, and the respawn alarm returns
 * the platform to its start, where it waits until it can appear before turning solid again.
 */
using System.Xml;
using Microsoft.Xna.Framework;
using Monocle;
using System;

namespace TowerFall
{
	public class CrackedPlatform : Solid
	{
		private enum States
		{
			Waiting,
			
			Shifting,
			
			Shaking,
			
			Dead,
			
			Respawning
		}

		
		private const float SHIFT_DIST = 3f;
		
		private const float SHIFT_SPEED = 0.4f;
		
		private const int SHAKE_TIME = 80;
		
		private const int DEAD_TIME = 120;

		
		private Tilemap tiles;

		
		private States state;

		
		private Vector2 startAt;

		
		private Vector2 shiftTo;

		
		private Alarm shakeAlarm;

		
		private Alarm respawnAlarm;
		
		public CrackedPlatform(Vector2 position, int width) : base(position, width, 10, false)
		{
			Tag(GameTags.ExplosionCollider);
			startAt = Position;
			shiftTo = Position + Vector2.UnitY * SHIFT_DIST;
			shakeAlarm = Alarm.Create(Alarm.AlarmMode.Persist, FinishShaking, SHAKE_TIME, false);
			Add(shakeAlarm);
			respawnAlarm = Alarm.Create(Alarm.AlarmMode.Persist, Respawn, DEAD_TIME, false);
			Add(respawnAlarm);
			HandleGraphicsReset();
		}
		
		public CrackedPlatform(XmlElement xml) : this(Calc.Position(xml), Calc.AttrInt(xml, "width"))
		{
		}
		
		public override void Update()
		{
			base.Update();
			switch (state)
			{
			case States.Waiting:
				if (IsPlayerRiding()) Shift();
				break;
			case States.Shifting:
				// The 3-pixel sink at 0.4 per unit of time multiplier takes about eight updates at
				// normal speed.
				MoveTowards(shiftTo, SHIFT_SPEED * Engine.TimeMult);
				Emit();
				if (Position == shiftTo)
				{
					state = States.Shaking;
					shakeAlarm.Start();
				}
				break;
			case States.Shaking:
				Emit();
				// Jitters only the tile graphics by one pixel on each axis; the hitbox stays put.
				tiles.Position = new Vector2(
					Calc.Choose(Calc.Random, -1, 1),
					Calc.Choose(Calc.Random, -1, 1));
				break;
			case States.Dead:
				break;
			case States.Respawning:
				// Checks again on every update until CanAppear holds.
				if (CanAppear)
				{
					state = States.Waiting;
					Flash(20, null);
					Collidable = true;
				}
				break;
			}
		}
		
		public override void HandleGraphicsReset()
		{
			base.HandleGraphicsReset();
			// Drops the old tilemap before building one for the current width, so repeated resets
			// don't stack copies.
			if (tiles) Remove(tiles);
			Add(tiles = TilePlat(TFGame.Atlas["crackedPlatform"], (int)Width));
		}
		
		public override void OnExplodePush(Explosion explosion, Vector2 normal)
		{
			// Skips any remaining sinking or shaking and breaks at once.
			shakeAlarm.Stop();
			FinishShaking();
		}
		
		public void Shift()
		{
			// Calls in any other state are ignored, so riding during later states doesn't restart
			// the sequence.
			if (state == States.Waiting)
			{
				state = States.Shifting;
				Sounds.env_shakyFloor.Play(X + Width / 2f, 1f);
			}
		}
		
		private void FinishShaking()
		{
			state = States.Dead;
			Visible = (Collidable = false);
			ReleaseArrows();
			Sounds.env_shakyFloorBreak.Play(X + Width / 2f, 1f);
			// The debris count scales with width: a 40-pixel platform emits 24 particles.
			Level.Particles.Emit(Particles.CrackedBlockBreak, (int)(Width * 0.6f), Position + new Vector2(Width / 2f, 5f), new Vector2(Width / 2f - 5f, 4f));
			respawnAlarm.Start();
		}
		
		private void Respawn()
		{
			// Moves back while still invisible and not collidable.
			Position = startAt;
			tiles.Position = Vector2.Zero;
			state = States.Respawning;
			Sounds.env_shakyFloorRevive.Play(X + Width / 2f, 1f);
		}
		
		private void Emit()
		{
			// Crumble particles come every other interval while sinking or shaking.
			if (Level.OnInterval(2))
			{
				Level.ParticlesBG.Emit(Particles.CrackedBlockCrumble, 1, Position + new Vector2(Width / 2f, 5f), Vector2.UnitX * (Width / 2f - 5f));
			}
		}
	}
}
