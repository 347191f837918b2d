/*
 * Keeps a rolling window of rendered frames for replay: ReplayRecorder marks a frame due in
 * RecordUpdate, captures it in RecordRender through ReplayFrame.Record, and End hands the frames
 * to ReplayData, which rebases their timeline to zero. Frame objects are recycled from the oldest
 * window entry or from a static cache shared by all recorders.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace TowerFall
{
	public class ReplayData
	{
		public ReplayFrame[] Frames;

		public ReplayData(ReplayFrame[] frames)
		{
			Frames = frames;

			// Shifts every FrameIndex so the first frame sits at 0, e.g. 340, 341.5, 343 become 0,
			// 1.5, 3; the array must hold at least one frame.
			if (Frames[0].FrameIndex > 0)
			{
				float add = Frames[0].FrameIndex;
				for (int i = 0; i < frames.Length; i++)
					frames[i].FrameIndex -= add;
			}
		}
	}

	public class ReplayFrame
	{
		public Color[] CPUData;
		public RenderTarget2D GPUData;
		public float TimeRate;
		public float FrameIndex;
		// Real time since the frame recorded before it, for playback at the recorded pace.
		public long TicksSinceLastFrame;
		public float TimeSinceLastFrame;

		public List<SFXPlayData> SFXPlayed;
		public List<SFX> SFXStopped;

		public Vector2 ScreenOffset;
		public Vector2 ScreenOffsetAdd;

		public InputState[] Input;

		public void Record(float frameIndex, long ticksSinceLastFrame)
		{
			if (SaveData.Instance.Options.ReplayMode == Options.ReplayModes.UseGPU)
			{
				// Copies the screen into the frame's own target, then draws on to the screen again.
				GraphicsDevice device = Engine.Instance.GraphicsDevice;
				if (GPUData == null)
					GPUData = new RenderTarget2D(device, Level.WIDTH, Level.HEIGHT);
				device.SetRenderTarget(GPUData);
				Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
				Draw.SpriteBatch.Draw(Engine.Instance.Screen.RenderTarget, Vector2.Zero, Color.White);
				Draw.SpriteBatch.End();
				device.SetRenderTarget(Engine.Instance.Screen.RenderTarget);
			}
			else
			{
				if (CPUData == null)
					CPUData = new Color[Level.WIDTH * Level.HEIGHT];
				Engine.Instance.Screen.RenderTarget.GetData<Color>(CPUData);
			}
			TicksSinceLastFrame = ticksSinceLastFrame;
			TimeSinceLastFrame = (float)((double)ticksSinceLastFrame / System.TimeSpan.TicksPerSecond);
			TimeRate = Engine.TimeMult;
			FrameIndex = frameIndex;
			ScreenOffset = Engine.Instance.Screen.Offset;
			ScreenOffsetAdd = Engine.Instance.Screen.OffsetAdd;

			if (SFXPlayed == null)
				SFXPlayed = new List<SFXPlayData>();
			else
				SFXPlayed.Clear();
			// Copies the sounds started and stopped since the last capture; RecordRender clears
			// Audio's lists right after, so each frame holds only its own events.
			SFXPlayed.AddRange(Audio.SFXPlayedList);

			if (SFXStopped == null)
				SFXStopped = new List<SFX>();
			else
				SFXStopped.Clear();
			SFXStopped.AddRange(Audio.SFXStoppedList);

			if (SaveData.Instance.Options.ShowInputDuringReplays)
			{
				if (Input == null)
					Input = new InputState[4];

				for (int i = 0; i < 4; i++)
				{
					if (TFGame.Players[i] && TFGame.PlayerInputs[i] != null)
						Input[i] = TFGame.PlayerInputs[i].GetState();
					else
						Input[i] = new InputState();
				}
			}
		}
	}

	public class ReplayRecorder
	{
		public const int RECORD_FRAMES = 210;
		public ReplayData Data;

		Level level;
		List<ReplayFrame> frames;
		float frameIndex;
		float timeCounter;
		long ticksCounter;
		bool recordFrame;

		public ReplayRecorder(Level level)
		{
			this.level = level;
			frames = new List<ReplayFrame>();
			recordFrame = true;
		}

		public void RecordUpdate()
		{
			// A frame becomes due each time the accumulated rate passes 1, so at a rate of 0.5
			// only every second update records, while frameIndex advances by the time multiplier.
			// Each update is one fixed step of real time, whatever the game's time rate; it is
			// rounded up to whole ticks, so four steps reach the 1/15 s a 15 fps GIF frame waits.
			ticksCounter += (long)Math.Ceiling(TimeSpan.TicksPerSecond / 60.0);
			timeCounter += Engine.TimeRate;
			if (timeCounter >= 1f)
			{
				timeCounter -= 1f;
				frameIndex += Engine.TimeMult;
				recordFrame = true;
			}

			Audio.UpdateLoopsToList();
		}

		public void RecordRender()
		{
			if (!recordFrame)
				return;
			recordFrame = false;

			ReplayFrame frame;
			// Once the newest frame is RECORD_FRAMES or more index units after the oldest, the
			// oldest frame object is reused for the new capture.
			if (frames.Count > 1 && frames[frames.Count - 1].FrameIndex - frames[0].FrameIndex >= RECORD_FRAMES)
			{
				frame = frames[0];
				frames.RemoveAt(0);
			}
			else if (replayFrameCache.Count > 0)
			{
				frame = replayFrameCache[0];
				replayFrameCache.RemoveAt(0);
			}
			else
				frame = new ReplayFrame();

			frame.Record(frameIndex, ticksCounter);
			ticksCounter = 0;
			frames.Add(frame);

			Audio.ClearLists();
		}

		public void End()
		{
			// ClearFrames leaves the list null, so RecordRender must not run on this recorder
			// afterwards.
			Data = new ReplayData(frames.ToArray());
			ClearFrames();
		}

		public void ClearFrames()
		{
			if (frames != null)
			{
				replayFrameCache.AddRange(frames);
				frames = null;
			}
		}

		/// <summary>
		/// Drops the recycled frames (and frees their render targets), so frames made for one
		/// replay mode are not reused in another.
		/// </summary>
		public static void ClearFrameCache()
		{
			foreach (ReplayFrame frame in replayFrameCache)
				if (frame.GPUData != null)
					frame.GPUData.Dispose();
			replayFrameCache.Clear();
		}

		static List<ReplayFrame> replayFrameCache = new List<ReplayFrame>();
	}
}
