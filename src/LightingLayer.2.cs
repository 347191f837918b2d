/*
 * Keeps a 320x240 canvas that is cleared to ClearColor and redrawn on Begin, on every Update and
 * after a graphics reset. Lights come from visible light-source entities, or only from the
 * spotlight list while one is set. Alpha eases toward SpotlightAlpha during a spotlight and toward
 * TargetAlpha otherwise.
 */
using Microsoft.Xna.Framework;
using Monocle;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
	public class LightingLayer : Layer
	{
		private const float LIGHT_SINE = 0.4f;
		private static Subtexture Light;
		public float TargetAlpha = LIGHT_SINE;
		public bool DarkenForLightning;
		public float Alpha { get; private set; }
		public Canvas Canvas { get; private set; }
		public Color ClearColor { get; private set; }
		public float Sine { get; private set; }
		public float SpotlightAlpha;
		private Vector2 lightOrigin;
		private SineWave sine;
		private LevelEntity[] spotlight;

		/// <summary>
		/// Trims 2 pixels from each side of the shared atlas region, and each call trims again. It
		/// must run before any LightingLayer is built, because the constructor reads Light's size.
		/// </summary>
		public static void Initialize()
		{
			Light = TFGame.Atlas["light"];
			Light.Rect.X += 2;
			Light.Rect.Y += 2;
			Light.Rect.Width -= 4;
			Light.Rect.Height -= 4;
		}

		public LightingLayer(Color clearColor)
		{
			ClearColor = clearColor;
			SpotlightAlpha = 1f;
			Canvas = new Canvas(320, 240);
			lightOrigin = new Vector2(Light.Width / 2, Light.Height / 2);
			sine = new SineWave(240);

			// Both colour and alpha use the Min blend function.
			BlendState = new BlendState
			{
				AlphaBlendFunction = BlendFunction.Min,
				ColorBlendFunction = BlendFunction.Min,
				ColorSourceBlend = Blend.DestinationColor,
				ColorDestinationBlend = Blend.Zero,
				AlphaSourceBlend = Blend.One,
				AlphaDestinationBlend = Blend.Zero
			};
		}

		public override void Begin()
		{
			base.Begin();
			Alpha = TargetAlpha;
			RenderLightCanvas();
		}

		public override void Update()
		{
			sine.Update();

			// The spotlight fades at 0.05 per frame, faster than the 0.02 used when returning to
			// TargetAlpha.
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

		/// <summary>
		/// With radius 20 and sine 0 the scale is 1. With sine 1 it is (20 + 8) / 20 = 1.4.
		/// </summary>
		public void DrawLight(Vector2 position, float radius, float sine, Color color)
		{
			var scale = (radius + (radius * LIGHT_SINE * sine)) / 20f;
			Draw.SpriteBatch.Draw(Light.Texture2D, Calc.Floor(position), Light.Rect, color, 0f, lightOrigin, scale, SpriteEffects.None, 0f);
		}

		private void RenderLightCanvas()
		{
			Draw.SetTarget(Canvas);
			Draw.Clear(ClearColor);
			// The camera matrix lets entities draw their lights at world positions.
			Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null, Scene.Camera.Matrix);

			Sine = sine.Value * LIGHT_SINE;
			if (spotlight != null)
			{
				for (int i = 0; i < spotlight.Length; i++)
				{
					if (spotlight[i].LightVisible)
						spotlight[i].DrawLight(this);
				}
			}
			else
			{
				foreach (LevelEntity entity in Scene[GameTags.LightSource])
				{
					if (entity.LightVisible)
						entity.DrawLight(this);
				}
			}

			Draw.SpriteBatch.End();
			Draw.ResetTarget();
		}

		/// <summary>
		/// Calling this with no arguments stores an empty array rather than null, so no lights are
		/// drawn while Alpha still eases toward SpotlightAlpha.
		/// </summary>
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
