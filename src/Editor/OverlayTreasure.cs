/*
 * Edits a tower's treasure mix. The display draws one coloured segment per treasure type across
 * 680 pixels, sized by its share of the spawn chances, and clicking a segment removes that type.
 * Preset buttons copy a versus tower's mask and special arrow rate, and the slider drags the arrow
 * chance in 5% steps. Changes go through the display's Refresh, which tweens the segments, has the
 * presets and slider re-check themselves, and marks the tower dirty. The slider must be built
 * before any Refresh, because its constructor is what sets display.Slider.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall.Editor
{
	public class OverlayTreasureDisplay : EditorUI
	{
		public const int TWEEN_TIME = 15;
		public const int TOTAL_WIDTH = 680;
		private const int HEIGHT = 40;

		public OverlayTreasureSlider Slider;

		/// <summary>
		/// Listed in display order, not mask order: entry 6 uses Arrow.Colors[2] because ApplyRates
		/// moves mask slot 2 to display slot 6.
		/// </summary>
		private static readonly Color[] Colors = new Color[] {
			Arrow.Colors[0],
			Arrow.Colors[1],
			Arrow.Colors[3],
			Arrow.Colors[4],
			Arrow.Colors[5],
			Arrow.Colors[6],
			Arrow.Colors[2],
			Arrow.Colors[8],
			Arrow.Colors[9],
			Arrow.Colors[10],
			Calc.HexToColor("FF3A89"),
			Color.White,
			Color.Gold,
			Calc.HexToColor("C2EAFF"),
			Color.Purple,
			Color.Purple,
			Color.Purple,
			Color.Purple,
			Color.Purple,
			Color.Red,
		};

		private float[] displayRates;
		private float[] tweenFromRates;
		private float[] tweenToRates;
		private Tween tween;
		private List<OverlayTreasurePreset> presets;
		private Subtexture[] icons;

		private int? lastMousedIndex;
		private int? mousedIndex;

		public OverlayTreasureDisplay (Vector2 position) : base(position, TOTAL_WIDTH, HEIGHT, -TOTAL_WIDTH / 2, 0)
		{
			Depth = 10;
			tween = Tween.Create(Tween.TweenMode.Persist, Ease.CubeOut, TWEEN_TIME, false);
			// Overwrites displayRates on every tween update, so Refresh must copy it before
			// starting a new tween.
			tween.OnUpdate = (Tween t) =>
			{
				for (int i = 0; i < displayRates.Length; i++)
					displayRates[i] = MathHelper.Lerp(tweenFromRates[i], tweenToRates[i], t.Eased);
			};
			Add(tween);

			icons = new Subtexture[]
			{
				TFGame.EditorAtlas["overlay/treasure/extraArrows"], // Normal Arrows
				TFGame.EditorAtlas["overlay/treasure/bombArrows"], // Bomb Arrows
				TFGame.EditorAtlas["overlay/treasure/laserArrows"], // Lazer Arrows
				TFGame.EditorAtlas["overlay/treasure/brambleArrows"], // Bramble Arrows
				TFGame.EditorAtlas["overlay/treasure/drillArrows"], // Drill Arrows
				TFGame.EditorAtlas["overlay/treasure/boltArrows"], // Bolt Arrows
				TFGame.EditorAtlas["overlay/treasure/superBombArrows"], // Super Bomb Arrows
				TFGame.EditorAtlas["overlay/treasure/featherArrows"], // Feather Arrows
				TFGame.EditorAtlas["overlay/treasure/triggerArrows"], // Toggle Bomb Arrows
				TFGame.EditorAtlas["overlay/treasure/prismArrows"], // Prism Arrows
				TFGame.EditorAtlas["overlay/treasure/shield"], // Shield
				TFGame.EditorAtlas["overlay/treasure/wings"], // Wings
				TFGame.EditorAtlas["overlay/treasure/speedBoots"], // Speed Boots
				TFGame.EditorAtlas["overlay/treasure/lookingGlass"], // LookingGlass
				TFGame.EditorAtlas["overlay/treasure/timeOrb"], // Earth Orb (Time Orb)
				TFGame.EditorAtlas["overlay/treasure/darkOrb"], // Dark Orb
				TFGame.EditorAtlas["overlay/treasure/lavaOrb"], // Lava Orb
				TFGame.EditorAtlas["overlay/treasure/scrollOrb"], // Scroll
				null,
				TFGame.EditorAtlas["overlay/treasure/bomb"], // Bomb
			};
		}

		public override void Added ()
		{
			base.Added();
			presets = Scene.Layers[LayerIndex].GetList<OverlayTreasurePreset>();
			// At first displayRates and tweenToRates are the same array; Refresh later gives
			// tweenToRates a fresh one.
			tweenToRates = displayRates = ApplyRates(Editor.Tower.TreasureMask);
		}

		public override void Render ()
		{
			base.Render();

			for (int i = 0; i <= 20; i++)
			{
				// Draws 21 ticks, one every 5% (34 pixels) from the left edge at X - 340. Every
				// tenth tick is tallest, other even ones are medium, and odd ones are short.
				Vector2 p = new Vector2(X - 340 + i * 0.05F * TOTAL_WIDTH, Y - 5);
				if (i % 10 == 0)
					Draw.Line(p, p + new Vector2(0, -22), Color.Gray * 0.5F);
				else if (i % 2 == 0)
					Draw.Line(p, p + new Vector2(0, -12), Color.Gray * 0.5F);
				else
					Draw.Line(p, p + new Vector2(0, -5), Color.Gray * 0.5F);
			}

			Vector2 position = new Vector2(X - 340, Y);
			for (int i = 0; i < displayRates.Length; i++)
			{
				// Truncating the left edge and rounding the width up keeps neighbouring segments
				// from leaving gaps.
				Draw.Rect((float)(int)position.X, position.Y, (float)Math.Ceiling(displayRates[i]), HEIGHT, Colors[i]);
				position.X += displayRates[i];
			}

			position = new Vector2(X - 340, Y);
			for (int i = 0; i < displayRates.Length; i++)
			{
				// Slot 18 is skipped because its icon entry is null.
				if (tweenToRates[i] > 0f && i != 18)
				{
					float scale = mousedIndex.HasValue && mousedIndex.Value == i ? 2.5F : 2F;
					// The target width decides placement: a narrow type gets its icon 50 pixels
					// below on a 30-pixel line. A wider type shows its icon inside the bar only
					// once the animated width reaches 28.
					if (tweenToRates[i] < 28) // Arrow number really small, draw depth line
					{
						Vector2 iconPos = position + new Vector2(displayRates[i] / 2f, HEIGHT / 2f);
						Vector2 linePosEnd = iconPos + Vector2.UnitY * 30;
						Draw.Line(iconPos, linePosEnd, Colors[i]);
						Draw.OutlineTextureCentered(icons[i], iconPos + Vector2.UnitY * 50, Color.White, Vector2.One * scale);
					}
					else if (displayRates[i] >= 28f) // Arrow number big enough, draw inside
					{
						Draw.OutlineTextureCentered(icons[i], position + new Vector2(displayRates[i] / 2f, HEIGHT / 2), Color.White, Vector2.One * scale);
					}
				}
				position.X += displayRates[i];
			}

			Draw.OutlineTextCentered(TFGame.Font, "PRESETS", new Vector2(600f, 535f), Color.White, 3f);
			Draw.Line(new Vector2(300, 547), new Vector2(900, 547), Color.White);
		}

		public void Refresh ()
		{
			// A mask with no entries other than slot 18 gets slot 0 set to 1, so the bar always
			// has something to show.
			if (IsTreasureEmpty())
				Editor.Tower.TreasureMask[0] = 1;
			// Without this copy, the start values would change while the tween writes into
			// displayRates.
			tweenFromRates = (float[])displayRates.Clone();
			tweenToRates = ApplyRates(Editor.Tower.TreasureMask);
			tween.Start();

			foreach (var preset in presets)
				preset.OnChanged(false);
			Slider.OnChanged();
			Editor.Tower.SetDirty();
		}

		private bool IsTreasureEmpty ()
		{
			for (int i = 0; i < Editor.Tower.TreasureMask.Length; i++)
			{
				if (Editor.Tower.TreasureMask[i] > 0 && i != 18)
				{
					return false;
				}
			}
			return true;
		}

		public float[] ApplyRates (int[] rates)
		{
			// Works on a copy so the default chances aren't changed. A mask value of 0 drops a
			// type, and larger values multiply its chance.
			float[] chances = (float[])TreasureSpawner.DefaultTreasureChances.Clone();
			for (int i = 0; i < rates.Length; i++)
			{
				chances[i] *= (float)rates[i];
			}
			TreasureSpawner.AdjustTreasureRatesForSpecialArrows(chances, Editor.Tower.TreasureArrowChance);
			// Moves slot 2 to slot 6 and shifts slots 3 to 6 down by one, giving display order.
			// ConvertMouseIndex reverses this for clicks.
			float superBombChance = chances[2];
			for (int j = 3; j <= 6; j++)
			{
				chances[j - 1] = chances[j];
			}
			chances[6] = superBombChance;
			return ConvertToSizes(chances);
		}

		private float[] ConvertToSizes (float[] from)
		{
			float[] sizes = new float[from.Length];
			float total = 0f;
			for (int i = 0; i < from.Length; i++)
			{
				total += from[i];
			}
			// If every chance is zero, every size becomes 0 instead of dividing by zero.
			if (total == 0f)
			{
				total = 1f;
			}
			for (int i = 0; i < from.Length; i++)
			{
				// Scales each share to the 680-pixel width; for example, chances 2, 1 and 1 give
				// 340, 170 and 170.
				sizes[i] = from[i] / total * TOTAL_WIDTH;
			}
			return sizes;
		}

		public override void OnMouseClick (Vector2 localPosition)
		{
			base.OnMouseClick(localPosition);

			int index = ConvertMouseIndex(GetMouseIndex(localPosition));
			Editor.Tower.TreasureMask[index] = 0;

			// Stays silent only when slot 0 was clicked and the mask is now empty, since Refresh
			// will set slot 0 back.
			if (!IsTreasureEmpty() || index != 0)
				Sounds.ed_actorErase.Play(160f, 1f);

			Refresh();
		}

		public override void OnMouseOver (Vector2 localPosition)
		{
			base.OnMouseOver(localPosition);

			mousedIndex = GetMouseIndex(localPosition);
			// Plays the hover sound only when the pointer moves into a different segment.
			if (mousedIndex != lastMousedIndex)
			{
				Sounds.ed_buttonMouse.Play(160f, 1f);
				lastMousedIndex = mousedIndex;
			}
		}

		public override void OnMouseLeave ()
		{
			base.OnMouseLeave();

			lastMousedIndex = mousedIndex = null;
		}

		private int GetMouseIndex (Vector2 localPosition)
		{
			// Shifts by 340 so 0 is the bar's left edge, then walks the segments subtracting each
			// width. A position beyond all of them falls back to 0.
			localPosition.X += TOTAL_WIDTH / 2;
			int index = 0;
			for (int i = 0; i < displayRates.Length; i++)
			{
				if (localPosition.X < displayRates[i])
				{
					index = i;
					break;
				}
				localPosition.X -= displayRates[i];
			}
			return index;
		}

		private int ConvertMouseIndex (int index)
		{
			// Maps display slots back to mask slots: 18 to 17, 6 to 2, and 2 through 5 to 3
			// through 6.
			if (index == 18)
				index--;
			else if (index == 6)
				index = 2;
			else if (index >= 2 && index < 6)
				index++;
			return index;
		}
	}

	public class OverlayTreasurePreset : OverlayThemeButton
	{
		private int towerID;
		private OverlayTreasureDisplay display;

		public OverlayTreasurePreset (OverlayTreasureDisplay display, Vector2 position, int versusID) : base(position, GameData.VersusTowers[versusID].Theme)
		{
			this.display = display;
			towerID = versusID;
		}

		public override void Added ()
		{
			base.Added();

			// Checks silently here, so a matching preset starts selected without a wiggle.
			OnChanged(true);
		}

		public override void OnMouseEnter ()
		{
			base.OnMouseEnter();
			if (!Selected)
				RotateWiggle();
		}

		public override void OnMouseClick (Vector2 localPosition)
		{
			base.OnMouseClick(localPosition);
			// An already matching preset ignores clicks. Otherwise the click copies the versus
			// tower's mask entry by entry along with its arrow rate, and Refresh then re-checks
			// every preset, this one included.
			if (!Selected)
			{
				for (int i = 0; i < Editor.Tower.TreasureMask.Length; i++)
				{
					Editor.Tower.TreasureMask[i] = GameData.VersusTowers[towerID].TreasureMask[i];
				}
				Editor.Tower.TreasureArrowChance = GameData.VersusTowers[towerID].SpecialArrowRate;

				display.Refresh();
				// Refresh only changes the slider's visibility, so moving the slider needs this
				// separate tween.
				display.Slider.RefreshTween();

				Sounds.ed_buttonClick.Play(160f, 1f);
			}
		}

		public void OnChanged (bool silent = false)
		{
			bool matches = true;
			for (int i = 0; i < Editor.Tower.TreasureMask.Length; i++)
			{
				if (Editor.Tower.TreasureMask[i] != GameData.VersusTowers[towerID].TreasureMask[i])
				{
					matches = false;
					break;
				}
			}

			// A match needs the whole mask and the exact arrow rate to agree. Selected changes,
			// with a wiggle unless silent, only when the result differs.
			matches = matches && Editor.Tower.TreasureArrowChance == GameData.VersusTowers[towerID].SpecialArrowRate;

			if (matches != Selected)
			{
				Selected = matches;
				if (!silent)
					ScaleWiggle(false);
			}
		}
	}

	public class OverlayTreasureSlider : EditorUI
	{
		private OverlayTreasureDisplay display;
		private Image image;
		private Monocle.SineWave sine;
		private Tween tween;
		private Vector2 tweenFrom;
		private Vector2 tweenTo;

		private bool dragging;

		public OverlayTreasureSlider (OverlayTreasureDisplay display) : base(Vector2.Zero, 30, 30, -15, -30)
		{
			Depth = -10;

			this.display = display;
			display.Slider = this;

			image = new Image(TFGame.EditorAtlas["overlay/treasure/slider"]);
			image.JustifyOrigin(0.5f, 1f);
			Add(image);

			sine = new Monocle.SineWave(120);
			Add(sine);

			tween = Tween.Create(Tween.TweenMode.Persist, Ease.CubeOut, OverlayTreasureDisplay.TWEEN_TIME, false);
			tween.OnUpdate = (Tween t) =>
			{
				Position = Vector2.Lerp(tweenFrom, tweenTo, t.Eased);
			};
			Add(tween);
		}

		public override void Added ()
		{
			base.Added();
			// Snaps into place when added; later changes tween there instead.
			Position = GetTargetPosition(display);
			OnChanged();
		}

		public override void Update ()
		{
			base.Update();

			if (dragging)
			{
				// Takes the mouse offset from the bar's left edge as a fraction of 680, rounds it
				// to 5% and keeps it in 0.05–0.95. For example, 250 pixels gives 0.368, which
				// becomes 0.35.
				float px = MInput.Mouse.X - (display.X - OverlayTreasureDisplay.TOTAL_WIDTH / 2);
				px /= OverlayTreasureDisplay.TOTAL_WIDTH;
				px = (float)(Math.Round(px * 20) / 20); // Make it into 5% values
				px = MathHelper.Clamp(px, 0.05f, 0.95f);

				// Only a move to a new step refreshes the display, tweens the slider and ticks, so
				// dragging within one step stays quiet.
				if (px != Editor.Tower.TreasureArrowChance)
				{
					Editor.Tower.TreasureArrowChance = px;
					display.Refresh();
					RefreshTween();
					EditorBase.SFXTick();
				}
			}
		}

		public override void Render ()
		{
			base.Render();

			// Bobs the image around 3 pixels above its anchor; the wave runs faster while
			// dragging.
			image.Y = -3 + 3 * sine.Value;

			Draw.Line(new Vector2(display.X - OverlayTreasureDisplay.TOTAL_WIDTH / 2, Y - 4), new Vector2(X, Y - 4), image.Color);

			if (Hovered || dragging)
			{
				Draw.TextCentered(TFGame.Font, "ARROWS", Position + new Vector2(0f, -32f), image.Color, Vector2.One * 2, 0f);
			}
		}

		public void RefreshTween ()
		{
			tweenFrom = Position;
			tweenTo = GetTargetPosition(display);
			tween.Start();
		}

		public void OnChanged ()
		{
			bool hasBombs = false;
			bool hasLazers = false;

			// Determine whether to show the slider or not
			for (int i = 0; i < Editor.Tower.TreasureMask.Length; i++)
			{
				// The slider shows only when the mask has some entry from 0 to 9 and some entry
				// above 9, ignoring 18. The loop stops at the first entry above 9.
				if (Editor.Tower.TreasureMask[i] > 0 && i != 18)
				{
					if (i <= 9)
					{
						hasBombs = true;
					}
					else
					{
						hasLazers = true;
						break;
					}
				}
			}

			Visible = Collidable = hasBombs && hasLazers;
		}

		public override void OnMouseEnter ()
		{
			base.OnMouseEnter();
			if (!dragging)
				Sounds.ed_buttonMouse.Play(160f, 1f);
		}

		public override void OnMouseClick (Vector2 localPosition)
		{
			base.OnMouseClick(localPosition);

			dragging = true;
			// The rate is multiplied here and divided on release, so each click must be paired
			// with an unclick.
			sine.Rate *= 4;
			image.Color = Color.Lime;
		}

		public override void OnUnClick ()
		{
			base.OnUnClick();

			dragging = false;
			sine.Rate /= 4;
			image.Color = Color.White;
		}

		public static Vector2 GetTargetPosition (OverlayTreasureDisplay display)
		{
			// Sits at the bar's left edge plus arrow chance times 680; for example, 0.35 lands 238
			// pixels in.
			return new Vector2(display.X - OverlayTreasureDisplay.TOTAL_WIDTH / 2 + display.Editor.Tower.TreasureArrowChance * OverlayTreasureDisplay.TOTAL_WIDTH, display.Y - 1);
		}
	}
}
