/*
 * Static converters between base64 text and textures, looping sounds or files on disk, which lets
 * binary assets be stored as text inside XML level data.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.IO;
using Monocle;
using Microsoft.Xna.Framework.Audio;

namespace TowerFall.Editor
{
	public static class CustomData
	{
		public static Texture2D StringToTexture(string data)
		{
			byte[] bytes = Convert.FromBase64String(data);
			MemoryStream stream = new MemoryStream(bytes);
			// Needs the engine's graphics device to exist, and the decoded bytes must be an image
			// format that Texture2D.FromStream accepts.
			Texture2D tex = Texture2D.FromStream(Engine.Instance.GraphicsDevice, stream);
			stream.Close();
			return tex;
		}

		public static string TextureToString(Texture2D texture)
		{
			MemoryStream stream = new MemoryStream();
			texture.SaveAsPng(stream, texture.Width, texture.Height);
			byte[] bytes = stream.ToArray();
			stream.Close();
			// Line breaks are inserted every 76 characters; Convert.FromBase64String ignores that
			// whitespace when the text is read back.
			return Convert.ToBase64String(bytes, Base64FormattingOptions.InsertLineBreaks);
		}

		public static void StringToSounds(string data, out SoundEffect effect, out SoundEffectInstance instance)
		{
			byte[] bytes = Convert.FromBase64String(data);
			MemoryStream stream = new MemoryStream(bytes);
			effect = SoundEffect.FromStream(stream);
			stream.Close();
			instance = effect.CreateInstance();
			instance.IsLooped = true;
			// The volume is read from the music master volume once, when the instance is created.
			instance.Volume = Music.MasterVolume;
		}

		public static string FileToString(string filename)
		{
			byte[] bytes = File.ReadAllBytes(filename);
			return Convert.ToBase64String(bytes, Base64FormattingOptions.InsertLineBreaks);
		}

		public static string FileToString(string filename, float maxKB)
		{
			FileInfo info = new FileInfo(filename);
			// The limit is maxKB kilobytes: with 200, a file of 204,801 bytes returns null without
			// being read.
			if (info.Length > maxKB * 1024f)
				return null;
			return FileToString(filename);
		}

		public static void StringToFile(string data, string filename)
		{
			byte[] bytes = Convert.FromBase64String(data);
			// FileMode.Create replaces any existing file.
			FileStream stream = new FileStream(filename, FileMode.Create);
			stream.Write(bytes, 0, bytes.Length);
			stream.Close();
		}
	}
}
