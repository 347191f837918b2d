/*
 * Map-menu button for a workshop tower read from a file. Added decides whether the expansion, the
 * mode or the player count locks it, and sets Locked and lockedSine; Update and Render depend on
 * both. A locked button shows a floating message while selected. Confirming offers a recommended
 * mode or loads the tower.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;
namespace TowerFall
{
	public class CustomMapButton : MapButton
	{
		
		public CustomMapButton(string file)
			: base(new TowerMapData(file))
		{
		}

		protected override List<Image> InitImages()
		{
			// Block texture and icon tint both come from IconTile, so the icon is drawn over the
			// block in a matching color.
			Image block = new Image(GetBlockTexture(this.Data.IconTile));
			block.CenterOrigin();

			Image icon = new Image(this.Data.Icon);
			icon.CenterOrigin();
			icon.Color = GetTint(this.Data.IconTile);
			
			return new List<Image> { block, icon };
		}
		
		float messageLerp;
		string lockedTextA;
		string lockedTextB;
		
		SineWave lockedSine;
		
		public override void Added()
		{
			base.Added();

			// Checks run in priority order: a missing expansion comes before the team-mode check,
			// which comes before the free-for-all player count.
			if (!GameData.DarkWorldDLC && this.Data.DarkWorldDLC)
			{
				this.lockedTextA = "REQUIRES";
				this.lockedTextB = "DARK WORLD EXPANSION";
				this.Locked = true;
			}
			else if (MainMenu.VersusMatchSettings.Mode == Modes.TeamDeathmatch)
			{
				this.lockedTextA = "TEAM DEATHMATCH";
				this.lockedTextB = "NOT SUPPORTED";
				this.Locked = !this.Data.AllowTeams;
			}
			else
			{
				// Text is chosen here and Locked is decided below; e.g. MaxFFAPlayers 2 with 3
				// players locks and shows "3-PLAYER FREE-FOR-ALL".
				if (this.Data.AllowTeams && this.Data.MaxFFAPlayers <= 1)
				{
					this.lockedTextA = "ONLY SUPPORTS";
					this.lockedTextB = "TEAM DEATHMATCH MODE";
				}
				else
				{
					this.lockedTextA = TFGame.PlayerAmount.ToString() + "-PLAYER FREE-FOR-ALL";
					this.lockedTextB = "NOT SUPPORTED";
				}
				this.Locked = this.Data.MaxFFAPlayers < TFGame.PlayerAmount;
			}

			if (this.Locked)
			{
				Image lockImage = new Image(TFGame.MenuAtlas["map/smallLock"]);
				lockImage.CenterOrigin();
				lockImage.Position = new Vector2(0f, -14f);
				this.Add(lockImage);

				// lockedSine exists only when locked, and messageLerp rises only while Locked, so
				// Render never reads it while null.
				this.lockedSine = new SineWave(120);
				this.Add(this.lockedSine);
			}
		}

		public override void Update()
		{
			base.Update();

			if (this.Locked)
			{
				// Fades in over about 10 steps of 0.1 and fades out twice as fast.
				if (this.Selected)
					this.messageLerp = Calc.Approach(this.messageLerp, 1f, 0.1f * Engine.TimeMult);
				else
					this.messageLerp = Calc.Approach(this.messageLerp, 0f, 0.2f * Engine.TimeMult);
			}

			// Comparing with last frame's wasSelected opens the portal once, on the frame
			// selection begins.
			if (this.Selected && !this.wasSelected && this.Data.WorkshopDarkWorld)
			{
				WorkshopPortal.Open(Map, this, this.Data.Position);
			}
			this.wasSelected = Selected;

		}

		bool wasSelected;

		public override void Render()
		{
			base.Render();

			if (this.messageLerp > 0f)
			{
				Subtexture subtexture = TFGame.MenuAtlas["map/lockedWindow"];
				// The window slides from 10 to 36 pixels above the button as messageLerp goes from
				// 0 to 1, then bobs up to 3 pixels with the sine.
				Vector2 vector = Vector2.Lerp(this.Position + new Vector2(0f, -10f), this.Position + new Vector2(0f, -36f), Ease.CubeOut(this.messageLerp));
				vector += Vector2.UnitY * this.lockedSine.Value * 3f;
				Draw.TextureCentered(subtexture, vector, Color.White * this.messageLerp);
				Draw.TextCentered(TFGame.Font, this.lockedTextA, vector + new Vector2(0f, -8f), Color.Black * this.messageLerp);
				Draw.TextCentered(TFGame.Font, this.lockedTextB, vector + new Vector2(0f, 0f), Color.Black * this.messageLerp);
			}
		}

		public override void OnConfirm()
		{
			this.Map.TweenOutButtons();
			var settings = MainMenu.VersusMatchSettings;
			
			if (this.Data.ShouldOfferRecommendedMode)
				this.Map.Add<WorkshopModeOverlay>(new WorkshopModeOverlay(this, false));
			else
				this.Map.Add<WorkshopMapLoader>(new WorkshopMapLoader(this.Map, this.Data, false));
		}
	}
}
