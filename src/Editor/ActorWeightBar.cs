/*
 * Draws a bar for how much of the 110-weight actor limit the current level uses. Update eases the
 * shown fraction toward the real one, and Render tiles an animated sprite across the filled width.
 * Once the limit is reached, it alternates with a second sprite.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall.Editor
{
	public class ActorWeightBar : EditorUI
	{
		private bool flash;
		private float drawAt;
		private SpritePart<int> spriteA;
		private SpritePart<int> spriteB;

		public ActorWeightBar () : base(new Vector2(310, 710), 650, 10, 0, 0)
		{
			spriteA = new SpritePart<int>(TFGame.EditorAtlas["healthBarA"], 50, 8);
			spriteA.Add(0, 0.1f, new int[]
			{
				0,
				1,
				2,
				3,
				4
			});
			spriteA.Play(0, false);
			spriteB = new SpritePart<int>(TFGame.EditorAtlas["healthBarB"], 50, 8);
			spriteB.Add(0, 0.1f, new int[]
			{
				0,
				1,
				2,
				3,
				4
			});
			spriteB.Play(0, false);
		}

		public override void Update ()
		{
			base.Update();

			float num = Editor.CurrentLevel.ActorsLayer.TotalWeight / 110f;
			// Each step closes a fifth of the gap, with a minimum of 0.01. For example, going from
			// 0 toward 0.5, the first step at TimeMult 1 is 0.1.
			drawAt = Calc.Approach(drawAt, num, Math.Max(0.01F, Math.Abs(num - drawAt) * 0.2F) * Engine.TimeMult);

			// The flag flips every 6 frames, but Render only uses it once the weight reaches 110.
			if (Scene.OnInterval(6))
				flash = !flash;

			spriteA.Update();
			spriteB.Update();
		}

		public override void Render ()
		{
			Draw.Rect(X, Y, 650, 10, Color.Black);

			var sprite = spriteA;
			if (Editor.CurrentLevel.ActorsLayer.TotalWeight >= 110f && flash)
				sprite = spriteB;

			float totalWidth = 650 * drawAt;
			for (float done = 0; done < totalWidth; done += sprite.Width)
			{
				// Each pass draws a full sprite width, or the remaining width truncated to whole
				// pixels as a fraction of a sprite. A remainder under one pixel gives 0 and ends
				// the loop.
				sprite.DrawWidth = (Math.Min((float)(int)(totalWidth - done), sprite.Width) / sprite.Width);
				if (sprite.DrawWidth <= 0)
				{
					break;
				}
				sprite.Position = Position + new Vector2(done, 1);
				sprite.Render();
			}

			if (Hovered)
			{
				var at = new Vector2(MInput.Mouse.X, Y + 5) + new Vector2(0, -20);
				at.X = Math.Min(at.X, 880f);
				Draw.OutlineTextureCentered(TFGame.EditorAtlas["actors/tooltip"], at, Color.White);
				Draw.TextCentered(TFGame.Font, "ACTOR LIMIT", at + new Vector2(0, 0), Color.Black, 2f);
			}
		}
	}
}
