/*
 * Encodes a recorded match replay into an animated GIF file while showing each frame on screen
 * with a progress bar, then waits for the player to confirm. The constructor loads the export
 * options, starts the SaveGIF coroutine and puts the first replay frame into the display target.
 * SaveGIF picks a free file name and steps ExportGIF one frame at a time, checking for the back
 * input between steps; cancelling closes the stream and deletes the partial file. Both outcomes
 * end in FinishSaving, which releases the display, reports the result through onComplete and
 * removes the entity.
 */
using System.IO;
using System.Collections;
using System;
using Moments.Encoder;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall {
	public class GifExporter : Entity {

		private Action<bool> onComplete;
		private Subtexture cancelIcon;
		private Subtexture confirmIcon;
		private RenderTarget2D display;
		private Vector2 displayOffset;

        public ReplayData Data { get; private set; }
		public FileStream Stream { get; private set; }

		public float Percent { get; private set; }
		public bool Finished { get; private set; }

		public GifExporter(ReplayData data, Action<bool> onComplete) : base(3) {
			Depth = -1000000;
			Data = data;
			this.onComplete = onComplete;
			GifExportOptions.Load();
			Add(new Coroutine(SaveGIF()));

		    // The prompt icons come from the lowest-numbered connected input; Render uses both
		    // icons.
		    for (int i = 0; i < 4; i++)
		    {
		        if (TFGame.PlayerInputs[i] != null)
		        {
		            cancelIcon = TFGame.PlayerInputs[i].BackIcon;
		            confirmIcon = TFGame.PlayerInputs[i].ConfirmIcon;
		            break;
		        }
		    }

            // In GPU mode the frame's own render target is shown directly; in CPU mode one owned
            // 320x240 target is created here and refilled with SetData for every frame.
            if(SaveData.Instance.Options.ReplayMode == Options.ReplayModes.UseGPU) {
			    display = data.Frames[0].GPUData;
			} else {
				display = new RenderTarget2D(Engine.Instance.GraphicsDevice, 320, 240);
				display.SetData(data.Frames[0].CPUData);
			}
			displayOffset = Data.Frames[0].ScreenOffset + Data.Frames[0].ScreenOffsetAdd;

		}

		public override void Render() {
			if(display != null) {
				// A nonzero screen offset draws the frame in a 3x3 grid of 320x240 tiles, so the
				// shifted image still covers the whole screen.
				if(displayOffset == Vector2.Zero)
					Draw.SpriteBatch.Draw(display, Vector2.Zero, Color.White);
				else
					for(int x = -1; x < 2; x++)
						for(int y = -1; y < 2; y++)
							Draw.SpriteBatch.Draw(display, displayOffset + Vector2.UnitX * 320 * x + Vector2.UnitY * 240 * y, Color.White);
			}

			if(Finished) {
				MenuPanel.DrawPanel(100, 142, 120, 60);
				Draw.TextCentered(TFGame.Font, "REPLAY SAVED TO", new Vector2(160, 160), Color.White);
				Draw.TextCentered(TFGame.Font, "DOCUMENTS FOLDER!", new Vector2(160, 168), Color.White);
				Draw.TextureCentered(confirmIcon, new Vector2(160, 182), Color.White);
			} else {
				MenuPanel.DrawPanel(80, -30, 160, 70);
				Draw.TextCentered(TFGame.Font, "EXPORTING ANIMATED GIF", new Vector2(160, 7), Color.White);
				Draw.Rect(99, 14, 122, 12, Color.White);
				Draw.Rect(100, 15, 120, 10, Color.Black);
				// Percent scales the 120-pixel bar, so 0.5 fills 60 pixels.
				Draw.Rect(100, 15, 120 * Percent, 10, Color.Red);
		        float holdWidth = TFGame.Font.MeasureString("HOLD").X;
		        float cancelWidth = TFGame.Font.MeasureString("TO CANCEL").X;
		        // The line is laid out as "HOLD", a 4-pixel gap, the icon, a 4-pixel gap and "TO
		        // CANCEL", and the whole width is centred on x 160.
		        float totalWidth = holdWidth + 4 + cancelIcon.Width + 4 + cancelWidth;
				Draw.TextCentered(TFGame.Font, "HOLD", new Vector2(160 - totalWidth / 2 + holdWidth / 2, 230), Color.White);
				Draw.TextureCentered(cancelIcon, new Vector2(160 - totalWidth / 2 + holdWidth + 4 + cancelIcon.Width / 2, 230), Color.White);
				Draw.TextCentered(TFGame.Font, "TO CANCEL", new Vector2(160 + totalWidth / 2 - cancelWidth / 2, 230), Color.White);
			}
		}

		private string GetSaveDirectory() {
			string path = GifExportOptions.ExportTo;
			if(!Directory.Exists(path))
				Directory.CreateDirectory(path);
			return path;
		}

		private void CancelGIF(string filename) {
			Stream.Close();
			Stream = null;
			if(File.Exists(filename)) File.Delete(filename);
		}

		private IEnumerator SaveGIF() {
			string dir = GetSaveDirectory();
			string filename;
			int i = 0;
		    // Tries replay0.gif, replay1.gif and so on, and takes the first name not yet on disk.
		    do
		    {
		        filename = System.IO.Path.Combine(dir, "replay" + i + ".gif");
		        i++;
		    }
			while(File.Exists(filename));

			yield return 30;

			IEnumerator export = Coroutine.DoNoFrameSkip(ExportGIF(filename), 0.5f);
			while(export.MoveNext()) {
				// The first MoveNext has already run ExportGIF up to its first yield and opened
				// Stream, so CancelGIF has a stream to close. Back is ignored once Finished is
				// set, leaving the saved file alone.
				if(MenuInput.BackCheck && !Finished) {
					Sounds.ui_clickBack.Play(160);
					CancelGIF(filename);
					FinishSaving(false);
					yield break;
				}
				yield return null;
			}
			Sounds.ui_click.Play(160);

			// The "saved" panel stays up until the player confirms.
			while(!MenuInput.Confirm) {
				yield return null;
			}
			Sounds.ui_click.Play(160);
			FinishSaving(true);
		}

		private void FinishSaving(bool completed) {
			// Only the CPU-mode target belongs to this exporter; in GPU mode display points at a
			// replay frame's target, so that target is not disposed here.
			if(SaveData.Instance.Options.ReplayMode == Options.ReplayModes.UseCPU)
				display.Dispose();
			display = null;
			onComplete(completed);
			RemoveSelf();
		}

		private IEnumerator ExportGIF(string filename) {
			int fps = GifExportOptions.FrameRate;
			// The wanted gap between GIF frames, in ticks; at 30 fps it is 10,000,000 / 30 =
			// 333,333.
			long delay_between = TimeSpan.FromSeconds(1).Ticks / fps;
			Stream = new FileStream(filename, FileMode.Create);
			GifEncoder encoder = new GifEncoder(0, GifExportOptions.Quality);
			encoder.SetSize(320, 240, GifExportOptions.Scale);
			encoder.Start(Stream);

			Percent = 0;
			long leftover = 0;
            for (int i = 0; i < Data.Frames.Length; i++) {
				if(i != 0) {
                    // Time since the last encoded frame builds up here, so frames that come too
                    // soon are dropped. With frames 200,000 ticks apart and 30 fps, frame 1
                    // (200,000) is skipped and frame 2 (400,000) is encoded with a 40 ms delay.
                    leftover += Data.Frames[i].TicksSinceLastFrame;
				}

				if(i != 0 && leftover < delay_between) {
					continue;
				}

				bool lastFrame = false;
				int delay;
				if(i == 0) {
					delay = 0;
				} else {
					delay = (int)TimeSpan.FromTicks(leftover).TotalMilliseconds;
					leftover = 0;
					// The first frame kept within the last five indices holds for one second and
					// ends the export.
					if(i >= Data.Frames.Length - 5) {
						lastFrame = true;
						delay = (int)TimeSpan.FromSeconds(1).TotalMilliseconds;
					}
				}

				// The frame is shown on screen and Percent is updated before the yield, so the
				// player sees it while it is being encoded.
				displayOffset = Data.Frames[i].ScreenOffset + Data.Frames[i].ScreenOffsetAdd;
				if(SaveData.Instance.Options.ReplayMode == Options.ReplayModes.UseGPU) {
					display = Data.Frames[i].GPUData;
				} else {
					display.SetData(Data.Frames[i].CPUData);
				}
				
				Percent = (float)i / Data.Frames.Length;
				yield return null;

				encoder.SetDelay(delay);
				encoder.AddFrame(Data.Frames[i]);

				if(lastFrame) break;
			}

			encoder.Finish();
			Stream.Close();
			Stream = null;
			Finished = true;
		}

	}
}
