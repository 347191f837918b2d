/*
 * Draws the menu backdrop: a starry sky sprite, a tower top with repeating tower tiles centred in
 * a 320-pixel-wide view, and wavy side overlays. Each layer starts from its own multiple of the
 * camera's Y (0.7, the tower top's height, -1.2), skips whole tiles above the camera and repeats
 * until it passes 240 pixels below the camera's top. The sky's X offset shows the ascension state:
 * with the unlock saved it starts shifted so its right edge meets the view's right edge, and the
 * two transition methods tween X to that point or back to 0.
 */
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace TowerFall
{
	public class MenuBackground : Entity
	{
		Sprite<int> sky;
		Subtexture top;
		Subtexture bg;

		Subtexture overlayLeft;
		Subtexture overlayRight;

		public MenuBackground () : base(-3)
		{
			Depth = 100000;
			top = TFGame.MenuAtlas["towerTop"];
			bg = TFGame.MenuAtlas["towerTile"];
			overlayLeft = TFGame.MenuAtlas["overlayLeft"];
			overlayRight = TFGame.MenuAtlas["overlayRight"];

			sky = TFGame.MenuSpriteData.GetSpriteInt("BGStars");
			sky.Play(0, false);

			// ascension handling
			if (SaveData.Instance != null
				&& SaveData.Instance.Unlocks != null
				&& SaveData.Instance.Unlocks.Ascension)
			{
				// Puts the sky's right edge at x = 320; a 640-wide sky gives X = -320.
				sky.X = -(sky.Width - 320);
			}
		}

		public void AscensionTransition()
		{
			// Starting from the current X lets a transition begin cleanly even while the other one
			// is still running.
			float start = sky.X;
			Tween ascension = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeInOut, 20, true);
			ascension.OnUpdate = t => {
				sky.X = MathHelper.Lerp(start, -(sky.Width - 320), t.Eased);
			};
			Add(ascension);
		}

		public void UndoAscensionTransition()
		{
			float start = sky.X;
			Tween ascension = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeInOut, 20, true);
			ascension.OnUpdate = t => {
				sky.X = MathHelper.Lerp(start, 0, t.Eased);
			};
			Add(ascension);
		}

		public override void Update()
		{
			base.Update();
			// The sky is never added as a component, so its animation advances only here and it is
			// drawn only by Render.
			sky.Update();
		}

		public override void Render () {
			int skyY = (int)(Scene.Camera.Y * 0.7f);
			// skip tiles above the camera
			while (skyY < Scene.Camera.Y - sky.Height)
				skyY += (int)sky.Height;

			while (skyY < Scene.Camera.Y + 240)
			{
				sky.Position = new Vector2(sky.X, skyY);
				sky.Render();
				skyY += (int)sky.Height;
			}


			Draw.Texture(top, new Vector2(320/2-top.Width/2, 0), Color.White);

			int bgY = top.Height;
			while (bgY < Scene.Camera.Y - bg.Height)
				bgY += bg.Height;

			while (bgY < Scene.Camera.Y + 240)
			{
				Draw.Texture(bg, new Vector2(320/2-bg.Width/2, bgY), Color.White);
				bgY += bg.Height;
			}


			// The negative factor makes the overlays start from the opposite side of the camera's
			// scroll from the sky.
			int ovY = (int)(Scene.Camera.Y * -1.2f);
			while (ovY < Scene.Camera.Y - overlayLeft.Height)
				ovY += overlayLeft.Height;

			while (ovY < Scene.Camera.Y + 240)
			{
				Draw.SineTextureV(overlayLeft, new Vector2(-1, ovY), Vector2.Zero, Vector2.One, 0, Color.White, SpriteEffects.None, Scene.FrameCounter * 0.05f, 1, 5, (float)Calc.DegToRad*15);
				Draw.SineTextureV(overlayRight, new Vector2(320-overlayRight.Width+1, ovY), Vector2.Zero, Vector2.One, 0, Color.White, SpriteEffects.None, Scene.FrameCounter * 0.05f, 1, 5, (float)Calc.DegToRad*15);
				ovY += overlayLeft.Height;
			}
		}
	}
}
