/*
 * Shows an auto-save notice with a rocking save icon, then hands over to the main menu. Begin adds
 * one entity that carries the Sequence coroutine and a SineWave. Render draws the text and the
 * icon, rotated by the sine, under a black overlay controlled by fadeAlpha. Sequence eases the
 * screen pad offset toward 0 while fading the overlay out. After a wait it fades back to black,
 * waits again, and then replaces the scene with MainMenu in its Loading state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace TowerFall
{
	public class SavingInfoScene : Scene
	{
		private SineWave sine;
		private Entity entity;
		private float fadeAlpha;

		public SavingInfoScene()
		{
			SetLayer(0, new Layer());
			// Starts fully black so the first frame does not flash the notice before the fade-out
			// begins.
			fadeAlpha = 1;
		}

		public override void Begin()
		{
			base.Begin();

			entity = new Entity();
			entity.Add(new Coroutine(Sequence()));
			entity.Add(sine = new SineWave(60));
			Add(entity);
		}
		
		public override void Render()
		{
			Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
			Draw.TextCentered(TFGame.Font, "THIS GAME AUTO-SAVES!", new Vector2(MainMenu.VIEW_WIDTH / 2, 90), Color.White);
			// sine.Value is converted from degrees to radians and scaled by 20, so a Value of 1
			// tilts the icon by 20 degrees.
			Draw.TextureCentered(TFGame.MenuAtlas["saving"], new Vector2(MainMenu.VIEW_WIDTH / 2, MainMenu.VIEW_HEIGHT / 2), Color.White, 1, sine.Value * ((float)Math.PI / 180) * 20);
			Draw.TextCentered(TFGame.Font, "WHEN YOU SEE THIS ICON, DO NOT", new Vector2(MainMenu.VIEW_WIDTH / 2, 150), Color.White);
			Draw.TextCentered(TFGame.Font, "POWER OFF THE SYSTEM OR REMOVE STORAGE MEDIA", new Vector2(MainMenu.VIEW_WIDTH / 2, 160), Color.White);
			
			if (fadeAlpha > 0)
				Draw.Rect(0, 0, MainMenu.VIEW_WIDTH, MainMenu.VIEW_HEIGHT, Color.Black * fadeAlpha);
			
			Draw.SpriteBatch.End();
		}

		IEnumerator Sequence()
		{
			var move = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 240, start: true);
			move.OnUpdate = (t) =>
			{
				Engine.Instance.Screen.PadOffset = MathHelper.Lerp(-60, 0, t.Eased);
			};
			entity.Add(move);

			// The fade-out starts together with the move tween and is much shorter, so the notice
			// is visible while the pad offset is still easing.
			var fadeOut = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 30, start: true);
			fadeOut.OnUpdate = (t) =>
			{
				fadeAlpha = 1 - t.Eased;
			};
			entity.Add(fadeOut);

			yield return 210;

			// The fade back to black starts before the 240-long move tween has finished.
			var fadeIn = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 30, start: true);
			fadeIn.OnUpdate = (t) =>
			{
				fadeAlpha = t.Eased;
			};
			entity.Add(fadeIn);

			// The wait outlasts the 30-long fade, so the screen is fully black when the scene
			// switches.
			yield return 60;

			Engine.Instance.Scene = new MainMenu(MainMenu.MenuState.Loading);
		}
	}
}
