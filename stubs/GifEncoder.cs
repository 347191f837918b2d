/*
 * Stand-in for outside code: replaces the third-party animated GIF encoder that GifExporter uses.
 * It writes a GIF89a file: Start puts out the header, the screen size (source size times scale)
 * and a NETSCAPE2.0 loop block with the repeat count; each AddFrame gives the replay frame its own
 * 256-colour palette by median cut over every Quality-th pixel, maps each pixel to its nearest
 * palette colour, scales the image up by whole pixels and writes it LZW-compressed after a graphic
 * control block holding the delay set by SetDelay. Finish writes the trailer; the caller closes
 * the stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using TowerFall;

namespace Moments.Encoder
{
	public class GifEncoder
	{
		private int repeat;
		private int quality;
		private int width;
		private int height;
		private int scale;
		private int delay;
		private Stream stream;
		private GifFrame frame;

		// LZW writer state.
		private int bitBuffer;
		private int bitCount;
		private byte[] block = new byte[255];
		private int blockLength;

		public GifEncoder(int repeat, int quality)
		{
			this.repeat = repeat;
			this.quality = Math.Max(1, quality);
		}

		public void SetSize(int width, int height, int scale)
		{
			this.width = width;
			this.height = height;
			this.scale = Math.Max(1, scale);
		}

		// Milliseconds; GIF stores hundredths of a second.
		public void SetDelay(int milliseconds)
		{
			delay = (milliseconds + 5) / 10;
		}

		public void Start(Stream stream)
		{
			this.stream = stream;
			frame = new GifFrame(width, height);
			WriteString("GIF89a");
			WriteShort(width * scale);
			WriteShort(height * scale);
			stream.WriteByte(0);
			stream.WriteByte(0);
			stream.WriteByte(0);
			stream.WriteByte(0x21);
			stream.WriteByte(0xFF);
			stream.WriteByte(11);
			WriteString("NETSCAPE2.0");
			stream.WriteByte(3);
			stream.WriteByte(1);
			WriteShort(repeat);
			stream.WriteByte(0);
		}

		public void AddFrame(ReplayFrame replayFrame)
		{
			GifFrame.FromReplayFrame(ref frame, replayFrame);
			Color[] pixels = replayFrame.CPUData ?? frame.Data;

			int[] palette = BuildPalette(pixels);
			byte[] indices = new byte[pixels.Length];
			Dictionary<int, byte> nearest = new Dictionary<int, byte>();
			for (int i = 0; i < pixels.Length; i++)
			{
				int rgb = Pack(pixels[i]);
				byte index;
				if (!nearest.TryGetValue(rgb, out index))
					nearest[rgb] = index = Nearest(palette, rgb);
				indices[i] = index;
			}

			// Graphic control: no disposal, no transparency, the delay.
			stream.WriteByte(0x21);
			stream.WriteByte(0xF9);
			stream.WriteByte(4);
			stream.WriteByte(0);
			WriteShort(delay);
			stream.WriteByte(0);
			stream.WriteByte(0);

			// Image descriptor covering the whole screen, with a local table of 256 colours.
			stream.WriteByte(0x2C);
			WriteShort(0);
			WriteShort(0);
			WriteShort(width * scale);
			WriteShort(height * scale);
			stream.WriteByte(0x87);
			for (int i = 0; i < 256; i++)
			{
				stream.WriteByte((byte)(palette[i] >> 16));
				stream.WriteByte((byte)(palette[i] >> 8));
				stream.WriteByte((byte)palette[i]);
			}
			WriteLZW(indices);
		}

		public void Finish()
		{
			stream.WriteByte(0x3B);
			stream.Flush();
		}

		private static int Pack(Color c)
		{
			return c.R << 16 | c.G << 8 | c.B;
		}

		/*
		 * Median cut: the box of samples with the widest channel spread is sorted along that channel
		 * and cut near its median, until there are 256 boxes or no box holds two colours; each
		 * box's average is a palette entry. Unused entries stay black.
		 */
		private int[] BuildPalette(Color[] pixels)
		{
			int count = (pixels.Length + quality - 1) / quality;
			int[] samples = new int[count];
			// Each row's samples start one column further on, so a pattern as wide as the step
			// (10-pixel tiles at Quality 10) is not always sampled at the same column.
			for (int i = 0; i < count; i++)
			{
				int at = i * quality;
				samples[i] = Pack(pixels[Math.Min(pixels.Length - 1, at + at / width % quality)]);
			}

			List<int[]> boxes = new List<int[]>();
			boxes.Add(MakeBox(samples, 0, count));
			while (boxes.Count < 256)
			{
				int[] widest = null;
				foreach (int[] box in boxes)
					if (box[2] > 0 && (widest == null || box[2] > widest[2]))
						widest = box;
				if (widest == null)
					break;
				int shift = widest[3];
				Array.Sort(samples, widest[0], widest[1] - widest[0], Comparer<int>.Create((a, b) => ((a >> shift) & 255) - ((b >> shift) & 255)));
				// The cut goes at the median, moved to a change of value so no colour is split.
				int middle = (widest[0] + widest[1]) / 2;
				int value = (samples[middle] >> shift) & 255;
				if (((samples[widest[0]] >> shift) & 255) == value)
					while (((samples[middle] >> shift) & 255) == value)
						middle++;
				else
					while (((samples[middle - 1] >> shift) & 255) == value)
						middle--;
				boxes.Remove(widest);
				boxes.Add(MakeBox(samples, widest[0], middle));
				boxes.Add(MakeBox(samples, middle, widest[1]));
			}

			int[] palette = new int[256];
			for (int b = 0; b < boxes.Count; b++)
			{
				long r = 0, g = 0, bl = 0;
				int start = boxes[b][0], end = boxes[b][1];
				for (int i = start; i < end; i++)
				{
					r += (samples[i] >> 16) & 255;
					g += (samples[i] >> 8) & 255;
					bl += samples[i] & 255;
				}
				int n = end - start;
				palette[b] = (int)(r / n) << 16 | (int)(g / n) << 8 | (int)(bl / n);
			}
			return palette;
		}

		// A box is { start, end, widest channel spread, shift of that channel }.
		private static int[] MakeBox(int[] samples, int start, int end)
		{
			int[] box = { start, end, 0, 0 };
			for (int shift = 0; shift <= 16; shift += 8)
			{
				int min = 255, max = 0;
				for (int i = start; i < end; i++)
				{
					int v = (samples[i] >> shift) & 255;
					min = Math.Min(min, v);
					max = Math.Max(max, v);
				}
				if (max - min > box[2])
				{
					box[2] = max - min;
					box[3] = shift;
				}
			}
			return box;
		}

		private static byte Nearest(int[] palette, int rgb)
		{
			int best = 0, bestDistance = int.MaxValue;
			for (int i = 0; i < 256; i++)
			{
				int dr = ((palette[i] >> 16) & 255) - ((rgb >> 16) & 255);
				int dg = ((palette[i] >> 8) & 255) - ((rgb >> 8) & 255);
				int db = (palette[i] & 255) - (rgb & 255);
				int distance = dr * dr + dg * dg + db * db;
				if (distance < bestDistance)
				{
					bestDistance = distance;
					best = i;
				}
			}
			return (byte)best;
		}

		/*
		 * LZW with 8-bit roots: clear is 256, end is 257, codes grow from 9 to 12 bits and the table
		 * restarts with a clear code when it is full. Pixels are read scaled up by whole pixels.
		 */
		private void WriteLZW(byte[] indices)
		{
			const int clear = 256, end = 257;
			Dictionary<int, int> table = new Dictionary<int, int>();
			int next = end + 1;
			int codeSize = 9;
			stream.WriteByte(8);
			bitBuffer = bitCount = blockLength = 0;
			WriteCode(clear, ref codeSize, next);

			int outWidth = width * scale, outHeight = height * scale;
			int prefix = -1;
			for (int y = 0; y < outHeight; y++)
			{
				int row = y / scale * width;
				for (int x = 0; x < outWidth; x++)
				{
					int pixel = indices[row + x / scale];
					if (prefix < 0)
					{
						prefix = pixel;
						continue;
					}
					int key = prefix << 8 | pixel;
					int code;
					if (table.TryGetValue(key, out code))
					{
						prefix = code;
						continue;
					}
					WriteCode(prefix, ref codeSize, next);
					if (next < 4096)
						table[key] = next++;
					else
					{
						WriteCode(clear, ref codeSize, next);
						table.Clear();
						next = end + 1;
						codeSize = 9;
					}
					prefix = pixel;
				}
			}
			WriteCode(prefix, ref codeSize, next);
			WriteCode(end, ref codeSize, next);
			if (bitCount > 0)
				WriteBlockByte((byte)bitBuffer);
			if (blockLength > 0)
				FlushBlock();
			stream.WriteByte(0);
		}

		// The code size grows once the next free code no longer fits, as the decoder expects.
		private void WriteCode(int code, ref int codeSize, int next)
		{
			bitBuffer |= code << bitCount;
			bitCount += codeSize;
			while (bitCount >= 8)
			{
				WriteBlockByte((byte)bitBuffer);
				bitBuffer >>= 8;
				bitCount -= 8;
			}
			if (next >= 1 << codeSize && codeSize < 12)
				codeSize++;
		}

		private void WriteBlockByte(byte value)
		{
			block[blockLength++] = value;
			if (blockLength == 255)
				FlushBlock();
		}

		private void FlushBlock()
		{
			stream.WriteByte((byte)blockLength);
			stream.Write(block, 0, blockLength);
			blockLength = 0;
		}

		private void WriteShort(int value)
		{
			stream.WriteByte((byte)value);
			stream.WriteByte((byte)(value >> 8));
		}

		private void WriteString(string text)
		{
			foreach (char c in text)
				stream.WriteByte((byte)c);
		}
	}
}
