/*
 * A decorative pirate banner that waves. overSolids picks one of two textures drawn in front of
 * solids, or one of two background textures on a back layer. Update advances a phase by 0.13 plus
 * 0.03 times a slow sine value. Render draws the texture as a vertical banner from that phase and
 * from a sine-varied amount.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using System;
using System.Xml;

namespace TowerFall
{
	public class PirateBanner : LevelEntity
	{
		private Subtexture subtexture;
		private float sineCounter;
		private SineWave sine;

		public PirateBanner(Vector2 position, bool overSolids) : base(position)
		{
			if (overSolids)
			{
				subtexture = TFGame.Atlas[Calc.Choose(Calc.Random, "details/pirateBannerC", "details/pirateBannerD")];
				Depth = -159;
			}
			else
			{
				subtexture = TFGame.Atlas[Calc.Choose(Calc.Random, "details/pirateBannerA", "details/pirateBannerB")];
				LayerIndex = -3;
				Depth = 10000;
			}

			// A random starting phase keeps neighbouring banners from waving in step.
			sineCounter = Calc.NextAngle(Calc.Random);
			
			Add(sine = new SineWave(240));
		}

		public PirateBanner(XmlElement xml, bool overSolids)
			: this(Calc.Position(xml), overSolids)
		{
		}

		public override void Update()
		{
			// base.Update is not called, so the sine wave is advanced here directly.
			sine.Update();

			sineCounter += (0.13f + sine.Value * 0.03f) * Engine.TimeMult;
		}

		public override void Render()
		{
			Draw.TextureBannerV(subtexture, Position, Vector2.UnitX * 10, Vector2.One, 0, Color.White, SpriteEffects.None, sineCounter, 2.5f + 0.4f * sine.Value, 4, MathHelper.PiOver4);
		}
	}
}
