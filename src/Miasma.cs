/*
 * Draws and runs the poisonous walls that close in from the left and right screen edges and hurt
 * any player they touch. Percent is how much of the 160 px half-width each wall covers, and
 * SideWeight shifts coverage toward one side. Update turns both values into hitbox widths, surface
 * sprite positions and loop volume. The mode picks a coroutine that tweens those values over time,
 * and Dissipate swaps in a retreat-and-remove sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TowerFall
{
	public class Miasma : LevelEntity
	{
		public enum Modes
		{
			Versus,
			TheAmaranthBoss,
            CataclysmBoss,
		}

		/// <summary>
		/// Fill colour for the wall bodies. Light is an inverted colour used on the lighting layer.
		/// </summary>
		private static readonly Color Color = Calc.HexToColor("38004C") * 0.6f;
		private static readonly Color Light = Calc.Invert(Calc.HexToColor("7700C2"));
		public bool NervesOfSteelCheck;
		
		/// <summary>
		/// Starts at -0.1, which gives zero hitbox width and silent audio. The Versus sequence
		/// later pushes it to 1.05, where the walls meet.
		/// </summary>
		public float Percent = -0.1f;
		private Coroutine coroutine;
		public float SideWeight = 0f;
		private bool dissipating;

		private Hitbox leftHitbox;
		private Hitbox rightHitbox;
		private Sprite<int>[] leftSprites;
		private Sprite<int>[] rightSprites;
		private SineWave sine;
		private SineWave tentaclesSine;

        public Miasma(Modes mode)
            : base(Vector2.Zero)
		{
			LayerIndex = 0;
			Depth = -600;
			Tag(GameTags.PlayerCollider, GameTags.LightSource);
			// Both hitboxes are 240 px tall. The right one is anchored to the right edge each
			// frame in Update.
			Collider = new ColliderList(leftHitbox = new Hitbox(0f, 240f, 0f, 0f), rightHitbox = new Hitbox(0f, 240f, 320f, 0f));

			// Harmless until its sequence enables collision 120 frames in.
			Collidable = false;
			switch (mode)
			{
				case Modes.TheAmaranthBoss:
					coroutine = new Coroutine(TheAmaranthBossSequence());
					Add(coroutine);
					break;
				case Modes.CataclysmBoss:
					coroutine = new Coroutine(CataclysmBossSequence());
					Add(coroutine);
					break;
				default:
					coroutine = new Coroutine(Sequence());
					Add(coroutine);
					break;
			}
			// The coroutine is kept after finishing so Dissipate can always Replace it, even after
			// the Cataclysm sequence has ended.
			coroutine.RemoveOnComplete = false;

			Sprite<int> spr = TFGame.SpriteData.GetSpriteInt("MiasmaSurface");
			// Enough surface tiles, each spr.Width long, to cover the 240 px height. The tiles are
			// rotated to stand vertical along each wall.
			int spriteCount = (int)Math.Ceiling(240f / spr.Width);
			leftSprites = new Sprite<int>[spriteCount];
			rightSprites = new Sprite<int>[spriteCount];
			for (int i = 0; i < spriteCount; i++)
			{
				Sprite<int> sprite;
				leftSprites[i] = sprite = TFGame.SpriteData.GetSpriteInt("MiasmaSurface");
				Add(sprite);
				rightSprites[i] = sprite = TFGame.SpriteData.GetSpriteInt("MiasmaSurface");
				Add(sprite);
				leftSprites[i].Play(0, false);
				rightSprites[i].Play(0, false);
				leftSprites[i].Y = (rightSprites[i].Y = i * spr.Width);
				leftSprites[i].Y += spr.Width;
				leftSprites[i].X = -10f;
				rightSprites[i].X = 330f;
				leftSprites[i].Rotation = -((float)Math.PI / 2f);
				rightSprites[i].Rotation = ((float)Math.PI / 2f);
			}
			sine = new SineWave(100);
			Add(sine);
			tentaclesSine = new SineWave(240);
			tentaclesSine.StartDown();
			Add(tentaclesSine);
			// The loop starts silent and is raised in Update as Percent grows.
			Sounds.sfx_miasmaLoop.SetVolume(0f);
			Sounds.sfx_miasmaLoop.Play(160f, 1f);
		}

		private IEnumerator Sequence()
		{
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 540, true);
			tween.OnUpdate = TweenPercentVersus;
			Add(tween);

			// The first tween lasts 540 frames, and the waits here also add up to 540 frames. The
			// next tween therefore starts as this one ends.
			yield return 2 * 60;
			Collidable = true;
			yield return 7 * 60;

			tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 3 * 60, true);
			tween.OnUpdate = TweenPercentVersus2;
			Add(tween);
			yield return 3 * 60;
			// Set after the retreat to 0.15 ends. The final 660-frame push to 1.05 makes the walls
			// overlap. The last tween pulls them back to -0.1.
			NervesOfSteelCheck = true;

			tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeInOut, 11 * 60, true);
			tween.OnUpdate = TweenPercentVersus3;
			Add(tween);
			yield return 11 * 60;

			tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 4 * 60, true);
			tween.OnUpdate = TweenPercentVersus4;
			Add(tween);
		}

		private IEnumerator DissipateSequence()
		{
			Collidable = false;
			dissipating = true;
			// Removes running tweens so they stop writing Percent while it eases back.
			Remove<Tween>();
			float startX = Percent;
			float startSide = SideWeight;
			// Duration grows with coverage. Percent 1.05 gives 63 frames; 0.15 gives 9, which is
			// raised to the 20-frame minimum.
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeInOut, Math.Max(20, (int)(60f * Percent)), true);
			tween.OnUpdate = delegate (Tween t)
				{
					Percent = MathHelper.Lerp(startX, -0.1f, t.Eased);
					SideWeight = MathHelper.Lerp(startSide, 0f, t.Eased);
				};
			Add(tween);

			// Waits past the longest possible tween before removal.
			yield return 100;
			RemoveSelf();
		}

		public override void Update()
		{
			base.Update();
			// Volume goes from 0 at Percent -0.1 to full at 0.2.
			Sounds.sfx_miasmaLoop.SetVolume(MathHelper.Clamp((Percent + 0.1f) / 0.3f, 0f, 1f));
			// Width is (Percent ± SideWeight)·160 − 5, floored at 0. For example, Percent 0.33
			// with no weight gives 47.8 px per side.
			this.leftHitbox.Width = Math.Max(0f, (Percent + SideWeight) * 160f - 5f);
			this.rightHitbox.Width = Math.Max(0f, (Percent - SideWeight) * 160f - 5f);
			// Re-anchors the right box after its width change so it grows leftward from the screen
			// edge.
			this.rightHitbox.Right = 320f;

			for (int i = 0; i < leftSprites.Length; i++)
			{
				// Each tile is phase-shifted by π/4 and moves up to 3 px, giving a rippling
				// surface.
				float sin = sine.ValueOffset((float)i * ((float)Math.PI / 4f)) * 3f;
				leftSprites[i].X = (Percent + SideWeight) * 160f - 12f + sin;
				rightSprites[i].X = 332f - ((Percent - SideWeight) * 160f) - sin;
			}
		}

		public override void Render()
		{
			base.Render();
			float surfaceOrigin = leftSprites[0].Origin.Y;
			float spriteWidth = leftSprites[0].Width;
			for (int i = 0; i < leftSprites.Length; i++)
			{
                // Fills from the screen edge up to each surface tile, less its origin, so the wall
                // body meets the wavy edge.
                Draw.Rect(0, i * spriteWidth, leftSprites[i].X - surfaceOrigin, spriteWidth, Color);
                Draw.Rect(rightSprites[i].X + surfaceOrigin, i * spriteWidth, 180, spriteWidth, Color);
			}
			
			// Tentacle opacity follows each side's own coverage and is modulated by tentaclesSine
			// between 0.3 and 0.7 of the clamped value.
			float tentacleAlpha = MathHelper.Clamp((Percent + SideWeight + 0.1f) / 0.3f, 0f, 1f) * (0.5f + (0.2f * tentaclesSine.Value));
            Draw.SineTextureV(TFGame.Atlas["miasma/tentacles"], -Vector2.UnitX * 4, Vector2.Zero, Vector2.One, 0f, Color.White * tentacleAlpha, SpriteEffects.FlipHorizontally, sine.Value, 4, 4, (float)Math.PI / 4f);

			tentacleAlpha = MathHelper.Clamp((Percent - SideWeight + 0.1f) / 0.3f, 0f, 1f) * (0.5f + (0.2f * tentaclesSine.Value));
            Draw.SineTextureV(TFGame.Atlas["miasma/tentacles"], Vector2.UnitX * 229f, Vector2.Zero, Vector2.One, 0f, Color.White * tentacleAlpha, SpriteEffects.None, sine.Value, 4, 4, (float)Math.PI / 4f);
        }

		public void Dissipate()
		{
			// The flag keeps repeated calls from restarting the retreat.
			if (!dissipating)
				coroutine.Replace(DissipateSequence());
		}

		public override void OnPlayerCollide(Player player)
		{
			// The hurt source is placed 1 px toward the player's side of the screen: left of the
			// player in the left half, right in the right half. No owner is credited.
			player.Hurt(DeathCause.Miasma, player.Position + ((player.X <= 160f) ? (-Vector2.UnitX) : (Vector2.UnitX)), -1, null);
		}

		public override void DrawLight(LightingLayer layer)
		{
			// Light fades in quickly, going from none at Percent -0.1 to full at 0.
			float alpha = MathHelper.Clamp((Percent + 0.1f) / 0.1f, 0f, 1f);

			// Band width is 6 plus the truncated lighting sine.
			int lastLight = 6 + (int)(layer.Sine * 1f);
			int x = (int)(this.leftHitbox.Right + 2f) + lastLight;
			Draw.Rect(0f, 0f, x, 240f, Light * alpha);
			// Eight bands at 0.8 down to 0.1 strength fade outward from the solid block. The right
			// side steps x before drawing, so its bands extend leftward.
			for (float i = 0.8f; i > 0.05f; i -= 0.1f)
			{
                Draw.Rect(x, 0, lastLight, 240, Light * i * alpha);
				x += lastLight;
			}
			
			x = (int)(this.rightHitbox.Left - 2f) - lastLight;
			Draw.Rect(x, 0f, 180, 240, Light * alpha);
			for (float i = 0.8f; i > 0.05f; i -= 0.1f)
			{
				x -= lastLight;
                Draw.Rect(x, 0, lastLight, 240, Light * i * alpha);
			}			
		}

		// VERSUS

		private void TweenPercentVersus(Tween t)
		{
			Percent = MathHelper.Lerp(-0.1f, 0.33f, t.Eased);
		}
		private void TweenPercentVersus2(Tween t)
		{
			Percent = MathHelper.Lerp(0.33f, 0.15f, t.Eased);
		}
		private void TweenPercentVersus3(Tween t)
		{
			Percent = MathHelper.Lerp(0.15f, 1.05f, t.Eased);
		}
		private void TweenPercentVersus4(Tween t)
		{
			Percent = MathHelper.Lerp(1.05f, -0.1f, t.Eased);
		}

		// THE AMARANTH BOSS
		
		private IEnumerator TheAmaranthBossSequence()
		{
			// Walls rise to 0.25 and become harmful after 120 frames. Then SideWeight sways
			// forever, in a 960-frame cycle, between ±0.25 in a randomly chosen direction. At full
			// sway one wall is 75 px wide and the other has zero width.
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 3 * 60, true);
			tween.OnUpdate = TweenPercentTheAmaranth;
			Add(tween);

			yield return 2 * 60;
			Collidable = true;
			yield return 60;

			int dir = Calc.Choose(Calc.Random, 1, -1);
			while (true)
			{
				tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 4 * 60, true);
				tween.OnUpdate = delegate (Tween t) { SideWeight = MathHelper.Lerp(0f, 0.25f * dir, t.Eased); };
				Add(tween);
				yield return 4 * 60;

				tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeInOut, 8 * 60, true);
				tween.OnUpdate = delegate (Tween t) { SideWeight = MathHelper.Lerp(0.25f * dir, -0.25f * dir, t.Eased); };
				Add(tween);
				yield return 8 * 60;

				tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 4 * 60, true);
				tween.OnUpdate = delegate (Tween t) { SideWeight = MathHelper.Lerp(-0.25f * dir, 0f, t.Eased); };
				Add(tween);
				yield return 4 * 60;
			}
		}

		private void TweenPercentTheAmaranth(Tween t)
		{
			Percent = MathHelper.Lerp(-0.1f, 0.25f, t.Eased);
		}

		// CATACLYSM BOSS

		private IEnumerator CataclysmBossSequence()
		{
			// Walls rise to 0.2 and become harmful after 120 frames. Nothing moves them after
			// that.
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 3 * 60, true);
			tween.OnUpdate = TweenPercentCataclysm;
			Add(tween);

			yield return 2 * 60;
			Collidable = true;
		}

		private void TweenPercentCataclysm(Tween t)
		{
			Percent = MathHelper.Lerp(-0.1f, 0.2f, t.Eased);
		}
	}
}
