/*
 * Holds one replay image as a width, a height and a Color array for GIF encoding. FromReplayFrame
 * copies a GPU texture's pixels into it, allocating Width times Height colors on first use and
 * reusing that buffer afterwards.
 */
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TowerFall;

namespace Moments.Encoder
{
	public class GifFrame
	{
		public int Width;
		public int Height;
		public Color[] Data;

		public GifFrame(int width, int height)
		{
			Width = width;
			Height = height;
		}

		public static void FromReplayFrame(ref GifFrame into, ReplayFrame frame)
		{
			if (frame.CPUData != null)
			{
			}
			else if ((object)frame.GPUData != null)
			{
				if (into.Data == null)
				{
					into.Data = new Color[into.Width * into.Height];
				}
				
				((Texture2D)frame.GPUData).GetData(into.Data);
			}
		}
	}
}
