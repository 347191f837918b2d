/*
 * Moves a jump-through platform steadily along one axis and wraps it around a 320 by 240 area,
 * which matches the 32 by 24 grid of 10 unit tiles scanned in Added. The level's platform becomes
 * a master that spawns a slave copy when added, and the two are kept exactly one span apart so the
 * platform appears on both sides of the wrap. The master alone works out the sink from riders and
 * hands the slave the same offset. It also finds the wall edges on its path and emits particles
 * where either copy crosses them.
 */
using System;
using System.Collections.Generic;
using Monocle;
using Microsoft.Xna.Framework;
using System.Xml;
namespace TowerFall
{
	public class LoopPlatform : JumpThru
	{
		private const float MOVE_SPEED = 0.5f;
		public const float MAX_SINK = 2f;
		public const float SINK_SPEED = 0.2f;
		public const float RISE_SPEED = 0.2f;
		public enum MoveDirs
		{
			Left,
			Right,
			Up,
			Down
		}
		public MoveDirs MoveDir {get; private set;}
		
		/// <summary>
		/// Only one of these is set on each platform: the level's platform has slave and a null
		/// master, its copy has master and a null slave. Added and Update use this to decide which
		/// one does the shared work.
		/// </summary>
		LoopPlatform master, slave;
		/// <summary>
		/// Position at which Update wraps the platform one span back. The master's and slave's
		/// thresholds differ by a span so their ranges abut: moving Right, the master stays in [0,
		/// 320) and the slave in [-320, 0).
		/// </summary>
		float swapThreshold;
		float sinkAmount;
		Vector2 moveAdd;
		List<float> wallsLeft, wallsRight;
		List<Point> wallsUp, wallsDown;
		GhostPlatformSprites sprites;
		Vector2 particleAddSpeed;
		bool waiting;
		
		public LoopPlatform(Vector2 position, int width, MoveDirs moveDir, bool lit)
			: base(position, width, moveDir == MoveDirs.Down || moveDir == MoveDirs.Up)
		{
			MoveDir = moveDir;
			if (lit)
				Tag(GameTags.LightSource);
			LightColor = Calc.Invert(Calc.HexToColor("C1FFF3"));
			Depth++;
			
			switch (moveDir)
			{
				case MoveDirs.Right:
					swapThreshold = 320;
					particleAddSpeed = Vector2.UnitX * MOVE_SPEED;
					break;
				case MoveDirs.Left:
					swapThreshold = -width;
					particleAddSpeed = Vector2.UnitX * -MOVE_SPEED;
					break;
				case MoveDirs.Down:
					swapThreshold = 240;
					particleAddSpeed = Vector2.UnitY * MOVE_SPEED;
					break;
				case MoveDirs.Up:
					swapThreshold = -Height;
					particleAddSpeed = Vector2.UnitY * -MOVE_SPEED;
					break;
			}
			
			Add(sprites = new GhostPlatformSprites(width));
		}

		public LoopPlatform(XmlElement xml)
			: this(Calc.Position(xml), Calc.AttrInt(xml, "width"), Calc.AttrEnum<MoveDirs>(xml, "Direction"), true)
		{
		}
		
		/// <summary>
		/// Creates the slave at the master's own position, unlit, and replaces the thresholds that
		/// the chained constructor set.
		/// </summary>
		public LoopPlatform(Vector2 position, LoopPlatform master)
			: this(master.Position, (int)master.Width, master.MoveDir, false)
		{
			this.master = master;
			StuckPair = master;
			master.StuckPair = this;
			master.slave = this;
			
			switch (master.MoveDir)
			{
				case MoveDirs.Right: swapThreshold = 0; break;
				case MoveDirs.Left: swapThreshold = 320 - (int)master.Width; break;
				case MoveDirs.Down: swapThreshold = 0; break;
				case MoveDirs.Up: swapThreshold = 240 - Height; break;
			}
		}
		
		public override void Added()
		{
			base.Added();
			
			if (Level.Session.MatchSettings.Mode == Modes.Trials)
				waiting = true;
			
			// Only the master scans walls and spawns a slave. The slave's own Added sees master
			// set, so no further copies are made.
			if (master == null)
			{
				int i, j;
				int k;
				if (MoveDir == MoveDirs.Left || MoveDir == MoveDirs.Right)
				{
					wallsLeft = new List<float>();
					wallsRight = new List<float>();
					// Horizontal movement checks only the tile row at Y. k is the column to the
					// left, wrapping from 0 to 31, so a solid column 5 beside an empty column 6
					// adds 60 to wallsRight.
					i = (int)(Y / 10);
					for (j = 0; j < 32; j++)
					{
						k = (j + 31) % 32;
						if (!Level.Tiles.Grid[j, i] && Level.Tiles.Grid[k, i])
							wallsRight.Add(j * 10);
						else if (Level.Tiles.Grid[j, i] && !Level.Tiles.Grid[k, i])
							wallsLeft.Add(j * 10);
					}
				}
				else
				{
					wallsUp = new List<Point>();
					wallsDown = new List<Point>();
					// Each row is compared with the row above it, with row 0 wrapping to 23,
					// across every column the platform covers.
					for (j = 0; j < 24; j++)
					{
						for (int l = 0; l < Width / 10; l++)
						{
							i = (int)(X / 10) + l;
							k = (j + 23) % 24;
							if (!Level.Tiles.Grid[i, j] && Level.Tiles.Grid[i, k])
								wallsDown.Add(new Point(i * 10, j * 10));
							else if (Level.Tiles.Grid[i, j] && !Level.Tiles.Grid[i, k])
								wallsUp.Add(new Point(i * 10, j * 10));
						}
					}
				}
				
				switch (MoveDir)
				{
					case MoveDirs.Left: Level.Add(new LoopPlatform(Position + Vector2.UnitX * 320, this)); break;
					case MoveDirs.Right: Level.Add(new LoopPlatform(Position - Vector2.UnitX * 320, this)); break;
					case MoveDirs.Down: Level.Add(new LoopPlatform(Position - Vector2.UnitY * 240, this)); break;
					case MoveDirs.Up: Level.Add(new LoopPlatform(Position + Vector2.UnitY * 240, this)); break;
				}	
			}
			
			if (LightsSolidsCheck())
				LightAlpha = 0f;
		}

		public override void Update()
		{
			base.Update();
			
			if (slave != null)
				slave.Visible = (X != slave.X);
			
			// In Trials mode, nothing moves until the trial's control has started.
			if (waiting)
			{
				if ((Level.Session.RoundLogic as TrialsRoundLogic).Control.Started)
					waiting = false;
				else
					return;
			}
			
			float a, b;
			
			if (slave != null)
			{
				a = sinkAmount;
				moveAdd = Vector2.Zero;
				
				if (IsPlayerOrCorpseRiding() || slave.IsPlayerOrCorpseRiding())
				{
					sprites.IsPlayerOrCorpseRiding = slave.sprites.IsPlayerOrCorpseRiding = true;
					
					// Only Left and Right platforms sink, approaching 2 by 0.2 per unit of
					// TimeMult.
					if (MoveDir <= MoveDirs.Right)
						sinkAmount = Calc.Approach(sinkAmount, (MoveDir < MoveDirs.Up ? 2 : 4), SINK_SPEED * Engine.TimeMult);
				}
				else
				{
					sprites.IsPlayerOrCorpseRiding = slave.sprites.IsPlayerOrCorpseRiding = false;
					if (MoveDir <= MoveDirs.Right)
						sinkAmount = Calc.Approach(sinkAmount, 0, SINK_SPEED * Engine.TimeMult);
				}
				
				// moveAdd is this frame's change in sink, not the total. Going from 1.8 to 2.0
				// moves both copies down 0.2, and once the sink is reached it is zero.
				moveAdd = (sinkAmount - a) * Vector2.UnitY;
				slave.moveAdd = moveAdd;
			}
			
			Vector2 l = WrapMath.ApplyWrap(CenterLeft);
			Vector2 r = WrapMath.ApplyWrap(CenterRight);
			
			if (LightsSolidsCheck())
				LightAlpha = Calc.Approach(LightAlpha, 0f, 0.04f * Engine.TimeMult);
			else
				LightAlpha = Calc.Approach(LightAlpha, 1f, 0.04f * Engine.TimeMult);
			
			// For Right with a threshold of 320, an X of 320.3 becomes 0.3 after the move.
			switch (MoveDir)
			{
				case MoveDirs.Right:
					Move(Vector2.UnitX * MOVE_SPEED * Engine.TimeMult + moveAdd);
					if (X >= swapThreshold)
						X -= 320;
					break;
				case MoveDirs.Left:
					Move(Vector2.UnitX * -MOVE_SPEED * Engine.TimeMult + moveAdd);
					if (X < swapThreshold)
						X += 320;
					break;
				case MoveDirs.Up:
					Move(Vector2.UnitY * -MOVE_SPEED * Engine.TimeMult + moveAdd);
					if (Y < swapThreshold)
						Y += 240;
					break;
				case MoveDirs.Down:
					Move(Vector2.UnitY * MOVE_SPEED * Engine.TimeMult + moveAdd);
					if (Y >= swapThreshold)
						Y -= 240;
					break;
			}
			
			// Uses the edges stored in Added, which only the master has.
			if (master == null && Scene.OnInterval(1))
			{
				if (MoveDir == MoveDirs.Left || MoveDir == MoveDirs.Right)
				{
					a = Left;
					b = Right;
					float c = slave.Left;
					float d = slave.Right;
					
					foreach (float tt in wallsRight)
					{
						float t = (float)tt;
						// An edge emits only if its x lies in the [Left, Right) span of the master
						// or the slave.
						if ((t >= a && t < b) || (t >= c && t < d))
							Level.ParticlesFG.Emit(Particles.LoopPlatformWallLeft, new Vector2(t, Y + Calc.Range(Calc.Random, 0, 11)));
					}
					foreach (float t in wallsLeft)
					{
						if ((t >= a && t < b) || (t >= c && t < d))
							Level.ParticlesFG.Emit(Particles.LoopPlatformWallRight, new Vector2(t + 1, Y + Calc.Range(Calc.Random, 0, 11)));
					}
				}
				else
				{
					a = Top;
					b = Bottom;
					float c = slave.Top;
					float d = slave.Bottom;
					
					foreach (Point add in wallsDown)
					{
						Point pt = add;
						if ((pt.Y >= a && pt.Y < b) || (pt.Y >= c && pt.Y < d))
						{
							for (int i = 0; i < 2; i++)
								Level.ParticlesFG.Emit(Particles.LoopPlatformWallUp, new Vector2(pt.X + Calc.Range(Calc.Random, 0, 12), pt.Y));
						}
					}
					foreach (Point pt in wallsUp)
					{
						if ((pt.Y >= a && pt.Y < b) || (pt.Y >= c && pt.Y < d))
						{
							for (int i = 0; i < 2; i++)
								Level.ParticlesFG.Emit(Particles.LoopPlatformWallDown, new Vector2(pt.X + Calc.Range(Calc.Random, 0, 12), pt.Y + 1));
						}
					}
				}
			}
		}
		
		/// <summary>
		/// True when the points 15 units in from both ends lie inside tiles after wrapping. Update
		/// then fades the light out at 0.04 per frame.
		/// </summary>
		bool LightsSolidsCheck()
		{
			Vector2 a = WrapMath.ApplyWrap(CenterLeft + Vector2.UnitX * 15);
			Vector2 b = WrapMath.ApplyWrap(CenterRight - Vector2.UnitX * 15);
			
			return (Level.Tiles.CollideCheck(a) && Level.Tiles.CollideCheck(b));
		}
		
		public override void DrawLight(LightingLayer layer)
		{
			DrawLightUtil(layer, Vector2.Zero);
			
			switch (MoveDir)
			{
				case MoveDirs.Up:
				case MoveDirs.Down:
					DrawLightUtil(layer, Vector2.UnitY * -240);
					DrawLightUtil(layer, Vector2.UnitY * 240);
					break;
				case MoveDirs.Left:
				case MoveDirs.Right:
					DrawLightUtil(layer, Vector2.UnitX * -320);
					DrawLightUtil(layer, Vector2.UnitX * 320);
					break;
			}
		}
		
		/// <summary>
		/// Shifts the platform by offset and draws one light per 10 units, starting 5 in, so a
		/// width of 30 gives lights at X+5, X+15 and X+25. The position is restored afterwards.
		/// </summary>
		void DrawLightUtil(LightingLayer layer, Vector2 offset)
		{
			Vector2 pos = Position;
			Position += offset;
			
			X += 5;
			for (int i = 0; i < Width; i += 10)
			{
				base.DrawLight(layer);
				X += 10;
			}
			
			Position = pos;
		}
		
		/// <summary>
		/// Particles are clamped to the platform's span and carry particleAddSpeed, so they drift
		/// with its motion.
		/// </summary>
		public override void OnPlayerPop(float x)
		{
			sprites.OnPopped();
			if (Level.OnInterval(1))
			{
				for (int i = 0; i < 6; i++)
					Level.ParticlesFG.Emit(Particles.GhostPlatformPlayerPopA, new Vector2(MathHelper.Clamp(x + Calc.Range(Calc.Random, -8, 16), Left, Right), Y - 1), particleAddSpeed);
				for (int i = 0; i < 2; i++)
					Level.ParticlesFG.Emit(Particles.GhostPlatformPlayerPopB, new Vector2(MathHelper.Clamp(x + Calc.Range(Calc.Random, -3, 6), Left, Right), Y - 1), particleAddSpeed);
			}
		}
		
		public override void OnArrowPop(float x)
		{
			sprites.OnPopped();
			if (Level.OnInterval(1))
			{
				for (int i = 0; i < 6; i++)
					Level.ParticlesFG.Emit(Particles.GhostPlatformPlayerPopA, new Vector2(MathHelper.Clamp(x + Calc.Range(Calc.Random, -4, 8), Left, Right), Y - 1), particleAddSpeed);
				for (int i = 0; i < 3; i++)
					Level.ParticlesFG.Emit(Particles.GhostPlatformPlayerPopB, new Vector2(MathHelper.Clamp(x + Calc.Range(Calc.Random, -1, 2), Left, Right), Y - 1), particleAddSpeed);
			}
		}
	}
}
