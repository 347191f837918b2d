/*
 * Runs the Dark World difficulty picker: three shield icons with captions slide in beside two dark
 * side panels, the chosen one grows, and Left/Right step the choice stored in
 * MainMenu.DarkWorldMatchSettings. The scaleLerp field eases toward the chosen difficulty's index
 * each frame and sets every option's size, while canControl gates both that sizing and input so a
 * running tween owns positions and scales. Confirm flies the chosen shield along a curve, shifts
 * the map's selected button and adds a DarkWorldVariantsSelect given this entity; BackFromVariants
 * runs that flight in reverse and TweenOutFromVariants only fades the panels. Cancel slides
 * everything out and removes the entity.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall {
	public class DarkWorldDifficultySelect : Entity {
		
		/// <summary>
		/// Frame count for the slide-in, confirm and back tweens, and the length given to each
		/// wiggler; the exit tweens use 10 frames instead.
		/// </summary>
		public const int TRANSITION_TIME = 20;
		
		private Image normalIcon;
		private Image hardcoreIcon;
		private Image legendaryIcon;

		private OutlineText normalText;
		private OutlineText hardcoreText;
		private OutlineText legendaryText;
		
		/// <summary>
		/// Continuous position of the highlight along Normal = 0, Hardcore = 1, Legendary = 2;
		/// fractional values split the enlargement between two neighbours.
		/// </summary>
		private float scaleLerp;
		/// <summary>
		/// Intro progress from 0 to 1; it sets the side panels' width and opacity, and input is
		/// only read once it reaches exactly 1.
		/// </summary>
		private float bgLerp;
		/// <summary>
		/// 0 while picking and 1 once confirmed; it grows the side panels from a 100-pixel band to
		/// the full 240-pixel height.
		/// </summary>
		private float expandBGLerp;
		
		private Wiggler normalWiggle;
		private Wiggler hardcoreWiggle;
		private Wiggler legendaryWiggle;
		
		private MapButton mapButton;
		
		/// <summary>
		/// Cleared by Confirm and restored only when BackFromVariants finishes, so in between
		/// Update neither overwrites tween-driven scales nor reads input.
		/// </summary>
		private bool canControl = true;

		/// <summary>
		/// Each option has an off-screen start and a resting point; Normal and Hardcore share the
		/// left start, and Legendary enters from the right.
		/// </summary>
		private static readonly Vector2 NormalFrom = new Vector2(-100, 120);
		private static readonly Vector2 NormalAt = new Vector2(70, 120);
		private static readonly Color NormalColor = Calc.HexToColor("96DDFF");
		
		private static readonly Vector2 HardcoreFrom = NormalFrom;
		private static readonly Vector2 HardcoreAt = new Vector2(160, 120);
		public static readonly Color HardcoreColor = Calc.HexToColor("FF5432");
		
		private static readonly Vector2 LegendaryFrom = new Vector2(420, 120);
		private static readonly Vector2 LegendaryAt = new Vector2(250, 120);
		public static readonly Color LegendaryColor = Calc.HexToColor("FFE22B");
		
		/// <summary>
		/// Offset added to the map's selected button while the variants screen is up, and
		/// subtracted again on return.
		/// </summary>
		private static readonly Vector2 MapButtonAdd = new Vector2(-25, 0);
		/// <summary>
		/// Common end point of every shield's flight curve after Confirm.
		/// </summary>
		private static readonly Vector2 ShieldTo = new Vector2(188, 212);
		/// <summary>
		/// End value for the map button's TitleDrawAdd while confirmed.
		/// </summary>
		private static readonly Vector2 TitleTo = new Vector2(-320, 0);
		
		public DarkWorldDifficultySelect()
			: base(0) {
			Depth = 200;

			normalIcon = new Image(TFGame.Atlas["quest/shield"]);
			normalIcon.CenterOrigin();
			normalIcon.Position = NormalAt;
			Add(normalIcon);
			normalText = new OutlineText(TFGame.Font, "NORMAL");
			normalText.Position = NormalAt;
			normalText.Color = NormalColor;
			normalText.Scale = Vector2.One * 2;
			Add(normalText);
			
			hardcoreIcon = new Image(TFGame.Atlas["quest/shieldHardcore"]);
			hardcoreIcon.CenterOrigin();
			hardcoreIcon.Position = HardcoreAt;
			Add(hardcoreIcon);
			hardcoreText = new OutlineText(TFGame.Font, "HARDCORE");
			hardcoreText.Position = HardcoreAt;
			hardcoreText.Color = HardcoreColor;
			hardcoreText.Scale = Vector2.One * 2;
			Add(hardcoreText);
			
			legendaryIcon = new Image(TFGame.Atlas["quest/shieldLegendary"]);
			legendaryIcon.CenterOrigin();
			legendaryIcon.Position = LegendaryAt;
			Add(legendaryIcon);
			legendaryText = new OutlineText(TFGame.Font, "LEGENDARY");
			legendaryText.Position = LegendaryAt;
			legendaryText.Color = LegendaryColor;
			legendaryText.Scale = Vector2.One * 2;
			Add(legendaryText);
			
			// One wiggler per option, started by SelectDifficulty to pulse that option's icon
			// scale.
			Add(normalWiggle = Wiggler.Create(TRANSITION_TIME, 5));
			Add(hardcoreWiggle = Wiggler.Create(TRANSITION_TIME, 5));
			Add(legendaryWiggle = Wiggler.Create(TRANSITION_TIME, 5));
			
			// Starting at the current difficulty's index means the first frame shows the choice
			// already enlarged, with no grow animation.
			if (MainMenu.DarkWorldMatchSettings.DarkWorldDifficulty == DarkWorldDifficulties.Legendary)
				scaleLerp = 2;
			else if (MainMenu.DarkWorldMatchSettings.DarkWorldDifficulty == DarkWorldDifficulties.Hardcore)
				scaleLerp = 1;
			else
				scaleLerp = 0;
			
			// Slides all three pairs in from their start points and raises bgLerp; while bgLerp is
			// below 1, Update ignores input.
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, TRANSITION_TIME, true);
			tween.OnUpdate = delegate(Tween t)
			{
				bgLerp = t.Eased;
				Vector2 temp;
				normalIcon.Position = normalText.Position = temp = Vector2.Lerp(NormalFrom, NormalAt, t.Eased);
				hardcoreIcon.Position = hardcoreText.Position = temp = Vector2.Lerp(HardcoreFrom, HardcoreAt, t.Eased);
				legendaryIcon.Position = legendaryText.Position = temp = Vector2.Lerp(LegendaryFrom, LegendaryAt, t.Eased);
			};
			Add(tween);
		}
		
		public override void Added() {
			base.Added();
			// Assumes the entity is added to a MapScene; Confirm and BackFromVariants move this
			// button.
			mapButton = (Scene as MapScene).Selection;
		}
		
		public override void Update() {
			base.Update();
			if (canControl) {
				// Moves scaleLerp 0.2 per frame toward the selected index, so a step between
				// neighbours takes about five frames.
				if (MainMenu.DarkWorldMatchSettings.DarkWorldDifficulty == DarkWorldDifficulties.Legendary)
					scaleLerp = Calc.Approach(scaleLerp, 2, 0.2f * Engine.TimeMult);
				else if (MainMenu.DarkWorldMatchSettings.DarkWorldDifficulty == DarkWorldDifficulties.Hardcore)
					scaleLerp = Calc.Approach(scaleLerp, 1, 0.2f * Engine.TimeMult);
				else
					scaleLerp = Calc.Approach(scaleLerp, 0, 0.2f * Engine.TimeMult);
				
				// Triangle weights that sum to 1 across the options: at scaleLerp 0.5, Normal and
				// Hardcore are both 0.5 and Legendary is 0; at 1.6, Hardcore is 0.4 and Legendary
				// 0.6.
				float normalLerp = 1 - Math.Min(scaleLerp, 1);
				float hardcoreLerp = 1 - Math.Abs(scaleLerp - 1);
				float legendaryLerp = Math.Max(scaleLerp - 1, 0);
					
				normalText.Scale = Vector2.One * MathHelper.Lerp(1, 3, normalLerp);
				// The wiggle is added before the lerp, so a pulse can briefly push the icon past 2
				// or below 1; text is not wiggled.
				normalIcon.Scale = Vector2.One * MathHelper.Lerp(1, 2, normalLerp + normalWiggle.Value * 0.2f);
				hardcoreText.Scale = Vector2.One * MathHelper.Lerp(1, 3, hardcoreLerp);
				hardcoreIcon.Scale = Vector2.One * MathHelper.Lerp(1, 2, hardcoreLerp + hardcoreWiggle.Value * 0.2f);
				legendaryText.Scale = Vector2.One * MathHelper.Lerp(1, 3, legendaryLerp);
				legendaryIcon.Scale = Vector2.One * MathHelper.Lerp(1, 2, legendaryLerp + legendaryWiggle.Value * 0.2f);
			}
			
			if (bgLerp == 1 && canControl) {
				// The bounds rely on the enum declaring Normal, Hardcore and Legendary in that
				// order, so +1 and -1 reach a neighbour.
				if (MenuInput.Right && MainMenu.DarkWorldMatchSettings.DarkWorldDifficulty < DarkWorldDifficulties.Legendary)
					SelectDifficulty(MainMenu.DarkWorldMatchSettings.DarkWorldDifficulty + 1);
				else if (MenuInput.Left && MainMenu.DarkWorldMatchSettings.DarkWorldDifficulty > DarkWorldDifficulties.Normal)
					SelectDifficulty(MainMenu.DarkWorldMatchSettings.DarkWorldDifficulty - 1);
				
				// Confirm is checked after the move, so pressing both in one frame confirms the
				// new choice.
				if (MenuInput.Confirm)
					Confirm();
				else if (MenuInput.Back)
					Cancel();
			}
		}
		
		public override void Render() {
			if (bgLerp > 0) {
				// With expandBGLerp 0.5 the panels start at y 35 and are ceil(170) = 170 tall.
				float y = MathHelper.Lerp(70, 0, expandBGLerp);
				float h = (float)Math.Ceiling(MathHelper.Lerp(100, 240, expandBGLerp));
				// The left panel is anchored at x -40 and grows rightward by 200*bgLerp; the right
				// one starts at 360 - 200*bgLerp with a fixed 200 width, so it slides in from the
				// right. Both fade in with bgLerp, up to 80% black.
				Draw.Rect(-40, y, 200 * bgLerp, h, Color.Black * 0.8f * bgLerp);
				Draw.Rect(360 - 200 * bgLerp, y, 200, h, Color.Black * 0.8f * bgLerp);
			}
			
			// Base rendering comes after the panels so icons and text draw over them.
			base.Render();
		}

		/// <summary>
		/// Has no bounds or repeat check; Update only passes a neighbouring value, and the sound
		/// and wiggle play on every call.
		/// </summary>
		public void SelectDifficulty(DarkWorldDifficulties difficulty) {
			MainMenu.DarkWorldMatchSettings.DarkWorldDifficulty = difficulty;
			switch (difficulty) {
				case DarkWorldDifficulties.Normal:
					Sounds.ui_diffSelect1.Play();
					normalWiggle.Start();
					break;
				case DarkWorldDifficulties.Hardcore:
					Sounds.ui_diffSelect2.Play();
					hardcoreWiggle.Start();
					break;
				case DarkWorldDifficulties.Legendary:
					Sounds.ui_diffSelectLegendary.Play();
					legendaryWiggle.Start();
					break;
			}
		}
		
		public void Confirm() {
			Sounds.ui_click.Play();
			// Freezes Update's sizing so the tween below owns the scales, and blocks further
			// input.
			canControl = false;
			
			// Built from the difficulty stored now, before the variants screen is created.
			var bezier = GetShieldBezier();
			
			(Scene as MapScene).UpdateButtonPositions = false;
			
			// Captured once so the tween moves the button relative to where it sat at confirm
			// time, with the scene's UpdateButtonPositions cleared just before.
			var mapStart = mapButton.Position;
			
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, TRANSITION_TIME, true);
			tween.OnUpdate = delegate(Tween t)
			{
				expandBGLerp = t.Eased;
				mapButton.Position = Vector2.Lerp(mapStart, mapStart + MapButtonAdd, t.Eased);
				mapButton.TitleDrawAdd = Vector2.Lerp(Vector2.Zero, TitleTo, t.Eased);
				
				Vector2 temp;
				if (MainMenu.DarkWorldMatchSettings.DarkWorldDifficulty == DarkWorldDifficulties.Normal) {
					// The chosen shield follows the curve and shrinks from its fully selected size
					// (icon 2, text 3) back to 1; only the chosen pair's scales change, since
					// Update is frozen.
					normalIcon.Position = normalText.Position = temp = bezier.GetPoint(t.Eased);
					normalIcon.Scale = Vector2.One * MathHelper.Lerp(2, 1, t.Eased);
					normalText.Scale = Vector2.One * MathHelper.Lerp(3, 1, t.Eased);
					
					// With Normal chosen, Hardcore exits toward the right-side start instead of
					// its usual left one.
					hardcoreIcon.Position = hardcoreText.Position = temp = Vector2.Lerp(LegendaryFrom, HardcoreAt, 1 - t.Eased);
				} else
					normalIcon.Position = normalText.Position = temp = Vector2.Lerp(NormalFrom, NormalAt, 1 - t.Eased);
				
				if (MainMenu.DarkWorldMatchSettings.DarkWorldDifficulty == DarkWorldDifficulties.Hardcore) {
					hardcoreIcon.Position = hardcoreText.Position = temp = bezier.GetPoint(t.Eased);
					hardcoreIcon.Scale = Vector2.One * MathHelper.Lerp(2, 1, t.Eased);
					hardcoreText.Scale = Vector2.One * MathHelper.Lerp(3, 1, t.Eased);
				}
				if (MainMenu.DarkWorldMatchSettings.DarkWorldDifficulty == DarkWorldDifficulties.Legendary) {
					legendaryIcon.Position = legendaryText.Position = temp = bezier.GetPoint(t.Eased);
					legendaryIcon.Scale = Vector2.One * MathHelper.Lerp(2, 1, t.Eased);
					legendaryText.Scale = Vector2.One * MathHelper.Lerp(3, 1, t.Eased);
					
					// With Legendary chosen, Hardcore exits left; with Hardcore chosen, Normal and
					// Legendary take the else branches and leave by their own starts.
					hardcoreIcon.Position = hardcoreText.Position = temp = Vector2.Lerp(NormalFrom, HardcoreAt, 1 - t.Eased);
				} else
					legendaryIcon.Position = legendaryText.Position = temp = Vector2.Lerp(LegendaryFrom, LegendaryAt, 1 - t.Eased);
			};
			Add(tween);
			
			// Runs after the tween is started but before the variants screen is created, so that
			// screen is built after the settings are cleaned.
			MainMenu.DarkWorldMatchSettings.CleanSettingsDarkWorld();

			Scene.Add(new DarkWorldVariantsSelect(this));
		}
		
		public void Cancel() {
			Sounds.ui_clickBack.Play();
			(Scene as MapScene).MatchStarting = false;
			// TweenInButtons runs when the 10-frame exit finishes, just before this entity removes
			// itself.
			TweenOut(((MapScene)Scene).TweenInButtons);
		}
		
		public void BackFromVariants() {
			var bezier = GetShieldBezier();
			
			// Read at call time, when the button still carries the Confirm offset; subtracting
			// MapButtonAdd returns it to where it was.
			var mapStart = mapButton.Position;
			
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, TRANSITION_TIME, true);
			tween.OnUpdate = delegate(Tween t)
			{
				expandBGLerp = 1 - t.Eased;
				mapButton.Position = Vector2.Lerp(mapStart, mapStart - MapButtonAdd, t.Eased);
				mapButton.TitleDrawAdd = Vector2.Lerp(TitleTo, Vector2.Zero, t.Eased);
				
				Vector2 temp;
				if (MainMenu.DarkWorldMatchSettings.DarkWorldDifficulty == DarkWorldDifficulties.Normal) {
					// Runs Confirm's flight backwards, from ShieldTo to the resting point, with
					// scales growing back to 2 and 3 to match what Update computes once control
					// resumes.
					normalIcon.Position = normalText.Position = temp = bezier.GetPoint(1 - t.Eased);
					normalIcon.Scale = Vector2.One * MathHelper.Lerp(1, 2, t.Eased);
					normalText.Scale = Vector2.One * MathHelper.Lerp(1, 3, t.Eased);
					
					hardcoreIcon.Position = hardcoreText.Position = temp = Vector2.Lerp(LegendaryFrom, HardcoreAt, t.Eased);
				} else
					normalIcon.Position = normalText.Position = temp = Vector2.Lerp(NormalFrom, NormalAt, t.Eased);
				
				if (MainMenu.DarkWorldMatchSettings.DarkWorldDifficulty == DarkWorldDifficulties.Hardcore) {
					hardcoreIcon.Position = hardcoreText.Position = temp = bezier.GetPoint(1 - t.Eased);
					hardcoreIcon.Scale = Vector2.One * MathHelper.Lerp(1, 2, t.Eased);
					hardcoreText.Scale = Vector2.One * MathHelper.Lerp(1, 3, t.Eased);
				}
				if (MainMenu.DarkWorldMatchSettings.DarkWorldDifficulty == DarkWorldDifficulties.Legendary) {
					legendaryIcon.Position = legendaryText.Position = temp = bezier.GetPoint(1 - t.Eased);
					legendaryIcon.Scale = Vector2.One * MathHelper.Lerp(1, 2, t.Eased);
					legendaryText.Scale = Vector2.One * MathHelper.Lerp(1, 3, t.Eased);
					
					hardcoreIcon.Position = hardcoreText.Position = temp = Vector2.Lerp(NormalFrom, HardcoreAt, t.Eased);
				} else
					legendaryIcon.Position = legendaryText.Position = temp = Vector2.Lerp(LegendaryFrom, LegendaryAt, t.Eased);
			};
			// Input and sizing are re-enabled only here, and the scene is allowed to place buttons
			// again.
			tween.OnComplete = delegate(Tween t) {
				canControl = true;
				(Scene as MapScene).UpdateButtonPositions = true;
			};
			Add(tween);
		}
		
		public void TweenOutFromVariants() {
			// Fades the side panels only; the icons stay where they are and the entity is not
			// removed.
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 10, true);
			tween.OnUpdate = delegate(Tween t)
			{
				bgLerp = 1 - t.Eased;
			};
			Add(tween);
		}

		/// <summary>
		/// Reverse of the intro over 10 frames; onComplete may be null.
		/// </summary>
		private void TweenOut(Action onComplete) {
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 10, true);
			tween.OnUpdate = delegate(Tween t)
			{
				bgLerp = 1 - t.Eased;
				Vector2 temp;
				normalIcon.Position = normalText.Position = temp = Vector2.Lerp(NormalFrom, NormalAt, 1 - t.Eased);
				hardcoreIcon.Position = hardcoreText.Position = temp = Vector2.Lerp(HardcoreFrom, HardcoreAt, 1 - t.Eased);
				legendaryIcon.Position = legendaryText.Position = temp = Vector2.Lerp(LegendaryFrom, LegendaryAt, 1 - t.Eased);
			};
			tween.OnComplete = delegate(Tween t)
			{
				if (onComplete != null)
					onComplete();
				// The callback runs before removal, while Scene is still set.
				RemoveSelf();
			};
			Add(tween);
		}
		
		/// <summary>
		/// Returns a curve from the chosen shield's resting point to ShieldTo with a bend point:
		/// Normal gives (190,100), Hardcore (220,100), and any other value uses Legendary's
		/// (310,212) at ShieldTo's height.
		/// </summary>
		private Bezier GetShieldBezier() {
			Vector2 at;
			Vector2 control;
			if (MainMenu.DarkWorldMatchSettings.DarkWorldDifficulty == DarkWorldDifficulties.Normal) {
				at = NormalAt;
				control = new Vector2(at.X + 120, at.Y - 20);
			} else if (MainMenu.DarkWorldMatchSettings.DarkWorldDifficulty == DarkWorldDifficulties.Hardcore) {
				at = HardcoreAt;
				control = new Vector2(at.X + 60, at.Y - 20);
			} else {
				at = LegendaryAt;
				control = new Vector2(at.X + 60, ShieldTo.Y);
			}
			return new Bezier(at, ShieldTo, control);
		}
	}
}
