/*
 * Draws one of four layer tabs as a waving banner and makes its layer the editor's active one when
 * clicked or hotkeyed. Selected and Invisible keep no state of their own: they read and write the
 * Collidable and Visible flags of the layer UI picked by index. Only indexes 0 to 3 are handled,
 * and any other index makes those properties throw. Update eases the scale and the wave, and
 * Render draws a faint shadow copy before the banner itself.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Monocle;

namespace TowerFall.Editor
{
	public class LayerSelectButton : EditorUI
	{
		/// <summary>
		/// True when the matching layer UI is collidable, which is how LayerUI.SetActive marks the
		/// active layer.
		/// </summary>
		public bool Selected
		{
			get
			{
				switch (index)
				{
					case 0:
						return Editor.SolidsLayerUI.Collidable;
					case 1:
						return Editor.ActorsLayerUI.Collidable;
					case 2:
						return Editor.BGLayerUI.Collidable;
					case 3:
						return Editor.TilesLayerUI.Collidable;
					default:
						throw new Exception("Index out of range");
				}
			}
		}

		public bool Invisible
		{
			get
			{
				switch (index)
				{
					case 0:
						return !Editor.SolidsLayerUI.Visible;
					case 1:
						return !Editor.ActorsLayerUI.Visible;
					case 2:
						return !Editor.BGLayerUI.Visible;
					case 3:
						return !Editor.TilesLayerUI.Visible;
					default:
						throw new Exception("Index out of range");
				}
			}
			set
			{
				switch (index)
				{
					case 0:
						Editor.SolidsLayerUI.Visible = !value;
						break;
					case 1:
						Editor.ActorsLayerUI.Visible = !value;
						break;
					case 2:
						Editor.BGLayerUI.Visible = !value;
						break;
					case 3:
						Editor.TilesLayerUI.Visible = !value;
						break;
					default:
						throw new Exception("Index out of range");
				}
			}
		}

		public LayerSelectButton(Vector2 position, int index) : base(position, 70, 100, -35, -50)
		{
			this.index = index;
			// Starts each tab's wave phase 45 degrees further on than the previous index, so the
			// banners don't wave in step.
			counter = (float)index * 45 * Calc.DEG2RAD;
			scale = 2f;
			wiggler = Wiggler.Create(20, 5f, null, null, false, false);
			Add(wiggler);

			if (index == 0)
			{
				title = "SOLIDS LAYER";
				subtexture = TFGame.EditorAtlas["layerSelectButton/solids"];
			}
			else if (index == 1)
			{
				title = "ACTORS LAYER";
				subtexture = TFGame.EditorAtlas["layerSelectButton/actors"];
			}
			else if (index == 2)
			{
				title = "BACKGROUND LAYER";
				subtexture = TFGame.EditorAtlas["layerSelectButton/background"];
			}
			else if (index == 3)
			{
				title = "DETAIL LAYER";
				subtexture = TFGame.EditorAtlas["layerSelectButton/details"];
			}
		}

		public override void Update()
		{
			base.Update();
			// Selected tabs grow toward 2.5 and others shrink back to 2, at 0.3 per frame.
			scale = Calc.Approach(scale, Selected ? 2.5f : 2f, 0.3f * Engine.TimeMult);
			// waveAdd falls from 1 to 0 in about 50 frames. While it is high, the wave runs up to
			// ten times faster and Render swings it wider.
			waveAdd = Math.Max(0f, waveAdd - 0.02f * Engine.TimeMult);
			counter += 0.04f * Engine.TimeMult * MathHelper.Lerp(1f, 10f, waveAdd);
		}

		public override void Render()
		{
			// Hover enlarges only unselected tabs by 10%, since selected ones are already larger.
			float scale = this.scale * (1f + 0.1f * wiggler.Value) * ((Hovered && !Selected) ? 1.1f : 1f);
			Color color = (Hovered || Selected) ? Color.White : Color.LightGray;
			if (Invisible)
				color *= 0.5f;
			Vector2 origin = new Vector2(subtexture.Width / 2, 0f);
			Vector2 position = Position + new Vector2(0f, -Height / 2f);
			if (Selected)
				Draw.TextCentered(TFGame.Font, title, new Vector2(EditorScene.LevelUIPosition.X / 2f, Y - 72), Color.Black, Vector2.One * 3, 0f);
			// The shadow copy is drawn first, offset by 4 pixels and at 20% black, so the banner
			// covers it.
			Draw.TextureBannerV(subtexture, position + new Vector2(4f, 4f), origin, Vector2.One * scale, 0f, Color.Black * 0.2f, SpriteEffects.None, counter, MathHelper.Lerp(2f, 4f, waveAdd), 6, 0.7853982f);
			Draw.TextureBannerV(subtexture, position, origin, Vector2.One * scale, 0f, color, SpriteEffects.None, counter, MathHelper.Lerp(2f, 4f, waveAdd), 6, 0.7853982f);
		}

		public override void OnMouseEnter()
		{
			if (!Selected)
			{
				Sounds.ed_buttonMouse.Play(160f, 1f);
				waveAdd = 1f;
			}
		}

		public override void OnHotkey(Keys key, bool repeating)
		{
			Select();
		}

		public override void OnMouseClick(Vector2 localPosition)
		{
			Select();
		}

		private void Select()
		{
			if (!Selected)
			{
				Sounds.ed_layerSwitch.Play(160f, 1f);
				// Clicking the selected tab does nothing, so the active layer can't be hidden this
				// way. On another tab, Shift toggles that layer's visibility without activating
				// it.
				if (EditorBase.Shift)
				{
					Invisible = !Invisible;
				}
				else
				{
					// A plain click makes the layer visible again before it becomes active.
					Invisible = false;
					waveAdd = 1f;
					wiggler.Start();
					if (index == 0)
						Editor.SetActiveLayer(Editor.SolidsLayerUI);
					else if (index == 1)
						Editor.SetActiveLayer(Editor.ActorsLayerUI);
					else if (index == 2)
						Editor.SetActiveLayer(Editor.BGLayerUI);
					else if (index == 3)
						Editor.SetActiveLayer(Editor.TilesLayerUI);
				}
			}
		}

		private Subtexture subtexture;
		private string title;
		private int index;
		private float counter;
		private float scale;
		private Wiggler wiggler;

		private float waveAdd;
	}
}
