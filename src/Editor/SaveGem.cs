/*
 * A gem at a fixed screen spot that shows the editor's autosave state and toggles autosave on
 * click. GetSubtexture maps the state to one of four textures, and Update re-applies it every
 * frame so the gem follows changes made anywhere in the editor; a scale pulse starts whenever the
 * editor reports Autosaved. Hovering draws a two-line label to the left of the gem that explains
 * the current state.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall.Editor
{
	public class SaveGem : EditorUI
	{
		private Image image;
		private Wiggler scaleWiggler;
		private Wiggler rotateWiggler;
		private Subtexture red;
		private Subtexture yellow;
		private Subtexture green;
		private Subtexture off;

		public SaveGem()
			: base(new Vector2(924f, 30f), 40, 40, -20, -20)
		{
			base.Depth = -10000;
			this.red = TFGame.EditorAtlas["autosaveRed"];
			this.yellow = TFGame.EditorAtlas["autosaveYellow"];
			this.green = TFGame.EditorAtlas["autosaveGreen"];
			this.off = TFGame.EditorAtlas["autosaveOff"];
			this.image = new Image(this.off);
			this.image.CenterOrigin();
			this.image.Scale = Vector2.One * 2f;
			base.Add(this.image);
			this.scaleWiggler = Wiggler.Create(20, 4f, null, (float v) =>
			{
				this.image.Scale = Vector2.One * (2f + 0.2f * v);
			}, false, false);
			base.Add(this.scaleWiggler);
			this.rotateWiggler = Wiggler.Create(20, 4f, null, (float v) =>
			{
				this.image.Rotation = 0.06981317f * v;
			}, false, false);
			base.Add(this.rotateWiggler);
		}

		public override void Added()
		{
			base.Added();
			// Sets the real texture as soon as the gem joins the scene instead of keeping the off
			// texture loaded in the constructor.
			this.image.SwapSubtexture(this.GetSubtexture());
		}

		private Subtexture GetSubtexture()
		{
			// Priority order: off when autosave is disabled, red while the tower has no saved
			// filename, yellow when it has unsaved changes, green otherwise.
			if (base.Editor.Autosaving)
			{
				if (base.Editor.Tower.LastSavedFilename == null)
				{
					return this.red;
				}
				if (base.Editor.Tower.IsDirty)
				{
					return this.yellow;
				}
				return this.green;
			}
			else
			{
				return this.off;
			}
		}

		public override void Update()
		{
			base.Update();
			this.image.SwapSubtexture(this.GetSubtexture());
			if (base.Editor.Autosaved)
			{
				this.scaleWiggler.Start();
			}
		}

		public override void Render()
		{
			base.Render();
			if (this.Hovered)
			{
				// Black text normally, white while an overlay is present.
				Color c = Color.Black;
				if (base.Overlay != null)
				{
					c = Color.White;
				}
				if (!base.Editor.Autosaving)
				{
					Draw.TextJustify(TFGame.Font, "AUTOSAVE", this.Position + new Vector2(-25f, -8f), c, 2f, new Vector2(1f, 0.5f));
					Draw.TextJustify(TFGame.Font, "DISABLED", this.Position + new Vector2(-25f, 8f), c, 2f, new Vector2(1f, 0.5f));
					return;
				}
				if (base.Editor.Tower.LastSavedFilename == null)
				{
					Draw.TextJustify(TFGame.Font, "SAVE TO ENABLE", this.Position + new Vector2(-25f, -8f), c, 2f, new Vector2(1f, 0.5f));
					Draw.TextJustify(TFGame.Font, "AUTOSAVE!", this.Position + new Vector2(-25f, 8f), c, 2f, new Vector2(1f, 0.5f));
					return;
				}
				Draw.TextJustify(TFGame.Font, "AUTOSAVE", this.Position + new Vector2(-25f, -8f), c, 2f, new Vector2(1f, 0.5f));
				Draw.TextJustify(TFGame.Font, "ENABLED", this.Position + new Vector2(-25f, 8f), c, 2f, new Vector2(1f, 0.5f));
			}
		}

		public override void OnMouseEnter()
		{
			base.OnMouseEnter();
			Sounds.ed_buttonMouse.Play(160f, 1f);
			this.rotateWiggler.Start();
		}

		public override void OnMouseClick(Vector2 localPosition)
		{
			base.OnMouseClick(localPosition);
			Sounds.ed_buttonClick.Play(160f, 1f);
			this.scaleWiggler.Start();
			base.Editor.ToggleAutosave();
		}
	}
}
