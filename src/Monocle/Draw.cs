/*
 * Immediate drawing on one shared SpriteBatch: filled and hollow rectangles and lines made from
 * the 1x1 Pixel, subtextures placed by corner, centre or any justification point, outlined
 * textures and text, textures cut into wavy strips, and helpers to render into a Canvas.
 * Calls other than BeginCanvas expect the batch to have been begun by the caller.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Monocle
{
	public static class Draw
	{
		public static Subtexture Pixel;
		public static Subtexture Particle;
		private static SpriteBatch spriteBatch;

		private static readonly Vector2[] outline4 = { -Vector2.UnitX, Vector2.UnitX, -Vector2.UnitY, Vector2.UnitY };

		public static void Initialize(GraphicsDevice graphicsDevice)
		{
			spriteBatch = new SpriteBatch(graphicsDevice);
		}

		public static SpriteBatch SpriteBatch
		{
			get
			{
				if (spriteBatch == null)
					Initialize(Engine.Instance.GraphicsDevice);
				return spriteBatch;
			}
		}

		#region Render targets

		public static void SetTarget(Canvas canvas)
		{
			Engine.Instance.GraphicsDevice.SetRenderTarget(canvas.RenderTarget2D);
		}

		public static void ResetTarget()
		{
			Engine.Instance.GraphicsDevice.SetRenderTarget(null);
		}

		public static void Clear(Color color)
		{
			Engine.Instance.GraphicsDevice.Clear(color);
		}

		public static void BeginCanvas(Canvas canvas)
		{
			BeginCanvas(canvas, Color.Transparent, BlendState.AlphaBlend);
		}

		public static void BeginCanvas(Canvas canvas, Color clearColor, BlendState blendState)
		{
			SetTarget(canvas);
			Clear(clearColor);
			SpriteBatch.Begin(SpriteSortMode.Deferred, blendState, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
		}

		#endregion

		#region Shapes

		public static void Rect(float x, float y, float width, float height, Color color)
		{
			SpriteBatch.Draw(Pixel.Texture2D, new Vector2(x, y), Pixel.Rect, color, 0, Vector2.Zero, new Vector2(width, height), SpriteEffects.None, 0);
		}

		public static void Rect(Rectangle rect, Color color)
		{
			Rect(rect.X, rect.Y, rect.Width, rect.Height, color);
		}

		public static void HollowRect(float x, float y, float width, float height, Color color)
		{
			Rect(x, y, width, 1, color);
			Rect(x, y + height - 1, width, 1, color);
			Rect(x, y + 1, 1, height - 2, color);
			Rect(x + width - 1, y + 1, 1, height - 2, color);
		}

		public static void HollowRect(Rectangle rect, Color color)
		{
			HollowRect(rect.X, rect.Y, rect.Width, rect.Height, color);
		}

		public static void Line(Vector2 from, Vector2 to, Color color)
		{
			Vector2 diff = to - from;
			SpriteBatch.Draw(Pixel.Texture2D, from, Pixel.Rect, color, (float)Math.Atan2(diff.Y, diff.X), Vector2.Zero, new Vector2(diff.Length(), 1), SpriteEffects.None, 0);
		}

		public static void Line(float x1, float y1, float x2, float y2, Color color)
		{
			Line(new Vector2(x1, y1), new Vector2(x2, y2), color);
		}

		#endregion

		#region Textures

		private static void Sub(Subtexture texture, Rectangle? clip, Vector2 position, Color color, Vector2 origin, Vector2 scale, float rotation, SpriteEffects effects)
		{
			Rectangle source = texture.GetAbsoluteClipRect(clip ?? new Rectangle(0, 0, texture.Width, texture.Height));
			SpriteBatch.Draw(texture.Texture2D, position, source, color, rotation, origin, scale, effects, 0);
		}

		private static Vector2 Size(Subtexture texture, Rectangle? clip)
		{
			return clip.HasValue ? new Vector2(clip.Value.Width, clip.Value.Height) : new Vector2(texture.Width, texture.Height);
		}

		public static void Texture(Subtexture texture, Vector2 position, Color color)
		{
			Sub(texture, null, position, color, Vector2.Zero, Vector2.One, 0, SpriteEffects.None);
		}

		public static void Texture(Subtexture texture, Rectangle clipRect, Vector2 position, Color color)
		{
			Sub(texture, clipRect, position, color, Vector2.Zero, Vector2.One, 0, SpriteEffects.None);
		}

		public static void Texture(Subtexture texture, Rectangle clipRect, Vector2 position, Color color, float scale)
		{
			Sub(texture, clipRect, position, color, Vector2.Zero, Vector2.One * scale, 0, SpriteEffects.None);
		}

		public static void Texture(Texture texture, Rectangle clipRect, Vector2 position, Color color)
		{
			SpriteBatch.Draw(texture.Texture2D, position, clipRect, color);
		}

		public static void Texture(Subtexture texture, Vector2 position, Color color, Vector2 origin, Vector2 scale, float rotation = 0)
		{
			Sub(texture, null, position, color, origin, scale, rotation, SpriteEffects.None);
		}

		public static void Texture(Subtexture texture, Vector2 position, Color color, Vector2 origin, float scale, float rotation, SpriteEffects effects = SpriteEffects.None)
		{
			Sub(texture, null, position, color, origin, Vector2.One * scale, rotation, effects);
		}

		public static void Texture(Subtexture texture, Vector2 position, Vector2 origin, Vector2 scale, float rotation)
		{
			Sub(texture, null, position, Color.White, origin, scale, rotation, SpriteEffects.None);
		}

		public static void TextureCentered(Subtexture texture, Vector2 position)
		{
			TextureCentered(texture, position, Color.White);
		}

		public static void TextureCentered(Subtexture texture, Vector2 position, Color color)
		{
			TextureCentered(texture, position, color, Vector2.One, 0);
		}

		public static void TextureCentered(Subtexture texture, Vector2 position, Color color, float scale, float rotation = 0)
		{
			TextureCentered(texture, position, color, Vector2.One * scale, rotation);
		}

		public static void TextureCentered(Subtexture texture, Vector2 position, Color color, Vector2 scale, float rotation)
		{
			Sub(texture, null, position, color, new Vector2(texture.Width / 2, texture.Height / 2), scale, rotation, SpriteEffects.None);
		}

		public static void TextureCentered(Subtexture texture, Rectangle clipRect, Vector2 position, Color color)
		{
			Sub(texture, clipRect, position, color, new Vector2(clipRect.Width / 2, clipRect.Height / 2), Vector2.One, 0, SpriteEffects.None);
		}

		public static void TextureJustify(Subtexture texture, Vector2 position, Vector2 justify)
		{
			TextureJustify(texture, position, Color.White, Vector2.One, 0, justify);
		}

		public static void TextureJustify(Subtexture texture, Vector2 position, Color color, Vector2 scale, float rotation, Vector2 justify)
		{
			Sub(texture, null, position, color, Size(texture, null) * justify, scale, rotation, SpriteEffects.None);
		}

		public static void TextureJustify(Subtexture texture, Rectangle clipRect, Vector2 position, Color color, Vector2 justify)
		{
			Sub(texture, clipRect, position, color, Size(texture, clipRect) * justify, Vector2.One, 0, SpriteEffects.None);
		}

		public static void TextureJustify(Subtexture texture, Rectangle clipRect, Vector2 position, float scale, Vector2 justify)
		{
			Sub(texture, clipRect, position, Color.White, Size(texture, clipRect) * justify, Vector2.One * scale, 0, SpriteEffects.None);
		}

		public static void OutlineTextureCentered(Subtexture texture, Vector2 position, float rotation)
		{
			OutlineTexture(texture, position, Color.White, Vector2.One, rotation, new Vector2(0.5f, 0.5f));
		}

		public static void OutlineTextureCentered(Subtexture texture, Vector2 position, Color color)
		{
			OutlineTexture(texture, position, color, Vector2.One, 0, new Vector2(0.5f, 0.5f));
		}

		public static void OutlineTextureCentered(Subtexture texture, Vector2 position, Color color, Vector2 scale)
		{
			OutlineTexture(texture, position, color, scale, 0, new Vector2(0.5f, 0.5f));
		}

		public static void OutlineTextureJustify(Subtexture texture, Vector2 position, Vector2 justify)
		{
			OutlineTexture(texture, position, Color.White, Vector2.One, 0, justify);
		}

		public static void OutlineTextureJustify(Subtexture texture, Vector2 position, Color color, Vector2 scale, Vector2 justify)
		{
			OutlineTexture(texture, position, color, scale, 0, justify);
		}

		private static void OutlineTexture(Subtexture texture, Vector2 position, Color color, Vector2 scale, float rotation, Vector2 justify)
		{
			Vector2 origin = Size(texture, null) * justify;
			origin = new Vector2((int)origin.X, (int)origin.Y);
			Color outline = Color.Black * (color.A / 255f);
			foreach (Vector2 offset in outline4)
				Sub(texture, null, position + offset, outline, origin, scale, rotation, SpriteEffects.None);
			Sub(texture, null, position, color, origin, scale, rotation, SpriteEffects.None);
		}

		#endregion

		#region Wavy textures

		public static void SineTextureH(Subtexture texture, Vector2 position, Vector2 origin, Vector2 scale, float rotation, Color color, SpriteEffects effects, float counter, float amplitude, int sliceSize, float sliceAdd)
		{
			Sine(texture, null, position, origin, scale, rotation, color, effects, counter, amplitude, sliceSize, sliceAdd, false, false);
		}

		public static void SineTextureV(Subtexture texture, Vector2 position, Vector2 origin, Color color, float counter, float amplitude, int sliceSize, float sliceAdd)
		{
			Sine(texture, null, position, origin, Vector2.One, 0, color, SpriteEffects.None, counter, amplitude, sliceSize, sliceAdd, true, false);
		}

		public static void SineTextureV(Subtexture texture, Vector2 position, Vector2 origin, Vector2 scale, float rotation, Color color, SpriteEffects effects, float counter, float amplitude, int sliceSize, float sliceAdd)
		{
			Sine(texture, null, position, origin, scale, rotation, color, effects, counter, amplitude, sliceSize, sliceAdd, true, false);
		}

		public static void SineTextureV(Subtexture texture, Rectangle clipRect, Vector2 position, Vector2 origin, Vector2 scale, float rotation, Color color, SpriteEffects effects, float counter, float amplitude, int sliceSize, float sliceAdd)
		{
			Sine(texture, clipRect, position, origin, scale, rotation, color, effects, counter, amplitude, sliceSize, sliceAdd, true, false);
		}

		public static void TextureBannerV(Subtexture texture, Vector2 position, Vector2 origin, Vector2 scale, float rotation, Color color, SpriteEffects effects, float counter, float amplitude, int sliceSize, float sliceAdd)
		{
			Sine(texture, null, position, origin, scale, rotation, color, effects, counter, amplitude, sliceSize, sliceAdd, true, true);
		}

		/*
		 * Cuts the region into strips sliceSize pixels thick: rows when vertical (each row shifted
		 * sideways) or columns otherwise (each column shifted up or down). Strip i is shifted by
		 * sin(counter + i * sliceAdd) * amplitude; a banner keeps its first strip still and lets
		 * the shift grow along the texture.
		 */
		private static void Sine(Subtexture texture, Rectangle? clip, Vector2 position, Vector2 origin, Vector2 scale, float rotation, Color color, SpriteEffects effects,
			float counter, float amplitude, int sliceSize, float sliceAdd, bool vertical, bool banner)
		{
			Rectangle area = clip ?? new Rectangle(0, 0, texture.Width, texture.Height);
			int length = vertical ? area.Height : area.Width;
			Vector2 along = vertical ? Vector2.UnitY : Vector2.UnitX;
			Vector2 across = vertical ? Vector2.UnitX : Vector2.UnitY;
			for (int at = 0, i = 0; at < length; at += sliceSize, i++)
			{
				int size = Math.Min(sliceSize, length - at);
				Rectangle slice = vertical
					? new Rectangle(area.X, area.Y + at, area.Width, size)
					: new Rectangle(area.X + at, area.Y, size, area.Height);
				float wave = (float)Math.Sin(counter + i * sliceAdd) * amplitude;
				if (banner)
					wave *= (float)at / length;
				Vector2 sliceOrigin = origin - along * at - across * wave;
				Sub(texture, slice, position, color, sliceOrigin, scale, rotation, effects);
			}
		}

		#endregion

		#region Text

		private static void Text(SpriteFont font, string text, Vector2 position, Color color, Vector2 scale, float rotation, Vector2 justify)
		{
			Vector2 origin = font.MeasureString(text) * justify;
			SpriteBatch.DrawString(font, text, position, color, rotation, new Vector2((int)origin.X, (int)origin.Y), scale, SpriteEffects.None, 0);
		}

		private static void OutlineText(SpriteFont font, string text, Vector2 position, Color color, Color outline, Vector2 scale, float rotation, Vector2 justify)
		{
			for (int x = -1; x <= 1; x++)
				for (int y = -1; y <= 1; y++)
					if (x != 0 || y != 0)
						Text(font, text, position + new Vector2(x, y), outline, scale, rotation, justify);
			Text(font, text, position, color, scale, rotation, justify);
		}

		public static void TextCentered(SpriteFont font, string text, Vector2 position, Color color)
		{
			Text(font, text, position, color, Vector2.One, 0, new Vector2(0.5f, 0.5f));
		}

		public static void TextCentered(SpriteFont font, string text, Vector2 position, Color color, float scale, float rotation = 0)
		{
			Text(font, text, position, color, Vector2.One * scale, rotation, new Vector2(0.5f, 0.5f));
		}

		public static void TextCentered(SpriteFont font, string text, Vector2 position, Color color, Vector2 scale, float rotation)
		{
			Text(font, text, position, color, scale, rotation, new Vector2(0.5f, 0.5f));
		}

		public static void TextJustify(SpriteFont font, string text, Vector2 position, Color color, Vector2 justify)
		{
			Text(font, text, position, color, Vector2.One, 0, justify);
		}

		public static void TextJustify(SpriteFont font, string text, Vector2 position, Color color, float scale, Vector2 justify)
		{
			Text(font, text, position, color, Vector2.One * scale, 0, justify);
		}

		public static void TextRight(SpriteFont font, string text, Vector2 position, Color color)
		{
			Text(font, text, position, color, Vector2.One, 0, new Vector2(1, 0.5f));
		}

		public static void OutlineTextCentered(SpriteFont font, string text, Vector2 position)
		{
			OutlineTextCentered(font, text, position, Color.White);
		}

		public static void OutlineTextCentered(SpriteFont font, string text, Vector2 position, Color color, float scale = 1, float rotation = 0)
		{
			OutlineText(font, text, position, color, Color.Black * (color.A / 255f), Vector2.One * scale, rotation, new Vector2(0.5f, 0.5f));
		}

		public static void OutlineTextCentered(SpriteFont font, string text, Vector2 position, Color color, Vector2 scale)
		{
			OutlineText(font, text, position, color, Color.Black * (color.A / 255f), scale, 0, new Vector2(0.5f, 0.5f));
		}

		public static void OutlineTextCentered(SpriteFont font, string text, Vector2 position, Color color, Color outlineColor, float scale = 1)
		{
			OutlineText(font, text, position, color, outlineColor, Vector2.One * scale, 0, new Vector2(0.5f, 0.5f));
		}

		public static void OutlineTextJustify(SpriteFont font, string text, Vector2 position, Color color, Color outlineColor, Vector2 justify)
		{
			OutlineText(font, text, position, color, outlineColor, Vector2.One, 0, justify);
		}

		public static void OutlineTextJustify(SpriteFont font, string text, Vector2 position, Color color, Color outlineColor, Vector2 justify, float scale)
		{
			OutlineText(font, text, position, color, outlineColor, Vector2.One * scale, 0, justify);
		}

		public static void OutlineTextJustify(SpriteFont font, string text, Vector2 position, Color color, Color outlineColor, Vector2 justify, Vector2 scale)
		{
			OutlineText(font, text, position, color, outlineColor, scale, 0, justify);
		}

		#endregion
	}
}
