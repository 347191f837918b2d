/*
 * One of four layer tabs; index 0 to 3 picks solids, background, actors or detail (the tiles
 * editor). Selected is read live from whether the matching layer editor is collidable, so the tab
 * follows SetActiveLayer whatever called it. Selecting by click or hotkey activates that layer and
 * starts a wiggle and a wave burst that fade in later updates. Render draws the texture as a
 * waving vertical banner and, when selected, the layer's title above the tabs.
 */
using System.Linq;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace TowerFall.Editor
{
	public class LayerSelectButton : EditorUI
	{
		// Subtexture Data
		private Subtexture subtexture;

		// UI Data
		private int index;
		private string title;
		private float counter;
		private float scale;

		// Animation
		private Wiggler wiggler;
		private float waveAdd;	// [0f, 1f]

		public LayerSelectButton(Vector2 position, int index)
			: base(position, 60, 100, -30, -50)
		{
			this.index = index;
			// The phase differs by a quarter of pi per tab, so neighbouring banners wave out of
			// step.
			this.counter = index * (float)Math.PI / 4f;
			this.scale = 2f;

			// Animation
			wiggler = Wiggler.Create(20, 5f);
			this.Add(wiggler);

			// Subtexture
			switch (index)
			{
				case 0:
					title = "SOLIDS";
					subtexture = TFGame.MenuAtlas["editor/layerSelectButton/solids"];
					break;
				case 1:
					title = "BACKGROUND";
					subtexture = TFGame.MenuAtlas["editor/layerSelectButton/background"];
					break;
				case 2:
					title = "ACTORS";
					subtexture = TFGame.MenuAtlas["editor/layerSelectButton/actors"];
					break;
				case 3:
					title = "DETAIL";
					subtexture = TFGame.MenuAtlas["editor/layerSelectButton/details"];
					break;
			}
		}

		public override void Update()
		{
			base.Update();

			// The scale eases toward 2.5 when selected and back to 2 otherwise, by 0.3 per frame
			// at a time multiplier of 1.
			scale = Calc.Approach(scale, Selected ? 2.5f : 2f, 0.3f * Engine.TimeMult);
			// waveAdd falls from 1 to 0 over 50 frames; while it is high, the wave runs up to 10
			// times faster and its amplitude grows from 2 to 4.
			waveAdd = Math.Max(0f, waveAdd - 0.02f * Engine.TimeMult);
			counter += 0.04f * Engine.TimeMult * MathHelper.Lerp(1f, 10f, waveAdd);
		}

		public override void Render()
		{
			// Combines the eased scale, a wiggle of up to 10 percent and a 10 percent hover boost
			// shown only on unselected tabs.
			float scale = this.scale * (1f + 0.1f * wiggler.Value) * (Hovered && !Selected ? 1.1f : 1f);
			Vector2 barPosition = new Vector2(subtexture.Width / 2, 0);
			Vector2 position = Position + new Vector2(0f, -Height / 2);

			// Render if selected
			if (Selected)
				Draw.TextCentered(TFGame.Font, title + " LAYER", new Vector2(EditorScene.LevelUIPosition.X / 2f, Y - 70), Color.Black, Vector2.One * 3f, 0f);

			// Render
			Draw.TextureBannerV(subtexture, position, barPosition, Vector2.One * scale, 0f, Color.White, default(SpriteEffects), counter, MathHelper.Lerp(2f, 4f, waveAdd), 6, (float)Math.PI / 4f);
		}

		// Selection
		public bool Selected
		{
			get
			{
				switch (index)
				{
					// Needs Editor, so it throws if read before the button is added to an editor
					// scene.
					case 0: return Editor.SolidsLayerUI.Collidable;
					case 1: return Editor.BGLayerUI.Collidable;
					case 2: return Editor.ActorsLayerUI.Collidable;
					case 3: return Editor.TilesLayerUI.Collidable;
					default:
						throw new System.Exception("Index out of range");
				}
			}
		}

		public override void OnMouseClick(Vector2 localPosition)
		{
			Select();
		}

		public override void OnHotkey()
		{
			Select();
		}

		private void Select()
		{
			// Animation
			if (Selected)
				return;
			waveAdd = 1f;
			wiggler.Start();

			// Select
			switch (index)
			{
				case 0: Editor.SetActiveLayer(Editor.SolidsLayerUI); break;
				case 1: Editor.SetActiveLayer(Editor.BGLayerUI); break;
				case 2: Editor.SetActiveLayer(Editor.ActorsLayerUI); break;
				case 3: Editor.SetActiveLayer(Editor.TilesLayerUI); break;
			}
		}
	}
}
