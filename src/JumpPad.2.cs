/*
 * A solid pad built from 10-pixel tiles. It lights up and shows its "on" art while a player stands
 * on it, then switches back with a jump sound when the player leaves. Launch stretches the height
 * of tiles near a given x, and Update relaxes them back over time. Snow clumps found on each tile
 * at scene start ride that moving surface. Light is drawn once per tile.
 */
using System;
using System.Linq;
using System.Xml;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class JumpPad : Solid
	{
		static Rectangle[] onRects;
		static Rectangle[] offRects;

		Image[] images;
		bool on;
		Entity[] surfaceEntities;

		/// <summary>
		/// Each atlas strip holds three 10-pixel tiles: left end, middle and right end. Rect i is
		/// shifted right by 10*i.
		/// </summary>
		static JumpPad()
		{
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

			LightAlpha = 0;
			LightColor = Calc.HexToColor("95F07F").Invert();

			// There is one image per 10 pixels of width, with end caps at both ends. With a single
			// tile, the right cap overwrites the left.
			images = new Image[width / 10];
			images[0] = new Image(TFGame.Atlas, offRects[0]);
			images[images.Length - 1] = new Image(TFGame.Atlas, offRects[2]);
			for (int x = 1; x < images.Length - 1; x++)
			{
				images[x] = new Image(TFGame.Atlas, offRects[1]);
			}
			for (int i = 0; i < images.Length; i++)
			{
				images[i].X = i * 10;
				// Y and Origin.Y are both 10, so vertical scaling grows upward from the pad's
				// bottom edge.
				images[i].Y = 10;
				images[i].Origin.Y = 10;
				Add(images[i]);
			}
		}

		public JumpPad(XmlElement xml)
			: this(Calc.Position(xml), Calc.AttrInt(xml, "width"))
		{
		}

		public override void SceneBegin()
		{
			base.SceneBegin();
			float atX = 0;
			// The lambda reads atX through its closure. Changing atX before each FindFirst reuses
			// one delegate for every tile, and the slot stays null where no clump matches.
			Func<SnowClump, bool> match = (SnowClump s) =>
			{
				return s.X == atX && s.Y == Y;
			};
			surfaceEntities = new Entity[images.Length];
			for (int i = 0; i < surfaceEntities.Length; i++)
			{
				atX = X + i * 10;
				surfaceEntities[i] = Scene.Layers[LayerIndex].FindFirst<SnowClump>(match);
			}
		}

		public override void Update()
		{
			base.Update();
			if (on)
			{
				LightAlpha = Math.Min(LightAlpha + 0.1f * Engine.TimeMult, 1);
				// The player check probes one pixel above the pad, meaning someone is standing on
				// it.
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
				LightAlpha = Math.Max(LightAlpha - 0.1f * Engine.TimeMult, 0);
				if (CollideCheck(GameTags.Player, Position - Vector2.UnitY))
				{
					images[0].ClipRect = onRects[0];
					images[images.Length - 1].ClipRect = onRects[2];
					for (int i = 1; i < images.Length - 1; i++)
						images[i].ClipRect = onRects[1];
					on = true;
					Sounds.env_superBlockLand.Play(X + Width / 2);
				}
			}

			for (int i = 0; i < images.Length; i++)
			{
				// The stretch relaxes by 0.02 per frame back to 1, and a clump follows the tile's
				// top. At scale 1.4 the clump sits 4 pixels above Y.
				images[i].Scale.Y = Math.Max(1, images[i].Scale.Y - 0.02f * Engine.TimeMult);
				if (surfaceEntities[i] != null)
					surfaceEntities[i].Y = Y + 10 - 10 * images[i].Scale.Y;
			}
		}

		public void Launch(float atX)
		{
			// atX is converted to a tile coordinate and clamped to the pad. For example, a hit at
			// pad X+25 gives 2.5: tile 2 (diff 0) gets 1.8, tiles 1 and 3 (diff 1) get 1.6, and
			// tile 0 gets 1.4. Math.Max keeps any stronger stretch already present.
			atX -= X;
			atX /= 10;
			atX = MathHelper.Clamp(atX, 0, images.Length - 1);
			for (int i = 0; i < images.Length; i++)
			{
				float diff = Math.Abs(atX - 0.5f - i);
				if (diff <= 0.3f)
					images[i].Scale.Y = Math.Max(images[i].Scale.Y, 1.8f);
				else if (diff <= 1)
					images[i].Scale.Y = Math.Max(images[i].Scale.Y, 1.6f);
				else if (diff <= 2)
					images[i].Scale.Y = Math.Max(images[i].Scale.Y, 1.4f);
				else if (diff <= 3)
					images[i].Scale.Y = Math.Max(images[i].Scale.Y, 1.2f);
				if (surfaceEntities[i] != null)
					surfaceEntities[i].Y = Y + 10 - 10 * images[i].Scale.Y;
			}
		}

		public override void DrawLight(LightingLayer layer)
		{
			if (LightAlpha > 0)
			{
				// X is moved temporarily to each tile's centre (offset 5, then steps of 10), so
				// the base DrawLight draws one light per tile. X is restored afterward.
				float startX = X;
				X += 5;
				for (int i = 0; i < Width; i += 10)
				{
					base.DrawLight(layer);
					X += 10;
				}
				X = startX;
			}
		}
	}
}
