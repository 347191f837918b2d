/*
 * Shows the title image for the current main-menu screen and crossfades it when the menu state
 * changes. ChangeState only records a target texture. Update then lowers the alpha on each 4-frame
 * interval until the current texture can be swapped for the target, and raises it back afterwards.
 * Alpha also drives the vertical position and whether an outline is drawn.
 */
using System;
using System.Collections.Generic;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class ScreenTitle : Entity
	{
		private Image image;
		/// <summary>
		/// Maps each menu state to its title; a null entry means the state shows no title. A state
		/// missing from this dictionary makes the indexer in ChangeState throw.
		/// </summary>
		private Dictionary<MainMenu.MenuState, Subtexture> textures;

		private Subtexture currentTexture;
		private Subtexture targetTexture;
		private float alpha = 1f;
		private MainMenu.MenuState targetState;

		public ScreenTitle(MainMenu.MenuState state) : base(new Vector2(160, 50), -2)
		{
			Depth = -1000;

			targetState = state;

			textures = new Dictionary<MainMenu.MenuState, Subtexture>();
			textures[MainMenu.MenuState.PressStart] = null;
			textures[MainMenu.MenuState.Main] = null;
			textures[MainMenu.MenuState.Rollcall] = TFGame.MenuAtlas["menuTitles/fight"];
			textures[MainMenu.MenuState.CoOp] = TFGame.MenuAtlas["menuTitles/coOp"];
			textures[MainMenu.MenuState.VersusOptions] = TFGame.MenuAtlas["menuTitles/fight"];
			textures[MainMenu.MenuState.Variants] = TFGame.MenuAtlas["menuTitles/variants"];
			textures[MainMenu.MenuState.TeamSelect] = TFGame.MenuAtlas["menuTitles/teams"];
			textures[MainMenu.MenuState.Archives] = TFGame.MenuAtlas["menuTitles/archives"];
			textures[MainMenu.MenuState.Workshop] = TFGame.MenuAtlas["menuTitles/workshop"];
			textures[MainMenu.MenuState.Options] = TFGame.MenuAtlas["menuTitles/options"];
			textures[MainMenu.MenuState.Credits] = null;
			textures[MainMenu.MenuState.ControlOptions] = TFGame.MenuAtlas["menuTitles/options"];
			textures[MainMenu.MenuState.KeyboardConfig] = null;
			textures[MainMenu.MenuState.Loading] = null;
			textures[MainMenu.MenuState.Fade] = null;

			currentTexture = targetTexture = textures[state];
			// The second assignment below uses the target that ChangeState chose, including the
			// rollcall variants, so the first title appears without a crossfade.
			this.ChangeState(state);

			currentTexture = targetTexture;

			if (currentTexture != null)
				image = new Image(currentTexture);
			else
			{
				// With no title to show, a placeholder texture keeps the image valid but fully
				// transparent. A later title then fades in from alpha 0.
				image = new Image(TFGame.MenuAtlas["menuTitles/fight"]);
				image.Color = Color.Transparent;
				alpha = 0f;
			}

			image.CenterOrigin();
			Add(image);
		}

		public void ChangeState(MainMenu.MenuState state)
		{
			// Fade is ignored, so the previous target and title stay in place while the menu
			// fades.
			if (state != MainMenu.MenuState.Fade)
			{
				targetState = state;
				if (state == MainMenu.MenuState.Rollcall && MainMenu.RollcallMode == MainMenu.RollcallModes.Trials)
					targetTexture = TFGame.MenuAtlas["menuTitles/trials"];
				else if (state == MainMenu.MenuState.Rollcall && MainMenu.RollcallMode == MainMenu.RollcallModes.Quest)
					targetTexture = TFGame.MenuAtlas["menuTitles/quest"];
				else if (state == MainMenu.MenuState.Rollcall && MainMenu.RollcallMode == MainMenu.RollcallModes.DarkWorld)
					targetTexture = TFGame.MenuAtlas["menuTitles/darkWorld"];
				else
					targetTexture = textures[state];
			}
		}

		public override void Update()
		{
			if (Scene.OnInterval(4))
			{
				if (currentTexture == targetTexture)
				{
					// A null target is never faded in, so after fading out alpha stays at 0 and
					// the old texture remains hidden.
					if (currentTexture != null)
						alpha = Math.Min(1f, alpha + 0.25f);
				}
				else
				{
					// Steps of 0.25 take four intervals to fade out from full and four to fade
					// back in. The texture is swapped on the interval where alpha reaches 0.
					alpha -= 0.25f;
					if (alpha <= 0)
					{
						currentTexture = targetTexture;
						alpha = 0f;

						if (currentTexture != null)
						{
							image.SwapSubtexture(currentTexture);
							image.CenterOrigin();
						}
					}
				}
				image.Color = Color.White * alpha;
			}

			// Overrides the constructor's Y every frame: at alpha 1 the title sits at 20, and at
			// alpha 0 it sits 5 pixels lower at 25.
			Y = 25f - (alpha * 5f);
		}

		public override void Render()
		{
			// Only a fully opaque title gets an outline, because Color.White * alpha equals White
			// only at alpha 1.
			if (image.Color == Color.White)
				image.DrawOutline(1);

			base.Render();
		}
	}
}
