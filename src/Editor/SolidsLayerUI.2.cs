/*
 * Editor layer for painting the solid grid, with an autotiled preview of the level's solid bits.
 * Left and right presses paint or erase; Shift drags a rectangle, Ctrl flood fills, and otherwise
 * a SolidDrawAgent records freehand cells. Agents go on the level's agent stack only once they
 * change something, and rectangles are committed when the button that started them is released.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace TowerFall.Editor
{
    public class SolidsLayerUI : LayerUI
    {
        Tilemap tilemap;
        bool[,] bitCache;
        bool drawMode;
        SolidDrawAgent agent;
        Point? rectStart;
        Rectangle lastRect;

        public SolidsLayerUI()
        {
            // Drawn above the background layer (400) and the tiles layer (300).
            Depth = 200;
            tilemap = new Tilemap(320, 240);
        }

        public override void HandleGraphicsReset()
        {
            // Only the solid bits are tiled here.
            bitCache = (bool[,])Level.SolidsLayer.BitData.Clone();

            TowerTheme theme = EditorScene.Tower.Theme;
            // Uses the level seed so the random tile choices match across rebuilds, then restores
            // the previous generator.
            Calc.PushRandom(Level.LoadSeed);

            tilemap.SetTileset(EditorScene.Tower.Theme.Tileset, 10, 10);
            tilemap.BeginTiling(BlendState.Opaque);
            Tiler.Tile(bitCache, theme.AutotileData, tilemap);
            tilemap.EndTiling();

            Calc.PopRandom();
        }

        public override void SetLevel(Level level)
        {
            // Handle GraphicsReset
            base.SetLevel(level);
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
                // Unlike the background fill, there is no other layer to check; the fill only
                // needs the cell to differ.
                if (Level.SolidsLayer[point] != drawMode)
                    Level.AgentStack.Do(new SolidFloodAgent(point, drawMode));
            }

            else
            { // Normal Draw
                agent = new SolidDrawAgent();
                // A fresh agent is kept for the drag; it reaches the stack only once a cell
                // changes, here or in OnMouseOver.
                if (Level.SolidsLayer[point] != drawMode)
                {
                    Level.AgentStack.Do(agent);
                    agent.AddChange(point);
                }
            }
        }

        public override void OnMouseOver(Vector2 localPosition)
        {
            Point point = LocalToGrid(localPosition);
            if (agent != null && Level.SolidsLayer[point] != drawMode)
            {
                if (agent.ChangeCount == 0)
                    Level.AgentStack.Do(agent);
                agent.AddChange(point);
            }
        }

        public override void OnUnClick()
        {
            // A left release commits only a left-started rectangle.
            if (drawMode)
            {
                agent = null;
                if (rectStart != null)
                {
                    SolidRectAgent rectAgent = new SolidRectAgent(lastRect, drawMode);
                    if (rectAgent.AnyChanges)
                        Level.AgentStack.Do(rectAgent);
                    rectStart = null;
                }
            }
        }

        public override void OnUnRightClick()
        {
            // A right release commits only a right-started erase rectangle.
            if (!drawMode)
            {
                agent = null;
                if (rectStart != null)
                {
                    SolidRectAgent rectAgent = new SolidRectAgent(lastRect, drawMode);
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
                // Cells are 10 pixels; yellow previews painting and red previews erasing.
                Draw.Rect(lastRect.X * 10, lastRect.Y * 10,
                    lastRect.Width * 10, lastRect.Height * 10,
                    (drawMode ? Color.Yellow : Color.Red) * 0.2f);
            }
        }
    }
}
