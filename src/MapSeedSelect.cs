/*
 * Shows a popup for editing MapScene.CustomSeed one decimal digit at a time. The constructor lays
 * out nine digit images at zero scale. StartSequence fades the window in and pops the digits in
 * one by one before enabling input. Update moves the cursor across the digits and steps the chosen
 * digit up or down with wraparound, redrawing its icon from the seed. Confirming notifies the
 * MapButton and backing out does not; both run EndSequence, which shrinks everything and removes
 * the entity.
 */
using System;
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class MapSeedSelect : Entity
	{
		private const int iconsTotal = 9;

		private const float iconsAtY = -20f;

		private const float iconsSepX = 14f;

		private const float iconsAtX = -56f;

		public bool Finished { get; private set; }

		/// <summary>
		/// Static, so the chosen digit persists between popups. It counts place value from 0, the
		/// ones digit, up to 8.
		/// </summary>
		private static int DigitSelect = 8;

		private MapButton Button;

		private bool canControl;

		private Image window;

		private Image[] digits;

		private Subtexture[] icons;

		private SineWave arrowSine;

		private Wiggler upWiggler;

		private Wiggler downWiggler;

		public MapSeedSelect(MapButton button) : base(0)
		{
			this.Depth = -1000;
			this.Button = button;
			this.Position = new Vector2(160f, 185f);
			this.window = new Image(TFGame.MenuAtlas["seedWindow"], null);
			this.window.JustifyOrigin(0.5f, 1f);
			this.window.Color = Color.Transparent;
			this.window.Visible = false;
			this.Add(this.window);
			this.Add(new Coroutine(this.StartSequence()));
			// Ten 12x10 cells cut side by side from the seedDigits texture, cell i at x = i * 12.
			this.icons = new Subtexture[10];
			for (int i = 0; i < 10; i++)
			{
				this.icons[i] = new Subtexture(TFGame.MenuAtlas["seedDigits"], i * 12, 0, 12, 10);
			}
			this.digits = new Image[9];
			// The image array runs left to right while digit numbers count from the ones place, so
			// digit i lives at index 8 - i, at x = -56 + 14 * index. Digit 0 sits at x 56 and
			// digit 8 at x -56. Each image is created before SetIconFromSeed reads it back through
			// the same index.
			for (int i = 0; i < 9; i++)
			{
				int d = 8 - i;
				this.digits[d] = new Image(this.icons[0], null);
				this.digits[d].CenterOrigin();
				this.digits[d].Scale = Vector2.Zero;
				this.digits[d].Position = new Vector2(-56f + 14f * (float)d, -20f);
				this.Add(this.digits[d]);
				this.SetIconFromSeed(i);
			}
			this.arrowSine = new SineWave(60);
			this.Add(this.arrowSine);
			this.upWiggler = Wiggler.Create(20, 3f, null, null);
			this.Add(this.upWiggler);
			this.downWiggler = Wiggler.Create(20, 3f, null, null);
			this.Add(this.downWiggler);
		}

		public override void Update()
		{
			base.Update();
			if (this.canControl)
			{
				if (MenuInput.Left)
				{
					// Left raises the place value, moving the cursor leftwards on screen, and
					// wraps from 8 to 9 % 9 = 0; Right wraps from 0 to (0 - 1 + 9) % 9 = 8.
					MapSeedSelect.DigitSelect = (MapSeedSelect.DigitSelect + 1) % 9;
					this.WiggleIcon(MapSeedSelect.DigitSelect);
					Sounds.ui_move2.Play(160f, 1f);
				}
				else if (MenuInput.Right)
				{
					MapSeedSelect.DigitSelect = (MapSeedSelect.DigitSelect - 1 + 9) % 9;
					this.WiggleIcon(MapSeedSelect.DigitSelect);
					Sounds.ui_move2.Play(160f, 1f);
				}
				if (MenuInput.Up)
				{
					this.AddToDigitOfSeed(MapSeedSelect.DigitSelect, 1);
					this.SetIconFromSeed(MapSeedSelect.DigitSelect);
					this.WiggleIcon(MapSeedSelect.DigitSelect);
					this.upWiggler.Start();
					Sounds.ui_seedSfx.Play(160f, 1f);
				}
				else if (MenuInput.Down)
				{
					this.AddToDigitOfSeed(MapSeedSelect.DigitSelect, -1);
					this.SetIconFromSeed(MapSeedSelect.DigitSelect);
					this.WiggleIcon(MapSeedSelect.DigitSelect);
					this.downWiggler.Start();
					Sounds.ui_seedSfx.Play(160f, 1f);
				}
				if (MenuInput.ConfirmOrStart)
				{
					// Clearing canControl stops input during the closing animation, and the return
					// keeps Back from also being handled this frame.
					this.Finished = true;
					this.canControl = false;
					(base.Scene as MapScene).SeedSelector = null;
					this.Add(new Coroutine(this.EndSequence()));
					this.Button.Confirmed();
					return;
				}
				if (MenuInput.Back)
				{
					// Backing out skips Finished and Button.Confirmed; EndSequence still clears
					// the scene's SeedSelector.
					this.canControl = false;
					this.Add(new Coroutine(this.EndSequence()));
					Sounds.ui_clickBack.Play(160f, 1f);
				}
			}
		}

		public override void Render()
		{
			this.window.Render();
			Image image;
			foreach (Image digit in this.digits)
			{
				image = digit;
				image.DrawOutline(1);
			}
			base.Render();
			if (this.canControl)
			{
				// The arrows sit above and below the selected column and bob in opposite
				// directions with the sine. A wiggler pushes the pressed arrow outward, and the
				// lower arrow is the same texture flipped by a -1 vertical scale.
				int d = 8 - MapSeedSelect.DigitSelect;
				Vector2 position = new Vector2(-56f + 14f * (float)d, -29f + 1.5f * this.arrowSine.Value - this.upWiggler.Value * 2f);
				Vector2 vector2 = new Vector2(-56f + 14f * (float)d, -10f - 1.5f * this.arrowSine.Value + this.downWiggler.Value * 2f);
				Draw.TextureJustify(TFGame.MenuAtlas["seedArrow"], this.Position + position, Color.White, Vector2.One, 0f, new Vector2(0.5f, 1f));
				Draw.TextureJustify(TFGame.MenuAtlas["seedArrow"], this.Position + vector2, Color.White, new Vector2(1f, -1f), 0f, new Vector2(0.5f, 1f));
			}
		}

		private IEnumerator StartSequence()
		{
			Tween summon = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 10, true);
			summon.OnUpdate = delegate(Tween t)
			{
				this.window.Color = Color.Lerp(Color.Transparent, Color.White, t.Percent);
				this.window.Position = Vector2.Lerp(Vector2.UnitY * 10f, Vector2.Zero, t.Eased);
			};
			this.Add(summon);
			// The wait of 10 matches the tween's length, so the digits pop in after the window
			// settles, each getting a scale wiggler 2 apart before input is enabled.
			yield return 10;

			Image[] array = this.digits;
			for (int i = 0; i < array.Length; i++)
			{
				Image icon = array[i];
				Wiggler iconWiggler = Wiggler.Create(20, 4f, null, (float f) => icon.Scale = (1f - 0.2f * f) * Vector2.One, true, true);
				this.Add(iconWiggler);
				yield return 2;
			}
			this.canControl = true;
			yield break;
		}

		private IEnumerator EndSequence()
		{
			(base.Scene as MapScene).SeedSelector = null;
			Tween hideTween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 10, true);
			hideTween.OnUpdate = delegate(Tween t)
			{
				this.window.Color = Color.Lerp(Color.Transparent, Color.White, 1f - t.Percent);
				this.window.Position = Vector2.Lerp(Vector2.UnitY * 10f, Vector2.Zero, 1f - t.Eased);
				Image image;
				Image[] images = this.digits;
				for (int i = 0; i < images.Length; i++)
				{
					image = images[i];
					// The digits sink from y -20 to -10 and shrink to nothing as the window fades.
					image.Y = MathHelper.Lerp(-20f, -10f, t.Eased);
					image.Scale = Vector2.One * (1f - t.Eased);
				}
			};
			this.Add(hideTween);
			yield return 10;

			this.RemoveSelf();
			yield break;
		}

		public void WiggleIcon(int digit)
		{
			// Maps the digit number to its image at index 8 - digit, then wiggles its scale and a
			// tilt of up to 10 degrees, converted to radians.
			Image d = this.digits[8 - digit];
			Wiggler wiggler = Wiggler.Create(20, 4f, null, (float f) => {
				d.Scale = (1f - 0.2f * f) * Vector2.One;
				d.Rotation = f * -10f * 0.017453292f;
			}, true, true);
			this.Add(wiggler);
		}

		public void SetIconFromSeed(int digit)
		{
			int digitOfSeed = this.GetDigitOfSeed(digit);
			this.digits[8 - digit].SwapSubtexture(new Subtexture(TFGame.MenuAtlas["seedDigits"], digitOfSeed * 12, 0, 12, 10), null);
		}

		public int GetDigitOfSeed(int digit)
		{
			// Keeps the lowest digit + 1 places, then drops the lower ones: seed 123456789 with
			// digit 2 gives 123456789 % 1000 = 789, and 789 / 100 = 7. The largest power used,
			// 10^9, still fits an int.
			int seed = MapScene.CustomSeed % (int)Math.Pow(10, digit + 1);
			seed /= (int)Math.Pow(10, digit);
			return seed;
		}

		public void SetDigitOfSeed(int digit, int setTo)
		{
			int i = this.GetDigitOfSeed(digit);
			// Removes the old digit's share and adds the new one: changing digit 2 of 789 from 7
			// to 3 gives 789 - 700 + 300 = 389.
			MapScene.CustomSeed = MapScene.CustomSeed - i * (int)Math.Pow(10, digit);
			MapScene.CustomSeed = MapScene.CustomSeed + setTo * (int)Math.Pow(10, digit);
		}

		public void AddToDigitOfSeed(int digit, int add)
		{
			int digit2 = this.GetDigitOfSeed(digit);
			digit2 += add;
			// Adding 10 before the modulo keeps a step below 0 in range: 0 - 1 + 10 = 9, while 9 +
			// 1 + 10 = 20 wraps to 0.
			digit2 += 10;
			digit2 %= 10;
			this.SetDigitOfSeed(digit, digit2);
		}
	}
}
