/*
 * Plays a recorded replay as a layer over the frozen level. Watch takes the recorder's data and
 * starts the Rewind coroutine, which only steers tickRate and the screen wave; Update turns
 * tickRate into movement of tickCounter across frame indices, uploads the shown frame's pixels to
 * a texture, restores the screen offset and replays sounds. Render draws that texture and the
 * rewind lines, and PostScreenRender draws the banner, the skip and slow prompts and each player's
 * recorded buttons. Finish, reached at the end or by skipping, hides the layer and runs the
 * completion callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace TowerFall
{
	public class ReplayViewer : Layer
	{
		public enum ReplayType
		{
			Rewind
		}

		ReplayData data;
		/// <summary>
		/// frameMarker is the shown frame; tickCounter is a position on the FrameIndex timeline and
		/// tickRate its signed speed, negative while rewinding.
		/// </summary>
		int frameMarker = 0;
		float tickCounter = 0;
		float tickRate = 1f;

		Coroutine coroutine;
		Action onComplete;

		Subtexture image;
		bool textFlash;

		/// <summary>
		/// Y positions of the rewind lines, null until InitLines runs.
		/// </summary>
		float[] lines;
		float lineAlpha;

		InputRenderer[] inputRenderers;

		Texture2D texture;

		public ReplayViewer()
			: base()
		{
			Active = Visible = false;
			texture = new Texture2D(Engine.Instance.GraphicsDevice, Level.WIDTH, Level.HEIGHT);

			if (SaveData.Instance.Options.ShowInputDuringReplays)
			{
				// Renderers are placed left to right only for players in the game, each starting
				// where the previous one's width ended; absent players' slots stay null.
				float x = 0f;
				inputRenderers = new InputRenderer[4];
				for (int i = 0; i < 4; i++)
				{
					if (TFGame.Players[i])
					{
						inputRenderers[i] = new InputRenderer(i, x);
						x += inputRenderers[i].Width;
					}
				}
			}
		}

		public override void HandleGraphicsReset()
		{
			if (Visible)
				texture.SetData<Color>(data.Frames[frameMarker].Data);
		}

		public override void Update()
		{
			if (SaveData.Instance.Options.CanSkipReplays && MenuInput.ReplaySkip)
			{
				Finish();
				return;
			}

			if (coroutine)
				coroutine.Update();

			float tickMult = 1f;
			// Holding the slow button halves speed only in forward play, never during the rewind.
			if (tickRate > 0 && MenuInput.AltCheck)
				tickMult = 0.5f;

			// Scaling by the frame's recorded time rate makes slow-motion moments replay at the
			// speed they were recorded.
			tickCounter += tickRate * tickMult * data.Frames[frameMarker].TimeRate;
			int old = frameMarker;
			if (tickRate > 0)
			{
				if (frameMarker == data.Frames.Length - 1)
				{
					tickCounter = data.Frames[data.Frames.Length - 1].FrameIndex;
				}
				else
				{
					// Steps past every frame whose index the counter has reached; at the last
					// frame the counter is pinned so it cannot run ahead.
					while (frameMarker < data.Frames.Length - 1 && tickCounter >= data.Frames[frameMarker + 1].FrameIndex)
						frameMarker++;
				}
			}
			else if (tickRate < 0)
			{
				if (frameMarker == 0)
				{
					tickCounter = data.Frames[0].FrameIndex;
				}
				else
				{
					// Steps back while the counter is below the previous frame's index; with
					// indices equal to positions, a counter falling from 100 to 92 moves the
					// marker from 100 to 93.
					while (frameMarker > 0 && tickCounter < data.Frames[frameMarker - 1].FrameIndex)
						frameMarker--;
				}
			}
			if (frameMarker != old)
			{
				Engine.Instance.Screen.Offset = data.Frames[frameMarker].ScreenOffset;
				Engine.Instance.Screen.OffsetAdd = data.Frames[frameMarker].ScreenOffsetAdd;
				if (tickRate > 0)
					Audio.SetPitchByGameRate(tickRate * tickMult);

				// play pass frames sounds
				for (int i = old + 1; i <= frameMarker; i++)
				{
					if (data.Frames[i].SFXStopped != null)
					{
						foreach (SFX sfx in data.Frames[i].SFXStopped)
							sfx.Stop(true);
					}

					if (data.Frames[i].SFXPlayed != null)
					{
						foreach (SFXPlayData sfx in data.Frames[i].SFXPlayed)
							sfx.Play();
					}
				}

				HandleGraphicsReset();
				ScreenEffects.Update();
			}

			if (Scene.OnInterval(10))
				textFlash = !textFlash;

			// rewind lines
			if (tickRate < 0)
				lineAlpha = Calc.Approach(lineAlpha, 1, 0.1f);
			else
				lineAlpha = Calc.Approach(lineAlpha, 0, 0.1f);
			if (lines != null)
			{
				for (int i = 0; i < lines.Length; i++)
				{
					// Lines move up by the wave amplitude times the screen height and wrap by
					// adding twice the height, so they stay in [0, 2 × Level.HEIGHT) and about
					// half are off screen.
					lines[i] += ScreenEffects.SineAmplitude * -Level.HEIGHT;
					if (lines[i] < 0)
						lines[i] += Level.HEIGHT * 2;
				}
			}
		}

		public override void Render()
		{
			// The frame is drawn opaque so it fully replaces the screen; the lines then go on top
			// with alpha blending.
			Draw.SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
			Draw.SpriteBatch.Draw(texture, Vector2.Zero, Color.White);
			Draw.SpriteBatch.End();

			if (image != null || lines != null)
			{
				Draw.SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);

				// draw lines
				if (lines != null && lineAlpha > 0)
				{
					foreach (float line in lines)
					{
						var lineAt = (float)line;
						Draw.Rect(0, lineAt - 1, Level.WIDTH, 2, Color.White * 0.3f * lineAlpha);
					}
				}

				Draw.SpriteBatch.End();
			}
		}

		public void PostScreenRender()
		{
			// image
			if (image != null)
			{
				Draw.TextureCentered(image, new Vector2(Level.WIDTH / 2, Level.HEIGHT / 2 - 5), Color.White, 2f);
				if (!textFlash)
				{
					Draw.TextCentered(TFGame.Font, "INSTANT", new Vector2(Level.WIDTH / 2, Level.HEIGHT / 2 + 16), Color.White);
					Draw.TextCentered(TFGame.Font, "REPLAY", new Vector2(Level.WIDTH / 2, Level.HEIGHT / 2 + 24), Color.White);
				}
			}

			// skip warning
			if (MenuButtons.SkipReplay != null && SaveData.Instance.Options.CanSkipReplays)
			{
				float textWidth = TFGame.Font.MeasureString("SKIP").X;
				float icoWidth = MenuButtons.SkipReplay.Width;
				// Each prompt is right-aligned 10 pixels from the edge, icon at the right and
				// label to its left with a 6-pixel gap.
				float width = textWidth + 6 + icoWidth;
				Draw.TextureCentered(MenuButtons.SkipReplay, new Vector2(Level.WIDTH - 10 - icoWidth / 2, Level.HEIGHT / 2 + 106), Color.White);
				Draw.TextCentered(TFGame.Font, "SKIP", new Vector2(Level.WIDTH - 10 - width + textWidth / 2, Level.HEIGHT / 2 + 106), Color.White);

				textWidth = TFGame.Font.MeasureString("SLOW").X;
				icoWidth = MenuButtons.Alt.Width;
				width = textWidth + 6 + icoWidth;
				Draw.TextureCentered(MenuButtons.Alt, new Vector2(Level.WIDTH - 10 - icoWidth / 2, Level.HEIGHT / 2 + 92), Color.White, MenuInput.AltCheck ? new Vector2(1.2f, 0.8f) : Vector2.One);
				Draw.TextCentered(TFGame.Font, "SLOW", new Vector2(Level.WIDTH - 10 - width + textWidth / 2, Level.HEIGHT / 2 + 92), Color.White);
			}

			// renderer input
			if (inputRenderers != null)
			{
				for (int i = 0; i < 4; i++)
				{
					if (inputRenderers[i] != null)
					{
						// Input is captured only while the show-inputs option is on, so this needs
						// the frames to have been recorded with that option on too.
						InputState state = data.Frames[frameMarker].Input[i];
						inputRenderers[i].Render(state);
					}
				}
			}
		}

		public void Watch(ReplayRecorder recorder, ReplayType type, Action onComplete)
		{
			this.onComplete = onComplete;
			Active = Visible = true;
			// The scene must be a Level; it is frozen and its slow motion and sounds stopped so
			// only replayed sounds are heard. recorder.End must have run, since Data is set there.
			Level level = Scene as Level;
			level.Frozen = true;
			level.OrbLogic.CancelSlowMo();
			Audio.Stop();

			data = recorder.Data;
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
			// Syncing the counter to the frame's index lets Update step on from exactly this
			// frame.
			tickCounter = data.Frames[frameNum].FrameIndex;
			HandleGraphicsReset();
		}

		private void InitLines()
		{
			lines = new float[6];
			for (int i = 0; i < lines.Length; i++)
				lines[i] = (Level.HEIGHT * 2f / 7f) * i + Calc.Range(Calc.Random, -25, 50);
		}

		IEnumerator Rewind()
		{
			SetFrame(data.Frames.Length - 1);

			tickRate = 0f;

			Sounds.sfx_rewind.Play(Level.WIDTH / 2, 1f);
			Sounds.sfx_play.Play(Level.WIDTH / 2, 1f);
			image = TFGame.Atlas["replays/rewind"];
			
			// let the sfx play for a moment
			Counter waitCounter = new Counter();
			waitCounter.Set(20);
			// Linear step that takes the current wave amplitude to zero over the 20-tick wait at a
			// time multiplier of 1.
			float approach = ScreenEffects.SineAmplitude / 20 * Engine.TimeMult;
			while (waitCounter)
			{
				ScreenEffects.SineAmplitude = Math.Max(0, ScreenEffects.SineAmplitude - approach);
				waitCounter.Update();
				yield return 0;
			}
			ScreenEffects.SineAmplitude = 0;
			ScreenEffects.SineSpeed = 0;
			ScreenEffects.SineFrequency = 15;

			// parallel lines
			InitLines();

			// Rewinds at most RECORD_FRAMES frames before the end, e.g. to frame 40 of 250, or to
			// frame 0 when fewer were recorded.
			int targetFrame = Math.Max(data.Frames.Length - ReplayRecorder.RECORD_FRAMES, 0);
			while (frameMarker > targetFrame)
			{
				// should also take last frame timeRate into account
				if (frameMarker < targetFrame + 60)
					tickRate = Math.Min(-0.5f, tickRate + 0.05f * Engine.TimeMult);
				else
					tickRate = Math.Max(-8f, tickRate - 0.04f * Engine.TimeMult);
				// Wave speed and amplitude follow rewind speed: at −8 they reach −1.6 and 0.04375,
				// at −4 half that.
				ScreenEffects.SineSpeed = MathHelper.Lerp(0, -.2f * 8, tickRate / -8f);
				ScreenEffects.SineAmplitude = MathHelper.Lerp(0, (0.35f / 8f), tickRate / -8f);
				yield return 0;
			}

			image = TFGame.Atlas["replays/play"];

			Sounds.sfx_play.Play(Level.WIDTH / 2, 1f);
			yield return 5;

			tickRate = 0;
			while (frameMarker < data.Frames.Length - 1)
			{
				// Playback ramps to normal speed by 0.02 per tick, about 50 ticks at a time
				// multiplier of 1, and the banner is dropped on arrival.
				tickRate = Math.Min(1f, tickRate + 0.02f * Engine.TimeMult);
				if (image != null && tickRate == 1.0f)
					image = null;

				if (ScreenEffects.SineAmplitude > 0)
					ScreenEffects.SineAmplitude = Math.Max(0, ScreenEffects.SineAmplitude - (0.25f / 4f / 100f) * Engine.TimeMult);
				yield return 0;
			}

			Finish();
			yield break;
		}

		private void Finish()
		{
			coroutine = null;
			Active = Visible = false;
			Audio.Stop();

			// Only the base offset of the last frame is restored; skipping lands here from any
			// point of the rewind.
			Engine.Instance.Screen.Offset = data.Frames[data.Frames.Length - 1].ScreenOffset;

			if (onComplete != null)
				onComplete();
		}
	}

	public class InputRenderer
	{
		public int Width;

		int playerIndex;
		Color color;
		Color light;

		Rectangle bg;
		Rectangle bg2;

		Vector2 jumpAt;
		Vector2 shootAt;
		Vector2 dodgeAt;

		Subtexture jump;
		Subtexture shoot;
		Subtexture dodge;
		
		public InputRenderer(int playerIndex, float widthSoFar)
		{
			this.playerIndex = playerIndex;
			this.color = Player.Colors[TFGame.Characters[playerIndex]];
			this.light = Player.LightColors[TFGame.Characters[playerIndex]];

			jump = TFGame.PlayerInputs[playerIndex].JumpIcon;
			shoot = TFGame.PlayerInputs[playerIndex].ShootIcon;
			dodge = TFGame.PlayerInputs[playerIndex].DodgeIcon;

			// Width holds the three icons with 6-pixel margins and 3-pixel gaps: shoot sits 3
			// pixels left of dodge, leaving the same gap after jump.
			Width = 6 + jump.Width + shoot.Width + dodge.Width + 12;

			Vector2 centerAt = new Vector2(widthSoFar + Width / 2, Level.HEIGHT / 2 + 106);
			jumpAt = centerAt + Vector2.UnitX * (-Width / 2 + 6 + jump.Width / 2);
			shootAt = centerAt + Vector2.UnitX * (Width / 2 - 6 - dodge.Width - 3 - shoot.Width / 2);
			dodgeAt = centerAt + Vector2.UnitX * (Width / 2 - 6 - dodge.Width / 2);

			bg = new Rectangle();
			// The light box pads the icon row by 2 pixels each side; bg2 lays a 2-pixel strip in
			// the player's colour over its last row and the row below.
			bg.X = (int)(centerAt.X - Width / 2 + 6 - 2);
			bg.Width = Width - 12 + 4;
			bg.Y = (int)(centerAt.Y - 2);
			bg.Height = 11;

			bg2 = new Rectangle();
			bg2.X = bg.X;
			bg2.Width = bg.Width;
			bg2.Y = bg.Y + 10;
			bg2.Height = 10 - 8;
		}

		public void Render(InputState state)
		{
			var dark = Color.Lerp(Color.Black, Color.White, 0.3f);
			Draw.Rect(bg, light);
			Draw.Rect(bg2, color);
			Draw.TextureCentered(jump, jumpAt, state.JumpCheck ? Color.White : dark);
			Draw.TextureCentered(shoot, shootAt, state.ShootCheck ? Color.White : dark);
			Draw.TextureCentered(dodge, dodgeAt, state.DodgeCheck ? Color.White : dark);
		}
	}
}
