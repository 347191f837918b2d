/*
 * Draws the scrolling menu backdrop: a star sky, a tiled tower column and two wavy side overlays,
 * each tiled down the 240-pixel-high view and scrolled at a different rate against the camera. The
 * sky sprite is never added as a component, so Update advances it and Render draws it by hand, and
 * the two transition methods slide it sideways.
 */
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
	public class MenuBackground : Entity
	{
		private Sprite<int> sky;
		private Subtexture top;
		private Subtexture bg;
		private Subtexture overlayLeft;
		private Subtexture overlayRight;

		public MenuBackground()
			: base(-3)
		{
			// Depth is set to 100000 after the base constructor.
			Depth = 100000;

			this.top = TFGame.MenuAtlas["towerTop"];
			this.bg = TFGame.MenuAtlas["towerTile"];
			this.overlayLeft = TFGame.MenuAtlas["overlayLeft"];
			this.overlayRight = TFGame.MenuAtlas["overlayRight"];
		
			this.sky = TFGame.MenuSpriteData.GetSpriteInt("BGStars");
			this.sky.Play(0, false);

			if (SaveData.Instance != null && SaveData.Instance.Unlocks != null && SaveData.Instance.Unlocks.Ascension)
				this.sky.X = -(this.sky.Width - 320);
		}

		public void AscensionTransition()
		{
			// Tweens from wherever the sky is now, so calling this during the reverse transition
			// carries on smoothly instead of jumping.
			float start = this.sky.X;
			Tween t = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeInOut, 20, true);
			t.OnUpdate = delegate (Tween tw)
			{
				this.sky.X = MathHelper.Lerp(start, -(this.sky.Width - 320), tw.Eased);
			};
			this.Add(t);
		}

		public void UndoAscensionTransition()
		{
			float start = this.sky.X;
			Tween t = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeInOut, 20, true);
			t.OnUpdate = delegate (Tween tw)
			{
				this.sky.X = MathHelper.Lerp(start, 0, tw.Eased);
			};
			this.Add(t);
		}

		public override void Update()
		{
			base.Update();
			// Needed because the sky is not an added component, so base.Update does not advance
			// its animation.
			this.sky.Update();
		}

		public override void Render()
		{
			// The sky moves at 0.7 of the camera speed for parallax; the first loop skips whole
			// tiles above the view, and the second draws tiles until past the bottom, for example
			// camera Y 100 and tile height 180 give starts 70 and 250.
			int start = (int)(Scene.Camera.Y * 0.7f);
			while (start < Scene.Camera.Y - this.sky.Height)
				start += (int)this.sky.Height;
			while (start < Scene.Camera.Y + 240)
			{
				this.sky.Position = new Vector2(this.sky.X, start);
				this.sky.Render();
				start += (int)this.sky.Height;
			}

			Draw.Texture(this.top, new Vector2(160 - (this.top.Width / 2), 0), Color.White);

			// Tower tiles start under the top piece and do not parallax, and both are centered on
			// x 160.
			start = this.top.Height;
			while (start < Scene.Camera.Y - this.bg.Height)
				start += this.bg.Height;
			while (start < Scene.Camera.Y + 240)
			{
				Draw.Texture(this.bg, new Vector2(160 - (this.bg.Width / 2), start), Color.White);
				start += this.bg.Height;
			}

			// The overlays scroll at -1.2 times the camera, the opposite way to the sky, and both
			// sides share one row start so they stay level.
			start = (int)(Scene.Camera.Y * -1.2f);
			while (start < Scene.Camera.Y - this.overlayLeft.Height)
				start += this.overlayLeft.Height;
			while (start < Scene.Camera.Y + 240)
			{
				// The wave phase comes from the scene frame counter, so the overlays keep rippling
				// even while the camera is still.
				Draw.SineTextureV(
					this.overlayLeft,
					new Vector2(-1, start),
					Vector2.Zero,
					Vector2.One,
					0, 
					Color.White,
					SpriteEffects.None,
					this.Scene.FrameCounter * 0.05f,
					1,
					5,
					0.2617994f
				);
				Draw.SineTextureV(
					this.overlayRight,
					new Vector2(320 - this.overlayRight.Width + 1, start),
					Vector2.Zero,
					Vector2.One,
					0,
					Color.White,
					SpriteEffects.None,
					this.Scene.FrameCounter * 0.05f,
					1,
					5,
					0.2617994f
				);
				start += this.overlayLeft.Height;
			}
		}
	}
}
