/*
 * Runs a platform that a player can break. A rider moves it from Waiting to Shifting, where it
 * sinks 3 pixels, then to Shaking. After SHAKE_TIME it is Dead and hidden. After DEAD_TIME it
 * returns to its start and waits in Respawning until CanAppear lets it become solid again. An
 * explosion push skips straight to breaking.
 */
using System;
using System.Xml;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class CrackedPlatform : Solid
	{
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

		public CrackedPlatform(Vector2 position, int width)
			: base(position, width, 10, false)
		{
			Tag(GameTags.ExplosionCollider);
			startAt = Position;
			shiftTo = Position + Vector2.UnitY * SHIFT_DIST;
			shakeAlarm = Alarm.Create(Alarm.AlarmMode.Persist, FinishShaking, SHAKE_TIME);
			Add(shakeAlarm);
			respawnAlarm = Alarm.Create(Alarm.AlarmMode.Persist, Respawn, DEAD_TIME);
			Add(respawnAlarm);
			HandleGraphicsReset();
		}

		public CrackedPlatform(XmlElement xml)
			: this(Calc.Position(xml), Calc.AttrInt(xml, "width"))
		{
		}

		public override void Update()
		{
			base.Update();
			switch (state)
			{
				case States.Waiting:
					if (IsPlayerRiding())
						Shift();
					break;
					
				case States.Shifting:
					// At 0.4 per update the 3-pixel sink takes about 8 updates.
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
					// Only the tile graphic jitters by one pixel each way, and the solid itself
					// stays put.
					tiles.Position = new Vector2(Calc.Choose(Calc.Random, -1, 1), Calc.Choose(Calc.Random, -1, 1));
					break;
					
				case States.Respawning:
					// The platform stays non-collidable until CanAppear allows it. It then flashes
					// and can be ridden again.
					if (CanAppear)
					{
						state = States.Waiting;
						Flash(20, null);
						Collidable = true;
					}
					break;
					
				case States.Dead:
					break;
			}
		}

		public override void HandleGraphicsReset()
		{
			base.HandleGraphicsReset();
			// The old tilemap is removed first so only one copy is drawn. In the constructor tiles
			// is still unset.
			if (tiles)
				Remove(tiles);
			Add(tiles = Solid.TilePlat(TFGame.Atlas["crackedPlatform"], (int)Width));
		}

		/// <summary>
		/// Breaks the platform at once from an explosion and stops the pending shake alarm.
		/// </summary>
		public override void OnExplodePush(Explosion explosion, Vector2 normal)
		{
			shakeAlarm.Stop();
			FinishShaking();
		}

		public void Shift()
		{
			if (state == States.Waiting)
			{
				state = States.Shifting;
				Sounds.env_shakyFloor.Play(X + Width / 2f);
			}
		}

		private void FinishShaking()
		{
			state = States.Dead;
			Visible = Collidable = false;
			ReleaseArrows();
			Sounds.env_shakyFloorBreak.Play(X + Width / 2f);
			// The particle count scales with width: a 40-wide platform gives 24.
			Level.Particles.Emit(Particles.CrackedBlockBreak, (int)(Width * 0.6f), Position + new Vector2(Width / 2f, 5), new Vector2(Width / 2f - 5f, 4f));
			respawnAlarm.Start();
		}

		private void Respawn()
		{
			Position = startAt;
			tiles.Position = Vector2.Zero;
			state = States.Respawning;
			Sounds.env_shakyFloorRevive.Play(X + Width / 2f);
		}

		private void Emit()
		{
			// One crumble particle is emitted every other interval, spread along the width minus 5
			// at each end.
			if (Level.OnInterval(2))
				Level.ParticlesBG.Emit(Particles.CrackedBlockCrumble, 1, Position + new Vector2(Width / 2f, 5), Vector2.UnitX * (Width / 2f - 5));
		}

		private enum States
		{
			Waiting,
			Shifting,
			Shaking,
			Dead,
			Respawning
		}
	}
}
