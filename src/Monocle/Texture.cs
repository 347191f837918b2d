/*
 * Owns a GPU texture. Subtextures keep a reference to their Texture rather than to the Texture2D,
 * so when the texture is reloaded (an atlas after a device reset, a canvas after a rebuild) every
 * region cut from it draws from the new one. Unload frees the GPU memory.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Monocle
{
	public class Texture
	{
		public Texture2D Texture2D { get; internal set; }

		public Texture(Texture2D texture2D)
		{
			Texture2D = texture2D;
		}

		protected Texture()
		{
		}

		public int Width
		{
			get { return Texture2D.Width; }
		}

		public int Height
		{
			get { return Texture2D.Height; }
		}

		public virtual void Unload()
		{
			if (Texture2D != null)
				Texture2D.Dispose();
			Texture2D = null;
		}
	}
}
