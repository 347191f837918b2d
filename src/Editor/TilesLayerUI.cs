/*
 * Edits the decorative tile layer with the editor's shared TilesBrush. A left press stamps the
 * brush and a right press erases cells. Shift drags a rectangle to fill or clear, and Ctrl drags a
 * rectangle whose tiles become the new brush. drawMode holds the active action from press to
 * release: Update resizes rectangles, OnMouseOver extends strokes through DoDraw, and the release
 * commits a rectangle to Level.AgentStack.
 */
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;

namespace TowerFall.Editor
{
	public class TilesLayerUI : LayerUI
	{
		private enum DrawModes
		{
			None,
			Tiling,
			Deleting,
			RectangleTiling,
			RectangleDeleting,
			Eyedropper
		}

		private TilesLayer layer;
		private DrawModes drawMode = DrawModes.None;
		private TilesDrawAgent drawAgent;
		/// <summary>
		/// The last hovered grid cell, used for the brush preview. It is null after the mouse
		/// leaves, which hides the preview.
		/// </summary>
		private Point? lastMouseAt;
		private Point startRectAt = new Point();
		private Rectangle lastRect;
		private TilesetData bgTileset;

		public TilesLayerUI()
		{
			Depth = 300;
		}

		public override void Added()
		{
			base.Added();

			bgTileset = Editor.GetEditingBGTileset();
		}

		public override void HandleGraphicsDispose()
		{
			base.HandleGraphicsDispose();

			RefreshTileset();
		}

		public void RefreshTileset()
		{
			bgTileset = Editor.GetEditingBGTileset();
		}

		public override void Render()
		{
			base.Render();

			var tileset = bgTileset.Texture;
			if (drawMode == DrawModes.RectangleDeleting)
			{
				Draw.Rect(lastRect.X * 10, lastRect.Y * 10, lastRect.Width * 10, lastRect.Height * 10, EditorScene.DeleteColor * 0.2f);
			}
			else if (drawMode == DrawModes.RectangleTiling)
			{
				Editor.TilesBrush.RenderPreview(tileset, lastRect);
			}
			else if (drawMode == DrawModes.Eyedropper)
			{
				TileSelector.DrawRect(lastRect.X * 10, lastRect.Y * 10, lastRect.Width * 10, lastRect.Height * 10);
			}
			else if (!EditorBase.Shift && drawMode == DrawModes.None && Editor.TilesBrush.HasTiles && lastMouseAt != null)
			{
				var at = lastMouseAt.Value;
				if (Editor.TilesBrush.CanDrawAt(at, layer))
					Editor.TilesBrush.RenderPreview(tileset, at);
			}	
		}

		public override void SetLevel(Level level)
		{
			base.SetLevel(level);
			layer = level.TilesLayer;
		}

		public override void OnMouseClick(Vector2 localPosition)
		{
			// Shift and Ctrl rectangles start as the single pressed cell. A plain left click needs
			// a non-empty brush, but a right-click erase does not.
			if (EditorBase.Shift && Editor.TilesBrush.HasTiles)
			{
				startRectAt = LocalToGrid(localPosition);
				drawMode = DrawModes.RectangleTiling;
				lastRect = EditorBase.GetDrawnRect(startRectAt, startRectAt);
			}
			else if (EditorBase.Ctrl)
			{
				startRectAt = LocalToGrid(localPosition);
				drawMode = DrawModes.Eyedropper;
				lastRect = EditorBase.GetDrawnRect(startRectAt, startRectAt);
			}
			else if (Editor.TilesBrush.HasTiles)
				StartClick(localPosition, true);
		}

		public override void OnMouseRightClick(Vector2 localPosition)
		{
			if (EditorBase.Shift)
			{
				startRectAt = LocalToGrid(localPosition);
				drawMode = DrawModes.RectangleDeleting;
				lastRect = EditorBase.GetDrawnRect(startRectAt, startRectAt);
			}
			else
				StartClick(localPosition, false);
		}

		private void StartClick(Vector2 localPosition, bool placing)
		{
			// OnMouseOver reads this mode back, mapping Deleting to placing = true, so a drag
			// keeps doing what the press did.
			if (placing)
				drawMode = DrawModes.Deleting;
			else
				drawMode = DrawModes.Tiling;

			Point at = LocalToGrid(localPosition);

            drawAgent = new TilesDrawAgent();
            DoDraw(at, placing);
		}

		public override void Update()
		{
			base.Update();
			var mousePos = MouseOnGrid;
			if (drawMode == DrawModes.RectangleTiling || drawMode == DrawModes.RectangleDeleting || drawMode == DrawModes.Eyedropper)
			{
				var rect = EditorBase.GetDrawnRect(startRectAt, mousePos);
				if (rect != lastRect)
				{
					EditorBase.SFXTick();
					lastRect = rect;
				}
			}
		}

		public override void OnMouseOver(Vector2 localPosition)
		{
			base.OnMouseOver(localPosition);
			var at = MouseOnGrid;
			lastMouseAt = at;
			if (drawMode == DrawModes.Tiling || drawMode == DrawModes.Deleting)
				DoDraw(at, drawMode == DrawModes.Deleting);
		}

		public override void OnMouseLeave()
		{
			lastMouseAt = null;
		}

		public override void OnUnClick()
		{
			if (drawMode == DrawModes.RectangleTiling)
			{
				TilesDrawAgent agent = new TilesDrawAgent();
				// The brush supplies every tile change over the rectangle. If it yields none,
				// nothing is pushed and no sound plays.
				foreach (var tileChange in Editor.TilesBrush.GetTileChanges(layer, lastRect))
					agent.AddChange(tileChange);

				if (agent.Changes.Count > 0)
				{
					Level.AgentStack.Do(agent);
					Sounds.ed_blockPlace.Play();
				}
			}
			else if (drawMode == DrawModes.Eyedropper)
			{
				// Copies the selected cells, with empty ones as -1, into a brush of the same size.
				// A 2×1 rectangle at (4,3) gives data[0,0] = cell (4,3) and data[1,0] = cell
				// (5,3).
				int[,] data = new int[lastRect.Width, lastRect.Height];
				for (int x = 0; x < lastRect.Width; x++)
				{
					for (int y = 0; y < lastRect.Height; y++)
						data[x, y] = Level.TilesLayer.TileData[lastRect.X + x, lastRect.Y + y];
				}
				Editor.TilesBrush = new TilesBrush(data);
				Sounds.ed_buttonClick.Play();
			}

			// Any release ends the current mode, even one started by the other button.
			drawAgent = null;
			drawMode = DrawModes.None;
		}

		public override void OnUnRightClick()
		{
			if (drawMode == DrawModes.RectangleDeleting)
			{
				var agent = new TilesDeleteRectAgent(lastRect);
				if (agent.AnyChanges)
				{
					Level.AgentStack.Do(agent);
					Sounds.ed_blockErase.Play();
				}
			}

			drawAgent = null;
			drawMode = DrawModes.None;
		}

		private void DoDraw(Point at, bool placing)
		{
			if (drawAgent != null && CanDrawAt(at, placing))
			{
				// drawAgent joins the undo stack on its first change, so a stroke that changes
				// nothing leaves no entry.
				if (drawAgent.Changes.Count == 0)
					Level.AgentStack.Do(drawAgent);

				if (placing)
				{
					var tileChanges = Editor.TilesBrush.GetTileChanges(at);
					foreach (var tileChange in tileChanges)
						drawAgent.AddChange(tileChange);

					if (tileChanges.Count > 0)
						Sounds.ed_blockPlace.Play();
				}
				else
				{
					drawAgent.AddChange(new Tuple<Point,int>(at, -1));
					Sounds.ed_blockErase.Play();
				}
			}
		}

		private bool CanDrawAt(Point at, bool placing)
		{
			// A cell already changed in this stroke is skipped, so dragging back over it adds no
			// duplicate change or sound.
			if (!drawAgent.ContainsChangeAt(at))
			{
				// Placing asks the brush whether it fits here; erasing only needs the cell to hold
				// a tile (not -1).
				if (placing)
					return Editor.TilesBrush.CanDrawAt(at, Level.TilesLayer);
				else
					return Level.TilesLayer[at] != -1;
			}
			return false;
		}
	}
}
