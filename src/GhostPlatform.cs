/*
 * A light-emitting one-way platform that dips under a rider and sprays particles when popped.
 * Update checks for a player or corpse on top and passes that flag to its GhostPlatformSprites
 * component. It also eases a sink offset between 0 and 2 pixels. The platform itself moves only if
 * Added found no tile ledge flush with either end.
 */
using Monocle;
using Microsoft.Xna.Framework;
using System;
using System.Xml;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
	public class GhostPlatform : JumpThru
	{
		private GhostPlatformSprites sprites;
		private float sinkAmount;
		private bool canSink;

		public GhostPlatform(Vector2 position, int width)
			: base(position, width, false)
		{
			Tag(GameTags.LightSource);
			LightColor = Calc.Invert(Calc.HexToColor("C1FFF3"));
			base.Depth = base.Depth + 1;
			Add(sprites = new GhostPlatformSprites(width));
		}

		public GhostPlatform(XmlElement xml)
			: this(Calc.Position(xml), Calc.AttrInt(xml, "width"))
		{
		}

		public override void Added()
		{
			base.Added();
			// Sinking is turned off when either end has a tile directly beside its top row and no
			// tile just above that spot.
			if (base.Level.Tiles.CollideCheck(Position + new Vector2(-1f, 0f)) && !base.Level.Tiles.CollideCheck(Position + new Vector2(-1f, -1f)) || base.Level.Tiles.CollideCheck(Position + new Vector2(base.Width, 0f)) && !base.Level.Tiles.CollideCheck(Position + new Vector2(base.Width, -1f)))
			{
				canSink = false;
			}
			else
			{
				canSink = true;
			}
		}

		public override void Update()
		{
			base.Update();
			// Moving by the change, not the total, keeps the offset equal to sinkAmount. While
			// ridden it rises 0.2 per unit of TimeMult and reaches 2 after 10 units.
			float num = sinkAmount;
			if (IsPlayerOrCorpseRiding())
			{
				sprites.IsPlayerOrCorpseRiding = true;
				sinkAmount = Calc.Approach(sinkAmount, 2f, 0.2f * Engine.TimeMult);
			}
			else
			{
				sprites.IsPlayerOrCorpseRiding = false;
				sinkAmount = Calc.Approach(sinkAmount, 0f, 0.2f * Engine.TimeMult);
			}
			if (canSink)
			{
				Move((sinkAmount - num) * Vector2.UnitY);
			}
		}

		public override void DrawLight(LightingLayer layer)
		{
			Vector2 position = Position;
			// One light is drawn per 10-pixel cell, at its centre: for width 30 at X+5, X+15 and
			// X+25. The saved position is restored afterwards.
			X += 5f;
			for (int i = 0; i < base.Width; i += 10)
			{
				base.DrawLight(layer);
				X += 10f;
			}
			Position = position;
		}

		public override void OnPlayerPop(float x)
		{
			sprites.OnPopped();
			if (base.Level.OnInterval(1))
			{
				for (int i = 0; i < 6; i++)
				{
					// Particles appear one pixel above the top, clamped to the platform's span so
					// they never land past its ends.
					base.Level.ParticlesFG.Emit(Particles.GhostPlatformPlayerPopA, new Vector2(MathHelper.Clamp(x + Calc.Range(Calc.Random, -8, 16), Left, Right), Y - 1f));
				}
				for (int j = 0; j < 2; j++)
				{
					base.Level.ParticlesFG.Emit(Particles.GhostPlatformPlayerPopB, new Vector2(MathHelper.Clamp(x + Calc.Range(Calc.Random, -3, 6), Left, Right), Y - 1f));
				}
			}
		}

		public override void OnArrowPop(float x)
		{
			sprites.OnPopped();
			if (base.Level.OnInterval(1))
			{
				for (int i = 0; i < 6; i++)
				{
					base.Level.ParticlesFG.Emit(Particles.GhostPlatformPlayerPopA, new Vector2(MathHelper.Clamp(x + Calc.Range(Calc.Random, -4, 8), Left, Right), Y - 1f));
				}
				for (int j = 0; j < 3; j++)
				{
					base.Level.ParticlesFG.Emit(Particles.GhostPlatformPlayerPopB, new Vector2(MathHelper.Clamp(x + Calc.Range(Calc.Random, -1, 2), Left, Right), Y - 1f));
				}
			}
		}
	}
}
