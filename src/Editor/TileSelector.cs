/*
 * Shows the background tileset being edited at three times size and lets the user pick a tile, or
 * a dragged rectangle of tiles, as the editor's TilesBrush. Positions in the image become tile
 * cells of 30 screen pixels (10-pixel tiles times 3), and a tile's index is its column plus its
 * row times tilesPerRow. A click starts a selection, mouse-over while selecting grows it, and
 * leaving or releasing ends it; W, A, S and D shift the current brush within the tileset. It
 * starts hidden and non-collidable.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Monocle;

namespace TowerFall.Editor
{
	public class TileSelector : EditorUI
	{
		private const float SCALE = 3f;

		private Subtexture bgTileset;
		private int tilesPerRow;
		private int totalTiles;
		private bool selecting;
		private Point selectionStart;
		private Point lastSelectionEnd;

		public TileSelector(Vector2 position)
			: base(position, 10, 10, -5, -5)
		{
			this.Visible = (this.Collidable = false);
		}

		public override void Added()
		{
			base.Added();
			this.RefreshTileset();
		}

		public void RefreshTileset()
		{
			// Needs to run again whenever the edited tileset changes, since the hitbox and tile
			// counts come from its size; a 160 by 160 tileset gives a 480 by 480 hitbox centered
			// on the position, 16 tiles per row and 256 tiles.
			this.bgTileset = base.Editor.GetEditingBGTileset().Texture;
			Hitbox hitbox = base.Collider as Hitbox;
			hitbox.Width = (float)this.bgTileset.Width * 3f;
			hitbox.Height = (float)this.bgTileset.Height * 3f;
			hitbox.Position.X = -(float)this.bgTileset.Width * 3f / 2f;
			hitbox.Position.Y = -(float)this.bgTileset.Height * 3f / 2f;
			this.tilesPerRow = this.bgTileset.Width / 10;
			this.totalTiles = this.tilesPerRow * (this.bgTileset.Height / 10);
		}

		public override void OnHotkey(Keys key, bool repeating)
		{
			// Hotkeys are ignored while the selector is not collidable.
			if (!this.Collidable)
			{
				return;
			}
			EditorBase.SFXTick();
			if (key == Keys.W)
			{
				base.Editor.TilesBrush.MoveUp(this.tilesPerRow, this.totalTiles);
				return;
			}
			if (key == Keys.S)
			{
				base.Editor.TilesBrush.MoveDown(this.tilesPerRow, this.totalTiles);
				return;
			}
			if (key == Keys.A)
			{
				base.Editor.TilesBrush.MoveLeft(this.tilesPerRow);
				return;
			}
			if (key == Keys.D)
			{
				base.Editor.TilesBrush.MoveRight(this.tilesPerRow);
			}
		}

		public override void Render()
		{
			Draw.TextureCentered(this.bgTileset, this.Position, Color.White, 3f, 0f);
			if (base.Editor.TilesBrush.HasTiles && base.Editor.TilesBrush.Contiguous && !base.Editor.TilesBrush.Empty)
			{
				Point topLeft = base.Editor.TilesBrush.GetTopLeft(this.tilesPerRow);
				// Converts the brush's top-left tile cell to screen space by starting from the
				// image's top-left corner and stepping 30 pixels per cell.
				Vector2 a = this.Position - new Vector2((float)this.bgTileset.Width * 3f / 2f, (float)this.bgTileset.Height * 3f / 2f) + new Vector2((float)topLeft.X, (float)topLeft.Y) * 3f * 10f;
				TileSelector.DrawRect(a.X, a.Y, 30f * (float)base.Editor.TilesBrush.Width, 30f * (float)base.Editor.TilesBrush.Height);
			}
		}

		/// <summary>
		/// Draws four nested one-pixel outlines, black, yellow, yellow, black, from 1 to 4 pixels
		/// outside the given rectangle.
		/// </summary>
		public static void DrawRect(float x, float y, float width, float height)
		{
			Draw.HollowRect(x - 1f, y - 1f, width + 2f, height + 2f, Color.Black);
			Draw.HollowRect(x - 2f, y - 2f, width + 4f, height + 4f, Color.Yellow);
			Draw.HollowRect(x - 3f, y - 3f, width + 6f, height + 6f, Color.Yellow);
			Draw.HollowRect(x - 4f, y - 4f, width + 8f, height + 8f, Color.Black);
		}

		public override void OnMouseClick(Vector2 localPosition)
		{
			// Shifts the center-based position to the image's top-left; with a 480 pixel image, a
			// click at (-225, -195) becomes (15, 45), which is cell (0, 1).
			localPosition += new Vector2((float)this.bgTileset.Width * 3f / 2f, (float)this.bgTileset.Height * 3f / 2f);
			Point point = new Point((int)(localPosition.X / 30f), (int)(localPosition.Y / 30f));
			this.selecting = true;
			this.selectionStart = point;
			this.lastSelectionEnd = point;
			base.Editor.TilesBrush = new TilesBrush(point, this.tilesPerRow);
			Sounds.ed_buttonClick.Play(160f, 1f);
		}

		public override void OnMouseOver(Vector2 localPosition)
		{
			if (this.selecting)
			{
				localPosition += new Vector2((float)this.bgTileset.Width * 3f / 2f, (float)this.bgTileset.Height * 3f / 2f);
				Point point = new Point((int)(localPosition.X / 30f), (int)(localPosition.Y / 30f));
				// Only a change of cell rebuilds the brush and ticks, so moving within one cell
				// does nothing.
				if (point != this.lastSelectionEnd)
				{
					EditorBase.SFXTick();
					this.lastSelectionEnd = point;
					base.Editor.TilesBrush = new TilesBrush(this.selectionStart, point, this.tilesPerRow);
				}
			}
		}

		public override void OnMouseLeave()
		{
			this.selecting = false;
		}

		public override void OnUnClick()
		{
			this.selecting = false;
		}
	}
}
