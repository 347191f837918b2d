/*
 * The Darkfang's eye left floating on its own while the boss's head rises out of view. It bobs
 * gently with its eye open. With SnapToScreen it keeps its place on the screen as the camera
 * moves; with DestroyOnExitCamera it removes itself once it is out of the camera's view.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class Eye : LevelEntity
	{
		public bool SnapToScreen = true;
		public bool DestroyOnExitCamera = true;

		private Sprite<string> sprite;
		private SineWave sine;
		private Vector2 screenPosition;

		public Eye(Vector2 position)
			: base(position)
		{
			Depth = -50;
			sprite = TFGame.BossSpriteData.GetSpriteString("DarkfangEye");
			sprite.Play("open");
			Add(sprite);
			Add(sine = new SineWave(90));
		}

		public override void Added()
		{
			base.Added();
			screenPosition = Position - Level.Camera.Position;
		}

		public override void Update()
		{
			base.Update();
			if (SnapToScreen)
				Position = Level.Camera.Position + screenPosition;
			sprite.Y = sine.Value * 2f;

			if (DestroyOnExitCamera)
			{
				Vector2 onScreen = Position - Level.Camera.Position;
				if (onScreen.Y < -sprite.Height || onScreen.Y > Level.HEIGHT + sprite.Height || onScreen.X < -sprite.Width || onScreen.X > Level.WIDTH + sprite.Width)
					RemoveSelf();
			}
		}
	}
}
