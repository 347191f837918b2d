/*
 * Shows the heading for the current menu screen, fading the old heading out and the new one in by
 * 0.25 alpha steps each time Scene.OnInterval(4) fires. Headings come from a per-state table, with
 * Rollcall swapped for trials or quest art by MainMenu.RollcallMode; states mapped to null fade
 * the heading out. Y moves from 25 when hidden to 20 when fully shown.
 */
using Monocle;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using System;

namespace TowerFall
{
	public class ScreenTitle : Entity
	{
		Image image;
		float alpha = 1;

		Dictionary<MainMenu.MenuState, Subtexture> textures;
		Subtexture currentTexture;
		Subtexture targetTexture;
		MainMenu.MenuState targetState;


		public ScreenTitle(MainMenu.MenuState state)
			: base(new Vector2(160, 50), -2)
		{
			Depth = -1000;
			targetState = state;

			// set up texture mappings
			textures = new Dictionary<MainMenu.MenuState, Subtexture>();
			textures[MainMenu.MenuState.PressStart] = null;
			textures[MainMenu.MenuState.Main] = null;
			textures[MainMenu.MenuState.Rollcall] = TFGame.MenuAtlas["menuTitles/fight"];
			textures[MainMenu.MenuState.VersusOptions] = TFGame.MenuAtlas["menuTitles/fight"]; //on the versus options, use fight title
			textures[MainMenu.MenuState.Variants] = TFGame.MenuAtlas["menuTitles/variants"];
			textures[MainMenu.MenuState.TeamSelect] = TFGame.MenuAtlas["menuTitles/teams"];
			textures[MainMenu.MenuState.Archives] = TFGame.MenuAtlas["menuTitles/archives"];
			textures[MainMenu.MenuState.Options] = TFGame.MenuAtlas["menuTitles/options"];
			textures[MainMenu.MenuState.Credits] = null;
			textures[MainMenu.MenuState.Loading] = null;
			textures[MainMenu.MenuState.Fade] = null;


			// what texture should it use?
			currentTexture = targetTexture = textures[state];
			ChangeState(state);

			currentTexture = targetTexture;
			if (currentTexture != null)
				image = new Image(currentTexture);
			else
			{
				// With no heading, a transparent placeholder is used so Update always has an image
				// to recolour and later swap.
				image = new Image(TFGame.MenuAtlas["menuTitles/fight"]);
				image.Color = Color.Transparent;
				alpha = 0;
			}

			image.CenterOrigin();
			Add(image);
		}

		public void ChangeState(MainMenu.MenuState state)
		{
			// Fade leaves the target alone, so the heading stays as it is during a fade.
			if (state != MainMenu.MenuState.Fade)
			{
				targetState = state;
				if (state == MainMenu.MenuState.Rollcall && MainMenu.RollcallMode == MainMenu.RollcallModes.Trials)
					targetTexture = TFGame.MenuAtlas["menuTitles/trials"];
				else if (state == MainMenu.MenuState.Rollcall && MainMenu.RollcallMode == MainMenu.RollcallModes.Quest)
					targetTexture = TFGame.MenuAtlas["menuTitles/quest"];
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
					if (currentTexture != null)
						alpha = Math.Min(1, alpha + 0.25f);
				}
				else
				{
					// From full alpha the old heading needs four steps to reach 0, then the swap
					// happens and four more steps bring the new one up.
					alpha -= 0.25f;
					if (alpha <= 0)
					{
						currentTexture = targetTexture;
						alpha = 0;
						// A null target skips the swap, so the old image stays at alpha 0 and is
						// not raised again until a real heading is chosen.
						if (currentTexture != null)
						{
							image.SwapSubtexture(currentTexture);
							image.CenterOrigin();
						}
					}
				}

				image.Color = Color.White * alpha;
			}

			Y = 25 - alpha * 5;
		}

		public override void Render()
		{
			// The outline is drawn only at full alpha, since White times 1 is the only value equal
			// to White.
			if (image.Color == Color.White)
				image.DrawOutline();

			base.Render();
		}
	}
}
