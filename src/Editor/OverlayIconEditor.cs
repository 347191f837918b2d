/*
 * Edits the tower's 16 by 16 icon bitmap as a grid of 30-pixel cells, with undo and redo. The left
 * button sets cells and the right button clears them. A plain press paints a cell and keeps
 * painting while the mouse drags, Shift starts a rectangle that is filled on release, and Ctrl
 * flood-fills. The brush and rectStart fields carry a stroke from the press through OnMouseOver to
 * the release. Each change first saves a copy of the bitmap to the undo list, which marks the
 * tower dirty and, except during a redo, empties the redo list.
 */
using System.Collections.Generic;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall.Editor
{
    public class OverlayIconEditor : EditorUI
    {
        private const int PIXEL_SIZE = 30;
        private const int UNDO_LIMIT = 50;
        /// <summary>
        /// At 30 pixels per cell the grid is 480 by 480, and the base origin offset centers it on
        /// Position.
        /// </summary>
        private const int WIDTH = PIXEL_SIZE * 16;
        private const int HEIGHT = PIXEL_SIZE * 16;
        /// <summary>
        /// True once the current stroke has saved an undo snapshot, so a drag stores at most one.
        /// </summary>
        private bool madeChanges;
        /// <summary>
        /// Null when no button is held; true while setting cells and false while clearing them.
        /// </summary>
        private bool? brush;
        private Point? rectStart;
        /// <summary>
        /// The cell under the mouse, clamped to 0..15; it is also the rectangle's opposite corner.
        /// </summary>
        private Point lastMouse;
        private List<bool[,]> undo;
        private List<bool[,]> redo;

        public OverlayIconEditor(Vector2 position)
            : base(position, WIDTH, HEIGHT, -WIDTH / 2, -HEIGHT / 2)
        {
            undo = new List<bool[,]>();
            redo = new List<bool[,]>();
        }

        public override void Render()
        {
            base.Render();

            // Render data
            for (int x = 0; x < 16; x++)
            {
                for (int y = 0; y < 16; y++)
                {
                    Color color = Editor.Tower.IconData.Data[x, y] ? Color.Black : Color.White;
                    Draw.Rect(X - WIDTH / 2 + x * PIXEL_SIZE, Y - HEIGHT / 2 + y * PIXEL_SIZE, PIXEL_SIZE, PIXEL_SIZE, color);
                }
            }

            // Render grid
            for (int i = 0; i <= 16; i++)
            {
                Vector2 from = Position + new Vector2(-WIDTH / 2 + i * PIXEL_SIZE, -HEIGHT / 2);
                Draw.Line(from, from + Vector2.UnitY * HEIGHT, Color.Yellow);
            }

            for (int i = 0; i <= 16; i++)
            {
                Vector2 from = Position + new Vector2(-WIDTH / 2, -HEIGHT / 2 + i * PIXEL_SIZE);
                Draw.Line(from, from + Vector2.UnitX * WIDTH, Color.Yellow);
            }

            // Previews the pending rectangle in lime for a fill or red for an erase, at 60 percent
            // opacity.
            if (rectStart != null && brush != null)
            {
                Rectangle r = EditorBase.GetDrawnRect(rectStart.Value, lastMouse);
                Vector2 ofs = Position + new Vector2(-(WIDTH / 2), -(HEIGHT / 2));
                Color color = brush == true ? Color.Lime : Color.Red;
                Draw.Rect(ofs.X + r.X * PIXEL_SIZE, ofs.Y + r.Y * PIXEL_SIZE, r.Width * PIXEL_SIZE, r.Height * PIXEL_SIZE, color * 0.6f);
            }
        }

        public override void OnMouseClick(Vector2 localPosition)
        {
            base.OnMouseClick(localPosition);
            // Local positions are relative to the center, so adding half the size shifts them to
            // 0..480. For example, local (-165, 10) becomes (75, 250), which is cell (2, 8).
            // Clamping keeps presses on the edge inside the bitmap.
            localPosition += (new Vector2(WIDTH, HEIGHT) / 2);
            int x = (int)MathHelper.Clamp(localPosition.X / PIXEL_SIZE, 0, 15);
            int y = (int)MathHelper.Clamp(localPosition.Y / PIXEL_SIZE, 0, 15);

            if (EditorBase.Ctrl)
            {
                // Brush stays null here, so dragging after a Ctrl-click paints nothing.
                FloodFill(x, y, true);
            }
            else if (EditorBase.Shift)
            {
                brush = true;
                rectStart = new Point(x, y);
            }
            else
            {
                // An undo snapshot is stored only when the pressed cell actually changes;
                // otherwise the drag stores one at its first change.
                madeChanges = !Editor.Tower.IconData.Data[x, y];
                if (madeChanges)
                {
                    Sounds.ed_blockPlaceInitial.Play(160, 1f);
                    StoreUndo();
                }

                Editor.Tower.IconData.Data[x, y] = true;
                brush = true;
            }
        }

        public override void OnMouseRightClick(Vector2 localPosition)
        {
            base.OnMouseRightClick(localPosition);
            localPosition += (new Vector2(WIDTH, HEIGHT) / 2);
            int x = (int)MathHelper.Clamp(localPosition.X / PIXEL_SIZE, 0, 15);
            int y = (int)MathHelper.Clamp(localPosition.Y / PIXEL_SIZE, 0, 15);

            if (EditorBase.Ctrl)
            {
                FloodFill(x, y, false);
            }
            else if (EditorBase.Shift)
            {
                brush = false;
                rectStart = new Point(x, y);
            }
            else
            {
                madeChanges = Editor.Tower.IconData.Data[x, y];
                if (madeChanges)
                {
                    Sounds.ed_blockErase.Play(160, 1f);
                    StoreUndo();
                }

                Editor.Tower.IconData.Data[x, y] = false;
                brush = false;
            }
        }

        public override void OnUnClick()
        {
            base.OnUnClick();

            // A left release fills only a rectangle that was begun with the left button.
            if (rectStart != null && brush != null && brush == true)
            {
                RectFill(EditorBase.GetDrawnRect(rectStart.Value, lastMouse), true);
                rectStart = null;
            }

            // Clearing the brush ends the stroke, which stops painting in OnMouseOver.
            brush = null;
        }

        public override void OnUnRightClick()
        {
            base.OnUnRightClick();

            if (rectStart != null && brush != null && brush == false)
            {
                RectFill(EditorBase.GetDrawnRect(rectStart.Value, lastMouse), false);
                rectStart = null;
            }

            brush = null;
        }

        public override void OnMouseOver(Vector2 localPosition)
        {
            base.OnMouseOver(localPosition);
            localPosition += (new Vector2(WIDTH, HEIGHT) / 2);
            lastMouse.X = (int)MathHelper.Clamp(localPosition.X / PIXEL_SIZE, 0, 15);
            lastMouse.Y = (int)MathHelper.Clamp(localPosition.Y / PIXEL_SIZE, 0, 15);

            // Painting happens only during a plain stroke; during a Shift rectangle, moving the
            // mouse only moves the rectangle's corner.
            if (brush != null && rectStart == null)
            {
                // The first cell the drag changes stores the undo snapshot and plays the initial
                // sound; later changes only play a sound.
                if (!madeChanges && Editor.Tower.IconData.Data[lastMouse.X, lastMouse.Y] != brush)
                {
                    madeChanges = true;
                    StoreUndo();
                    if ((bool)brush)
                        Sounds.ed_blockPlaceInitial.Play(160, 1f);
                    else
                        Sounds.ed_blockErase.Play(160, 1f);
                }
                else if (Editor.Tower.IconData.Data[lastMouse.X, lastMouse.Y] != brush)
                {
                    if ((bool)brush)
                        Sounds.ed_blockPlace.Play(160, 1f);
                    else
                        Sounds.ed_blockErase.Play(160, 1f);
                }

                Editor.Tower.IconData.Data[lastMouse.X, lastMouse.Y] = (bool)brush;
            }
        }

        private void RectFill(Rectangle rect, bool to)
        {
            // A fill takes at most one undo snapshot and plays at most one sound, both before the
            // first cell that differs; a rectangle that already matches stores nothing.
            bool changed = false;
            for (int x = 0; x < rect.Width; x++)
            {
                for (int y = 0; y < rect.Height; y++)
                {
                    if (!changed && Editor.Tower.IconData.Data[rect.X + x, rect.Y + y] != to)
                    {
                        changed = true;
                        StoreUndo();
                        if (to)
                            Sounds.ed_actorPlace.Play(160, 1f);
                        else
                            Sounds.ed_actorErase.Play(160, 1f);
                    }

                    Editor.Tower.IconData.Data[rect.X + x, rect.Y + y] = to;
                }
            }
        }

        private void FloodFill(int x, int y, bool to)
        {
            // If the start cell already holds the target value, the method returns before any undo
            // or sound.
            if (Editor.Tower.IconData.Data[x, y] == to)
                return;

            if (to)
                Sounds.ed_actorPlace.Play(160, 1f);
            else
                Sounds.ed_actorErase.Play(160, 1f);

            // This is an iterative four-neighbor fill using an explicit stack. Cells may be pushed
            // more than once, and the check on pop skips any that are already set.
            Stack<Point> stack = new Stack<Point>();
            stack.Push(new Point(x, y));

            StoreUndo();

            while (stack.Count > 0)
            {
                Point point = stack.Pop();
                if (Editor.Tower.IconData.Data[point.X, point.Y] == to)
                    continue;

                Editor.Tower.IconData.Data[point.X, point.Y] = to;

                if (point.X > 0)
                    stack.Push(new Point(point.X - 1, point.Y));

                if (point.X < 15)
                    stack.Push(new Point(point.X + 1, point.Y));

                if (point.Y > 0)
                    stack.Push(new Point(point.X, point.Y - 1));

                if (point.Y < 15)
                    stack.Push(new Point(point.X, point.Y + 1));
            }
        }

        public bool CanClear
        {
            get
            {
                // True when at least one cell is set; the scan stops at the first one.
                bool[,] grid = Editor.Tower.IconData.Data;

                int i;
                int j;
                int ubound1 = grid.GetUpperBound(0);
                int ubound2 = grid.GetUpperBound(1);
                for (i = grid.GetLowerBound(0); i <= ubound1; i++)
                {
                    for (j = grid.GetLowerBound(1); j <= ubound2; j++)
                    {
                        bool val = grid[i, j];
                        if (val)
                            return true;
                    }
                }

                return false;
            }
        }

        public void Clear()
        {
            // The snapshot is taken first so the clear can be undone.
            StoreUndo();
            for (int x = 0; x < 16; x++)
            {
                for (int y = 0; y < 16; y++)
                    Editor.Tower.IconData.Data[x, y] = false;
            }
        }

        public void StoreUndo(bool clearRedo = true)
        {
            // Clone copies the bool grid, so later edits don't change the snapshot. Once there are
            // more than 50 snapshots, the oldest are dropped.
            undo.Add((bool[,])Editor.Tower.IconData.Data.Clone());
            while (undo.Count > UNDO_LIMIT)
                undo.RemoveAt(0);

            if (clearRedo)
                redo.Clear();

            Editor.Tower.SetDirty();
        }

        private void StoreRedo()
        {
            redo.Add((bool[,])Editor.Tower.IconData.Data.Clone());
        }

        public void Undo()
        {
            // Saves the current bitmap for redo, then restores the newest snapshot. Callers must
            // check CanUndo first, because on an empty list the index is -1 and the call throws.
            StoreRedo();
            Editor.Tower.IconData.Data = undo[undo.Count - 1];
            undo.RemoveAt(undo.Count - 1);
        }

        public void Redo()
        {
            // Saves the current bitmap for undo without emptying the redo list, so several redos
            // can follow in a row.
            StoreUndo(false);
            Editor.Tower.IconData.Data = redo[redo.Count - 1];
            redo.RemoveAt(redo.Count - 1);
        }

        public bool CanUndo
        {
            get
            {
                return undo.Count > 0;
            }
        }

        public bool CanRedo
        {
            get
            {
                return redo.Count > 0;
            }
        }
    }
}
