/*
 * A solid block that shuttles between its start position and one node on a repeating cycle: it
 * waits, shakes, slides with accelerating easing, shakes briefly again, then waits once more.
 * Update drives the four-state machine through one shared Counter, and each Start method sets the
 * state, the counter and the visuals for its phase. While the block is not waiting, its light
 * blends toward the angry tint and its face shows the lower row of its sprite sheet.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using System;
using System.Xml;
namespace TowerFall
{
	public class ShiftBlock : Solid
	{
		private static readonly Color IdleColor = Calc.Invert(Calc.HexToColor("FFE052"));
		private static readonly Color AngryColor = Calc.Invert(Calc.HexToColor("FF1911"));
		private const int MOVE_INTERVAL = 360;
		/// <summary>
		/// Static, so every ShiftBlock shares it: when several blocks change phase together, only
		/// the first to reach StartShaking plays the start sound, and only the first to reach
		/// StartPostMove plays the end sound. StartWaiting and StartMoving clear it for the next
		/// phase.
		/// </summary>
		private static bool soundPlayed;
		private Tilemap tilemap;
		private Image face;
		private Counter counter;
		private States state;
		private Vector2 startPosition;
		private Vector2 node;
		private Vector2 moveFrom;
		private Vector2 moveTo;
		/// <summary>
		/// Runs from 0 to 1 along the current move and is clamped at 1, so Update can test for
		/// exactly 1.
		/// </summary>
		private float moveLerp;
		/// <summary>
		/// Offsets from the block's top-left where DrawLight places its lights; they are set
		/// together with the face in the constructor.
		/// </summary>
		private Vector2[] fireOffsets;
		/// <summary>
		/// 0 gives the idle light color and 1 the angry one; it changes by 0.05 per step, so a full
		/// swing takes 20 steps at TimeMult 1.
		/// </summary>
		private float colorLerp;
		private enum States
		{
			Waiting,
			Shaking,
			Moving,
			PostMove,
		}
		public ShiftBlock(Vector2 position, int width, int height, Vector2 node) : base(position, width, height, false)
		{
			this.startPosition = position;
			this.node = node;
			this.Tag(GameTags.LightSource);
			this.LightRadius = 20f;
			this.LightColor = IdleColor;
			this.Active = true;
			// The tilemap must exist before StartWaiting calls StopShake.
			this.HandleGraphicsReset();
			this.counter = new Counter(MOVE_INTERVAL);
			// The counter must be created before this call, which sets it. The face does not exist
			// yet at this point, which is why StopShake checks face before using it.
			this.StartWaiting();

			// Chooses the face art by shape. If both sides are over 20, the square face is used.
			// If the height is 20 or less, the horizontal face is used. Otherwise, with width 20
			// or less and height over 20, the vertical face is used. Each sheet holds two 20x20
			// variants side by side, one picked at random, and each variant has its own pair of
			// light offsets from the block center.
			if (Width > 20 && Height > 20)
			{
				if (Calc.Chance(Calc.Random, 0.5f))
				{
					face = new Image(TFGame.Atlas["shiftBlockFace"], new Rectangle(0, 0, 20, 20));
					fireOffsets = new Vector2[2]
					{
					new Vector2(Width / 2f, Height / 2f) + new Vector2(5, -4),
					new Vector2(Width / 2f, Height / 2f) + new Vector2(-6, -4)
					};
				}
				else
				{
					face = new Image(TFGame.Atlas["shiftBlockFace"], new Rectangle(20, 0, 20, 20));
					fireOffsets = new Vector2[2]
					{
					new Vector2(Width / 2f, Height / 2f) + new Vector2(5, -6),
					new Vector2(Width / 2f, Height / 2f) + new Vector2(-6, -6)
					};
				}
			}
			else if (Height <= 20)
			{
				if (Calc.Chance(Calc.Random, 0.5f))
				{
					face = new Image(TFGame.Atlas["shiftBlockFaceHorizontal"], new Rectangle(0, 0, 20, 20));
					fireOffsets = new Vector2[2]
					{
					new Vector2(Width / 2f, Height / 2f) + new Vector2(3, -3),
					new Vector2(Width / 2f, Height / 2f) + new Vector2(-4, -3)
					};
				}
				else
				{
					face = new Image(TFGame.Atlas["shiftBlockFaceHorizontal"], new Rectangle(20, 0, 20, 20));
					fireOffsets = new Vector2[2]
					{
					new Vector2(Width / 2f, Height / 2f) + new Vector2(3, -4),
					new Vector2(Width / 2f, Height / 2f) + new Vector2(-4, -4)
					};
				}
			}
			else
			{
				if (Calc.Chance(Calc.Random, 0.5f))
				{
					face = new Image(TFGame.Atlas["shiftBlockFaceVertical"], new Rectangle(0, 0, 20, 20));
					fireOffsets = new Vector2[2]
					{
					new Vector2(Width / 2f, Height / 2f) + new Vector2(3, -4),
					new Vector2(Width / 2f, Height / 2f) + new Vector2(-4, -4)
					};
				}
				else
				{
					face = new Image(TFGame.Atlas["shiftBlockFaceVertical"], new Rectangle(20, 0, 20, 20));
					fireOffsets = new Vector2[2]
					{
					new Vector2(Width / 2f, Height / 2f) + new Vector2(3, -4),
					new Vector2(Width / 2f, Height / 2f) + new Vector2(-4, -4)
					};
				}
			}
			face.CenterOrigin();
			face.Position = new Vector2(Width / 2f, Height / 2f);
			Add(face);
		}

		public ShiftBlock(XmlElement xml)
			: this(Calc.Position(xml), Calc.AttrInt(xml, "width"), Calc.AttrInt(xml, "height"), Calc.FirstNode(xml))
		{ }

		private void StartWaiting()
		{
			soundPlayed = false;
			this.state = States.Waiting;
			this.StopShake();
			// 170 steps of waiting, counted only once the level has begun.
			this.counter.Set(170);
		}

		private void StartShaking()
		{
			this.state = States.Shaking;
			this.counter.Set(30);
			// Moves the face to the lower 20-pixel row for the active phases. PostMove moves it
			// back before waiting, so these two steps must stay paired.
			this.face.ClipRect.Y += 20;
			if (!soundPlayed)
			{
				Sounds.env_greyblockStart.Play(160f, 0.6f);
				soundPlayed = true;
			}
		}

		private void StartMoving()
		{
			soundPlayed = false;
			this.state = States.Moving;
			this.StopShake();
			this.moveFrom = this.Position;
			// Ping-pongs between the two points. For example, with start (0,0) and node (0,80),
			// the first move goes to (0,80); Position then differs from start, so the next move
			// targets (0,0).
			if (this.Position == this.startPosition)
				this.moveTo = node;
			else
				this.moveTo = startPosition;
			this.moveLerp = 0f;
		}

		private void StartPostMove()
		{
			this.state = States.PostMove;
			this.counter.Set(10);
			if (!soundPlayed)
			{
				Sounds.env_movingBlockEnd.Play(160f, 1f);
				soundPlayed = true;
			}
		}

		public override void Update()
		{
			if (this.state == States.Waiting)
				colorLerp = Math.Max(0, colorLerp - 0.05f * Engine.TimeMult);
			else
				colorLerp = Math.Min(1, colorLerp + 0.05f * Engine.TimeMult);

			this.LightColor = Color.Lerp(IdleColor, AngryColor, colorLerp);

			switch (this.state)
			{
				case States.Waiting:
					if (this.Level.HasBegun)
					{
						this.counter.Update();
						if (!this.counter)
							this.StartShaking();
					}
					break;

				case States.Shaking:
					this.counter.Update();
					if (!this.counter)
						this.StartMoving();
					else
						this.Shake();
					break;

				case States.Moving:
					// At 0.025 per step, the move reaches 1 after 40 steps at TimeMult 1. CubeIn
					// makes it start slow and speed up, and the Min makes the last step land
					// exactly on moveTo.
					this.moveLerp = Math.Min(this.moveLerp + 0.025f * Engine.TimeMult, 1f);
					this.MoveTo(Vector2.Lerp(this.moveFrom, this.moveTo, Ease.CubeIn(this.moveLerp)));
					if (this.moveLerp == 1f)
						this.StartPostMove();
					break;

				case States.PostMove:
					this.counter.Update();
					if (!this.counter)
					{
						this.face.ClipRect.Y -= 20;
						this.StartWaiting();
					}
					else
						this.Shake();
					break;
			}
		}

		public override void Render()
		{
			// The outline is drawn before the base render so the tiles draw over it.
			this.tilemap.DrawOutline(1);
			base.Render();
		}

		public override void DrawLight(LightingLayer layer)
		{
			// Moves the block briefly to each fire offset so the base light draws there, then
			// restores Position; with two offsets, the block gives off two lights.
			Vector2 pos = this.Position;
			foreach (Vector2 v in fireOffsets)
			{
				this.Position = pos + v;
				base.DrawLight(layer);
			}
			this.Position = pos;
		}

		private void Shake()
		{
			// Visual only: the tilemap and face are offset by up to one pixel per axis, picked
			// again on each call, while the block's own Position stays put.
			Vector2 shake = new Vector2(Calc.Choose(Calc.Random, -1, 0, 1), Calc.Choose(Calc.Random, -1, 0, 1));
			this.tilemap.Position = shake;
			if (this.face)
				this.face.Position = new Vector2(Width / 2f, Height / 2f) + shake;
		}

		private void StopShake()
		{
			this.tilemap.Position = Vector2.Zero;
			if (this.face)
				this.face.Position = new Vector2(Width / 2f, Height / 2f);
		}

		public override void HandleGraphicsReset()
		{
			base.HandleGraphicsReset();
			// Removes the old tilemap first so a reset does not leave two stacked copies.
			if (this.tilemap) Remove(tilemap);
			this.tilemap = TileRect(TFGame.Atlas["shiftBlock"], (int)Width, (int)Height);
			Add(tilemap);
		}
	}
}
