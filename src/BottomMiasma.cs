/*
 * Runs a rising and falling band of miasma along the bottom of a 320-pixel-wide level that hurts
 * any player it touches. The constructor builds a zero-height hitbox, a row of surface sprites,
 * two sine waves and a silent sound loop, and starts a coroutine. The coroutine changes only
 * Percent, through tweens. Update, Render and DrawLight then derive from Percent the sound volume,
 * hitbox height, surface height, fill, tentacle alpha and light. Dissipate swaps the coroutine for
 * one that drains Percent back to -0.1 and then removes the entity.
 */
using System;
using System.Collections;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
	public class BottomMiasma : LevelEntity
	{
		public enum Modes
		{
			DreadwoodBoss
		}

		private static readonly Color Color = Calc.HexToColor("38004C") * 0.6f;
		private static readonly Color Light = Calc.Invert(Calc.HexToColor("7700C2"));
		private Coroutine coroutine;
		private bool dissipating;
		private Hitbox hitbox;
		private Sprite<int>[] sprites;
		private SineWave sine;
		private SineWave tentaclesSine;
		private Subtexture tentaclesSub;
		/// <summary>
		/// Level of the miasma: -0.1 is fully hidden, and each 0.1 adds 12 px of hitbox height
		/// (Percent * 120). At the peak of 0.28 the hitbox is 0.28 * 120 - 5 = 28.6 px tall.
		/// </summary>
		public float Percent = -0.1f;

		public BottomMiasma(BottomMiasma.Modes mode) : base(Vector2.Zero)
		{
			LayerIndex = 0;
			Depth = -600;
			Tag(new[]
			{
				GameTags.PlayerCollider,
				GameTags.LightSource
			});
			// Starts at zero height; Update resizes it every frame from Percent.
			Collider = hitbox = new Hitbox(320f, 0f);
			Collidable = false;
			Add(coroutine = new Coroutine(DreadwoodBossSequence()));
			Sprite<int> spriteInt = TFGame.SpriteData.GetSpriteInt("MiasmaSurface");
			// One sprite per started sprite width across 320 px, so a 64-px sprite would give 5.
			var spriteCount = (int)Math.Ceiling(320f / spriteInt.Width);
			sprites = new Sprite<int>[spriteCount];
			for (var i = 0; i < spriteCount; i++)
			{
				Add(sprites[i] = TFGame.SpriteData.GetSpriteInt("MiasmaSurface"));
				sprites[i].Play(0);
				sprites[i].X = i * spriteInt.Width;
				// Each sprite is turned a half turn below, so it is placed one width further right
				// than its slot index alone gives.
				sprites[i].X += spriteInt.Width;
				sprites[i].Y = 250f;
				sprites[i].Rotation = -3.1415927f;
			}
			sine = new SineWave(100);
			Add(sine);
			tentaclesSine = new SineWave(240);
			tentaclesSine.StartDown();
			Add(tentaclesSine);
			tentaclesSub = TFGame.Atlas["miasma/tentaclesH"];
			// The loop starts silent and keeps playing; Update raises its volume as Percent grows.
			Sounds.sfx_miasmaLoop.SetVolume(0f);
			Sounds.sfx_miasmaLoop.Play(160f, 1f);
		}

		private IEnumerator DreadwoodBossSequence()
		{
			// Peak level of every rise in the loop.
			var percent = 0.28f;
			// Intro over 180 frames from -0.1 to 0. Collision switches on at frame 120, but the
			// hitbox height stays 0 while Percent is at or below 0.
			var tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 180);
			tween.OnUpdate = delegate(Tween t)
			{
				Percent = MathHelper.Lerp(-0.1f, 0f, t.Eased);
			};
			Add(tween);
			yield return 120;
			Collidable = true;
			yield return 60;
			while (true)
			{
				// Captured so the first rise starts from wherever the intro left Percent.
				var start = Percent;
				tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeInOut, 240);
				tween.OnUpdate = delegate(Tween t)
				{
					Percent = MathHelper.Lerp(start, percent, t.Eased);
				};
				Add(tween);
				yield return 240;
				tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeInOut, 240);
				tween.OnUpdate = delegate(Tween t)
				{
					Percent = MathHelper.Lerp(percent, 0f, t.Eased);
				};
				Add(tween);
				// The fall tween lasts 240 frames, so Percent rests at 0 for 120 frames before the
				// next rise.
				yield return 360;
			}
		}

		public override void Update()
		{
			base.Update();
			// Volume ramps from 0 at Percent -0.1 to 1 at 0.2. For example, Percent 0.05 gives
			// 0.5.
			Sounds.sfx_miasmaLoop.SetVolume(MathHelper.Clamp((Percent + 0.1f) / 0.3f, 0f, 1f));
			// Height is set before Bottom, so the box grows upward from the screen bottom at y
			// 240.
			hitbox.Height = Math.Max(0f, Percent * 120f - 5f);
			hitbox.Bottom = 240f;
			for (var i = 0; i < sprites.Length; i++)
			{
				// Each sprite is a quarter-pi step further along the shared sine, which makes the
				// surface ripple by up to 3 px.
				var bob = sine.ValueOffset(i * 0.7853982f) * 3f;
				// The surface sits 7 px below the hitbox top, before the bob is added. At Percent
				// 0 that puts it at y 252, under the screen bottom.
				sprites[i].Y = 240f - (Percent * 120f - 12f + bob);
			}
		}

		public override void Render()
		{
			base.Render();
			var originY = sprites[0].Origin.Y;
			var spriteWidth = sprites[0].Width;
			for (var i = 0; i < sprites.Length; i++)
			{
				// Fills 240 px downward from each surface sprite, so the body follows that
				// sprite's bob.
				Draw.Rect(i * spriteWidth, sprites[i].Y + originY, spriteWidth, 240f, Color);
			}
			// Fades in like the sound volume and pulses with tentaclesSine around a base of 0.5.
			var tentaclesAlpha = MathHelper.Clamp((Percent + 0.1f) / 0.3f, 0f, 1f) * (0.5f + 0.2f * tentaclesSine.Value);
			// Centres the tentacle texture on the 320-px width.
			var x = 160 - tentaclesSub.Width / 2;
			Draw.SineTextureV(tentaclesSub, new Vector2(x, 244 - tentaclesSub.Height), Vector2.Zero, Vector2.One, 0f, Color.White * tentaclesAlpha, SpriteEffects.None, sine.Value, 4f, 4, 0.7853982f);
		}

		private IEnumerator DissipateSequence()
		{
			Collidable = false;
			dissipating = true;
			// Drops the rise and fall tweens so they cannot overwrite Percent while it drains.
			Remove<Tween>();
			var startY = Percent;
			// Drain time scales with the level, with a floor of 20 frames. For example, Percent
			// 0.28 gives 16, so 20 frames are used.
			var tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeInOut, Math.Max(20, (int)(60f * Percent)));
			tween.OnUpdate = delegate(Tween t)
			{
				Percent = MathHelper.Lerp(startY, 0f - 0.1f, t.Eased);
			};
			Add(tween);
			// Waits longer than the drain tween so the fade finishes before removal.
			yield return 100;
			RemoveSelf();
		}

		public void Dissipate()
		{
			// Guard that keeps repeat calls from restarting the drain.
			if (!dissipating)
			{
				coroutine.Replace(DissipateSequence());
			}
		}

		public override void OnPlayerCollide(Player player)
		{
			if (player.CanHurt)
			{
				// Reports the hit at a point 20 px below the player.
				player.Hurt(DeathCause.Miasma, player.Position + Vector2.UnitY * 20f, -1);
			}
		}

		public override void DrawLight(LightingLayer layer)
		{
			// Reaches full alpha already at Percent 0, across the range -0.1 to 0.
			var alpha = MathHelper.Clamp((Percent + 0.1f) / 0.1f, 0f, 1f);
			var bandHeight = 6 + (int)(layer.Sine * 1f);
			// The solid light block starts one band height above the hitbox top, raised by 2 px.
			var bandY = (int)(hitbox.Top - 2f) - bandHeight;
			Draw.Rect(0f, bandY, 320f, 140f, Light * alpha);
			// Stacks bands upward with fades 0.8, 0.7 and so on down to 0.1, which makes 8 bands,
			// each band height tall and swaying with layer.Sine.
			for (var fade = 0.8f; fade > 0.05f; fade -= 0.1f)
			{
				bandY -= bandHeight;
				Draw.Rect(0f, bandY, 320f, bandHeight, Light * fade * alpha);
			}
		}
	}
}
