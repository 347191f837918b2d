/*
 * Exports a recorded replay as a looping animated GIF in the user's Documents folder, showing the
 * frame being encoded, a progress bar and a hold-to-cancel prompt. The constructor starts SaveGIF,
 * which picks an unused file name and steps ExportGIF one yield at a time, checking the back input
 * between steps. ExportGIF updates Percent, display and displayOffset, and Render reads them each
 * frame. Both outcomes end in FinishSaving, which frees the render target, reports success or
 * cancellation and removes the entity.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Monocle;
using NGif;

namespace TowerFall
{
	public class GifExporter : Entity
	{
		public ReplayData Data { get; private set; }
		public FileStream Stream { get; private set; }
		public float Percent { get; private set; }
		public bool Finished { get; private set; }

		private Action<bool> onComplete;
		private Subtexture cancelIcon, confirmIcon;
		private RenderTarget2D display;
		private Vector2 displayOffset;

		public GifExporter(ReplayData data, Action<bool> onComplete)
			: base(3)
		{
			Depth = -1000000;

			Data = data;
			this.onComplete = onComplete;

			Add(new Coroutine(SaveGIF()));

			// Prompt icons come from the first connected player among the first four slots.
			for (int i = 0; i < 4; i++)
			{
				if (TFGame.PlayerInputs[i] != null)
				{
					cancelIcon = TFGame.PlayerInputs[i].BackIcon;
					confirmIcon = TFGame.PlayerInputs[i].ConfirmIcon;
					break;
				}
			}

			// Needs at least one frame: frame 0 is shown at once, and the 320x240 size matches the
			// buffer ExportGIF fills.
			display = new RenderTarget2D(Engine.Instance.GraphicsDevice, 320, 240);
			display.SetData(data.Frames[0].Data);
			displayOffset = Data.Frames[0].ScreenOffset + Data.Frames[0].ScreenOffsetAdd;
		}

		public override void Render()
		{
			if (display != null)
			{
				if (displayOffset == Vector2.Zero)
					Draw.SpriteBatch.Draw(display, Vector2.Zero, Color.White);
				else
				{
					// With a shake offset, a 3x3 grid of copies wraps the shifted image around the
					// screen edges, matching the modulo wrap ExportGIF applies to pixels.
					for (int x = -1; x <= 1; x++)
						for (int y = -1; y <= 1; y++)
							Draw.SpriteBatch.Draw(display, displayOffset + (Vector2.UnitX * 320 * x) + (Vector2.UnitY * 240 * y), Color.White);
				}
			}

			if (Finished)
			{
				MenuPanel.DrawPanel(100f, 142f, 120f, 60f);
				Draw.TextCentered(TFGame.Font, "REPLAY SAVED TO", new Vector2(160f, 160f), Color.White);
				Draw.TextCentered(TFGame.Font, "DOCUMENTS FOLDER!", new Vector2(160f, 168f), Color.White);
				Draw.TextureCentered(confirmIcon, new Vector2(160f, 182f), Color.White);
			}
			else
			{
				MenuPanel.DrawPanel(80f, -30f, 160f, 70f);
				Draw.TextCentered(TFGame.Font, "EXPORTING ANIMATED GIF", new Vector2(160f, 7f), Color.White);
				// A 1-pixel white border around a 120-wide black track; the red fill scales with
				// Percent, so 0.25 fills 30 pixels.
				Draw.Rect(99f, 14f, 122f, 12f, Color.White);
				Draw.Rect(100f, 15f, 120f, 10f, Color.Black);
				Draw.Rect(100f, 15f, 120f * Percent, 10f, Color.Red);

				float width1 = TFGame.Font.MeasureString("HOLD").X;
				float width2 = TFGame.Font.MeasureString("TO CANCEL").X;
				// The span is both words plus the icon plus two 4-pixel gaps, and each piece is
				// centered on its own midpoint within that span around x = 160.
				float width = width1 + 4f + cancelIcon.Width + 4f + width2;
				Draw.TextCentered(TFGame.Font, "HOLD", new Vector2(160f - width / 2 + (width1) / 2, 230f), Color.White);
				Draw.TextureCentered(cancelIcon, new Vector2(160f - width / 2 + width1 + 4f + cancelIcon.Width / 2, 230f), Color.White);
				Draw.TextCentered(TFGame.Font, "TO CANCEL", new Vector2(160f + width / 2 - (width2) / 2, 230f), Color.White);
			}
		}

		private string GetSaveDirectory()
		{
			string directory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			directory = Path.Combine(directory, "TowerFall Replays");
			if (!Directory.Exists(directory))
			{
				Directory.CreateDirectory(directory);
			}
			return directory;
		}

		/// <summary>
		/// Valid only after ExportGIF has opened Stream, which the first MoveNext in SaveGIF
		/// ensures; the partial file is closed before it is deleted.
		/// </summary>
		private void CancelGIF(string filename)
		{
			Stream.Close();
			Stream = null;

			if (File.Exists(filename))
			{
				File.Delete(filename);
			}
		}

		private IEnumerator SaveGIF()
		{
			string directory = GetSaveDirectory();
			// Probes replay0.gif, replay1.gif and so on until a free name turns up; the loop ends
			// only by the break after saving or by a cancel.
			for (int i = 0; true; i++)
			{
				string path = Path.Combine(directory, "replay" + i + ".gif");
				if (!File.Exists(path))
				{
					yield return 30;

					IEnumerator export = Coroutine.DoNoFrameSkip(ExportGIF(path), 0.5f);
					// Export is stepped by hand so back can be tested between steps, and a cancel
					// stops the encoder by never resuming it.
					while (export.MoveNext())
					{
						if (MenuInput.BackCheck && !Finished)
						{
							Sounds.ui_clickBack.Play(160f, 1f);
							CancelGIF(path);
							FinishSaving(false);
							yield break;
						}
						yield return 0;
					}

					Sounds.ui_click.Play(160f, 1f);

					// After a successful export the saved message stays on screen until confirm is
					// pressed.
					while (!MenuInput.Confirm)
					{
						yield return 0;
					}

					Sounds.ui_click.Play(160f, 1f);

					FinishSaving(true);

					break;
				}
			}
		}

		/// <summary>
		/// Clearing display makes Render skip the replay image; the callback gets true for a saved
		/// file and false for a cancel.
		/// </summary>
		private void FinishSaving(bool completed)
		{
			display.Dispose();
			display = null;
			onComplete(completed);
			RemoveSelf();
		}

		private IEnumerator ExportGIF(string filename)
		{
			Stream = new FileStream(filename, FileMode.Create);

			AnimatedGifEncoder encoder = new AnimatedGifEncoder();
			encoder.Start(Stream);
			encoder.SetRepeat(0);
			encoder.SetQuality(1);

			Percent = 0;
			float lastTime = 0;

			// Data buffer
			byte[] data = new byte[320 * 240 * 3];

			for (int i = 0; i < Data.Frames.Length; i++)
			{
				// A frame is kept once its FrameIndex has advanced at least 60 * TimeRate / 12
				// past the last kept frame. At TimeRate 1 that is every 5 frames, or 12 per
				// second; frame 0 is always kept.
				if (i == 0 || Data.Frames[i].FrameIndex - lastTime >= (60f * Data.Frames[i].TimeRate / 12f))
				{
					// i / Length never reaches 1 inside the loop, so completion is signalled by
					// Finished instead.
					Percent = (float)i / Data.Frames.Length;

					if (i > 0)
						display.SetData(Data.Frames[i].Data);
					displayOffset = Data.Frames[i].ScreenOffset + Data.Frames[i].ScreenOffsetAdd;

					// Yields after the upload so Render can show this frame before the slower
					// conversion runs.
					yield return 0;

					if (displayOffset == Vector2.Zero)
					{
						for (int j = 0; j < Data.Frames[i].Data.Length; j++)
						{
							Color c = Data.Frames[i].Data[j];
							data[j * 3 + 0] = c.R;
							data[j * 3 + 1] = c.G;
							data[j * 3 + 2] = c.B;
						}
					}
					else
					{
						Point point = new Point((int)displayOffset.X, (int)displayOffset.Y);
						for (int x = 0; x < 320; x++)
						{
							for (int y = 0; y < 240; y++)
							{
								int index = x + y * 320;
								Color c = Data.Frames[i].Data[index];

								// Adding the screen size before the modulo keeps negative shifts
								// in range: with offset (-3, 2), pixel (1, 239) lands at (318, 1).
								int tx = (x + point.X + 320) % 320;
								int ty = (y + point.Y + 240) % 240;
								int j = (tx + ty * 320) * 3;
								data[j + 0] = c.R;
								data[j + 1] = c.G;
								data[j + 2] = c.B;
								if (j + 2 >= data.Length)
									throw new Exception("Replay data out of bounds");
							}
						}
					}

					float delay;
					// Frames within one sampling step of the end are held for 1 second. Otherwise
					// the delay is the time since the last kept frame: 5 frames at TimeRate 1
					// gives 1000 * 5 / 60 ≈ 83 ms after truncation.
					if (Data.Frames[Data.Frames.Length - 1].FrameIndex - Data.Frames[i].FrameIndex < (60f * Data.Frames[Data.Frames.Length - 1].TimeRate / 12f))
					{
						// force the last frame to stay a while
						delay = 1000f;
					}
					else
					{
						delay = 1000f * (Data.Frames[i].FrameIndex - lastTime) / 60 / Data.Frames[i].TimeRate;
					}

					encoder.SetDelay((int)delay);
					encoder.AddFrame(data, 320, 240, 2);

					lastTime = Data.Frames[i].FrameIndex;
				}
			}

			// Finished is set only after the file is closed, which ends SaveGIF's export loop and
			// switches Render to the saved message.
			encoder.Finish();

			Stream.Close();
			Stream = null;
			Finished = true;
		}
	}
}
