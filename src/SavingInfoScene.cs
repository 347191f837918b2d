/*
 * Shows a splash warning that the game auto-saves, then switches to the main menu in its loading
 * state. One entity carries the coroutine, the tweens and the sine that rocks the save icon. The
 * sequence fades in from black, holds, fades back to black and swaps scenes, while a longer tween
 * eases the screen's pad offset from -60 to 0. Render manages its own SpriteBatch begin and end.
 */
using System;
using System.Collections;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace TowerFall
{
	public class SavingInfoScene : Scene
	{
		public SavingInfoScene()
		{
			SetLayer(0, new Layer());
			// Starting fully black means the first frame fades in and does not pop.
			fadeAlpha = 1f;
		}

		public override void Begin()
		{
			base.Begin();
			entity = new Entity(0);
			entity.Add(new Coroutine(Sequence()));
			entity.Add(sine = new SineWave(60, 0));
			Add(entity);
		}

		public override void Render()
		{
			Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
			Draw.TextCentered(TFGame.Font, "THIS GAME AUTO-SAVES!", new Vector2(160, 90), Color.White);
			// The icon rocks between plus and minus π/9 as the sine swings.
			Draw.TextureCentered(TFGame.MenuAtlas["saving"], new Vector2(160, 120), Color.White, 1, (float)(Math.PI / 9) * sine.Value);
			Draw.TextCentered(TFGame.Font, "WHEN YOU SEE THIS ICON,", new Vector2(160, 150), Color.White);
			Draw.TextCentered(TFGame.Font, "DO NOT POWER OFF THE SYSTEM", new Vector2(160, 160), Color.White);
			if (fadeAlpha > 0) Draw.Rect(0, 0, 320, 240, Color.Black * fadeAlpha);
			Draw.SpriteBatch.End();
		}

		private IEnumerator Sequence()
		{
			var t2 = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 240, true);
			t2.OnUpdate = (tw) =>
			{
				Engine.Instance.Screen.PadOffset = MathHelper.Lerp(-60, 0, tw.Eased);
			};
			entity.Add(t2);

			var t = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 30, true);
			t.OnUpdate = (tw) => { fadeAlpha = 1 - tw.Eased; };
			entity.Add(t);
			// The fade-in ends inside this wait, and the fade-out then fits inside the 60 that
			// follows. The screen is therefore fully black when the scene changes, 270 after the
			// start.
			yield return 210;
			t = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 30, true);
			t.OnUpdate = (tw) => { fadeAlpha = tw.Eased; };
			entity.Add(t);
			yield return 60;
			// The pad offset tween is 240 long, so it has finished before the swap.
			Engine.Instance.Scene = new MainMenu(MainMenu.MenuState.Loading);
		}

		private SineWave sine;
		private Entity entity;
		private float fadeAlpha;
	}
}
