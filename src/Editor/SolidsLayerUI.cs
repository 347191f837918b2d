/*
 * Shows and edits the solid block layer. HandleGraphicsReset snapshots the solids bits into
 * bitCache and autotiles them into a 320×240 tilemap. Render draws that tilemap, flashing marks
 * where the edges don't wrap, and the rectangle preview. Input works as in the background layer: a
 * press picks place or erase and starts a rectangle (Shift), a flood fill (Ctrl) or a stroke, and
 * the matching release commits a rectangle to Level.AgentStack.
 */
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall.Editor
{
	public class SolidsLayerUI : LayerUI
	{
		private Tilemap tilemap;
		/// <summary>
		/// Copy of the solids bits from the last rebuild. The edge warnings read this copy, not the
		/// live layer.
		/// </summary>
		private bool[,] bitCache;
		private bool drawMode;
		private SolidDrawAgent agent;
		private Point? rectStart;
		private Rectangle lastRect;
		/// <summary>
		/// Swaps the warning colour between yellow and red each time Scene.OnInterval(6) fires.
		/// </summary>
		private bool warningFlash;
		private TilesetData tileset;

		public SolidsLayerUI()
		{
			Depth = 200;
			tilemap = new Tilemap(320, 240);
		}

		public override void Added()
		{
			base.Added();

			RefreshTileset();
		}

		public void RefreshTileset()
		{
			tileset = Editor.GetEditingTileset();
			HandleGraphicsReset();
		}

		public override void HandleGraphicsReset()
		{
			bitCache = (bool[,])Level.SolidsLayer.BitData.Clone();

			// Seeding from LoadSeed keeps random tile variants the same on every rebuild of a
			// level.
			Calc.PushRandom(Level.LoadSeed);
			tilemap.SetTileset(tileset.Texture, 10, 10);
			tilemap.BeginTiling();
			var tiled = Tiler.Tile(bitCache, tileset.AutotileData, tilemap, wrap: Tiler.EdgeBehavior.Wrap);
			tilemap.EndTiling();
			Calc.PopRandom();
		}

		public override void HandleGraphicsDispose()
		{
			base.HandleGraphicsDispose();

			tilemap.Canvas.Unload();
			tilemap = new Tilemap(320, 240);
			RefreshTileset();
		}

		public override void SetLevel(Level level)
		{
			base.SetLevel(level);
			// tileset is only set in Added, which itself rebuilds, so a level set before that is
			// drawn then.
			if (Scene != null && tileset != null)
				HandleGraphicsReset();
		}

		public override void Update()
		{
			base.Update();

			if (Scene.OnInterval(6))
				warningFlash = !warningFlash;
			
			if (rectStart != null)
			{
				var rect = EditorBase.GetDrawnRect(rectStart.Value, MouseOnGrid);
				if (rect != lastRect)
				{
					EditorBase.SFXTick();
					lastRect = rect;
				}		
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
			var at = LocalToGrid(localPosition);
			this.drawMode = drawMode;

			if (EditorBase.Shift)
			{
				rectStart = at;
			}
			else if (EditorBase.Ctrl)
			{
				if (Level.SolidsLayer[at] != drawMode)
				{
					Level.AgentStack.Do(new SolidFloodAgent(at, drawMode));
					if (drawMode) Sounds.ed_blockPlaceInitial.Play();
					else Sounds.ed_blockErase.Play();
				}
			}
			else
			{
				agent = new SolidDrawAgent();
				if (Level.SolidsLayer[at] != drawMode)
				{
					Level.AgentStack.Do(agent);
					agent.AddChange(at);

					if (drawMode) Sounds.ed_blockPlaceInitial.Play();
					else Sounds.ed_blockErase.Play();
				}
			}
		}

		public override void OnMouseOver(Vector2 localPosition)
		{
			var at = LocalToGrid(localPosition);
			if (agent != null && Level.SolidsLayer[at] != drawMode)
			{
				// Pushing the agent only on its first real change keeps empty strokes off the undo
				// stack and makes a stroke one entry.
				if (agent.ChangeCount == 0)
					Level.AgentStack.Do(agent);

				agent.AddChange(at);
				if (drawMode) Sounds.ed_blockPlace.Play();
				else Sounds.ed_blockErase.Play();
			}
		}

		public override void OnUnClick()
		{
			if (drawMode)
			{
				agent = null;

				if (rectStart != null)
				{
					var rectAgent = new SolidRectAgent(lastRect, drawMode);
					// The release sound plays only when the rectangle changed at least one cell.
					if (rectAgent.AnyChanges)
					{
						Level.AgentStack.Do(rectAgent);
						Sounds.ed_blockPlace.Play();
					}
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
					var rectAgent = new SolidRectAgent(lastRect, drawMode);
					if (rectAgent.AnyChanges)
					{
						Level.AgentStack.Do(rectAgent);
						Sounds.ed_blockErase.Play();
					}
					rectStart = null;
				}
			}
		}

		public override void Render()
		{
			tilemap.Render();

			Color warningColor = warningFlash ? Color.Yellow : Color.Red;

			for (int x = 0; x < 32; x++)
			{
				// A column whose top and bottom cells differ is a wall that does not wrap
				// vertically, so both ends get a 2-pixel strip. For column 5, the strips run from
				// x 50 to 60, at y 0 and y 238.
				if (bitCache[x, 0] != bitCache[x, 23])
				{
					Draw.Rect(x * 10, 0, 10, 2, warningColor);
					Draw.Rect(x * 10, 238, 10, 2, warningColor);
				}

				// Rows only run from 0 to 23, so the same loop compares the left and right edges,
				// marking strips at x 0 and x 318.
				if (x < 24 && bitCache[0, x] != bitCache[31, x])
				{
					Draw.Rect(0, x * 10, 2, 10, warningColor);
					Draw.Rect(318, x * 10, 2, 10, warningColor);
				}
			}

			if (rectStart != null)
				Draw.Rect(lastRect.X * 10, lastRect.Y * 10, lastRect.Width * 10, lastRect.Height * 10, (drawMode ? Color.Yellow : EditorScene.DeleteColor) * 0.2f);
		}
	}
}
