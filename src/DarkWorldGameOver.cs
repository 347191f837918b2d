/*
 * Plays a scripted game-over screen for a dark world run, driven by one coroutine that the
 * constructor starts. The coroutine adds arrow and title images and then steps through timed
 * waits. Each step starts a tween that writes fields such as darkLerp, bannerAlpha and the title's
 * scale, and Render reads those fields every frame. After the arrow splits into two halves, the
 * coroutine adds a Saver, waits for it to finish and opens the game-over pause menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace TowerFall
{
	public class DarkWorldGameOver : Entity
	{
		public DarkWorldGameOver(DarkWorldRoundLogic darkWorld) : base(3)
		{
			base.Depth = -1000;
			Add(new Coroutine(this.Sequence(darkWorld)));
		}

		public override void Render()
		{
			// The overlay is skipped until the first tween raises darkLerp; at darkLerp 1 the
			// screen is covered in black at 0.5 alpha.
			if (darkLerp > 0f)
				Draw.Rect(0f, 0f, 320f, 240f, Color.Black * this.darkLerp * 0.5f);
			Draw.TextureBannerV(TFGame.MenuAtlas["questResults/darkWorldBanner"], new Vector2(160f, 65f), new Vector2(100f, 37f), Vector2.One, 0f, Color.White * this.bannerAlpha, SpriteEffects.None, (float)Scene.FrameCounter * 0.03f, 4f, 5, 0.39269912f);
			base.Render();
			// Once drawOutline is set, the title is drawn a second time with a one-pixel outline,
			// on top of the arrow images that base.Render has just drawn.
			if (title && drawOutline)
			{
				title.DrawOutline(1);
				title.Render();
			}
		}

		private IEnumerator Sequence(DarkWorldRoundLogic darkWorld)
		{
			Image arrow = new Image(TFGame.MenuAtlas["questResults/arrow"], null);
			arrow.CenterOrigin();
			// The arrow starts at x 480, off the right edge of the 320-wide screen, and a later
			// tween slides it to x 160.
			arrow.Position = new Vector2(480f, 40f);
			this.Add(arrow);
			Image arrowA = new Image(TFGame.MenuAtlas["questResults/brokenArrowA"], null);
			arrowA.Origin = arrow.Origin;
			arrowA.Position = arrow.Position;
			arrowA.Visible = false;
			this.Add(arrowA);
			Image arrowB = new Image(TFGame.MenuAtlas["questResults/brokenArrowB"], null);
			// Shifting arrowB's origin by its own width makes it draw to the right of arrowA at
			// the same position, so the two halves line up as one arrow.
			arrowB.Origin = arrow.Origin - new Vector2((float)arrowB.Width, 0f);
			arrowB.Position = arrow.Position;
			arrowB.Visible = false;
			this.Add(arrowB);
			this.title = new Image(TFGame.MenuAtlas["questResults/gameOver"], null);
			this.title.CenterOrigin();
			this.title.Color = Color.Transparent;
			this.title.Position = new Vector2(160f, 40f);
			this.Add(this.title);
			// Yielding an int waits that many frames, so each step below is spaced in frames.
			yield return 60;
			DarkWorldHUD ui = darkWorld.Session.CurrentLevel.Layers[3].GetFirst<DarkWorldHUD>();
			// The HUD may be absent from layer 3, so it is tweened out only when found.
			if (ui != null)
				ui.TweenOut();
			Sounds.sfx_gameOver.Play(160f, 1f);
			Tween tween = Monocle.Tween.Create(Tween.TweenMode.Oneshot, null, 90, true);
			// Over 90 frames the title fades in and the screen darkens together, since both read
			// the same eased value.
			tween.OnUpdate = delegate(Tween t)
			{
				this.title.Color = Color.White * t.Eased;
				this.darkLerp = t.Eased;
			};
			this.Add(tween);
			yield return 60;
			tween = Monocle.Tween.Create(Tween.TweenMode.Oneshot, null, 60, true);
			tween.OnUpdate = delegate(Tween t)
			{
				this.bannerAlpha = t.Eased * 0.5f;
			};
			this.Add(tween);
			// ContinuesRemaining is -1 on Normal, so this music plays only on Hardcore or
			// Legendary once every continue is spent.
			if (darkWorld.Session.DarkWorldState.ContinuesRemaining == 0)
				Music.Play("GameOver");
			yield return 30;
			tween = Monocle.Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 10, true);
			tween.OnUpdate = delegate(Tween t)
			{
				arrow.X = MathHelper.Lerp(480f, 160f, t.Eased);
			};
			this.Add(tween);
			yield return 5;
			// The outline switches on 5 frames into the 10-frame slide.
			this.drawOutline = true;
			tween = Monocle.Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
			tween.OnUpdate = delegate(Tween t)
			{
				// The scale is 1 plus 0.2 times the UpDown-eased value, which gives the title a
				// short pop.
				this.title.Scale = Vector2.One * (1f + 0.2f * Ease.UpDown(t.Eased));
			};
			this.Add(tween);
			yield return 20;
			// Both halves snap to the arrow's final spot before the whole arrow is removed, so the
			// swap happens in a single frame.
			arrowA.Position = (arrowB.Position = arrow.Position);
			arrowA.Visible = (arrowB.Visible = true);
			this.Remove(arrow);
			Vector2 start = arrow.Position;
			Vector2 end = start + new Vector2(0f, 10f);
			tween = Monocle.Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
			tween.OnUpdate = delegate(Tween t)
			{
				// arrowA tilts to 0.157 rad and arrowB tilts the other way to 0.314 rad while
				// dropping 10 pixels, so the halves fall apart.
				arrowA.Rotation = MathHelper.Lerp(0f, 0.15707964f, t.Eased);
				arrowB.Rotation = MathHelper.Lerp(0f, -0.31415927f, t.Eased);
				arrowB.Position = Vector2.Lerp(start, end, t.Eased);
			};
			this.Add(tween);
			yield return 30;
			Saver saver = new Saver(false, null);
			base.Scene.Add(saver);
			yield return 30;
			// The Saver may handle errors only after it has been in the scene for 30 frames.
			saver.CanHandleError = true;
			while (!saver.Finished)
			{
				yield return 0;
			}
			// The pause menu opens only after saving has finished.
			PauseMenu pauseMenu = new PauseMenu(base.Scene as Level, new Vector2(160f, 200f), PauseMenu.MenuType.DarkWorldGameOver, -1);
			base.Scene.Add(pauseMenu);
			yield break;
		}

		private static string GetTimeString(TimeSpan time)
		{
			// For example, 1 h 5 min gives "1 H 5 MIN", 2 h 0 min gives "2 H " and 45 min gives
			// "45 MIN".
			string str = time.Minutes.ToString() + " MIN";
			if (time.TotalHours >= 1.0)
			{
				str = ((time.Minutes == 0) ? ((int)time.TotalHours).ToString() + " H " : ((int)time.TotalHours).ToString() + " H " + str);
			}
			return str;
		}

		private Image title;

		private bool drawOutline;

		private float darkLerp;

		private float bannerAlpha;
	}
}
