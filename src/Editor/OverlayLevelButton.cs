/*
 * Draws one slot in the overlay's level grid. A slot shows a level preview with mode badges, an
 * empty outline, or an add sign that creates a new level when clicked. ID is both the slot's index
 * in the manager's button list and its index in the tower's level list, and GetPosition turns that
 * index into a grid cell. The manager keeps ID, Level and position in step through MoveTo,
 * DuplicateTo and DeleteTo. The manager also holds the selection, and the button owns its preview
 * texture, unloading it when the preview is replaced or the button is removed.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall.Editor
{
	public class OverlayLevelButton : EditorUI
	{
		public Level Level;
		public int ID;

		public bool ClickToAdd { get; private set; } = false;

		public OverlayLevelManager manager;

		private Texture texture;
		private Image image, levelImage, addImage;
		private Wiggler rotateWiggler, scaleWiggler;
		private Tween moveTween;

		private ModesInfo modes;

		public OverlayLevelButton(OverlayLevelManager manager, Vector2 position, Level level, int id)
			: base(position, 80, 60, -40, -30)
		{
			this.manager = manager;
			this.ID = id;

			image = new Image(TFGame.EditorAtlas["overlay/levels/level"]);
			image.CenterOrigin();
			Add(image);

			addImage = new Image(TFGame.EditorAtlas["overlay/levels/add"]);
			addImage.CenterOrigin();
			addImage.Visible = false;
			Add(addImage);

			// While the add sign is visible, the scale wiggle acts on the sign; otherwise it acts
			// on the frame. The preview follows at twice the frame's scale, matching its base
			// scale of 2.
			Add(scaleWiggler = Wiggler.Create(20, 4, v => {
				if (addImage.Visible)
					addImage.Scale = Vector2.One * (1 + 0.1f * v);
				else
					image.Scale = Vector2.One * (1 + 0.1f * v);
				if (levelImage != null)
					levelImage.Scale = image.Scale * 2;
			}));

			// The add sign rocks by up to 10 degrees (0.1745 rad) and the frame by up to 5
			// degrees. The preview copies the frame's rotation.
			Add(rotateWiggler = Wiggler.Create(20, 4, v => {
				if (addImage.Visible)
				{
					addImage.Rotation = 0.17453294F * v;
					image.Rotation = 0;
				}
				else
				{
					addImage.Rotation = 0;
					image.Rotation = 0.08726647F * v;
					if (levelImage != null)
						levelImage.Rotation = image.Rotation;
				}
			}));

			Add(moveTween = Tween.Create(Tween.TweenMode.Persist, Ease.CubeInOut, 12));

			SetLevel(level);
		}

		/// <summary>
		/// Unloads the old preview texture and removes its image, then builds a new one from Level
		/// at scale 2. When Level is null it only clears.
		/// </summary>
		private void InitlevelImage()
		{
			if (this.texture != null)
				this.texture.Unload();
			if (this.levelImage != null)
			{
				Remove(this.levelImage);
				this.levelImage = null;
			}
			if (Level != null)
			{
				texture = Level.GetPreviewTexture();
				this.levelImage = new Image(this.texture);
				this.levelImage.CenterOrigin();
				this.levelImage.Scale = Vector2.One * 2;
				Add(this.levelImage);
			}
		}

		public override void Removed()
		{
			base.Removed();
			if (this.texture != null)
				this.texture.Unload();
		}

		public override void Render()
		{
			Vector2 imageScale = Vector2.Zero,
				levelImageScale = Vector2.Zero;
			// A selected slot draws at 1.5 times size. The scale is raised only for this draw and
			// restored afterwards, so the wigglers keep working on the unscaled values.
			if (Selected)
			{
				imageScale = image.Scale;
				image.Scale *= 1.5F;
				if (levelImage != null)
				{
					levelImageScale = levelImage.Scale;
					levelImage.Scale *= 1.5F;
				}
			}
			base.Render();
			if (Level != null)
			{
				// Up to four player pips are drawn 12 pixels apart, starting 32 left of centre.
				// The raised scale is still in effect here, so the badges spread out with the
				// enlarged frame.
				for (int i = 0; i < Math.Min(4, modes.FFAPlayers); i++)
					Draw.TextureJustify(TFGame.EditorAtlas["overlay/levels/FFAplayer"], Position + TransformPinVector(new Vector2(-32 + 12 * i, 25)), new Vector2(0.5f, 0));
				if (modes.Teams)
					Draw.TextureJustify(TFGame.EditorAtlas["overlay/levels/teams"], Position + TransformPinVector(new Vector2(28, 25)), new Vector2(0.5f, 0));
				if (modes.BigTreasure)
					Draw.TextureCentered(TFGame.EditorAtlas["overlay/levels/bigTreasure"], Position + TransformPinVector(new Vector2(36, -24)));
				if (modes.Portal)
					Draw.TextureCentered(TFGame.EditorAtlas["overlay/levels/portal"], Position + TransformPinVector(new Vector2(36, -6)));
			}
			if (Selected)
			{
				image.Scale = imageScale;
				if (levelImage != null)
					levelImage.Scale = levelImageScale;
			}
		}

		/// <summary>
		/// Turns a pin offset in unscaled frame space into a screen offset. For example, (28, 25)
		/// at scale 1.5 becomes (42, 37.5), which is then rotated by the frame's angle.
		/// </summary>
		private Vector2 TransformPinVector(Vector2 add)
		{
			add *= image.Scale; // Account for the scale
			if (image.Rotation != 0)
				add = Calc.Rotate(add, image.Rotation); // Account for the rotation
			return add;
		}

		public override void OnMouseEnter()
		{
			base.OnMouseEnter();
			if (Level != null || ClickToAdd)
			{
				Sounds.ed_buttonMouse.Play();
				rotateWiggler.Start();
			}
		}

		public override void OnMouseClick(Vector2 localPosition)
		{
			base.OnMouseClick(localPosition);
			// The new level is appended to the tower's list; the manager puts the add sign on the
			// first slot that has no level. ClickToAddCheck then schedules the next add sign, and
			// this button takes the selection.
			if (ClickToAdd)
			{
				ClickToAdd = false;
				Level = new Level();
				addImage.Visible = false;
				this.image.SwapSubtexture(TFGame.EditorAtlas["overlay/levels/level"], null);
				InitlevelImage();
				modes = Level.GetModesInfo();
				this.Editor.Tower.Levels.Add(this.Level);
				manager.ClickToAddCheck();
				if (manager.Selection != null)
					manager.Selection.Deselected();
				manager.Selection = this;
				scaleWiggler.Start();
				Editor.Tower.SetDirty();
				Sounds.ed_arrowAdd.Play();
			}
			else if (Level != null)
			{
				// Clicking the selected slot clears the selection, while clicking another slot
				// moves the selection here and wiggles the old slot. An empty slot without the add
				// sign does nothing when clicked.
				if (Selected)
					manager.Selection = null;
				else
				{
					if (manager.Selection != null)
						manager.Selection.Deselected();
					manager.Selection = this;
				}
				scaleWiggler.Start();
				Sounds.ed_buttonClick.Play();
			}
		}

		public void Deselected()
		{
			scaleWiggler.Start();
		}

		public bool Selected
		{
			get
			{
				return manager.Selection == this;
			}
		}

		/// <summary>
		/// Silent skips the sound and the wiggle; the manager uses it when the grid first appears.
		/// </summary>
		public void MakeClickToAdd(bool silent)
		{
			ClickToAdd = true;
			addImage.Visible = true;
			if (!silent)
			{
				Sounds.ed_actorPlace.Play();
				scaleWiggler.Start();
			}
		}

		public void DisableClickToAdd()
		{
			ClickToAdd = false;
			addImage.Visible = false;
		}

		public static Vector2 GetPosition(int id)
		{
			// Six columns 110 apart starting at x 325, and rows 120 apart starting at y 120. For
			// example, id 7 is column 1, row 1, at (435, 240).
			return new Vector2(325 + 110 * (id % 6), 120 + 120 * (id / 6));
		}

		private void SetLevel(Level level)
		{
			Level = level;
			if (level == null)
			{
				image.SwapSubtexture(TFGame.EditorAtlas["overlay/levels/outline"], null);
				if (this.texture != null)
					this.texture.Unload();
				if (this.levelImage != null)
				{
					Remove(this.levelImage);
					this.levelImage = null;
				}
			}
			else
			{
				image.SwapSubtexture(TFGame.EditorAtlas["overlay/levels/level"], null);
				InitlevelImage();
				modes = level.GetModesInfo();
			}
		}

		public void MoveTo(int id)
		{
			// Starts from the current position, so a move that begins during an earlier slide
			// carries on from where the button is. ID changes at once, before the slide ends.
			Vector2 from = Position, to = GetPosition(id);
			this.ID = id;
			moveTween.OnUpdate = t => {
				Position = Vector2.Lerp(from, to, t.Eased);
			};
			moveTween.Start();
		}

		public void DuplicateTo(int id)
		{
			ID = id;
			SetLevel(Editor.Tower.Levels[id]);
			// The slide starts at the previous cell, where the cloned source level sits, so the
			// copy appears to come out of it.
			Vector2 from = GetPosition(id - 1), to = GetPosition(id);
			moveTween.OnUpdate = t => {
				Position = Vector2.Lerp(from, to, t.Eased);
			};
			moveTween.Start();
		}

		/// <summary>
		/// Jumps straight to its new cell and becomes empty. Stopping the tween keeps an earlier
		/// slide from pulling it back.
		/// </summary>
		public void DeleteTo(int id)
		{
			ID = id;
			SetLevel(null);
			moveTween.Stop();
			Position = GetPosition(id);
		}
	}
}
