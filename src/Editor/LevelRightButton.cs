/*
 * Provides the editor button that either steps to the next level or, on the last level, appends a
 * new empty level, up to a cap of 24. OnSetLevel rechooses two textures whenever the editor
 * changes level: subA for rest and subB for pressed. A click shows subB for 6 frames, which Update
 * counts down before it restores subA. Hover and click start rotate and scale wiggles, and CanAct
 * gates every action.
 */
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall.Editor
{
	public class LevelRightButton : EditorUI
	{
		private Image image;
		private Wiggler rotateWiggler;
		private Wiggler scaleWiggler;
		private float pressedCounter;

		private Subtexture subA;
		private Subtexture subB;

		/// <summary>
		/// The base arguments give a 40x40 hit box offset by -20,-20, so the box is centred on
		/// position like the centred image.
		/// </summary>
		public LevelRightButton(Vector2 position)
			: base(position, 40, 40, -20, -20)
		{
			subA = TFGame.EditorAtlas["levels/right"];
			subB = TFGame.EditorAtlas["levels/rightP"];

			image = new Image(subA);
			image.CenterOrigin();
			image.Color = Color.LightGray;
			image.Scale = Vector2.One * 2;
			Add(image);

			// When hovered the wiggle swings twice as far (6 degrees against 3), so entering and
			// leaving look different.
			rotateWiggler = Wiggler.Create(30, 5, null, delegate(float v)
			{
				if (Hovered)
					image.Rotation = v * -6 * Calc.DEG_TO_RAD;
				else
					image.Rotation = v * -3 * Calc.DEG_TO_RAD;
			}, false, false);
			this.Add(rotateWiggler);

			scaleWiggler = Wiggler.Create(20, 6, null, delegate(float v)
			{
				image.Scale = Vector2.One * (2 + v * 0.25f);
			}, false, false);
			this.Add(scaleWiggler);
		}

		public override void Update()
		{
			base.Update();

			// Sparkles appear every 6 frames only while hovering in add mode, meaning there is no
			// next level and the tower has fewer than 24 levels.
			if (Hovered && Editor.NextLevel == null && Editor.Tower.LevelCount < 24 && Scene.OnInterval(6))
				Editor.Particles.Emit(Particles.EdPlayButton, 1, Position, new Vector2(16, 16));

			if (pressedCounter > 0)
			{
				// The counter runs in frames scaled by TimeMult, and the pressed texture reverts
				// as soon as it reaches zero or below.
				pressedCounter -= Engine.TimeMult;

				if (pressedCounter <= 0)
					image.SwapSubtexture(subA);
			}
		}

		public void OnSetLevel(EditorScene editor)
		{
			if (editor.NextLevel == null)
			{
				if (editor.Tower.LevelCount < 24)
				{
					subA = TFGame.EditorAtlas["levels/rightAdd"];
					subB = TFGame.EditorAtlas["levels/rightAddP"];
				}
				else
				{
					subA = TFGame.EditorAtlas["levels/rightNone"];
					subB = TFGame.EditorAtlas["levels/rightNone"];
				}
			}
			else
			{
				subA = TFGame.EditorAtlas["levels/right"];
				subB = TFGame.EditorAtlas["levels/rightP"];
			}

			// If a press is still counting down, the newly chosen pressed texture is shown, so the
			// feedback continues with art that matches the new mode.
			if (pressedCounter > 0)
				image.SwapSubtexture(subB);
			else
				image.SwapSubtexture(subA);
		}

		public override void OnHotkey(Keys key, bool repeating)
		{
			// A held hotkey repeats only while browsing, so holding it on the last level adds one
			// level rather than many.
			if (!repeating || this.Editor.NextLevel != null)
				this.OnMouseClick(Vector2.Zero);
		}

		public override void OnMouseEnter()
		{
			if (CanAct)
			{
				Sounds.ed_buttonMouse.Play(160, 1);
				rotateWiggler.Start();
				image.Color = Color.White;
			}
		}

		public override void OnMouseLeave()
		{
			if (CanAct)
			{
				rotateWiggler.Start();
				image.Color = Color.LightGray;
			}
		}

		public override void OnMouseClick(Vector2 localPosition)
		{
			if (!CanAct)
				return;

			if (Editor.NextLevel == null)
			{
				// The new level is appended to the tower and the tower is marked dirty before the
				// editor switches to it. A burst of 100 particles then covers the level area
				// around LevelUIPosition + (320, 240), with a spread of 315x235.
				Level level = new Level();
				Editor.Tower.Levels.Add(level);
				Editor.Tower.SetDirty();
				Editor.SetLevel(level, false);
				Editor.Particles.Clear();
				Editor.Particles.Emit(Particles.EdNewLevel, 100, EditorScene.LevelUIPosition + new Vector2(320, 240), new Vector2(315, 235));
				Sounds.ed_arrowAdd.Play(160, 1);
			}
			else
			{
				Editor.SetLevel(Editor.NextLevel, false);
				Sounds.ed_arrowBrowse.Play(160, 1);
			}

			scaleWiggler.Start();
			image.SwapSubtexture(subB);
			// The pressed texture stays up for 6 frames before Update restores subA.
			pressedCounter = 6;
		}

		public bool CanAct
		{
			get
			{
				// True when there is a next level to browse to or room to add one. With 24 levels,
				// on the last one, the button ignores clicks, hotkeys and hover effects.
				return this.Editor.NextLevel != null || this.Editor.Tower.LevelCount < 24;
			}
		}
	}
}
