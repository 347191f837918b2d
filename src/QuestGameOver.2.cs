/*
 * Plays the quest game-over screen as one timed coroutine. The coroutine builds the arrow, its two
 * broken halves and the title, then adds tweens that fade in a dark overlay, the tip banner and
 * the title, slide the arrow in, pulse the title and split the arrow. Render reads darkLerp,
 * bannerAlpha and drawOutline, and only the coroutine's tweens and steps change them. After the
 * wave or gauntlet text, and a tip outside hardcore mode, the coroutine runs a Saver to completion
 * and only then opens the quest game-over pause menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace TowerFall
{
	public class QuestGameOver : Entity
	{
		private Image title;
		private bool drawOutline;
		private float darkLerp;
		private float bannerAlpha;

		public QuestGameOver(QuestRoundLogic quest)
			: base(3)
		{
			this.Depth = -1000;
			base.Add(new Coroutine(this.Sequence(quest)));
		}

		public override void Render()
		{
			// The overlay never passes half-opaque black, since darkLerp tops out at 1 and is
			// scaled by 0.5.
			if (darkLerp > 0) Draw.Rect(0, 0, 320, 240, Color.Black * darkLerp * 0.5f);
			Draw.TextureBannerV(
				TFGame.MenuAtlas["questResults/tipBanner"], new Vector2(160, 65), new Vector2(100, 37),
				Vector2.One, 0, Color.White * bannerAlpha, SpriteEffects.None, (float)Scene.FrameCounter * 0.03f, 4f, 5, MathHelper.Pi / 8);
			// base.Render draws every added image and text, including the title; when the outline
			// is on, the title is drawn again after its outline so the fill sits above it.
			base.Render();
			if (title && drawOutline)
			{
				this.title.DrawOutline();
				this.title.Render();
			}
		}

		private IEnumerator Sequence(QuestRoundLogic quest)
		{
			var arrow = new Image(TFGame.MenuAtlas["questResults/arrow"]);
			arrow.CenterOrigin();
			// The arrow starts at x 480, past the right edge of the 320-wide area drawn here, and
			// slides in later.
			arrow.Position = new Vector2(480, 40);
			this.Add(arrow);
			var arrowA = new Image(TFGame.MenuAtlas["questResults/brokenArrowA"]);
			arrowA.Origin = arrow.Origin;
			arrowA.Position = arrow.Position;
			arrowA.Visible = false;
			this.Add(arrowA);
			var arrowB = new Image(TFGame.MenuAtlas["questResults/brokenArrowB"]);
			// Shifting B's origin left by its own width places it just right of A, while both
			// share the arrow's position as their pivot.
			arrowB.Origin = arrow.Origin - new Vector2(arrowB.Width, 0);
			arrowB.Position = arrow.Position;
			arrowB.Visible = false;
			this.Add(arrowB);
			this.title = new Image(TFGame.MenuAtlas["questResults/gameOver"]);
			this.title.CenterOrigin();
			// Starting transparent hides the title until the first tween fades it in.
			this.title.Color = Color.Transparent;
			this.title.Position = new Vector2(Engine.Width / 2, 40);
			this.Add(this.title);

			yield return 60;
			Sounds.sfx_gameOver.Play(160, 1);
			// One tween drives both the title fade and the overlay, so they reach full strength
			// together.
			var tween = Tween.Create(Tween.TweenMode.Oneshot, null, 90, true);
			tween.OnUpdate = t =>
			{
				this.title.Color = Color.White * t.Eased;
				this.darkLerp = t.Eased;
			};
			base.Add(tween);

			yield return 60;
			tween = Tween.Create(Tween.TweenMode.Oneshot, null, 60, true);
			tween.OnUpdate = t => this.bannerAlpha = t.Eased * 0.5f;
			base.Add(tween);

			Music.Play("GameOver");
			yield return 30;

			tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 10, true);
			// Lerps x from 480 to 160, the centre of the 320-wide area.
			tween.OnUpdate = t => arrow.X = MathHelper.Lerp(480, 160, t.Eased);
			base.Add(tween);

			yield return 5;
			// Set partway through the slide, so the title's outline appears as the pulse starts.
			this.drawOutline = true;
			tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
			tween.OnUpdate = t => this.title.Scale = Vector2.One * (1 + 0.2f * Ease.UpDown(t.Eased));
			base.Add(tween);

			yield return 20;
			// The halves take over at the arrow's final slid-in position before the whole arrow is
			// removed, so the swap doesn't jump.
			arrowA.Position
				= arrowB.Position
				= arrow.Position;
			arrowA.Visible
				= arrowB.Visible
				= true;
			Remove(arrow);
			var start = arrow.Position;
			// During the next tween A tilts by pi/20, B tilts the other way by pi/10 and drops 10
			// pixels, so the halves split apart.
			var end = start + new Vector2(0, 10);
			tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
			tween.OnUpdate = t =>
			{
				arrowA.Rotation = MathHelper.Lerp(0, 0.5f * MathHelper.Pi / 10, t.Eased);
				arrowB.Rotation = MathHelper.Lerp(0, -1.0f * MathHelper.Pi / 10, t.Eased);
				arrowB.Position = Vector2.Lerp(start, end, t.Eased);
			};
			base.Add(tween);

			yield return 30;

			string text;
			// A gauntlet counter takes precedence over waves; CurrentWave is zero-based, so index
			// 2 of 5 reads "WAVE 3 OF 5".
			if (quest.GauntletCounter != null)
				text = quest.GauntletCounter.Amount + " OF " + quest.GauntletCounter.Max + " MONSTERS REMAIN";
			else
				text = "WAVE " + (quest.CurrentWave + 1) + " OF " + quest.TotalWaves;
			var waveText = new OutlineText(TFGame.Font, text);
			waveText.Color = waveText.OutlineColor = Color.Transparent;
			this.Add(waveText);

			OutlineText hardcoreText;
			if (quest.HardcoreMode)
			{
				hardcoreText = new OutlineText(TFGame.Font, "HARDCORE MODE");
				hardcoreText.Color = hardcoreText.OutlineColor = Color.Transparent;
				this.Add(hardcoreText);
			}
			else hardcoreText = null;

			tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 60, true);
			tween.OnUpdate = t =>
			{
				waveText.Color = Color.White * t.Eased;
				// Squaring the eased time makes the outline lag the fill, e.g. at 0.5 the fill is
				// at half and the outline at a quarter.
				waveText.OutlineColor = Color.Black * (t.Eased * t.Eased);
				waveText.Position = Vector2.Lerp(new Vector2(Engine.Width / 2, 70), new Vector2(Engine.Width / 2, 60), t.Eased);
				// hardcoreText is null outside hardcore mode; when present it shares this tween
				// and sits 10 pixels below the wave text.
				if (hardcoreText) 
				{
					hardcoreText.Color = QuestDifficultySelect.HardcoreColor * t.Eased;
					hardcoreText.OutlineColor = Color.Black * (t.Eased * t.Eased);
					hardcoreText.Position = Vector2.Lerp(new Vector2(Engine.Width / 2, 80), new Vector2(Engine.Width / 2, 70), t.Eased);
				}
			};
			this.Add(tween);

			// Hardcore mode skips both the tip and the wait before it.
			if (!quest.HardcoreMode)
			{
				yield return 60;

				QuestTipInfo tipInfo = GameTips.GetQuestTip();
				Color tipColor = Calc.HexToColor("FFD42B");
				OutlineText tipA = new OutlineText(TFGame.Font, tipInfo.TextA);
				OutlineText tipB = new OutlineText(TFGame.Font, tipInfo.TextB);
				tipA.Color = tipA.OutlineColor
					= tipB.Color = tipB.OutlineColor
					= Color.Transparent;
				this.Add(tipA);
				this.Add(tipB);

				tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 60, true);
				tween.OnUpdate = t =>
				{
					tipA.Color = tipB.Color
						= tipColor * t.Eased;
					tipA.OutlineColor = tipB.OutlineColor
						= Color.Black * (t.Eased * t.Eased);
					tipA.Position = Vector2.Lerp(new Vector2(Engine.Width / 2, 90), new Vector2(Engine.Width / 2, 80), t.Eased);
					// The two tip lines rise 10 pixels together, keeping 8 pixels between them.
					tipB.Position = Vector2.Lerp(new Vector2(Engine.Width / 2, 98), new Vector2(Engine.Width / 2, 88), t.Eased);
				};
				this.Add(tween);
			}

			// The pause menu appears only after the save finishes; CanHandleError is switched on
			// only after the first wait.
			Saver saver = new Saver();
			Scene.Add(saver);
			yield return 30;
			saver.CanHandleError = true;
			// Polls on every pass until the saver reports it is done.
			while (!saver.Finished)
			{
				yield return 0;
			}

			this.Scene.Add(new PauseMenu(this.Scene as Level, new Vector2(Engine.Width / 2, 200), PauseMenu.MenuType.QuestGameOver, -1));
		}

		/// <summary>
		/// Formats whole hours and minutes and drops seconds: 1 h 5 min gives "1 H 5 MIN", exactly
		/// 2 h gives "2 H " with a trailing space, and under an hour gives minutes only, e.g. "45
		/// MIN".
		/// </summary>
		private static string GetTimeString(TimeSpan time)
		{
			string timeString = time.Minutes + " MIN";
			if (time.TotalHours >= 1)
			{
				if (time.Minutes == 0)
					timeString = (int)time.TotalHours + " H ";
				else
					timeString = (int)time.TotalHours + " H " + timeString;
			}
			return timeString;
		}
	}
}
