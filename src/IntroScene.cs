/*
 * Draws an intro screen: a tiled background scrolling diagonally, a glow overlay, the scene's
 * entities, then a black rectangle whose opacity is fadeAlpha. fadeAlpha starts at 1, so the
 * screen opens black. Begin runs Sequence as a coroutine entity. FadeIn and FadeOut are tween
 * callbacks that set fadeAlpha for Render to read.
 */
using Microsoft.Xna.Framework;
using Monocle;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace TowerFall
{
	public partial class IntroScene : Scene
	{
		Vector2 bgOffset;
		float fadeAlpha;
		float bgAlpha;
		float targetBgAlpha = 0.2f;

		public IntroScene()
		{
			Engine.Instance.Screen.PadOffset = -60f;

			SetLayer(0, new Layer());

			bgAlpha = targetBgAlpha;
			fadeAlpha = 1;
		}

		public override void Begin()
		{
			base.Begin();
			Add(new CoroutineEntity(Sequence()));
		}

		/// <summary>
		/// Letters 0-3 sit on row 0, 4-8 on row 1 and 9 onward on row 2; letter 6 gives column 2,
		/// row 1.
		/// </summary>
		int GetLetterXIndex(int letterIndex)
		{
			if (letterIndex < 4)
				return letterIndex;
			else if (letterIndex < 9)
				return letterIndex - 4;
			else
				return letterIndex - 9;
		}

		int GetLetterYIndex(int letterIndex)
		{
			if (letterIndex < 4)
				return 0;
			else if (letterIndex < 9)
				return 1;
			else
				return 2;
		}

		int GetLettersOnRow(int yIndex)
		{
			if (yIndex == 0)
				return 4;
			return 5;
		}

		Subtexture GetLetterSub(int letterIndex)
		{
			return TFGame.MenuAtlas["mmg/" + letterIndex];
		}

		public override void Update()
		{
			base.Update();

			bgAlpha = Calc.Approach(bgAlpha, targetBgAlpha, 0.01f * Engine.TimeMult);

			bgOffset += Vector2.One * 0.50f * Engine.TimeMult;
			// Both components grow equally, so checking X suffices; wrapping by the 32-pixel tile
			// size keeps tiles starting at or left of the edge, e.g. 0.5 becomes -31.5.
			while (bgOffset.X > 0)
				bgOffset -= 32 * Vector2.One;
		}

		public override void Render()
		{
			Monocle.Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);

			for (int x = (int)bgOffset.X; x < 320; x += 32)
			{
				for (int y = (int)bgOffset.Y; y < 240; y += 32)
					Monocle.Draw.Texture(TFGame.MenuAtlas["mmg/bg"], new Vector2(x, y), Color.White * bgAlpha);
			}

			Monocle.Draw.Texture(TFGame.MenuAtlas["mmg/bgGlow"], Vector2.Zero, Color.White);

			Monocle.Draw.SpriteBatch.End();

			base.Render();

			// Skips the overlay pass once the fade has fully cleared.
			if (fadeAlpha > 0)
			{
				Monocle.Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
				Monocle.Draw.Rect(0, 0, 320, 240, Color.Black * fadeAlpha);
				Monocle.Draw.SpriteBatch.End();
			}
		}

		void FadeIn(Tween t)
		{
			// Eased running 0 to 1 clears the black from 1 to 0.
			fadeAlpha = 1 - t.Eased;
		}
		
		void FadeOut(Tween t)
		{
			fadeAlpha = t.Eased;
		}
	}
}
