/*
 * Draws the editor's "LEVEL n / total" caption, a row of icons with the current level open, and
 * banners for the game modes the current level supports. OnSetLevel stores the index and count,
 * wiggles the caption unless silent, and refreshes the banners. Added refreshes the banners as
 * well, because RefreshModesBanners does nothing while Editor is null. Banner visibility comes
 * from the current level's ModesInfo, and a banner wiggles only at the moment it turns visible.
 */
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall.Editor
{
	public class LevelTitleDisplay : EditorUI
	{
		private Subtexture closedIcon;
		private Subtexture openIcon;
		private string text;
		private int levelNum;
		private int totalLevels;
		private Wiggler wiggler;
		private ModesInfo modesInfo;

		private Image[] ffaBanners;
		private Image teamsBanner;
		private Image bigTreasureBanner;
		private Image portalBanner;

		private Wiggler[] ffaWigglers;
		private Wiggler teamsWiggler;
		private Wiggler bigTreasureWiggler;
		private Wiggler portalWiggler;

		public LevelTitleDisplay(Vector2 position)
			: base(position, 0, 0)
		{
			closedIcon = TFGame.EditorAtlas["levels/closedLevelIcon"];
			openIcon = TFGame.EditorAtlas["levels/openLevelIcon"];

			// This wiggler has no callback; Render reads its Value to shrink the caption text.
			wiggler = Wiggler.Create(20, 5f, null, null, false, false);
			Add(wiggler);

			Collidable = false;

			ffaBanners = new Image[4];
			ffaWigglers = new Wiggler[4];
			// The four FFA player icons sit 15 px apart at x -65, -50, -35 and -20. The teams,
			// treasure and portal banners follow at 5, 32 and 60, all at y 36.
			for (int i = 0; i < 4; i++)
			{
				ffaBanners[i] = new Image(TFGame.EditorAtlas["overlay/levels/FFAplayer"]);
				ffaBanners[i].CenterOrigin();
				ffaBanners[i].Position = new Vector2(-65 + i * 15, 36);
				Add(ffaBanners[i]);
				Add(ffaWigglers[i] = GetWiggler(ffaBanners[i]));
			}

			teamsBanner = new Image(TFGame.EditorAtlas["overlay/levels/teams"]);
			teamsBanner.CenterOrigin();
			teamsBanner.Position = new Vector2(5, 36);
			Add(teamsBanner);
			Add(teamsWiggler = GetWiggler(teamsBanner));

			bigTreasureBanner = new Image(TFGame.EditorAtlas["overlay/levels/bigTreasure"]);
			bigTreasureBanner.CenterOrigin();
			bigTreasureBanner.Position = new Vector2(32, 36);
			Add(bigTreasureBanner);
			Add(bigTreasureWiggler = GetWiggler(bigTreasureBanner));

			portalBanner = new Image(TFGame.EditorAtlas["overlay/levels/portal"]);
			portalBanner.CenterOrigin();
			portalBanner.Position = new Vector2(60, 36);
			Add(portalBanner);
			Add(portalWiggler = GetWiggler(portalBanner));
		}

		public override void Added()
		{
			base.Added();

			this.RefreshModesBanners();
		}

		/// <summary>
		/// Each wiggler captures its own banner and peaks at scale 1.2 and 10 degrees of rotation.
		/// </summary>
		private Wiggler GetWiggler(Image banner)
		{
			return Wiggler.Create(30, 4, null, delegate(float v)
			{
				banner.Scale = Vector2.One * (1 + 0.2f * v);
				banner.Rotation = 10 * Calc.DEG_TO_RAD * v;
			}, false, false);
		}

		public void OnSetLevel(int levelNum, int totalLevels, bool silent)
		{
			this.levelNum = levelNum;
			this.totalLevels = totalLevels;
			// levelNum is zero-based, so index 0 of 5 reads "LEVEL 1 / 5".
			this.text = "LEVEL " + (levelNum + 1) + " / " + totalLevels;

			// No wiggle plays before the display is in a scene or when the caller asks for
			// silence.
			if (Scene != null && !silent)
				wiggler.Start();

			this.RefreshModesBanners();
		}

		public void RefreshModesBanners()
		{
			if (this.Editor != null)
			{
				modesInfo = Editor.CurrentLevel.GetModesInfo();

				for (int i = 0; i < 4; i++)
					UpdateBanner(ffaBanners[i], ffaWigglers[i], modesInfo.FFAPlayers >= i + 1);
				UpdateBanner(teamsBanner, teamsWiggler, modesInfo.Teams);
				UpdateBanner(bigTreasureBanner, bigTreasureWiggler, modesInfo.BigTreasure);
				UpdateBanner(portalBanner, portalWiggler, modesInfo.Portal);
			}
		}

		private void UpdateBanner(Image banner, Wiggler wiggler, bool value)
		{
			if (value)
			{
				// The wiggle starts only on a change from hidden to visible, so a refresh with
				// unchanged modes causes no motion.
				if (!banner.Visible)
					wiggler.Start();
				banner.Visible = true;
			}

			else
				banner.Visible = false;
		}

		public override void Render()
		{
			// The caption is drawn at scale 3 and shrinks by up to 0.3 times the wiggle value.
			Draw.TextCentered(TFGame.Font, this.text, Position + Vector2.UnitY * 8, Color.Black, Vector2.One * (3 - 0.3f * wiggler.Value), 0f);

			// The row holds one open icon plus totalLevels - 1 closed icons, each with a 2 px gap.
			// For example, an open icon 10 wide, closed icons 8 wide and 4 levels give 10 + 10 * 3
			// = 40, so the row starts 20 px left of centre.
			int w = openIcon.Width + (closedIcon.Width + 2) * (totalLevels - 1);
			Vector2 pos = Position + new Vector2(-w / 2, -18);
			for (int i = 0; i < totalLevels; i++)
			{
				if (i == levelNum)
				{
					Draw.Texture(openIcon, pos, Color.White);
					// Advancing by each icon's own width keeps the row aligned even though the
					// open and closed icons can differ in size.
					pos += Vector2.UnitX * (openIcon.Width + 2);
				}
				else
				{
					Draw.Texture(closedIcon, pos, Color.White);
					pos += Vector2.UnitX * (closedIcon.Width + 2);
				}
			}

			// The base render comes last, so the mode banners draw over the caption and icons.
			base.Render();
		}
	}
}
