/*
 * Draws the layer's visible entities into a 320x240 canvas cleared to white on each Update, then
 * in Render draws that canvas at the level UI position at twice its size, so level content fills
 * 640x480. Point sampling keeps the pixels sharp when scaled, and Render shows whatever the last
 * Update drew.
 */
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall.Editor
{
	public class EditorLevelLayer : Monocle.Layer
	{
		private Canvas canvas;

		public EditorLevelLayer()
		{
			canvas = new Canvas(320, 240);
		}

		public override void Update()
		{
			base.Update();

			// Render all entities to the Canvas
			Draw.SetTarget(canvas);
			Draw.Clear(Color.White);
			Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
			foreach (Entity e in this.Entities)
				if (e.Visible)
					e.Render();
			Draw.SpriteBatch.End();
		}

		public override void Render()
		{
			Draw.SpriteBatch.Begin(SpriteSortMode.Texture, BlendState.Opaque, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
			Draw.Texture((Monocle.Texture)canvas, EditorScene.LevelUIPosition, Color.White, 2f);
			Draw.SpriteBatch.End();
		}
	}
}
