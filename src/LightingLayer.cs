/*
 * Darkens the level with a 320 by 240 canvas cleared to ClearColor, onto which each visible light
 * draws a scaled glow sprite. The canvas is redrawn every Update and after graphics resets, from
 * either the spotlight entities or all entities tagged as light sources. Alpha eases toward
 * SpotlightAlpha while a spotlight is set, otherwise toward TargetAlpha. Initialize must run
 * before any instance is built, because the constructor reads the shared light texture.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace TowerFall
{
	public class LightingLayer : Layer
	{
		private const float LIGHT_SINE = 0.4f;

		private static Subtexture Light;

		public static void Initialize()
		{
			Light = TFGame.Atlas["light"];
			// Trims two pixels from every side of the atlas region, so only its inner part is
			// drawn.
			Light.Rect.X += 2;
			Light.Rect.Y += 2;
			Light.Rect.Width -= 4;
			Light.Rect.Height -= 4;
		}

		public float Sine { get; private set; }
		public bool DarkenForLightning;

		public float TargetAlpha = 0.4f;

		public Canvas Canvas { get; private set; }
		public float Alpha { get; private set; }
		public Color ClearColor { get; private set; }
		public float SpotlightAlpha;

		private Vector2 lightOrigin;
		private SineWave sine;
		private LevelEntity[] spotlight;

		public LightingLayer(Color clearColor)
		{
			ClearColor = clearColor;
			SpotlightAlpha = 1f;
			Canvas = new Canvas(320, 240);
			lightOrigin = new Vector2(Light.Width / 2, Light.Height / 2);
			sine = new SineWave(60 * 4);
			// The colour result is the existing colour minus the source colour times source alpha.
			// Destination alpha is left as it was.
			BlendState = new BlendState()
			{
				AlphaBlendFunction = BlendFunction.ReverseSubtract,
				ColorBlendFunction = BlendFunction.ReverseSubtract,
				ColorSourceBlend = Blend.SourceAlpha,
				ColorDestinationBlend = Blend.One,
				AlphaSourceBlend = Blend.Zero,
				AlphaDestinationBlend = Blend.One
			};
		}

		public override void Begin()
		{
			base.Begin();
			// Begin jumps straight to TargetAlpha, so a new layer starts without easing.
			Alpha = TargetAlpha;
			RenderLightCanvas();
		}

		public override void Update()
		{
			sine.Update();

			// The spotlight eases at 0.05 per frame, faster than the 0.02 return, and both rates
			// are scaled by Engine.TimeMult.
			if (spotlight != null)
				Alpha = Calc.Approach(Alpha, SpotlightAlpha, 0.05f * Engine.TimeMult);
			else if (Alpha != TargetAlpha)
				Alpha = Calc.Approach(Alpha, TargetAlpha, 0.02f * Engine.TimeMult);

			RenderLightCanvas();
		}

		public override void HandleGraphicsReset()
		{
			RenderLightCanvas();
		}

		public override void HandleGraphicsDispose()
		{
			Canvas.Rebuild();
			RenderLightCanvas();
		}

		public void DrawLight(Vector2 position, float radius, float sine, Color color)
		{
			// With radius 20 and sine 0 the scale is 1. With sine 1 it is (20 + 8) / 20 = 1.4.
			float scale = (radius + (radius * LIGHT_SINE * sine)) / 20f;

			Draw.SpriteBatch.Draw(Light.Texture2D, Calc.Floor(position), Light.Rect, color, 0, lightOrigin, scale, SpriteEffects.None, 0);
		}

		private void RenderLightCanvas()
		{
			Draw.SetTarget(Canvas);
			Draw.Clear(ClearColor);

			Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null, Scene.Camera.Matrix);

			// Sine is set before the lights draw, so DrawLight callers can read this frame's
			// pulse.
			Sine = sine.Value * LIGHT_SINE;
			if (spotlight != null)
			{
				foreach (var source in spotlight)
				{
					var light = source as LevelEntity;
					if (light.LightVisible)
						light.DrawLight(this);
				}
			}
			else
			{
				foreach (Entity source in Scene[GameTags.LightSource])
				{
					var light = (LevelEntity)source;
					if (light.LightVisible)
						light.DrawLight(this);
				}
			}

			Draw.SpriteBatch.End();
		}

		public void SetSpotlight(params LevelEntity[] on)
		{
			spotlight = on;
		}

		public void CancelSpotlight()
		{
			spotlight = null;
		}
	}
}
