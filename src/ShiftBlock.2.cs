/*
 * A solid block that moves back and forth between its start position and one node on a fixed
 * cycle. Update drives a four-state machine: Waiting for 170 ticks, counted only once the level
 * has begun, then Shaking for 30 ticks. Moving follows, eased with CubeIn over about 40 ticks,
 * then PostMove for 10 ticks before returning to Waiting. The Start* methods set the state and the
 * counter for each step. A face image and two light points are chosen at construction from the
 * block's size. The light colour blends toward the angry colour whenever the block is not waiting.
 */
using System;
using System.Xml;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class ShiftBlock : Solid
	{
		/// <summary>
		/// The flag is static, so it is shared by every ShiftBlock. Blocks that reach the same step
		/// together play the start or end sound only once.
		/// </summary>
		private static bool soundPlayed;
		private enum States
		{
			Waiting,
			Shaking,
			Moving,
			PostMove
		}
		private const int MOVE_INTERVAL = 6 * 60;
		private static readonly Color IdleColor = Calc.Invert(Calc.HexToColor("FFE052"));
		private static readonly Color AngryColor = Calc.Invert(Calc.HexToColor("FF1911"));

		private Tilemap tilemap;
		private Image face;
		private Counter counter;
		private States state;
		private Vector2 startPosition;
		private Vector2 node;
		private Vector2 moveFrom;
		private Vector2 moveTo;
		private float moveLerp;
		private Vector2[] fireOffsets;
		private float colorLerp;

		public ShiftBlock(Vector2 position, int width, int height, Vector2 node) : base(position, width, height, false)
		{
			startPosition = position;
			this.node = node;

			Tag(GameTags.LightSource);
			LightRadius = 20;
			LightColor = ShiftBlock.IdleColor;
			Active = true;

			// Must run before StartWaiting, because StopShake moves the tilemap. The face is still
			// null at that point, which is why Shake and StopShake test it.
			HandleGraphicsReset();

			counter = new Counter(MOVE_INTERVAL);

			// Sets the first wait to 170 ticks, replacing the MOVE_INTERVAL value the counter was
			// created with.
			StartWaiting();

			// Blocks larger than 20 in both directions use the square face, blocks 20 or less high
			// use the horizontal face, and the rest use the vertical face. Each picks one of two
			// 20x20 frames at random.
			if (Width > 20 && Height > 20) // 2x2 Block
			{
				if (Calc.Chance(Calc.Random, 0.5f))
				{
					// Light offsets are measured from the block's top-left corner. For a 40x40
					// block the centre is (20,20), so this variant's lights sit at (25,16) and
					// (14,16).
					face = new Image(TFGame.Atlas["shiftBlockFace"], new Rectangle(0, 0, 20, 20));
					fireOffsets = new Vector2[]{
						new Vector2(Width/2, Height/2) + new Vector2(5, -4),
						new Vector2(Width/2, Height/2) + new Vector2(-6, -4)
					};
				}
				else
				{
					face = new Image(TFGame.Atlas["shiftBlockFace"], new Rectangle(20, 0, 20, 20));
					fireOffsets = new Vector2[]{
						new Vector2(Width/2, Height/2) + new Vector2(5, -6),
						new Vector2(Width/2, Height/2) + new Vector2(-6, -6)
					};
				}
			}
			else if (Height <= 20)
			{
				if (Calc.Chance(Calc.Random, 0.5f))
				{
					face = new Image(TFGame.Atlas["shiftBlockFaceHorizontal"], new Rectangle(0, 0, 20, 20));
					fireOffsets = new Vector2[]{
						new Vector2(Width/2, Height/2) + new Vector2(3, -3),
						new Vector2(Width/2, Height/2) + new Vector2(-4, -3)
					};
				}
				else
				{
					face = new Image(TFGame.Atlas["shiftBlockFaceHorizontal"], new Rectangle(20, 0, 20, 20));
					fireOffsets = new Vector2[]{
						new Vector2(Width/2, Height/2) + new Vector2(3, -4),
						new Vector2(Width/2, Height/2) + new Vector2(-4, -4)
					};
				}
			}
			else
			{
				if (Calc.Chance(Calc.Random, 0.5f))
				{
					face = new Image(TFGame.Atlas["shiftBlockFaceVertical"], new Rectangle(0, 0, 20, 20));
					fireOffsets = new Vector2[]{
						new Vector2(Width/2, Height/2) + new Vector2(3, -4),
						new Vector2(Width/2, Height/2) + new Vector2(-4, -4)
					};
				}
				else
				{
					face = new Image(TFGame.Atlas["shiftBlockFaceVertical"], new Rectangle(20, 0, 20, 20));
					fireOffsets = new Vector2[]{
						new Vector2(Width/2, Height/2) + new Vector2(3, -4),
						new Vector2(Width/2, Height/2) + new Vector2(-4, -4)
					};
				}
			}

			face.CenterOrigin();
			face.Position = new Vector2(Width / 2, Height / 2);
			Add(face);
		}

		public ShiftBlock(XmlElement xml) : this(Calc.Position(xml), Calc.AttrInt(xml, "width"), Calc.AttrInt(xml, "height"), Calc.FirstNode(xml))
		{
		}

		private void StartWaiting()
		{
			soundPlayed = false;
			state = States.Waiting;
			StopShake();
			// The wait counter only starts counting down once Level.HasBegun is true.
			counter.Set(170);
		}

		private void StartShaking()
		{
			state = States.Shaking;
			counter.Set(30);
			// Moving the clip 20 pixels down shows the lower row of the face sheet while the block
			// is active. The end of PostMove moves it back, so the two changes must stay paired.
			face.ClipRect.Y += 20;

			if (!soundPlayed)
			{
				Sounds.env_greyblockStart.Play(160f, 0.6f);
				soundPlayed = true;
			}
		}

		private void StartMoving()
		{
			soundPlayed = false;
			state = States.Moving;
			StopShake();
			moveFrom = Position;
			// The block alternates targets: from the start position it goes to the node, and from
			// anywhere else it goes back to the start.
			if (Position == startPosition)
				moveTo = node;
			else
				moveTo = startPosition;
			moveLerp = 0;
		}

		private void StartPostMove()
		{
			state = States.PostMove;
			counter.Set(10);

			if (!soundPlayed)
			{
				Sounds.env_movingBlockEnd.Play(160f, 1f);
				soundPlayed = true;
			}
		}

		public override void Update()
		{
			// The blend moves 0.05 per tick, so a full change between idle and angry takes 20
			// ticks at TimeMult 1.
			if (state == States.Waiting)
				colorLerp = Math.Max(0f, colorLerp - 0.05f * Engine.TimeMult);
			else
				colorLerp = Math.Min(1f, colorLerp + 0.05f * Engine.TimeMult);
			LightColor = Color.Lerp(ShiftBlock.IdleColor, ShiftBlock.AngryColor, colorLerp);

			switch (state)
			{
				case States.Waiting:
					// Until the level has begun, the block waits indefinitely.
					if (Level.HasBegun)
					{
						counter.Update();
						if (!counter)
							StartShaking();
					}
					break;
				case States.Shaking:
					counter.Update();
					if (!counter)
						StartMoving();
					else
						Shake();
					break;
				case States.Moving:
					// The progress value is clamped to 1, so the exact comparison below ends the
					// move. At 0.025 per tick this takes 40 ticks.
					moveLerp = Math.Min(moveLerp + 0.025f * Engine.TimeMult, 1f);
					MoveTo(Vector2.Lerp(moveFrom, moveTo, Ease.CubeIn(moveLerp)));
					if (moveLerp == 1)
						StartPostMove();
					break;
				case States.PostMove:
					counter.Update();
					if (!counter)
					{
						// Restores the face row shifted during StartShaking.
						face.ClipRect.Y -= 20;
						StartWaiting();
					}
					else
						Shake();
					break;
			}
		}

		public override void Render()
		{
			tilemap.DrawOutline(1);
			base.Render();
		}

		public override void DrawLight(LightingLayer layer)
		{
			Vector2 start = Position;
			// Draws the light once at each offset by moving Position there for a moment and
			// restoring it afterwards.
			foreach (Vector2 offset in fireOffsets)
			{
				Position = start + offset;
				base.DrawLight(layer);
			}
			Position = start;
		}

		private void Shake()
		{
			// Shaking moves only the tilemap and face by -1 to 1 pixel each tick, and the collider
			// stays where it is.
			Vector2 offset = new Vector2(Calc.Choose(Calc.Random, -1, 0, 1), Calc.Choose(Calc.Random, -1, 0, 1));
			tilemap.Position = offset;
			if (face)
				face.Position = new Vector2(Width / 2, Height / 2) + offset;
		}

		private void StopShake()
		{
			tilemap.Position = Vector2.Zero;
			if (face)
				face.Position = new Vector2(Width / 2, Height / 2);
		}

		public override void HandleGraphicsReset()
		{
			base.HandleGraphicsReset();
			// Rebuilds the tilemap and removes any old one first, so repeated resets never stack
			// tilemaps.
			if (tilemap)
				Remove(tilemap);
			tilemap = TileRect(TFGame.Atlas["shiftBlock"], (int)Width, (int)Height);
			Add(tilemap);
		}
	}
}
