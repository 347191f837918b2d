/*
 * A 2D view: the world point Position is shown at the screen point Origin, scaled by Zoom around
 * it. Matrix turns world coordinates into screen coordinates for a sprite batch.
 */
using Microsoft.Xna.Framework;

namespace Monocle
{
	public class Camera
	{
		public Vector2 Position;
		public Vector2 Origin;
		public float Zoom = 1f;

		public float X
		{
			get { return Position.X; }
			set { Position.X = value; }
		}

		public float Y
		{
			get { return Position.Y; }
			set { Position.Y = value; }
		}

		/// <summary>
		/// Puts Origin at the middle of the game screen, so Position becomes the view's centre.
		/// </summary>
		public void CenterOrigin()
		{
			Origin = new Vector2(Engine.Instance.Screen.Width / 2f, Engine.Instance.Screen.Height / 2f);
		}

		public Matrix Matrix
		{
			get
			{
				return Matrix.CreateTranslation(-Position.X, -Position.Y, 0f)
					* Matrix.CreateScale(Zoom, Zoom, 1f)
					* Matrix.CreateTranslation(Origin.X, Origin.Y, 0f);
			}
		}
	}
}
