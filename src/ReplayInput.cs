/*
 * Player input that records one snapshot of a live player's input state per frame and replays the
 * snapshots by FrameIndex.
 */
using System;
using System.Collections.Generic;
using Monocle;

namespace TowerFall
{
	[Serializable]
	public class ReplayInput : PlayerInput
	{
		public int PlayerIndex;
		public List<InputState> FrameDatas;

		/// <summary>
		/// Not serialized, so a deserialized replay starts at frame 0.
		/// </summary>
		[NonSerialized()]
		public int FrameIndex;

		public ReplayInput(int playerIndex)
		{
			PlayerIndex = playerIndex;
			FrameDatas = new List<InputState>();
		}

		public void RecordFrame()
		{
			FrameDatas.Add(Game.PlayerInputs[PlayerIndex].GetState());
		}

		public override InputState GetState()
		{
			return FrameDatas[FrameIndex];
		}
	}
}
