/*
 * Stand-in for outside code: replaces the third-party in-game file dialog that the editor uses to
 * open and save towers and to load or save custom art and music. ShowDialogSynchronous runs a
 * modal loop of its own inside the game's update: each pass pumps the window's events through the
 * platform (MonoGame keeps that call private, so it is reached by reflection), then draws the title,
 * the folder, the typed name and the listing ('..', subfolders, files) on GraphicsDevice with the
 * game font. Up/Down move the selection (above the first entry is the typed name), typing edits
 * the name, Enter opens a folder or takes a file or the typed name into Path, Escape cancels.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Monocle;
using TowerFall;

public static class XNAFileDialog
{
	public static GraphicsDevice GraphicsDevice;
	public static string StartDirectory;
	public static string Path;

	public static bool ShowDialogSynchronous(string title, string defaultName)
	{
		Game game = Engine.Instance;
		object platform = typeof(Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
		MethodInfo pumpEvents = platform.GetType().GetMethod("SdlRunLoop", BindingFlags.NonPublic | BindingFlags.Instance);

		string directory = System.IO.Path.GetFullPath(StartDirectory ?? Directory.GetCurrentDirectory());
		List<string> entries = List(directory);
		string name = defaultName ?? "";
		int selected = name.Length > 0 ? -1 : 0;
		List<Keys> pressed = new List<Keys>();
		EventHandler<InputKeyEventArgs> onKey = (sender, e) => pressed.Add(e.Key);
		EventHandler<TextInputEventArgs> onText = (sender, e) =>
		{
			if (e.Character == '\b' && name.Length > 0)
				name = name.Substring(0, name.Length - 1);
			else if (!char.IsControl(e.Character))
				name += e.Character;
			else
				return;
			selected = -1;
		};
		game.Window.KeyDown += onKey;
		game.Window.TextInput += onText;

		SpriteBatch batch = new SpriteBatch(GraphicsDevice);
		Texture2D pixel = new Texture2D(GraphicsDevice, 1, 1);
		pixel.SetData(new[] { Color.White });
		SpriteFont font = TFGame.Font;
		bool? result = null;
		while (result == null)
		{
			pumpEvents.Invoke(platform, null);
			foreach (Keys key in pressed)
			{
				if (result != null)
					break;
				if (key == Keys.Escape)
					result = false;
				else if (key == Keys.Up)
					selected = Math.Max(-1, selected - 1);
				else if (key == Keys.Down)
					selected = Math.Min(entries.Count - 1, selected + 1);
				else if (key == Keys.Enter && (selected >= 0 || name.Length > 0))
				{
					string target = System.IO.Path.TrimEndingDirectorySeparator(System.IO.Path.GetFullPath(System.IO.Path.Combine(directory, selected >= 0 ? entries[selected] : name)));
					if (Directory.Exists(target))
					{
						directory = target;
						entries = List(directory);
						selected = 0;
					}
					else
					{
						Path = target;
						result = true;
					}
				}
			}
			pressed.Clear();

			GraphicsDevice.SetRenderTarget(null);
			GraphicsDevice.Clear(Color.Black);
			int scale = Math.Max(1, GraphicsDevice.Viewport.Height / 240);
			int line = (font.LineSpacing + 2) * scale;
			int rows = GraphicsDevice.Viewport.Height / line - 5;
			int first = Math.Max(0, selected - rows + 1);
			batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null);
			Text(batch, font, title, 0, line, scale, Color.White);
			Text(batch, font, directory, 1, line, scale, Color.Gray);
			if (selected == -1)
				batch.Draw(pixel, new Rectangle(0, 3 * line, GraphicsDevice.Viewport.Width, line), Color.DarkBlue);
			Text(batch, font, "NAME: " + name + "_", 3, line, scale, Color.Yellow);
			for (int i = first; i < entries.Count && i < first + rows; i++)
			{
				if (i == selected)
					batch.Draw(pixel, new Rectangle(0, (i - first + 5) * line, GraphicsDevice.Viewport.Width, line), Color.DarkBlue);
				Text(batch, font, entries[i], i - first + 5, line, scale, Color.White);
			}
			batch.End();
			GraphicsDevice.Present();
			Thread.Sleep(15);
		}

		game.Window.KeyDown -= onKey;
		game.Window.TextInput -= onText;
		batch.Dispose();
		pixel.Dispose();
		return result.Value;
	}

	// '..' when there is a parent, then the subfolders with a trailing separator, then the files.
	private static List<string> List(string directory)
	{
		List<string> entries = new List<string>();
		if (Directory.GetParent(directory) != null)
			entries.Add("..");
		string[] folders = Directory.GetDirectories(directory);
		string[] files = Directory.GetFiles(directory);
		Array.Sort(folders, StringComparer.OrdinalIgnoreCase);
		Array.Sort(files, StringComparer.OrdinalIgnoreCase);
		foreach (string folder in folders)
			entries.Add(System.IO.Path.GetFileName(folder) + System.IO.Path.DirectorySeparatorChar);
		foreach (string file in files)
			entries.Add(System.IO.Path.GetFileName(file));
		return entries;
	}

	// The game font may hold only capitals; then names are shown in capitals.
	private static void Text(SpriteBatch batch, SpriteFont font, string text, int row, int line, int scale, Color color)
	{
		if (!font.Characters.Contains('a'))
			text = text.ToUpperInvariant();
		batch.DrawString(font, text, new Vector2(4 * scale, row * line + scale), color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
	}
}
