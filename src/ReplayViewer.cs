/*
 * Plays back a recorded replay on a layer over a frozen level. Watch takes the recorder's frames
 * and starts a coroutine that sets tickRate, a signed speed. Update turns that speed into movement
 * of frameMarker through the frames, restoring screen offset, sounds and screen effects for each
 * new frame. Render draws the stored frame picture, either as uploaded CPU pixels or the frame's
 * GPU texture depending on the replay mode option. PostScreenRender overlays prompts and
 * per-player input. Finish hides the viewer and calls the completion callback, whether playback
 * ends, is skipped or a GIF is saved.
 */
using System;
using System.Collections;
using Monocle;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class ReplayViewer : Layer
	{
		public enum ReplayType
		{
			Rewind
		}

		private ReplayData data;
		/// <summary>
		/// Index into data.Frames of the frame being shown.
		/// </summary>
		private int frameMarker;
		/// <summary>
		/// Time accumulated toward the next frame step; negative while rewinding.
		/// </summary>
		private float tickCounter;
		private float tickRate;
		private Coroutine coroutine;
		private Action onComplete;

		private Subtexture image;
		private bool textFlash;
		private float[] lines;
		private float lineAlpha;

		private InputRenderer[] inputRenderers;
		private Texture2D texture;
		
		/// <summary>
		/// Starts hidden and inactive until Watch. The CPU-mode texture is allocated only here, so
		/// the replay mode option is expected to stay the same while this viewer exists.
		/// </summary>
		public ReplayViewer()
		{
			tickRate = 1f;
			Active = Visible = false;
			if (SaveData.Instance.Options.ReplayMode == Options.ReplayModes.UseCPU)
				texture = new Texture2D(Engine.Instance.GraphicsDevice, 320, 240);

			if (SaveData.Instance.Options.ShowInputDuringReplays)
			{
				float widthSoFar = 0f;
				inputRenderers = new InputRenderer[4];
				for (int i = 0; i < 4; i++)
					if (TFGame.Players[i])
					{
						// Each present player's strip starts where the previous one ended; absent
						// players leave a null slot.
						inputRenderers[i] = new InputRenderer(i, widthSoFar);
						widthSoFar += inputRenderers[i].Width;

					}
			}
		}

		/// <summary>
		/// Re-uploads the current frame's CPU pixels into the shared texture; besides the
		/// graphics-reset hook it also runs on every frame change and in SetFrame, which is how the
		/// CPU-mode picture follows frameMarker.
		/// </summary>
		public override void HandleGraphicsReset()
		{
			if (Visible && SaveData.Instance.Options.ReplayMode == Options.ReplayModes.UseCPU)
				texture.SetData(data.Frames[frameMarker].CPUData);
		}

		public override void Update()
		{
			if (SaveData.Instance.Options.CanSkipReplays && MenuInput.ReplaySkip)
			{
				Finish();
				return;
			}

			// The save-replay input exports the replay being watched as a GIF; the viewer stays
			// hidden while the exporter runs, and finishes when it is done or cancelled.
			for (int i = 0; i < 4; i++)
				if (TFGame.PlayerInputs[i] != null && TFGame.PlayerInputs[i].MenuSaveReplay)
				{
					Active = Visible = false;
					Audio.Stop();
					ScreenEffects.Reset();
					Scene.Add(new GifExporter(data, (saved) => Finish()));
					return;
				}

			if (coroutine)
				coroutine.Update();

			// Update timer
			float lastTickRate = tickRate;
			// Holding the alt button halves forward playback only, which is what the SLOW prompt
			// shows.
			if (tickRate > 0f && MenuInput.AltCheck)
				lastTickRate *= 0.5f;
			tickCounter += Engine.DeltaTime * lastTickRate;
			int lastFrame = frameMarker;

			// Check frames
			if (tickRate > 0f)
			{
				// Frames store the time since their predecessor. With a counter of 2.5 and the
				// next two frames at 1 each, two steps are taken and 0.5 carries over; at the last
				// frame the counter is cleared so it does not build up.
				if (frameMarker == data.Frames.Length - 1)
					tickCounter = 0f;
				else while (frameMarker < data.Frames.Length - 1 && tickCounter >= data.Frames[frameMarker + 1].TimeSinceLastFrame)
					{
						tickCounter -= data.Frames[frameMarker + 1].TimeSinceLastFrame;
						frameMarker += 1;
					}
			}
			else if (tickRate < 0f)
			{
				if (frameMarker == 0)
					tickCounter = 0f;
				else while (frameMarker > 0 && tickCounter <= -data.Frames[frameMarker].TimeSinceLastFrame)
					{
						tickCounter += data.Frames[frameMarker].TimeSinceLastFrame;
						frameMarker -= 1;
					}
			}

			// Changed frames
			if (frameMarker != lastFrame)
			{
				// Update screen stuffs
				Engine.Instance.Screen.Offset = data.Frames[frameMarker].ScreenOffset;
				Engine.Instance.Screen.OffsetAdd = data.Frames[frameMarker].ScreenOffsetAdd;

				// Init or update audio
				if (tickRate > 0f)
				{
					Audio.SetPitchByGameRate(lastTickRate);
					// Sound is replayed only going forward, for every frame crossed this tick, so
					// a multi-frame jump still stops and starts each sound in order.
					for (int i = lastFrame + 1; i <= frameMarker; i++)
					{
						// Stop the sounds that died here
						if (data.Frames[i].SFXStopped != null)
							foreach (SFX sfx in data.Frames[i].SFXStopped)
								sfx.Stop(true);
						
						// Play the new ones
						if (data.Frames[i].SFXPlayed != null)
							foreach (SFXPlayData play in data.Frames[i].SFXPlayed)
								play.Play();
					}
				}

				// Toggle Screen Effects
				HandleGraphicsReset();
				ScreenEffects.Update();
			}

			// Fun text flash
			if (Scene.OnInterval(10))
				textFlash = !textFlash;
			// Lines scroll up by the current wobble strength and wrap within a 480-pixel range.
			if (lines != null)
			{
				for (int i = 0; i < lines.Length; i++)
				{
					lines[i] += ScreenEffects.SineAmplitude * -240 * Engine.TimeMult;
					if (lines[i] < 0)
						lines[i] += 480;
				}
			}
		}

		public override void Render()
		{
			// The frame picture is drawn opaque; the wobble lines go in a second, alpha-blended
			// pass.
			Draw.SpriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.Opaque, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
			if (SaveData.Instance.Options.ReplayMode == Options.ReplayModes.UseCPU)
				Draw.SpriteBatch.Draw(texture, Vector2.Zero, Color.White);
			else
				Draw.SpriteBatch.Draw(data.Frames[frameMarker].GPUData, Vector2.Zero, Color.White);
			Draw.SpriteBatch.End();

			if (image != null || lines != null)
			{
				Draw.SpriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
				if (lines != null && lineAlpha > 0)
				{
					for (int i = 0; i < lines.Length; i++)
					{
						float lineY = lines[i];
						float lineScale = 1f;
						// Lines thin out within 60 pixels of the top and bottom: at y 30 the scale
						// is 0.5, giving a 1-pixel-tall bar centred on 30.
						if (lineY < 60)
							lineScale = (float)lineY / 60f;
						else if (lineY > 180)
							lineScale = 1f - (lineY - 180) / 60;
						Draw.Rect(0f, lineY - lineScale, 320f, 2f * lineScale, Color.White * 0.3f * lineAlpha);
					}
				}
				Draw.SpriteBatch.End();
			}
		}

		public void PostScreenRender()
		{
			if (image != null)
			{
				Draw.TextureCentered(image, new Vector2(160f, 115f), Color.White, 2f, 0f);
				if (!textFlash)
				{
					Draw.TextCentered(TFGame.Font, "INSTANT", new Vector2(160f, 136f), Color.White);
					Draw.TextCentered(TFGame.Font, "REPLAY", new Vector2(160f, 144f), Color.White);
				}
			}

			if (MenuButtons.SkipReplay != null && SaveData.Instance.Options.CanSkipReplays)
			{
				float textWidth = TFGame.Font.MeasureString("SKIP").X;
				float spriteWidth = MenuButtons.SkipReplay.Width;
				float totalWidth = textWidth + 6 + spriteWidth;
				Draw.TextureCentered(MenuButtons.SkipReplay, new Vector2(310f - (spriteWidth / 2f), 226f), Color.White);
				Draw.TextCentered(TFGame.Font, "SKIP", new Vector2(310f - totalWidth + (textWidth / 2f), 226f), Color.White);

				textWidth = TFGame.Font.MeasureString("SLOW").X;
				spriteWidth = MenuButtons.Alt.Width;
				totalWidth = textWidth + 6 + spriteWidth;
				Draw.TextureCentered(MenuButtons.Alt, new Vector2(310f - (spriteWidth / 2f), 212f), Color.White, MenuInput.AltCheck ? new Vector2(1.2f, 0.8f) : Vector2.One, 0);
				Draw.TextCentered(TFGame.Font, "SLOW", new Vector2(310f - totalWidth + (textWidth / 2f), 212f), Color.White);
			}

			// Only the first connected player's save icon is shown; it moves up to 198 when the
			// skip and slow prompts occupy 226 and 212.
			for (int i = 0; i < 4; i++)
				if (TFGame.PlayerInputs[i] != null)
				{
					Subtexture saveIcon = TFGame.PlayerInputs[i].SaveReplayIcon;
					float saveY = SaveData.Instance.Options.CanSkipReplays ? 198f : 226f;
					float textWidth = TFGame.Font.MeasureString("SAVE GIF").X;
					Draw.TextureCentered(saveIcon, new Vector2(310f - (saveIcon.Width / 2f), saveY), Color.White);
					Draw.TextCentered(TFGame.Font, "SAVE GIF", new Vector2(310f - textWidth - 6 - saveIcon.Width + (textWidth / 2f), saveY), Color.White);
					break;
				}
			
			if (inputRenderers != null)
				for (int i = 0; i < 4; i++)
				{
					if (inputRenderers[i] == null)
						continue;
					InputState state = data.Frames[frameMarker].Input[i];
					inputRenderers[i].Render(state);
				}
		}

		/// <summary>
		/// Expects to be in a Level scene; the level is frozen and its slow motion cancelled before
		/// playback.
		/// </summary>
		public void Watch(ReplayRecorder recorder, ReplayType type, Action onComplete)
		{
			this.onComplete = onComplete;
			Active = Visible = true;

			Level level = Scene as Level;
			level.Frozen = true;
			level.OrbLogic.CancelSlowMo();
			
			Audio.Stop();
			
			this.data = recorder.Data;

			switch (type)
			{
				case ReplayType.Rewind:
					coroutine = new Coroutine(Rewind());
					break;
			}
		}

		private void SetFrame(int frameNum)
		{
			frameMarker = frameNum;
			tickCounter = 0f;
			HandleGraphicsReset();
		}

		private void InitLines()
		{
			lines = new float[6];
			for (int i = 0; i < lines.Length; i++)
				lines[i] = 480f / (float)(lines.Length + 1) * i + Calc.Range(Calc.Random, -25, 50);
		}

		private IEnumerator Rewind()
		{
			SetFrame(data.Frames.Length - 1);
			tickRate = 0f;
			Sounds.sfx_rewind.Play(160f, 1f);
			Sounds.sfx_play.Play(160f, 1f);
			image = TFGame.Atlas["replays/rewind"];
			int frames = 20;
			Counter timer = new Counter();
			timer.Set(frames);
			float lineFade;
			
			// Rewind shakin'
			while (timer)
			{
				// Over the 20 frames the wobble amplitude shrinks by a twentieth of its current
				// value per frame, scaled by TimeMult.
				lineFade = ScreenEffects.SineAmplitude / (float)frames * Engine.TimeMult;
				ScreenEffects.SineAmplitude = MathHelper.Max(0f, ScreenEffects.SineAmplitude - lineFade);
				timer.Update();
				yield return null;
			}

			// Prepare for the wobble.
			ScreenEffects.SineAmplitude = 0f;
			ScreenEffects.SineSpeed = 0f;
			ScreenEffects.SineFrequency = 15;
			InitLines();
			
			// We start rewindin'
			while (frameMarker > 0)
			{
				// Within 60 frames of the start, the rewind eases off toward -0.5 speed and the
				// wobble and lines fade out.
				if (frameMarker < 60)
				{
					tickRate = MathHelper.Min(-0.5f, tickRate + 0.05f * Engine.TimeMult);
					ScreenEffects.SineSpeed = Calc.Approach(ScreenEffects.SineSpeed, 0f, 0.05f * Engine.TimeMult);
					ScreenEffects.SineAmplitude = Calc.Approach(ScreenEffects.SineAmplitude, 0f, 0.0015625f * Engine.TimeMult);
					lineAlpha = Calc.Approach(lineAlpha, 0f, 0.1f * Engine.TimeMult);
				}
				else
				{
					// Speed grows by 0.04 per frame to -8; wobble speed and amplitude follow it
					// linearly, so at -4 they are -1.25 and 0.0234375.
					tickRate = MathHelper.Max(-8f, tickRate - 0.04f * Engine.TimeMult);
					ScreenEffects.SineSpeed = MathHelper.Lerp(0f, -2.5f, tickRate / -8f);
					ScreenEffects.SineAmplitude = MathHelper.Lerp(0f, 0.046875f, tickRate / -8f);

					lineAlpha = Calc.Approach(lineAlpha, 1f, 0.05f * Engine.TimeMult);
				}
				yield return null;
			}

			image = TFGame.Atlas["replays/play"];
			Sounds.sfx_play.Play(160f, 1f);
			
			yield return 5;

			// Getting closer
			tickRate = 0f;
			// After the play icon, speed ramps from 0 to 1 at 0.02 per frame, about 50 frames, and
			// the icon is removed at full speed.
			while (frameMarker < data.Frames.Length - 1)
			{
				tickRate = MathHelper.Min(1f, tickRate + 0.02f * Engine.TimeMult);
				if (image != null && tickRate == 1f)
					image = null;
				if (ScreenEffects.SineAmplitude > 0f)
					ScreenEffects.SineAmplitude = MathHelper.Max(0f, ScreenEffects.SineAmplitude - 0.000625f * Engine.TimeMult);
				yield return null;
			}

			// Finished rewind
			Finish();
		}

		/// <summary>
		/// Snaps the screen offset to the last frame's so the level resumes correctly even when
		/// playback was cut short.
		/// </summary>
		private void Finish()
		{
			coroutine = null;
			Active = Visible = false;


			Audio.Stop();
			Engine.Instance.Screen.Offset = data.Frames[data.Frames.Length - 1].ScreenOffset; // Corrects offset if cleanly skipped. 
			
			if (onComplete != null)
				onComplete();
		}

	}
}
