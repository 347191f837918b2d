/*
 * Builds a one-pixel outline around every visible entity with the given tag. It draws each entity
 * four more times through the effect, shifted one pixel left, right, up and down. The outline
 * colour goes into the effect's Color parameter once, in the constructor.
 */
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
	public class OutlineLayer : Layer
	{
		private GameTags tag;

		public OutlineLayer(Effect effect, Color color, GameTags tag)
		{
			this.tag = tag;
			Active = false;
			Effect = effect;
			// The effect must expose a parameter named Color.
			Effect.Parameters["Color"].SetValue(color.ToVector4());
		}

		public override void Render()
		{
			Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, Effect, Scene.Camera.Matrix);
			foreach (LevelEntity entity in Scene[tag])
				if (entity.Visible)
				{
					Vector2 position = entity.Position;
					foreach (Vector2 add in adds)
					{
						entity.Position = position + add;
						entity.Render();
					}
					// Restoring the saved position keeps the entity's real position unchanged
					// after the shifted draws.
					entity.Position = position;
				}
			Draw.SpriteBatch.End();
		}

		private static readonly Vector2[] adds =
		{
			new Vector2(-1f,0f),
			new Vector2(1f,0f),
			new Vector2(0f,-1f),
			new Vector2(0f,1f),
		};
	}
}
