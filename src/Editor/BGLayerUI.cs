/*
 * Shows and edits the background block layer. A 320×240 tilemap is rebuilt from the background
 * bits, the solids bits and the decorative tile grid. A left press places and a right press
 * erases; Shift starts a rectangle, Ctrl a flood fill, and otherwise a freehand stroke that
 * OnMouseOver extends. Edits go onto Level.AgentStack as undoable agents, and drawMode, agent and
 * rectStart carry the press state until the matching release.
 */
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall.Editor
{
	public class BGLayerUI : LayerUI
	{
		private Tilemap tilemap;
		private bool drawMode;
		private BGDrawAgent agent;
		private Point? rectStart;
		private Rectangle lastRect;
		private TilesetData tileset;

		public BGLayerUI()
		{
			// Depth 400 draws this layer between LevelBackground (1000) and the tiles layer (300).
			// The grid is 32×24 cells of 10 pixels.
			Depth = 400;
			tilemap = new Tilemap(320, 240);
		}

		public override void Added()
		{
			base.Added();

			RefreshTileset();
		}

		public void RefreshTileset()
		{
			tileset = Editor.GetEditingBGTileset();
			HandleGraphicsReset();
		}

		public override void HandleGraphicsReset()
		{
			// Seeding from LoadSeed makes any random tile variants come out the same on every
			// rebuild of a level.
			Calc.PushRandom(Level.LoadSeed);

			// Tile background
			tilemap.SetTileset(tileset.Texture, 10, 10);
			tilemap.BeginTiling();
			var bgTiled = Tiler.Tile(Level.BGLayer.BitData, Level.SolidsLayer.BitData, tileset.AutotileData, tilemap, wrap: Tiler.EdgeBehavior.Wrap);

			// Add Tiles
			for (int x = 0; x < 32; x++)
			{
				for (int y = 0; y < 24; y++)
				{
					// Cells holding a decorative tile (not -1) are drawn over the autotiled
					// background at x*10, y*10, so cell (3,2) lands at pixel (30,20).
					if (Level.TilesLayer.TileData[x, y] != -1)
					{
						bgTiled[x, y] = Level.TilesLayer.TileData[x, y];
						tilemap.DrawTile(Level.TilesLayer.TileData[x, y], x * 10, y * 10);
					}
				}
			}
			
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
			// tileset is only loaded in Added, so before the entity joins a scene there is nothing
			// to rebuild with.
			if (Scene != null && tileset != null)
				HandleGraphicsReset();
		}

		public override void Update()
		{
			base.Update();
			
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
				// A flood fill only starts on a cell that differs from the wanted state and is not
				// solid.
				if (Level.BGLayer[at] != drawMode && !Level.SolidsLayer[at])
				{
					Level.AgentStack.Do(new BGFloodAgent(at, drawMode));
					if (drawMode) Sounds.ed_blockPlaceInitial.Play();
					else Sounds.ed_blockErase.Play();
				}
			}
			else
			{
				agent = new BGDrawAgent();
				// If the pressed cell already has the wanted state, nothing is pushed yet;
				// OnMouseOver pushes the agent on its first real change.
				if (Level.BGLayer[at] != drawMode)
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
			if (agent != null && Level.BGLayer[at] != drawMode)
			{
				// The agent goes on the stack once, before its first change, so a whole stroke is
				// a single entry.
				if (agent.ChangeCount == 0)
					Level.AgentStack.Do(agent);

				agent.AddChange(at);
				if (drawMode) Sounds.ed_blockPlace.Play();
				else Sounds.ed_blockErase.Play();
			}
		}

		public override void OnUnClick()
		{
			// Only releasing the button that started the action ends it; releasing the other
			// button does nothing.
			if (drawMode)
			{
				agent = null;

				if (rectStart != null)
				{
					var rectAgent = new BGRectAgent(lastRect, drawMode);
					if (rectAgent.AnyChanges)
						Level.AgentStack.Do(rectAgent);
					rectStart = null;
					Sounds.ed_blockPlace.Play();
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
					var rectAgent = new BGRectAgent(lastRect, drawMode);
					if (rectAgent.AnyChanges)
						Level.AgentStack.Do(rectAgent);
					rectStart = null;
					Sounds.ed_blockErase.Play();
				}
			}
		}

		public override void Render()
		{
			tilemap.Render();

			// The tile highlight and the rectangle preview are drawn only while this layer is
			// Collidable.
			if (Collidable)
			{
				for (int x = 0; x < 32; x++)
				{
					for (int y = 0; y < 24; y++)
					{
						if (Level.TilesLayer.TileData[x, y] != -1)
							Draw.Rect(x * 10, y * 10, 10, 10, Color.White * 0.2f);
					}
				}

				if (rectStart != null)
					Draw.Rect(lastRect.X * 10, lastRect.Y * 10, lastRect.Width * 10, lastRect.Height * 10, (drawMode ? Color.Yellow : EditorScene.DeleteColor) * 0.2f);
			}
		}
	}
}
