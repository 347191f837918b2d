/*
 * Editor layer for painting the background grid, keeping an autotiled preview redrawn from the
 * level's background and solid bits. A left or right press picks paint or erase and chooses a mode
 * from the modifier keys: Shift for a rectangle, Ctrl for flood fill, otherwise freehand. Freehand
 * edits go through a BGDrawAgent on the level's agent stack, pushed only once a cell actually
 * changes. Rectangles are tracked in Update and committed on release of the same button.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace TowerFall.Editor
{
    public class BGLayerUI : LayerUI
    {
        Tilemap tilemap;
        /// <summary>
        /// Background bits combined with solid bits; the tiler reads this copy, so the level data
        /// stays untouched.
        /// </summary>
        bool[,] bitCache;
        /// <summary>
        /// True for left-button painting, false for right-button erasing; releases of the other
        /// button are ignored.
        /// </summary>
        bool drawMode;
        BGDrawAgent agent;
        Point? rectStart;
        /// <summary>
        /// Grid rectangle shown while Shift-dragging, in 10-pixel cells, as Render's scaling shows.
        /// </summary>
        Rectangle lastRect;

        public BGLayerUI()
        {
            Depth = 400;
            tilemap = new Tilemap(320, 240);
        }

        public override void HandleGraphicsReset()
        {
            // Build the BG Cache
            bitCache = (bool[,])Level.BGLayer.BitData.Clone();
            // The solid bits are combined in so background tiles autotile under solids too.
            Calc.AddBitData(bitCache, Level.SolidsLayer.BitData);

            TowerTheme theme = EditorScene.Tower.Theme;
            // Seeds randomness from the level so random tile choices come out the same on every
            // rebuild; the pop restores the previous generator state.
            Calc.PushRandom(Level.LoadSeed);

            tilemap.SetTileset(EditorScene.Tower.Theme.BGTileset, 10, 10);
            tilemap.BeginTiling(BlendState.Opaque);
            Tiler.Tile(bitCache, theme.BGAutotileData, tilemap);
            tilemap.EndTiling();

            Calc.PopRandom();
        }
        
        public override void SetLevel(Level level)
        {
            // Handle GraphicsReset
            base.SetLevel(level);
            // The preview is rebuilt whenever a new level is set.
            HandleGraphicsReset();
        }

        public override void Update()
        {
            base.Update();

            // Handle Rect Drawing
            if (rectStart != null)
            {
                Rectangle drawn = EditorScene.GetDrawnRect(rectStart.Value, MouseOnGrid);
                if (drawn != lastRect)
                    lastRect = drawn;
            }
        }

        public override void OnMouseClick(Vector2 localPosition)
        {
            StartClick(localPosition, true);
        }

        public override void OnMouseRightClick(Vector2 localPosition)
        {
            StartClick(localPosition, false);
        }

        private void StartClick(Vector2 localPosition, bool drawMode)
        {
            Point point = LocalToGrid(localPosition);
            this.drawMode = drawMode;

            if (EditorScene.Shift) // Start rectangle mode
                rectStart = point;

            else if (EditorScene.Ctrl) // Flood Fill
            {
                // Fill is skipped if the cell already has the wanted value or holds a solid.
                if (Level.BGLayer[point] != drawMode && !Level.SolidsLayer[point])
                    Level.AgentStack.Do(new BGFloodAgent(point, drawMode));
            }

            else
            { // Normal Draw
                // A fresh agent is kept for the drag even if the first cell needs no change;
                // OnMouseOver pushes it on its first change.
                agent = new BGDrawAgent();
                if (Level.BGLayer[point] != drawMode)
                {
                    Level.AgentStack.Do(agent);
                    agent.AddChange(point);
                }
            }
        }

        public override void OnMouseOver(Vector2 localPosition)
        {
            Point point = LocalToGrid(localPosition);
            if (agent != null && Level.BGLayer[point] != drawMode)
            {
                // The push happens only on the first real change, so untouched drags add nothing
                // to the stack.
                if (agent.ChangeCount == 0)
                    Level.AgentStack.Do(agent);
                agent.AddChange(point);
            }
        }

        public override void OnUnClick()
        {
            // Only a left release ends a left-started action; the rectangle is committed only if
            // it changes something.
            if (drawMode)
            {
                agent = null;
                if (rectStart != null)
                {
                    BGRectAgent rectAgent = new BGRectAgent(lastRect, drawMode);
                    if (rectAgent.AnyChanges)
                        Level.AgentStack.Do(rectAgent);
                    rectStart = null;
                }
            }
        }

        public override void OnUnRightClick()
        {
            if (!drawMode)
            {
                agent = null;
                if (rectStart != null)
                {
                    // Same as OnUnClick but for right-started erasing.
                    BGRectAgent rectAgent = new BGRectAgent(lastRect, drawMode);
                    if (rectAgent.AnyChanges)
                        Level.AgentStack.Do(rectAgent);
                    rectStart = null;
                }
            }
        }

        public override void Render()
        {
            tilemap.Render();
            if (rectStart != null)
            {
                // Grid rectangle drawn in pixels, yellow for paint and red for erase at 20% alpha.
                Draw.Rect(lastRect.X * 10, lastRect.Y * 10,
                    lastRect.Width * 10, lastRect.Height * 10,
                    (drawMode ? Color.Yellow : Color.Red) * 0.2f);
            }
        }
    }
}
