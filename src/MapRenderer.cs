/*
 * Draws the world-map menu: a land image, an animated water band, and one sprite per tower whose
 * animation follows the menu's tower selection. The constructor builds every child and picks each
 * sprite's starting animation from the save's unlocks. Added captures the graphics list that
 * Render shifts by Offset, the shake jitter and Origin before drawing, then shifts back
 * afterwards. OnStartSelection snaps sprites straight to their selected look. OnSelectionChange
 * runs animated transitions for every tower at once, and the ones that play sounds are guarded by
 * per-tower flags, so repeating the same name plays nothing again.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class MapRenderer : CompositeComponent
	{
		/// <summary>
		/// Fixed map-space spots, before Render's offset is applied, for the locked-moonstone image
		/// and the sunken-city sprite.
		/// </summary>
		public readonly static Vector2 MoonstonePosition = new Vector2(324f, 107f);

		public readonly static Vector2 SunkenCityPosition = new Vector2(234f, 170f);

		public Vector2 Offset;

		public Vector2 Origin;

		/// <summary>
		/// Every graphics child, filled in Added; Render adds the frame's offset to each position
		/// and later subtracts it, so positions stored here stay in map space between frames.
		/// </summary>
		private List<GraphicsComponent> graphics;

		/// <summary>
		/// Random jitter added in Render while shakeCounter runs; Update resets it to zero on the
		/// frame the count ends.
		/// </summary>
		private Vector2 shakeOffset;

		private Counter shakeCounter;

		private Sprite<string> twilightSpire;

		private Sprite<string> sunkenCity;

		/// <summary>
		/// True while the sunken-city sprite is raised or rising; RevealSunkenCity and
		/// HideSunkenCity check it so their sound and animation fire only on an actual change.
		/// </summary>
		private bool sunkenCityRevealed;

		private Sprite<string> towerForge;

		/// <summary>
		/// Set by the select paths and cleared by DeselectTowerForge, which does nothing while it
		/// is false, so unlockNotSelected isn't replayed on every selection change;
		/// ascensionSelected works the same way.
		/// </summary>
		private bool towerForgeSelected;

		private Sprite<string> ascension;

		private bool ascensionSelected;

		private Sprite<string> theAmaranth;

		/// <summary>
		/// Same role as sunkenCityRevealed for the ghost-ship sprite; dreadwood, darkfang and
		/// cataclysm each have a matching flag.
		/// </summary>
		private bool theAmaranthRevealed;

		private Sprite<string> dreadwood;

		private bool dreadwoodRevealed;

		private Sprite<string> darkfang;

		private bool darkfangRevealed;

		private Sprite<string> cataclysm;

		private bool cataclysmRevealed;

		public static Vector2 Center
		{
			get
			{
				return TFGame.MenuAtlas["mapLand"].HalfSize;
			}
		}

		public static int Width
		{
			get
			{
				return TFGame.MenuAtlas["mapLand"].Width - 8;
			}
		}

		public static int Height
		{
			get
			{
				return TFGame.MenuAtlas["mapLand"].Height;
			}
		}

		/// <summary>
		/// When forceMoonstone is true, the moonstone overlay is skipped even if the save hasn't
		/// unlocked it. The four tower overlays at the end of the list start with Visible off and
		/// are drawn by Render itself.
		/// </summary>
		public MapRenderer(bool forceMoonstone) : base(true, true)
		{
			this.Add(new Image(TFGame.MenuAtlas["mapLand"], null));
			this.shakeCounter = new Counter();
			this.twilightSpire = TFGame.MenuSpriteData.GetSpriteString("twilightSpire");
			this.twilightSpire.Play("notSelected", false);
			this.Add(this.twilightSpire);
			if (!SaveData.Instance.Unlocks.Moonstone && !forceMoonstone)
			{
				Image image = new Image(TFGame.MenuAtlas["map/moonStone"], null);
				image.Position = MapRenderer.MoonstonePosition;
				this.Add(image);
			}
			this.sunkenCity = TFGame.MenuSpriteData.GetSpriteString("sunkenCityMap");
			this.sunkenCity.Play("idle", false);
			// When a transition ends, the sprite settles into the matching rest pose: down becomes
			// idle and up becomes idleUp. The four overlays below use the same handler.
			this.sunkenCity.OnAnimationComplete = delegate(Sprite<string> s)
			{
				if (s.CurrentAnimID == "down")
				{
					s.Play("idle", false);
					return;
				}
				if (s.CurrentAnimID == "up")
				{
					s.Play("idleUp", false);
				}
			};
			this.sunkenCity.Position = MapRenderer.SunkenCityPosition;
			this.Add(this.sunkenCity);
			this.towerForge = TFGame.MenuSpriteData.GetSpriteString("towerForgeMap");
			// An unlocked tower starts in the unlocked-but-unselected pose. A locked one shows its
			// locked animation until RevealTowerForge plays reveal, whose end hands off to
			// unlockSelected.
			if (SaveData.Instance.Unlocks.TowerForge)
			{
				this.towerForge.Play("unlockNotSelected", false);
			}
			else
			{
				this.towerForge.Play("locked", false);
			}
			this.towerForge.OnAnimationComplete = delegate(Sprite<string> s)
			{
				if (s.CurrentAnimID == "reveal")
				{
					s.Play("unlockSelected", false);
				}
			};
			this.Add(this.towerForge);
			this.ascension = TFGame.MenuSpriteData.GetSpriteString("ascensionUnlock");
			if (SaveData.Instance.Unlocks.Ascension)
			{
				this.ascension.Play("unlockNotSelected", false);
			}
			else
			{
				this.ascension.Play("locked", false);
			}
			this.ascension.OnAnimationComplete = delegate(Sprite<string> s)
			{
				if (s.CurrentAnimID == "reveal")
				{
					s.Play("unlockSelected", false);
				}
			};
			this.Add(this.ascension);
			Sprite<string> spriteString = TFGame.MenuSpriteData.GetSpriteString("boat");
			spriteString.Play("idle", false);
			this.Add(spriteString);
			this.theAmaranth = TFGame.MenuSpriteData.GetSpriteString("ghostShipMap");
			// Visible is off here; Render draws this sprite itself, outlined, once its frame index
			// passes 0.
			this.theAmaranth.Visible = false;
			this.theAmaranth.Play("idle", false);
			this.theAmaranth.OnAnimationComplete = delegate(Sprite<string> s)
			{
				if (s.CurrentAnimID == "down")
				{
					s.Play("idle", false);
					return;
				}
				if (s.CurrentAnimID == "up")
				{
					s.Play("idleUp", false);
				}
			};
			this.Add(this.theAmaranth);
			this.dreadwood = TFGame.MenuSpriteData.GetSpriteString("dreadwoodMap");
			this.dreadwood.Visible = false;
			this.dreadwood.Play("idle", false);
			this.dreadwood.OnAnimationComplete = delegate(Sprite<string> s)
			{
				if (s.CurrentAnimID == "down")
				{
					s.Play("idle", false);
					return;
				}
				if (s.CurrentAnimID == "up")
				{
					s.Play("idleUp", false);
				}
			};
			this.Add(this.dreadwood);
			this.darkfang = TFGame.MenuSpriteData.GetSpriteString("darkfangMap");
			this.darkfang.Visible = false;
			this.darkfang.Play("idle", false);
			this.darkfang.OnAnimationComplete = delegate(Sprite<string> s)
			{
				if (s.CurrentAnimID == "down")
				{
					s.Play("idle", false);
					return;
				}
				if (s.CurrentAnimID == "up")
				{
					s.Play("idleUp", false);
				}
			};
			this.Add(this.darkfang);
			this.cataclysm = TFGame.MenuSpriteData.GetSpriteString("cataclysmMap");
			this.cataclysm.Visible = false;
			this.cataclysm.Play("idle", false);
			this.cataclysm.OnAnimationComplete = delegate(Sprite<string> s)
			{
				if (s.CurrentAnimID == "down")
				{
					s.Play("idle", false);
					return;
				}
				if (s.CurrentAnimID == "up")
				{
					s.Play("idleUp", false);
				}
			};
			this.Add(this.cataclysm);
		}

		public override void Added()
		{
			base.Added();
			// Render walks this list to shift each child by the frame's combined offset.
			this.graphics = base.GetList<GraphicsComponent>();
		}

		public override void Update()
		{
			base.Update();
			// The counter converts to true while frames remain and is only ticked while running.
			// After the tick, a still-running counter gives a fresh random offset, and one that
			// just reached its end resets the offset to zero once.
			if (this.shakeCounter)
			{
				this.shakeCounter.Update();
				if (this.shakeCounter)
				{
					this.shakeOffset = Calc.Range(Calc.Random, Vector2.One * -2f, Vector2.One * 4f);
					return;
				}
				this.shakeOffset = Vector2.Zero;
			}
		}

		public override void Render()
		{
			// Offset plus shake minus Origin, rounded to whole pixels: Offset (10, 5), shake (1.3,
			// -0.6) and Origin (0, 0) give (11.3, 4.4), which rounds to (11, 4).
			Vector2 vector2 = Calc.Round(this.Offset + this.shakeOffset - this.Origin);
			GraphicsComponent graphic;
			// Children are moved by the offset before anything draws and moved back at the end, so
			// the shift never accumulates across frames; dropping either loop would leave sprites
			// drifting or unshifted.
			foreach (GraphicsComponent graphic1 in this.graphics)
			{
				graphic = graphic1;
				graphic.Position = graphic.Position + vector2;
			}
			// The water band is drawn at the entity position plus the same offset, animated by the
			// scene's frame counter, before the children draw over it.
			Draw.SineTextureV(TFGame.MenuAtlas["mapWater"], base.Entity.Position + vector2, new Vector2(5f, 0f), Vector2.One, 0f, Color.White, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, (float)base.Scene.FrameCounter * 0.03f, 2f, 1, 0.3926991f);
			base.Render();
			// Tower overlays are drawn after base.Render with a 1-pixel outline, and each is
			// skipped entirely while its sprite sits on frame 0.
			if (this.theAmaranth.CurrentFrame > 0)
			{
				((GraphicsComponent)this.theAmaranth).DrawOutline(1);
				this.theAmaranth.Render();
			}
			if (this.dreadwood.CurrentFrame > 0)
			{
				((GraphicsComponent)this.dreadwood).DrawOutline(1);
				this.dreadwood.Render();
			}
			if (this.darkfang.CurrentFrame > 0)
			{
				((GraphicsComponent)this.darkfang).DrawOutline(1);
				this.darkfang.Render();
			}
			if (this.cataclysm.CurrentFrame > 0)
			{
				((GraphicsComponent)this.cataclysm).DrawOutline(1);
				this.cataclysm.Render();
			}
			foreach (GraphicsComponent graphic2 in this.graphics)
			{
				graphic = graphic2;
				graphic.Position = graphic.Position - vector2;
			}
		}

		/// <summary>
		/// Starts or restarts the jitter for the given number of frames; Update counts them down.
		/// </summary>
		public void Shake(int frames)
		{
			this.shakeCounter.SetMax(frames);
		}

		/// <summary>
		/// Each Start method sets the final animation and flag directly, with no transition or
		/// sound, so later OnSelectionChange calls see a consistent state. DARK GAUNTLET shares the
		/// cataclysm sprite.
		/// </summary>
		public void OnStartSelection(string towerName)
		{
			if (towerName == "TWILIGHT SPIRE")
			{
				this.StartTwilightSpire();
			}
			if (towerName == "SUNKEN CITY")
			{
				this.StartSunkenCity();
			}
			if (towerName == "TOWERFORGE")
			{
				this.StartTowerForge();
			}
			if (towerName == "ASCENSION")
			{
				this.StartAscension();
			}
			if (towerName == "THE AMARANTH")
			{
				this.StartTheAmaranth();
			}
			if (towerName == "DREADWOOD")
			{
				this.StartDreadwood();
			}
			if (towerName == "DARKFANG")
			{
				this.StartDarkfang();
			}
			if (towerName == "CATACLYSM" || towerName == "DARK GAUNTLET")
			{
				this.StartCataclysm();
			}
		}

		/// <summary>
		/// Each call selects or deselects every tower, so only the named tower ends up raised or
		/// highlighted; a name matching none deselects them all.
		/// </summary>
		public void OnSelectionChange(string towerName)
		{
			if (towerName == "TWILIGHT SPIRE")
			{
				this.SelectTwilightSpire();
			}
			else
			{
				this.DeselectTwilightSpire();
			}
			if (towerName == "SUNKEN CITY")
			{
				this.RevealSunkenCity();
			}
			else
			{
				this.HideSunkenCity();
			}
			if (towerName == "TOWERFORGE")
			{
				this.SelectTowerForge();
			}
			else
			{
				this.DeselectTowerForge();
			}
			if (towerName == "ASCENSION")
			{
				this.SelectAscension();
			}
			else
			{
				this.DeselectAscension();
			}
			if (towerName == "THE AMARANTH")
			{
				this.SelectTheAmaranth();
			}
			else
			{
				this.DeselectTheAmaranth();
			}
			if (towerName == "DREADWOOD")
			{
				this.SelectDreadwood();
			}
			else
			{
				this.DeselectDreadwood();
			}
			if (towerName == "DARKFANG")
			{
				this.SelectDarkfang();
			}
			else
			{
				this.DeselectDarkfang();
			}
			if (towerName == "CATACLYSM" || towerName == "DARK GAUNTLET")
			{
				this.SelectCataclysm();
				return;
			}
			this.DeselectCataclysm();
		}

		private void StartTwilightSpire()
		{
			this.twilightSpire.Play("selected", false);
		}

		private void SelectTwilightSpire()
		{
			this.twilightSpire.Play("selected", false);
		}

		private void DeselectTwilightSpire()
		{
			this.twilightSpire.Play("notSelected", false);
		}

		private void StartSunkenCity()
		{
			this.sunkenCity.Play("idleUp", false);
			this.sunkenCityRevealed = true;
		}

		public void RevealSunkenCity()
		{
			if (this.sunkenCityRevealed)
			{
				return;
			}
			this.sunkenCityRevealed = true;
			Sounds.ui_mapSunkenCityIn.Play(160f, 1f);
			int animationFrames = 0;
			// If down is still playing, its mirrored frame is passed as up's starting frame, so a
			// reversal continues from the current height. For an 8-frame down at frame 2, up
			// starts at 8 - 2 - 1 = 5; otherwise it starts at 0.
			if (this.sunkenCity.CurrentAnimID == "down" && !this.sunkenCity.Finished)
			{
				animationFrames = this.sunkenCity.CurrentAnimationFrames - this.sunkenCity.AnimationFrame - 1;
			}
			this.sunkenCity.Play("up", animationFrames, false);
		}

		private void HideSunkenCity()
		{
			if (!this.sunkenCityRevealed)
			{
				return;
			}
			this.sunkenCityRevealed = false;
			Sounds.ui_mapSunkenCityOut.Play(160f, 1f);
			int animationFrames = 0;
			// Mirror of the case in RevealSunkenCity, for a rise that is interrupted.
			if (this.sunkenCity.CurrentAnimID == "up" && !this.sunkenCity.Finished)
			{
				animationFrames = this.sunkenCity.CurrentAnimationFrames - this.sunkenCity.AnimationFrame - 1;
			}
			this.sunkenCity.Play("down", animationFrames, false);
		}

		private void StartTowerForge()
		{
			this.towerForge.Play("unlockSelected", false);
			this.towerForgeSelected = true;
		}

		private void SelectTowerForge()
		{
			this.towerForge.Play("unlockSelected", false);
			this.towerForgeSelected = true;
		}

		private void DeselectTowerForge()
		{
			if (this.towerForgeSelected)
			{
				this.towerForge.Play("unlockNotSelected", false);
				this.towerForgeSelected = false;
			}
		}

		/// <summary>
		/// Plays reveal without touching towerForgeSelected; the completion handler set in the
		/// constructor then switches to unlockSelected.
		/// </summary>
		public void RevealTowerForge()
		{
			this.towerForge.Play("reveal", false);
		}

		private void StartAscension()
		{
			this.ascension.Play("unlockSelected", false);
			this.ascensionSelected = true;
		}

		private void SelectAscension()
		{
			this.ascension.Play("unlockSelected", false);
			this.ascensionSelected = true;
		}

		private void DeselectAscension()
		{
			if (this.ascensionSelected)
			{
				this.ascension.Play("unlockNotSelected", false);
				this.ascensionSelected = false;
			}
		}

		public void RevealAscension()
		{
			this.ascension.Play("reveal", false);
		}

		private void StartTheAmaranth()
		{
			this.theAmaranth.Play("idleUp", false);
			this.theAmaranthRevealed = true;
		}

		/// <summary>
		/// Opening plays the warp sound and up once, and the completion handler then holds idleUp.
		/// Dreadwood, Darkfang and Cataclysm follow the same pattern.
		/// </summary>
		public void SelectTheAmaranth()
		{
			if (this.theAmaranthRevealed)
			{
				return;
			}
			this.theAmaranthRevealed = true;
			Sounds.sfx_mapWarpOpen.Play(160f, 1f);
			this.theAmaranth.Play("up", false);
		}

		/// <summary>
		/// Closing mirrors the opening with the close sound and down, which ends in idle.
		/// </summary>
		private void DeselectTheAmaranth()
		{
			if (!this.theAmaranthRevealed)
			{
				return;
			}
			this.theAmaranthRevealed = false;
			Sounds.sfx_mapWarpClose.Play(160f, 1f);
			this.theAmaranth.Play("down", false);
		}

		private void StartDreadwood()
		{
			this.dreadwood.Play("idleUp", false);
			this.dreadwoodRevealed = true;
		}

		public void SelectDreadwood()
		{
			if (this.dreadwoodRevealed)
			{
				return;
			}
			this.dreadwoodRevealed = true;
			Sounds.sfx_mapWarpOpen.Play(160f, 1f);
			this.dreadwood.Play("up", false);
		}

		private void DeselectDreadwood()
		{
			if (!this.dreadwoodRevealed)
			{
				return;
			}
			this.dreadwoodRevealed = false;
			Sounds.sfx_mapWarpClose.Play(160f, 1f);
			this.dreadwood.Play("down", false);
		}

		private void StartDarkfang()
		{
			this.darkfang.Play("idleUp", false);
			this.darkfangRevealed = true;
		}

		public void SelectDarkfang()
		{
			if (this.darkfangRevealed)
			{
				return;
			}
			this.darkfangRevealed = true;
			Sounds.sfx_mapWarpOpen.Play(160f, 1f);
			this.darkfang.Play("up", false);
		}

		private void DeselectDarkfang()
		{
			if (!this.darkfangRevealed)
			{
				return;
			}
			this.darkfangRevealed = false;
			Sounds.sfx_mapWarpClose.Play(160f, 1f);
			this.darkfang.Play("down", false);
		}

		private void StartCataclysm()
		{
			this.cataclysm.Play("idleUp", false);
			this.cataclysmRevealed = true;
		}

		public void SelectCataclysm()
		{
			if (this.cataclysmRevealed)
			{
				return;
			}
			this.cataclysmRevealed = true;
			Sounds.sfx_mapWarpOpen.Play(160f, 1f);
			this.cataclysm.Play("up", false);
		}

		private void DeselectCataclysm()
		{
			if (!this.cataclysmRevealed)
			{
				return;
			}
			this.cataclysmRevealed = false;
			Sounds.sfx_mapWarpClose.Play(160f, 1f);
			this.cataclysm.Play("down", false);
		}
	}
}
