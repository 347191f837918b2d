/*
 * Draws a row of 10-pixel translucent tiles for a ghost platform and animates them from a riding
 * flag that the owner sets each frame. Every 5 units of TimeMult, all tiles step one frame toward
 * 2 while ridden, or toward 0 otherwise. Alpha eases between 0.8 and 0.9 in the same way. OnPopped
 * lifts every tile 2 pixels, and Update lowers them back.
 */
using Monocle;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
	public class GhostPlatformSprites : CompositeComponent
	{
		private const float ALPHA_LOW = 0.8f;

		private const float ALPHA_HIGH = 0.9f;

		private const int AT_Y = -4;

		private List<Sprite<int>> sprites;

		public bool IsPlayerOrCorpseRiding;

		private float animateCounter;

		private int currentFrame;

		private float currentAlpha;

		private float spritesY;

		public GhostPlatformSprites(int width)
			: base(active: true, visible: true)
		{
			sprites = new List<Sprite<int>>();
			currentAlpha = 0.8f;
			spritesY = -4f;
			Subtexture tex = new Subtexture(TFGame.Atlas["loopPlatformTiles"], 0, 0, 10, 36);
			// Each 10x36 strip is cut into 10x12 frames, giving frames 0 to 2, which is why
			// currentFrame stays in that range.
			Sprite<int> sprite = new Sprite<int>(tex, 10, 12);
			sprite.Y = -4f;
			sprite.Color = Color.White * currentAlpha;
			sprites.Add(sprite);
			Add(sprite);
			tex = new Subtexture(TFGame.Atlas["loopPlatformTiles"], 20, 0, 10, 36);
			sprite = new Sprite<int>(tex, 10, 12);
			// The right cap sits in the last cell; for width 10 it shares X 0 with the left cap.
			sprite.X = width - 10;
			sprite.Y = -4f;
			sprite.Color = Color.White * currentAlpha;
			sprites.Add(sprite);
			Add(sprite);
			tex = new Subtexture(TFGame.Atlas["loopPlatformTiles"], 10, 0, 10, 36);
			// Middle cells fill the gap between the caps: width 40 gives middles at X 10 and X 20.
			for (int j = 1; j < width / 10 - 1; j++)
			{
				sprite = new Sprite<int>(tex, 10, 12);
				sprite.X = j * 10;
				sprite.Y = -4f;
				sprite.Color = Color.White * currentAlpha;
				sprites.Add(sprite);
				Add(sprite);
			}
		}

		public override void Update()
		{
			base.Update();
			bool flag = false;
			animateCounter += Engine.TimeMult;
			if (animateCounter >= 5f)
			{
				// Subtracting keeps the leftover time, so frame steps stay on a 5-unit cadence.
				animateCounter -= 5f;
				flag = true;
			}
			if (IsPlayerOrCorpseRiding)
			{
				if (currentAlpha < 0.9f)
				{
					currentAlpha = Calc.Approach(currentAlpha, 0.9f, 0.1f * Engine.TimeMult);
					foreach (Sprite<int> item in sprites)
					{
						item.Color = (Color.White * currentAlpha);
					}
				}
				if (flag && currentFrame < 2)
				{
					currentFrame++;
					foreach (Sprite<int> item2 in sprites)
					{
						item2.CurrentFrame = currentFrame;
					}
				}
			}
			else
			{
				if (currentAlpha > 0.8f)
				{
					currentAlpha = Calc.Approach(currentAlpha, 0.8f, 0.1f * Engine.TimeMult);
					foreach (Sprite<int> item3 in sprites)
					{
						item3.Color = (Color.White * currentAlpha);
					}
				}
				if (flag && currentFrame > 0)
				{
					currentFrame--;
					foreach (Sprite<int> item4 in sprites)
					{
						item4.CurrentFrame = currentFrame;
					}
				}
			}
			if (spritesY != -4f)
			{
				// From -6 after a pop, moving 0.1 per unit, the tiles settle back at -4 after 20
				// units.
				spritesY = Calc.Approach(spritesY, -4f, 0.1f * Engine.TimeMult);
				ApplySpritesY();
			}
		}

		public void OnPopped()
		{
			spritesY = -6f;
			ApplySpritesY();
		}

		private void ApplySpritesY()
		{
			foreach (Sprite<int> sprite in sprites)
			{
				sprite.Y = spritesY;
			}
		}
	}
}
