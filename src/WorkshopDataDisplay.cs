/*
 * Draws an animated banner that describes whichever workshop menu button is selected or confirmed.
 * Without the Dark World expansion, it also shows a pulsing "requires expansion" badge, which
 * Shake jiggles briefly. TweenIn and TweenOut slide and fade the whole display.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace TowerFall
{
	public class WorkshopDataDisplay : MenuItem
	{
		private static readonly Vector2 At = new Vector2(160f, 175f);
		private MainModeButton[] items;
		private float shakeCounter;
		private Vector2 shake;
		private SineWave alphaSine;
		/// <summary>
		/// Multiplies the banner texture's alpha, and the tweens drive it between 0 and 1.
		/// </summary>
		private float bannerAlpha = 1f;

		public WorkshopDataDisplay(params MainModeButton[] items) : base(Vector2.Zero)
		{
			this.items = items;
			Position = At;
			Add(alphaSine = new SineWave(120));
		}

		public void Shake()
		{
			// Update subtracts Engine.TimeMult from this each frame, so at a multiplier of 1 the
			// shake lasts 30 frames.
			this.shakeCounter = 30f;
		}

		public override void Update()
		{
			base.Update();
			if (this.shakeCounter > 0f)
			{
				this.shakeCounter -= Engine.TimeMult;
				// Each frame of the countdown picks a new random offset, and the frame that
				// reaches zero resets it so the badge settles exactly in place.
				if (this.shakeCounter > 0f)
				{
					this.shake = Calc.Range(Calc.Random, -Vector2.One * 2f, Vector2.One * 4f);
				}
				else
				{
					this.shake = Vector2.Zero;
				}
			}
		}

		public override void Render()
		{
			base.Render();
			Vector2 at = Position;
			Subtexture img = TFGame.MenuAtlas["questResults/editorBanner"];
			Draw.TextureBannerV(img, at, new Vector2(100, 37), Vector2.One, 0f, Color.White * bannerAlpha, SpriteEffects.None, Scene.FrameCounter * 0.03f, 4, 5, (float)Math.PI / 8f);
			string text = "";
			// Only the first selected or confirmed item sets the text; if it is none of the three
			// known types, the text stays empty.
			foreach (var item in items)
			{
				if (item != null && (item.Selected || item.Confirmed))
				{
					if (item is EditorButton)
						text = "CREATE CUSTOM VERSUS TOWERS!";
					else if (item is SubmitToWorkshopButton)
						text = "SUBMIT YOUR TOWERS TO STEAM WORKSHOP";
					else if (item is BrowseWorkshopButton)
						text = "OPEN YOUR LOCAL WORKSHOP FOLDER";
					break;
				}
			}
			if (GameData.DarkWorldDLC)
				Draw.OutlineTextCentered(TFGame.Font, text, at + new Vector2(0f, -5f));
			else
			{
				Draw.OutlineTextCentered(TFGame.Font, text, at + new Vector2(0f, -25f));
				Vector2 pos = at + shake;
				Draw.OutlineTextCentered(TFGame.Font, "REQUIRES", pos + new Vector2(0f, -7f), Color.White, Color.Black);
				// The glow alpha is 0.7 plus 0.3 times the sine, so a sine swinging between -1 and
				// 1 pulses it between 0.4 and 1.
				Draw.TextureCentered(TFGame.MenuAtlas["darkWorld/smallGlow"], pos + new Vector2(0f, 5f), Color.White * (0.7f + 0.3f * alphaSine.Value));
				Draw.TextureCentered(TFGame.MenuAtlas["darkWorld/small"], pos + new Vector2(0f, 5f), Color.White);
				Draw.OutlineTextCentered(TFGame.Font, "EXPANSION", pos + new Vector2(0f, 20f), QuestDifficultySelect.LegendaryColor, Color.Black);
			}
		}
		public override void TweenIn()
		{
			// Starts 320 units left of its rest point, fully transparent, then eases in and fades
			// up over a duration of 20.
			Vector2 from = At + new Vector2(-320, 0);
			Vector2 to = At;
			bannerAlpha = 0f;
			Position = from;
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
			tween.OnUpdate = delegate(Tween t)
			{
				Position = Vector2.Lerp(from, to, t.Eased);
				bannerAlpha = MathHelper.Lerp(0f, 1f, t.Eased);
			};
			Add(tween);
		}
		public override void TweenOut()
		{
			Vector2 from = At;
			Vector2 to = At + new Vector2(320, 0);
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 12, true);
			tween.OnUpdate = delegate(Tween t)
			{
				Position = Vector2.Lerp(from, to, t.Eased);
				bannerAlpha = MathHelper.Lerp(1f, 0f, t.Eased);
			};
			Add(tween);
		}
		protected override void OnSelect()
		{
		}
		protected override void OnDeselect()
		{
		}
		protected override void OnConfirm()
		{
		}
	}
}
