/*
 * A solid jump pad, 10 pixels tall, is drawn from 10-pixel segments: a left cap, repeated middles
 * and a right cap. It swaps between on and off art when a player stands one pixel above it, and
 * fades its light in or out to match. Launch stretches the segments near a point upward, and each
 * Update relaxes them back. Any snow clump sitting on a segment, found at SceneBegin, rises and
 * falls with that segment.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Xml;

namespace TowerFall
{
	public class JumpPad : Solid
	{
		private static Rectangle[] onRects;
		private static Rectangle[] offRects;
		private Image[] images;
		private bool on;
		private Entity[] surfaceEntities;

		static JumpPad()
		{
			// The static tables hold three 10-pixel slices (left, middle, right) of the on and off
			// textures, offset by i*10 inside each atlas region.
			onRects = new Rectangle[3];
			offRects = new Rectangle[3];
			for (int i = 0; i < 3; i++)
			{
				onRects[i] = TFGame.Atlas["jumpPadOn"].Rect;
				offRects[i] = TFGame.Atlas["jumpPadOff"].Rect;
				onRects[i].X += i * 10;
				offRects[i].X += i * 10;
				onRects[i].Width = offRects[i].Width = 10;
			}
		}

		public JumpPad(Vector2 position, int width)
			: base(position, width, 10, false)
		{
			Tag(GameTags.JumpPad, GameTags.LightSource);
			LightAlpha = 0f;
			LightColor = Calc.Invert(Calc.HexToColor("95F07F"));
			// Segment count is width/10. With width 10 there is a single segment, and the right
			// cap overwrites the left one.
			images = new Image[width / 10];
			images[0] = new Image(TFGame.Atlas, offRects[0]);
			images[images.Length - 1] = new Image(TFGame.Atlas, offRects[2]);
			for (int j = 1; j < images.Length - 1; j++)
				images[j] = new Image(TFGame.Atlas, offRects[1]);
			for (int j = 0; j < images.Length; j++)
			{
				images[j].X = j * 10;
				// The origin and position sit at the pad's base, so scaling Y stretches each
				// segment upward.
				images[j].Y = 10f;
				images[j].Origin.Y = 10f;
				Add(images[j]);
			}
		}

		public JumpPad(XmlElement xml)
			: this(Calc.Position(xml), Calc.AttrInt(xml, "width"))
		{
		}

		public override void SceneBegin()
		{
			base.SceneBegin();
			float num = 0f;
			// The lambda captures num, so each FindFirst call matches a clump whose position
			// equals the current segment's top-left corner.
			Func<SnowClump, bool> f = (SnowClump s) => s.X == num && s.Y == Y;
			surfaceEntities = new Entity[images.Length];
			for (int i = 0; i < surfaceEntities.Length; i++)
			{
				num = X + i * 10;
				// An entry stays null when no clump sits on that segment.
				surfaceEntities[i] = Scene.Layers[LayerIndex].FindFirst(f);
			}
		}

		public override void Update()
		{
			base.Update();
			if (on)
			{
				LightAlpha = Math.Min(LightAlpha + 0.1f * Engine.TimeMult, 1f);
				if (!CollideCheck(GameTags.Player, Position - Vector2.UnitY))
				{
					images[0].ClipRect = offRects[0];
					images[images.Length - 1].ClipRect = offRects[2];
					for (int i = 1; i < images.Length - 1; i++)
						images[i].ClipRect = offRects[1];
					on = false;
					Sounds.env_superBlockJump.Play(X);
				}
			}
			else
			{
				LightAlpha = Math.Max(LightAlpha - 0.1f * Engine.TimeMult, 0f);
				if (CollideCheck(GameTags.Player, Position - Vector2.UnitY))
				{
					images[0].ClipRect = onRects[0];
					images[images.Length - 1].ClipRect = onRects[2];
					for (int i = 1; i < images.Length - 1; i++)
						images[i].ClipRect = onRects[1];
					on = true;
					// The landing sound only plays once the scene has run 30 frames, so pads
					// occupied at level start stay silent.
					if (Scene.FrameCounter >= 30f)
						Sounds.env_superBlockLand.Play(X + Width / 2f);
				}
			}
			for (int j = 0; j < images.Length; j++)
			{
				// The stretch relaxes by 0.02 per frame down to 1; a scale of 1.8 takes 40 frames
				// to settle.
				images[j].Scale.Y = Math.Max(1f, images[j].Scale.Y - 0.02f * Engine.TimeMult);
				if (surfaceEntities[j] != null)
					surfaceEntities[j].Y = Y + 10f - 10f * images[j].Scale.Y;
			}
		}

		public void Launch(float atX)
		{
			// atX is converted to segment units and clamped to the pad. Here lenX is its distance
			// from segment i's centre. For example, a pad at X 100 launched at 125 gives atX 2.5:
			// segment 2 becomes 1.8, segments 1 and 3 become 1.6, and segments 0 and 4 become 1.4.
			// Math.Max keeps any larger stretch already present.
			atX -= X;
			atX /= 10f;
			atX = MathHelper.Clamp(atX, 0f, images.Length - 1);
			for (int i = 0; i < images.Length; i++)
			{
				float lenX = Math.Abs(atX - 0.5f - i);
				if (lenX <= 0.3f)
					images[i].Scale.Y = Math.Max(images[i].Scale.Y, 1.8f);
				else if (lenX <= 1f)
					images[i].Scale.Y = Math.Max(images[i].Scale.Y, 1.6f);
				else if (lenX <= 2f)
					images[i].Scale.Y = Math.Max(images[i].Scale.Y, 1.4f);
				else if (lenX <= 3f)
					images[i].Scale.Y = Math.Max(images[i].Scale.Y, 1.2f);
				if (surfaceEntities[i] != null)
					surfaceEntities[i].Y = Y + 10f - 10f * images[i].Scale.Y;
			}
		}

		public override void DrawLight(LightingLayer layer)
		{
			if (LightAlpha > 0f)
			{
				// The light is drawn once per segment by shifting X to each segment's centre, then
				// X is restored.
				float originalX = X;
				X += 5f;
				for (int i = 0; i < Width; i += 10)
				{
					base.DrawLight(layer);
					X += 10f;
				}
				X = originalX;
			}
		}
	}
}
