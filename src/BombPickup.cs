/*
 * The bomb a trapped chest throws out. Once it has landed its fuse burns with a looping hiss
 * while it blinks red, ever faster; then it explodes, the kill going to the player who opened the
 * chest (or to nobody, -1).
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class BombPickup : Pickup
	{
		private const int FUSE_TIME = 90;

		private int playerIndex;
		private Image image;
		private float fuse;
		private bool lit;

		public BombPickup(Vector2 position, Vector2 targetPosition, int playerIndex)
			: base(position, targetPosition)
		{
			this.playerIndex = playerIndex;
			LightColor = Calc.Invert(Color.Red);
			image = new Image(TFGame.Atlas["pickups/orbBorder"]);
			image.CenterOrigin();
			image.Color = Color.Red;
			Add(image);
		}

		public override void FinishUnpack(Tween t)
		{
			lit = true;
			fuse = FUSE_TIME;
			Sounds.sfx_bombChestLoop.Play(X);
		}

		public override void Update()
		{
			base.Update();
			image.Position = DrawOffset;
			if (!lit)
				return;

			fuse -= Engine.TimeMult;
			// Blinks every 8 frames at first and every 2 near the end.
			int interval = 2 + (int)(6 * fuse / FUSE_TIME);
			image.Color = (int)(fuse / interval) % 2 == 0 ? Color.Red : Color.White;
			if (fuse <= 0)
			{
				Explosion.Spawn(Level, Position, playerIndex);
				RemoveSelf();
			}
		}

		public override void Removed()
		{
			Sounds.sfx_bombChestLoop.Stop();
			base.Removed();
		}

		public override void Render()
		{
			DrawGlowRed();
			image.DrawOutline();
			base.Render();
		}

		public override void TweenUpdate(float t)
		{
			base.TweenUpdate(t);
			image.Scale = Vector2.One * t;
		}
	}
}
