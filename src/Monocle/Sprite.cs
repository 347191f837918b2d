/*
 * An image cut into equal frames (row by row, with an optional gap between frames) that plays
 * named animations. An animation is a frame list, a delay in seconds per frame and a loop flag;
 * Update advances it by Engine.DeltaTime scaled by Rate. When the last frame has shown, a looping
 * animation starts over and a non-looping one stops and is Finished; either way
 * OnAnimationComplete is called. OnAnimate is called on every frame step and OnFrameChange when
 * the shown frame changes. Play without an id plays the first animation added.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Monocle
{
	public class Sprite<T> : Image
	{
		private class Animation
		{
			public float Delay;
			public int[] Frames;
			public bool Loop;
		}

		public Rectangle[] FrameRects { get; private set; }
		public float Rate = 1f;
		public bool Playing { get; private set; }
		public bool Finished { get; private set; }
		public T CurrentAnimID { get; private set; }
		public int AnimationFrame { get; private set; }
		public Action<Sprite<T>> OnAnimationComplete;
		public Action<Sprite<T>> OnAnimate;
		public Action<Sprite<T>> OnFrameChange;

		private Dictionary<T, Animation> animations = new Dictionary<T, Animation>();
		private Animation currentAnim;
		private T firstAnimID;
		private float timer;
		private int currentFrame;

		public Sprite(Subtexture texture, int frameWidth, int frameHeight, int frameSep = 0)
			: base(texture, new Rectangle(0, 0, frameWidth, frameHeight))
		{
			Active = true;
			int columns = (texture.Width + frameSep) / (frameWidth + frameSep);
			int rows = (texture.Height + frameSep) / (frameHeight + frameSep);
			FrameRects = new Rectangle[columns * rows];
			for (int y = 0; y < rows; y++)
				for (int x = 0; x < columns; x++)
					FrameRects[y * columns + x] = new Rectangle(x * (frameWidth + frameSep), y * (frameHeight + frameSep), frameWidth, frameHeight);
		}

		public int CurrentFrame
		{
			get { return currentFrame; }
			set
			{
				currentFrame = value;
				ClipRect = FrameRects[value];
			}
		}

		public int FramesTotal
		{
			get { return FrameRects.Length; }
		}

		public int TotalAnimations
		{
			get { return animations.Count; }
		}

		public int CurrentAnimationFrames
		{
			get { return currentAnim == null ? 0 : currentAnim.Frames.Length; }
		}

		public bool Looping
		{
			get { return currentAnim != null && currentAnim.Loop; }
		}

		/// <summary>
		/// A still animation: the frames are shown without a delay to advance them.
		/// </summary>
		public void Add(T id, params int[] frames)
		{
			Add(id, 0f, true, frames);
		}

		public void Add(T id, float delay, params int[] frames)
		{
			Add(id, delay, true, frames);
		}

		public void Add(T id, float delay, bool loop, params int[] frames)
		{
			if (animations.Count == 0)
				firstAnimID = id;
			animations[id] = new Animation { Delay = delay, Frames = frames, Loop = loop };
		}

		public bool ContainsAnimation(T id)
		{
			return animations.ContainsKey(id);
		}

		public void Play()
		{
			Play(firstAnimID);
		}

		public void Play(T id, bool restart = false)
		{
			Play(id, 0, restart);
		}

		public void Play(T id, int startFrame, bool restart)
		{
			if (!restart && currentAnim != null && EqualityComparer<T>.Default.Equals(CurrentAnimID, id))
				return;
			CurrentAnimID = id;
			currentAnim = animations[id];
			Playing = true;
			Finished = false;
			timer = 0;
			SetAnimationFrame(Math.Min(startFrame, currentAnim.Frames.Length - 1));
		}

		public void RandomizeFrame()
		{
			if (currentAnim != null)
				SetAnimationFrame(Calc.Random.Next(currentAnim.Frames.Length));
			else
				CurrentFrame = Calc.Random.Next(FrameRects.Length);
		}

		public override void SwapSubtexture(Subtexture texture, Rectangle? clipRect = null)
		{
			Texture = texture;
		}

		public override void Update()
		{
			if (!Playing || currentAnim.Delay <= 0)
				return;
			timer += Engine.DeltaTime * Rate;
			while (Playing && currentAnim.Delay > 0 && timer >= currentAnim.Delay)
			{
				timer -= currentAnim.Delay;
				bool last = AnimationFrame + 1 >= currentAnim.Frames.Length;
				if (last && !currentAnim.Loop)
				{
					Playing = false;
					Finished = true;
				}
				else
				{
					SetAnimationFrame(last ? 0 : AnimationFrame + 1);
					if (OnAnimate != null)
						OnAnimate(this);
				}
				if (last && OnAnimationComplete != null)
					OnAnimationComplete(this);
			}
		}

		private void SetAnimationFrame(int index)
		{
			AnimationFrame = index;
			int frame = currentAnim.Frames[index];
			bool changed = frame != currentFrame;
			CurrentFrame = frame;
			if (changed && OnFrameChange != null)
				OnFrameChange(this);
		}
	}
}
