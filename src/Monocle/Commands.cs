/*
 * The developer console. While Engine.ConsoleEnabled, the tilde key opens and closes it; typed
 * letters, digits and a few symbols build a line that Enter runs: the first word names a
 * registered command and the remaining words are passed to it as arguments. Unknown names and
 * everything sent to Log show in a scrolling list above the input line, drawn over the screen.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Monocle
{
	public class Commands
	{
		private const int MAX_LINES = 16;
		private const string FONT = "Misc/Archer";

		public bool Open;

		private Dictionary<string, Action<string[]>> commands = new Dictionary<string, Action<string[]>>();
		private List<string> lines = new List<string>();
		private string input = "";
		private SpriteFont font;

		public void RegisterCommand(string name, Action<string[]> action)
		{
			commands[name.ToLower()] = action;
		}

		public void Log(object obj)
		{
			foreach (string line in obj.ToString().Split('\n'))
				lines.Insert(0, line);
			if (lines.Count > MAX_LINES)
				lines.RemoveRange(MAX_LINES, lines.Count - MAX_LINES);
		}

		/// <summary>
		/// The argument at index as an int, or defaultValue when it is absent or not a number.
		/// </summary>
		public static int ParseInt(string[] args, int index, int defaultValue)
		{
			int value;
			if (index < args.Length && int.TryParse(args[index], out value))
				return value;
			return defaultValue;
		}

		public void Update()
		{
			if (!Engine.ConsoleEnabled)
			{
				Open = false;
				return;
			}
			if (MInput.Keyboard.Pressed(Keys.OemTilde))
			{
				Open = !Open;
				return;
			}
			if (!Open)
				return;

			foreach (Keys key in MInput.Keyboard.CurrentState.GetPressedKeys())
			{
				if (!MInput.Keyboard.Pressed(key))
					continue;
				bool shift = MInput.Keyboard.Check(Keys.LeftShift, Keys.RightShift);
				if (key >= Keys.A && key <= Keys.Z)
					input += (char)('a' + (key - Keys.A));
				else if (key >= Keys.D0 && key <= Keys.D9)
					input += (char)('0' + (key - Keys.D0));
				else if (key == Keys.Space)
					input += ' ';
				else if (key == Keys.OemMinus || key == Keys.Subtract)
					input += shift ? '_' : '-';
				else if (key == Keys.OemPeriod)
					input += '.';
				else if (key == Keys.Back && input.Length > 0)
					input = input.Substring(0, input.Length - 1);
				else if (key == Keys.Escape)
					Open = false;
				else if (key == Keys.Enter)
				{
					Execute(input);
					input = "";
				}
			}
		}

		public void Execute(string line)
		{
			string[] words = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
				return;
			Log("> " + line);
			Action<string[]> action;
			if (commands.TryGetValue(words[0].ToLower(), out action))
			{
				string[] args = new string[words.Length - 1];
				Array.Copy(words, 1, args, 0, args.Length);
				// A command that fails (a bad argument, or the wrong scene for it) is reported
				// here instead of ending the program.
				try
				{
					action(args);
				}
				catch (Exception e)
				{
					Log(words[0] + " failed: " + e.Message);
				}
			}
			else
				Log("Unknown command: " + words[0]);
		}

		/// <summary>
		/// Draws over the whole back buffer in its own sprite batch, so it runs after the scene has
		/// been presented. Text is upper-cased for the pixel font.
		/// </summary>
		public void Render()
		{
			if (!Open)
				return;
			if (font == null)
				font = Engine.Instance.Content.Load<SpriteFont>(FONT);

			Viewport viewport = Engine.Instance.GraphicsDevice.Viewport;
			float scale = Math.Max(1, viewport.Height / 240);
			float lineHeight = font.LineSpacing * scale;
			float height = lineHeight * (lines.Count + 1) + 8 * scale;

			Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null);
			Draw.Rect(0, viewport.Height - height, viewport.Width, height, Color.Black * 0.8f);
			Vector2 at = new Vector2(4 * scale, viewport.Height - 4 * scale - lineHeight);
			Draw.SpriteBatch.DrawString(font, ("> " + input + "_").ToUpper(), at, Color.White, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
			foreach (string line in lines)
			{
				at.Y -= lineHeight;
				Draw.SpriteBatch.DrawString(font, line.ToUpper(), at, Color.Gray, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
			}
			Draw.SpriteBatch.End();
		}
	}
}
