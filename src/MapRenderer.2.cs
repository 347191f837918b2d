/*
 * Draws the tower-select world map: a land image, animated landmark sprites and a sine-warped
 * water layer. All of it moves together by Offset minus Origin plus a shake jitter. The
 * constructor builds every child graphic once and picks each starting animation from the SaveData
 * unlocks; Added caches the graphic children for Render. Callers report the selected tower index
 * in two ways. OnStartSelection sets the initial look without transitions, and OnSelectionChange
 * animates between states. Indices 1, 8, 10 and 11 drive the four landmarks, and flags record each
 * landmark's current state so animations and sounds replay only on a real change.
 */
using System;
using System.Collections.Generic;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
	public class MapRenderer : CompositeComponent
	{
		public static readonly Vector2 MoonstonePosition = new Vector2(324f, 107f);
		public static readonly Vector2 SunkenCityPosition = new Vector2(234f, 170f);
		public Vector2 Offset;
		public Vector2 Origin;

		private List<GraphicsComponent> graphics;
		private Vector2 shakeOffset;
		private Counter shakeCounter;
		private Sprite<string> twilightSpire, sunkenCity;
		/// <summary>
		/// True while the city is raised or rising. Reveal and Hide check it so repeated calls do
		/// not replay the sound or restart the animation.
		/// </summary>
		private bool sunkenCityRevealed;
		private Sprite<string> towerForge;
		private bool towerForgeSelected;
		private Sprite<string> ascension;
		private bool ascensionSelected;

		public static Vector2 Center
		{
			get { return TFGame.MenuAtlas["mapLand"].HalfSize; }
		}

		public static int Width
		{
			get { return TFGame.MenuAtlas["mapLand"].Width - 8; }
		}

		public static int Height
		{
			get { return TFGame.MenuAtlas["mapLand"].Height; }
		}

		public MapRenderer(bool forceMoonstone) : base(true, true)
		{
			Add(new Image(TFGame.MenuAtlas["mapLand"]));

			shakeCounter = new Counter();

			twilightSpire = TFGame.MenuSpriteData.GetSpriteString("twilightSpire");
			twilightSpire.Play("notSelected");
			Add(twilightSpire);

			// The moonstone overlay is added only while Moonstone is not unlocked and the caller
			// has not forced it off.
			if (!SaveData.Instance.Unlocks.Moonstone && !forceMoonstone)
			{
				var moonstone = new Image(TFGame.MenuAtlas["map/moonStone"]);
				moonstone.Position = MoonstonePosition;
				Add(moonstone);
			}

			sunkenCity = TFGame.MenuSpriteData.GetSpriteString("sunkenCityMap");
			sunkenCity.Play("idle");
			// Once a transition finishes, the sprite settles into the matching resting loop:
			// "down" leads to "idle" and "up" leads to "idleUp".
			sunkenCity.OnAnimationComplete = (Sprite<string> s) => {
				if (s.CurrentAnimID == "down")
				{
					s.Play("idle");
				}
				else if (s.CurrentAnimID == "up")
				{
					s.Play("idleUp");
				}
			};
			sunkenCity.Position = SunkenCityPosition;
			Add(sunkenCity);

			towerForge = TFGame.MenuSpriteData.GetSpriteString("towerForgeMap");
			if (SaveData.Instance.Unlocks.TowerForge)
			{
				towerForge.Play("unlockNotSelected");
			}
			else
			{
				towerForge.Play("locked");
			}
			// After the unlock reveal plays, the sprite holds the selected look.
			towerForge.OnAnimationComplete = s =>
			{
				if (s.CurrentAnimID == "reveal")
				{
					s.Play("unlockSelected");
				}
			};
			Add(towerForge);

			ascension = TFGame.MenuSpriteData.GetSpriteString("ascensionUnlock");
			if (SaveData.Instance.Unlocks.Ascension)
			{
				ascension.Play("unlockNotSelected");
			}
			else
			{
				ascension.Play("locked");
			}
			ascension.OnAnimationComplete = s =>
			{
				if (s.CurrentAnimID == "reveal")
				{
					s.Play("unlockSelected");
				}
			};
			Add(ascension);

			var boat = TFGame.MenuSpriteData.GetSpriteString("boat");
			boat.Play("idle");
			Add(boat);
		}

		public override void Added()
		{
			base.Added();
			// Render shifts every graphic in this list, so the list must be filled here before the
			// first Render.
			graphics = GetList<GraphicsComponent>();
		}

		public override void Update()
		{
			base.Update();

			// The offset is re-rolled each frame while the shake runs. It is reset to zero on the
			// frame the counter runs out, so the map does not stay displaced.
			if (shakeCounter)
			{
				shakeCounter.Update();
				if (shakeCounter)
					shakeOffset = new Vector2(Calc.Choose(Calc.Random, -1, 0, 1), Calc.Choose(Calc.Random, -1, 0, 1));
				else
					shakeOffset = Vector2.Zero;
			}
		}

		public override void Render()
		{
			// Rounding to whole pixels keeps the pixel art from sampling between texels.
			Vector2 offset = Calc.Round(Offset + shakeOffset - Origin);
			foreach (var g in graphics)
			{
				// Children are moved only for this draw and moved back after base.Render, so their
				// stored positions never build up the offset.
				g.Position += offset;
			}

			// The water is drawn before base.Render so the land and sprites appear on top of it.
			// Its wave phase grows by 0.03 per frame, which keeps the water moving.
			Draw.SineTextureV(
				TFGame.MenuAtlas["mapWater"],
				Entity.Position + offset,
				new Vector2(5f, 0f),
				Vector2.One,
				0f,
				Color.White,
				SpriteEffects.None,
				Scene.FrameCounter * .03f,
				2f,
				1,
				(float)Math.PI * .125f
			);
			
			base.Render();

			foreach (var g in graphics)
			{
				g.Position -= offset;
			}
		}

		/// <summary>
		/// Only the landmark matching the index is set, with no sound or transition; the others
		/// keep their constructor state.
		/// </summary>
		public void OnStartSelection(int tower)
		{
			if (tower == 1)
			{
				StartTwilightSpire();
			}
			if (tower == 8)
			{
				StartSunkenCity();
			}
			if (tower == 10)
			{
				StartTowerForge();
			}
			if (tower == 11)
			{
				StartAscension();
			}
		}

		/// <summary>
		/// Every landmark gets either a select call or a deselect call, so only the one matching
		/// the index ends up highlighted.
		/// </summary>
		public void OnSelectionChange(int tower)
		{
			if (tower == 1)
			{
				SelectTwilightSpire();
			}
			else
			{
				DeselectTwilightSpire();
			}

			if (tower == 8)
			{
				RevealSunkenCity();
			}
			else
			{
				HideSunkenCity();
			}

			if (tower == 10)
			{
				SelectTowerForge();
			}
			else
			{
				DeselectTowerForge();
			}
			if (tower == 11)
			{
				SelectAscension();
			}
			else
			{
				DeselectAscension();
			}
		}

		public void Shake(int frames)
		{
			shakeCounter.SetMax(frames);
		}

		private void StartTwilightSpire()
		{
			twilightSpire.Play("selected");
		}

		private void SelectTwilightSpire()
		{
			twilightSpire.Play("selected");
		}

		private void DeselectTwilightSpire()
		{
			twilightSpire.Play("notSelected");
		}
		
		private void StartSunkenCity()
		{
			sunkenCity.Play("idleUp");
			sunkenCityRevealed = true;
		}

		public void RevealSunkenCity()
		{
			if (sunkenCityRevealed)
				return;

			sunkenCityRevealed = true;
			Sounds.ui_mapSunkenCityIn.Play();
			int start = 0;
			// Reversing partway through mirrors the current frame. In a 10-frame "down" at frame
			// 3, "up" starts at 10 - 3 - 1 = 6, so the city rises from the height it had reached.
			if (sunkenCity.CurrentAnimID == "down" && !sunkenCity.Finished)
			{
				start = sunkenCity.CurrentAnimationFrames - sunkenCity.AnimationFrame - 1;
			}
			sunkenCity.Play("up", start);
		}

		private void HideSunkenCity()
		{
			if (!sunkenCityRevealed)
				return;

			sunkenCityRevealed = false;
			Sounds.ui_mapSunkenCityOut.Play();
			int start = 0;
			if (sunkenCity.CurrentAnimID == "up" && !sunkenCity.Finished)
			{
				start = sunkenCity.CurrentAnimationFrames - sunkenCity.AnimationFrame - 1;
			}
			sunkenCity.Play("down", start);
		}

		private void StartTowerForge()
		{
			towerForge.Play("unlockSelected");
			towerForgeSelected = true;
		}
		private void SelectTowerForge()
		{
			towerForge.Play("unlockSelected");
			towerForgeSelected = true;
		}
		private void DeselectTowerForge()
		{
			// The not-selected animation replays only when leaving the selected state, so other
			// selection changes do not restart it.
			if (towerForgeSelected)
			{
				towerForge.Play("unlockNotSelected");
				towerForgeSelected = false;
			}
		}
		public void RevealTowerForge()
		{
			// When "reveal" ends, the OnAnimationComplete handler set in the constructor switches
			// the sprite to "unlockSelected".
			towerForge.Play("reveal");
		}

		private void StartAscension()
		{
			ascension.Play("unlockSelected");
			ascensionSelected = true;
		}
		private void SelectAscension()
		{
			ascension.Play("unlockSelected");
			ascensionSelected = true;
		}
		private void DeselectAscension()
		{
			if (ascensionSelected)
			{
				ascension.Play("unlockNotSelected");
				ascensionSelected = false;
			}
		}
		public void RevealAscension()
		{
			ascension.Play("reveal");
		}
	}
}
