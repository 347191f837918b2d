/*
 * Archives entry with a static image, plus a pulsing glow when save data asks for it. After the
 * press animation it opens the archives, first showing a purchase screen if the game has not been
 * bought.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class ArchivesButton : MainModeButton
	{
		private static readonly Color GlowColor = Calc.HexToColor("A0FFFA");

		private Image image;
		private Image glow;
		private SineWave glowSine;

		public ArchivesButton(Vector2 position, Vector2 tweenFrom)
			: base(position, tweenFrom, "ARCHIVES", "")
		{
			image = new Image(TFGame.MenuAtlas["archivesButton"]);
			image.CenterOrigin();
			Add(image);

			// The glow and its sine exist only when this unlock flag is set, so Render checks glow
			// before touching either.
			if (SaveData.Instance.Unlocks.ArchivesButtonShouldGlow)
			{
				glow = new Image(TFGame.MenuAtlas["archivesButtonGlow"]);
				glow.CenterOrigin();
				Add(glow);
				Add(glowSine = new SineWave(120));
			}
		}

		public override void Render()
		{
			if (glow)
			{
				glow.Position = image.Position;
				// Alpha varies around 0.8 with the sine; for example, a sine value of 0.5 gives
				// 1.0.
				glow.Color = GlowColor * (0.8f + 0.4f * glowSine.Value);
				glow.Scale = image.Scale;
			}
			image.DrawOutline();
			base.Render();
		}

		protected override void MenuAction()
		{
			if (!OuyaPurchaseData.HasBoughtGame)
			{
				// Input stays blocked while the buy screen is open, and both callbacks restore it.
				this.MainMenu.CanAct = false;
				this.MainMenu.Add(new BuyScreen(false, 0, BuyScreen.BuyModes.Archives, OnBuy, OnCancel));
			}
			else
				OnBuy();
		}

		private void OnBuy()
		{
			this.MainMenu.CanAct = true;
			this.MainMenu.State = MainMenu.MenuState.Archives;
		}

		/// <summary>
		/// Cancel reselects the button and reverses the press so it can be chosen again.
		/// </summary>
		private void OnCancel()
		{
			this.MainMenu.CanAct = true;
			Selected = true;
			Deconfirm();
		}

		public override float ImageScale
		{
			get { return image.Scale.X; }
			set { image.Scale = Vector2.One * value; }
		}

		public override float ImageRotation
		{
			get { return image.Rotation; }
			set { image.Rotation = value; }
		}

		public override float ImageY
		{
			get { return image.Y; }
			set { image.Y = value; }
		}

		public override float BaseScale
		{
			get { return 1; }
		}

		public override float AddYMult
		{
			get { return 0.4f; }
		}

		public override float BaseTextScale
		{
			get { return 1; }
		}

		public override bool Rotate
		{
			get
			{
				return false;
			}
		}

		public override bool PlaySound
		{
			get
			{
				return false;
			}
		}
	}
}
