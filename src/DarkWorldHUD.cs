/*
 * Draws the dark world heads-up display: a row of life gems for a lone player and, once boss mode
 * starts, a boss health bar. Both slide in and out through the hudEase and bossEase factors, which
 * tweens write and Render reads. The constructor schedules the gem slide-in and builds one gem per
 * extra life. EnterBossMode must run before the boss bar is updated or drawn, since it creates the
 * bar sprites. Update walks the shown health values toward the logic's BossHealth in stages,
 * Render turns them into pixel widths, and SpendLife and LoseLives take gems out of the list and
 * animate them away.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace TowerFall
{
	public class DarkWorldHUD : HUD
	{
		public DarkWorldRoundLogic DarkWorld;
		public DarkWorldSessionState Stats;

		static readonly Color TextColor = Calc.HexToColor("EAC831");
		List<Sprite<int>> gems;

		/// <summary>
		/// Stays false until EnterBossMode, so Update and Render skip the unbuilt bar sprites until
		/// then.
		/// </summary>
		bool bossMode;
		/// <summary>
		/// Shown health of the front bar and of the trailing back bar; both start at the boss's
		/// health and only ever move down toward it.
		/// </summary>
		float drawBossHealth;
		float drawBossHealthBG;
		/// <summary>
		/// Frames the back bar waits after the front bar last moved; it is reset to 30 on every
		/// frame the front bar drains.
		/// </summary>
		float bgHealthCounter;
		float maxHealth;
		/// <summary>
		/// Intro fill of the bar from 0 to 1; while it is below 1 it replaces the health-based
		/// widths in Render.
		/// </summary>
		float healthFill;
		SpritePart<int> healthFrontSprite;
		SpritePart<int> healthBackSprite;

		public DarkWorldHUD(DarkWorldRoundLogic darkWorld)
		{
			DarkWorld = darkWorld;
			Stats = darkWorld.Session.DarkWorldState;

			// After 60 frames a 30-frame tween slides the gems in by raising hudEase from 0 to 1.
			Alarm.Set(this, 60, delegate() {
				var tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
				tween.OnUpdate = delegate(Tween t) {
					hudEase = t.Eased;
				};
				Add(tween);
			}, Alarm.AlarmMode.Oneshot);

			// Gems exist only with exactly one player and a valid first player; otherwise gems
			// stays null and Render skips them.
			if (TFGame.PlayerAmount == 1)
			{
				// Gems
				int p = TFGame.FirstPlayer;
				if (p != -1)
				{
					var data = ArcherData.Get(TFGame.Characters[p], TFGame.AltSelect[p]);
					gems = new List<Sprite<int>>();
					for (int i = 0; i < Stats.ExtraLives; i++)
					{
						var sprite = TFGame.SpriteData.GetSpriteInt(data.Gems.Gameplay);
						// Gems sit 10 pixels apart from x=8, so the third gem (i=2) is at x=28;
						// Render overwrites Y each frame.
						sprite.X = 8 + 10 * i;
						sprite.Y = 20;
						sprite.Play(0, false);
						gems.Add(sprite);
						Add(sprite);
					}
				}
			}
		}


		public void EnterBossMode()
		{
			healthFrontSprite = new SpritePart<int>(TFGame.MenuAtlas["bossHud/hudFullAnim"], 50, 8, 0);
			healthFrontSprite.Add(0, 0.1f, new int[5] { 0, 1, 2, 3, 4 });
			healthFrontSprite.Play(0, false);

			healthBackSprite = new SpritePart<int>(TFGame.MenuAtlas["bossHud/hudAnimHit"], 50, 8, 0);
			healthBackSprite.Add(0, 0.1f, new int[5] { 0, 1, 2, 3, 4 });
			healthBackSprite.Play(0, false);

			Sounds.sfx_bossHealthbar.Play(160);

			bossMode = true;
			// Both shown values start at the current health, so no drain plays when the bar
			// appears.
			drawBossHealth = drawBossHealthBG = DarkWorld.BossHealth;
			maxHealth = DarkWorld.MaxBossHealth;

			var tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
			tween.OnUpdate = delegate(Tween t) {
				bossEase = t.Eased;
			};
			Add(tween);
		}

		public override void Update()
		{
			base.Update();

			if (bossMode)
			{
				healthBackSprite.Update();
				healthFrontSprite.Update();

				// Stages run in order: first the intro fill, which starts only once bossEase
				// reaches 1 and grows 0.006 per frame (about 167 frames). Then the front bar
				// drains 0.5 per frame, holding the back bar. Thirty frames after the front bar
				// stops, the back bar drains 0.05 per frame, so a 10-point hit takes 20 frames in
				// front and 200 behind.
				if (healthFill < 1)
				{
					if (bossEase == 1)
						healthFill = Calc.Approach(healthFill, 1, 0.006f * Engine.TimeMult);
				}
				else if (drawBossHealth > DarkWorld.BossHealth)
				{
					drawBossHealth = Calc.Approach(drawBossHealth, DarkWorld.BossHealth, 0.5f * Engine.TimeMult);
					bgHealthCounter = 30;
				}
				else if (bgHealthCounter > 0)
					bgHealthCounter -= Engine.TimeMult;
				else if (drawBossHealthBG > DarkWorld.BossHealth)
					drawBossHealthBG = Calc.Approach(drawBossHealthBG, DarkWorld.BossHealth, 0.05f * Engine.TimeMult);
			}
		}

		float hudEase;
		float bossEase;
		public override void Render()
		{
			if (gems != null)
			{
				// Slides from -29, above the screen, to 13; at hudEase 0.5 that is -8, and the
				// ceiling keeps it on whole pixels.
				float gemsY = MathHelper.Lerp(-29, 13, hudEase);
				gemsY = (int)Math.Ceiling(gemsY);
				foreach (var gem in gems)
					gem.Y = gemsY;
			}

			// Gems are drawn here after their Y is set, and the boss bar is drawn over them.
			base.Render();

			if (bossMode)
			{
				float bossHealthY = (float)Math.Round(MathHelper.Lerp(-8, 8, bossEase));

				// The bar spans 196 pixels; for example 30 of 60 health gives hpEnd 98, and during
				// the intro fill the front bar grows from 0 while the back bar is hidden.
				float hpEnd;
				if (healthFill < 1)
					hpEnd = healthFill * 196;
				else
					hpEnd = (drawBossHealth / maxHealth) * 196;
				float hpStart;
				if (healthFill < 1)
					hpStart = 0;
				else
					hpStart = (drawBossHealthBG / maxHealth) * 196;

				// Back plate
				Draw.Texture(
					TFGame.MenuAtlas["bossHud/hudBottom"],
					new Vector2(60, bossHealthY),
					Color.White
				);

				// Bg bar
				healthBackSprite.Y = bossHealthY;
				float i;
				// The bar is tiled with sprite-wide slices from x=62, the last slice clipped by
				// DrawWidth; with a 50-pixel sprite and 98 pixels, slices go at 62 and 112, the
				// second drawn at 48/50.
				for (i = 0; i < hpStart; i += healthBackSprite.Width)
				{
					float width = (int)Math.Min(healthBackSprite.Width, hpStart - i);
					healthBackSprite.DrawWidth = width / healthBackSprite.Width;
					healthBackSprite.X = 62 + i;
					healthBackSprite.Render();
				}

				// Fg bar
				healthFrontSprite.Y = bossHealthY;
				for (i = 0; i < hpEnd; i += healthFrontSprite.Width)
				{
					float width = (int)Math.Min(healthFrontSprite.Width, hpEnd - i);
					healthFrontSprite.DrawWidth = width / healthFrontSprite.Width;
					healthFrontSprite.X = 62 + i;
					healthFrontSprite.Render();
				}

				// Front Plate
				Draw.Texture(
					TFGame.MenuAtlas["bossHud/hudTop"],
					new Vector2(59, bossHealthY - 1),
					Color.White
				);
			}

			if (DarkWorld.Control.Portal != null)
				DarkWorld.Control.Portal.HUDRender();
		}

		public void TweenOut()
		{
			// Runs only when the gems are fully shown; the boss bar joins the slide-out only if it
			// was fully in at the moment of the call.
			if (hudEase == 1)
			{
				bool tweenBoss = bossEase == 1;
				var tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 30, true);
				tween.OnUpdate = delegate(Tween t) {
					hudEase = 1 - t.Eased;
					if (tweenBoss)
						bossEase = 1 - t.Eased;
				};
				Add(tween);
			}
		}

		public void TweenBossOut()
		{
			var tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 30, true);
			tween.OnUpdate = delegate(Tween t) {
				bossEase = 1 - t.Eased;
			};
			Add(tween);
		}

		/// <summary>
		/// Takes the rightmost gem, flies it to 40 pixels above the reviver (but no higher than
		/// y=30) while doubling its size and spinning once. After a 10-frame pause it drops to 10
		/// pixels above the reviver, shrinks to nothing and is removed.
		/// </summary>
		public void SpendLife(TeamReviver reviver)
		{
			Sounds.sfx_respawn1Gem.Play(160);

			var sprite = gems[gems.Count - 1];
			gems.RemoveAt(gems.Count - 1);

			Vector2 start = sprite.Position;
			Vector2 end = reviver.Position + (Vector2.UnitY * -40);
			end.Y = Math.Max(end.Y, 30);

			var tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeInOut, 30, true);
			tween.OnUpdate = delegate(Tween t) {
				sprite.Position = Vector2.Lerp(start, end, t.Eased);
				sprite.Scale = Vector2.One * MathHelper.Lerp(1, 2, t.Eased);
				sprite.Rotation = -MathHelper.TwoPi * t.Eased;
			};
			tween.OnComplete = delegate(Tween t) {
				// Come down tween
				Alarm.Set(this, 10, delegate() {
					var tween2 = Tween.Create(Tween.TweenMode.Oneshot, Ease.BackIn, 20, true);
					Vector2 final = reviver.Position + (Vector2.UnitY * -10);
					tween2.OnUpdate = delegate(Tween tt) {
						// Position moves on the linear Percent while scale follows the BackIn
						// curve.
						sprite.Position = Vector2.Lerp(end, final, tt.Percent);
						sprite.Scale = Vector2.One * MathHelper.Lerp(2, 0, tt.Eased);
					};
					tween2.OnComplete = delegate(Tween tt) {
						Remove(sprite);
					};
					Add(tween2);
				}, Alarm.AlarmMode.Oneshot);
			};
			Add(tween);
		}

		/// <summary>
		/// Each gem arcs down and to the left while spinning twice; the rightmost goes first with
		/// 30 frames and each one further left takes 4 frames longer.
		/// </summary>
		public void LoseLives()
		{
			for (int i = 0; i < gems.Count; i++)
			{
				var sprite = gems[gems.Count - 1 - i];

				var bezier = new Bezier {
					Begin = sprite.Position,
					End = sprite.Position + new Vector2(-60, 40),
					Control = sprite.Position + new Vector2(40, 10)
				};

				var tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.SineIn, 30 + i * 4, true);
				tween.OnUpdate = delegate(Tween t) {
					sprite.Position = bezier.GetPoint(t.Eased);
					sprite.Rotation = -MathHelper.TwoPi * 2 * Ease.SineOut(t.Percent);
				};
				Add(tween);
			}

			gems.Clear();
		}
	}
}
