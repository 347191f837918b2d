/*
 * Single-line text field for the editor overlay, with a title above it. A click starts editing and
 * makes it the overlay's focused text box. While editing, each update reads newly pressed keys and
 * maps them to characters through HandleKey. SetData stores the result, reports it through the
 * onChange callback and marks the tower dirty. Enter or UnFocusTextBox ends editing. A held key
 * repeats after a 30 frame delay and then every 4 frames, and a character is accepted only if the
 * text still fits within maxWidth.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using TowerFall;

namespace TowerFall.Editor
{
	public class OverlayTextBox : EditorUI
	{
		const int SCALE = 3;
		const int PAD = 10;
		const int REPEAT_START = 30;
		const int REPEAT_TICK = 4;

		Text title;
		Text text;
		string data;
		int maxWidth;
		Action<string> onChange;
		Wiggler scaleWiggler;

		bool editing;
		bool interval;
		Keys? repeatKey;
		float repeatCounter;

		/// <summary>
		/// maxWidth is in unscaled font pixels. The box is maxWidth * 3 + 10 wide and 40 tall,
		/// centred on the position; for example, maxWidth 100 gives a 310 pixel box with its origin
		/// at (-155, -20).
		/// </summary>
		public OverlayTextBox(Vector2 position, string title, string startText, int maxWidth, Action<string> onChange)
			: base(position, (maxWidth * SCALE) + PAD, 40, -((maxWidth * SCALE) + PAD) / 2, -20)
		{
			this.onChange = onChange;
			this.maxWidth = maxWidth;

			// Add title text on top
			this.title = new Text(TFGame.Font, title, new Vector2(0, -30), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
			this.title.Scale = Vector2.One * 2;
			Add(this.title);

			// Actual text itself
			this.data = startText;
			this.text = new Text(TFGame.Font, startText, Vector2.Zero, Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
			this.text.Scale = Vector2.One * SCALE;
			Add(this.text);
			this.scaleWiggler = Wiggler.Create(20, 4, null, delegate(float v) {
				this.text.Scale = Vector2.One * (SCALE + (0.1f * v));
			});
			Add(this.scaleWiggler);
		}

		public override void Update()
		{
			base.Update();

			// Flips every 15 frames, driving both the cursor blink and the shade of the editing
			// fill.
			if (Scene.OnInterval(15))
				interval = !interval;

			// Holding Ctrl suspends typing and cancels any repeat.
			if (!EditorBase.Ctrl && editing)
			{
				if (repeatKey.HasValue)
				{
					if (MInput.Keyboard.Check(repeatKey.Value))
					{
						// Frame-scaled countdown; after each repeat it resets to the shorter tick.
						repeatCounter -= Engine.TimeMult;
						if (repeatCounter <= 0)
						{
							repeatCounter = REPEAT_TICK;
							HandleKey(repeatKey.Value);
						}
					}
					else
					{
						repeatKey = null;
					}
				}

				// Checked again because a repeated Enter may have just ended editing.
				if (editing)
				{
					Keys key;
					Keys[] keys = MInput.Keyboard.CurrentState.GetPressedKeys();
					for (int i = 0; i < keys.Length; i++)
					{
						key = keys[i];
						// Only keys that were up in the previous frame count as new presses; held
						// keys go through the repeat path instead.
						if (MInput.Keyboard.PreviousState[key] == KeyState.Up)
							HandleKey(key);
					}
				}
			}
			else
			{
				repeatKey = null;
			}
		}

		private void HandleKey(Keys key)
		{
			// Only the first key handled while nothing is repeating becomes the repeat key; other
			// keys pressed during a hold do not replace it.
			if (!repeatKey.HasValue)
			{
				repeatKey = key;
				repeatCounter = REPEAT_START;
			}

			string add = null;
			switch (key)
			{
				case Keys.Space:
					add = " ";
					break;
				case Keys.Back:
					if (data.Length > 0)
					{
						Sounds.ed_blockErase.Play(160, 1);
						SetData(data.Substring(0, data.Length - 1));
					}
					// Backspace returns early, skipping the width check and tick sound below.
					return;
				case Keys.Enter:
					editing = false;
					scaleWiggler.Start();
					Overlay.FocusedTextBox = null;
					break;
				case Keys.OemPlus:
					add = "+";
					break;
				case Keys.OemMinus:
					if (EditorBase.Shift)
						add = "_";
					else
						add = "-";
					break;
				case Keys.OemQuestion:
					add = "?";
					break;
				case Keys.OemPeriod:
					if (EditorBase.Shift)
						add = ">";
					else
						add = ".";
					break;
				case Keys.OemComma:
					if (EditorBase.Shift)
						add = "<";
					else
						add = ",";
					break;
				case Keys.D0:
					if (EditorBase.Shift)
						add = ")";
					else
						add = "0";
					break;
				case Keys.D1:
					if (EditorBase.Shift)
						add = "!";
					else
						add = "1";
					break;
				case Keys.D2: add = "2"; break;
				case Keys.D3: add = "3"; break;
				case Keys.D4: add = "4"; break;
				case Keys.D5: add = "5"; break;
				case Keys.D6: add = "6"; break;
				case Keys.D7: add = "7"; break;
				case Keys.D8: add = "8"; break;
				case Keys.D9:
					if (EditorBase.Shift)
						add = "(";
					else
						add = "9";
					break;
				default:
					if (key >= Keys.A && key <= Keys.Z)
						add = key.ToString();
					break;
			}

			if (add != null)
			{
				var testString = this.data + add;
				// Width is measured at the font's unscaled size against maxWidth; a character that
				// would overflow is dropped with no sound.
				if (TFGame.Font.MeasureString(testString).X <= maxWidth)
				{
					EditorBase.SFXTick();
					this.SetData(testString);
				}
			}
		}

		private void SetData(string to)
		{
			this.data = to;
			text.DrawText = this.data;
			this.onChange(this.data);
			this.Editor.Tower.SetDirty();
		}

		public override void UnFocusTextBox()
		{
			editing = false;
		}

		public override void Render()
		{
			Color color;
			float width = maxWidth * SCALE + PAD;
			float extra = 0;
			if (editing)
			{
				if (interval)
					color = (EditorScene.SelectedColor * 0.5f);
				else
					color = (EditorScene.SelectedColor * 0.45f);
			}
			else if (Hovered)
			{
				color = (Color.White * 0.35f);
				// Hovering grows the fill by 4 pixels, split evenly on both sides of the box.
				extra = 4;
			}
			else
			{
				color = (Color.White * 0.2f);
			}
			Draw.Rect(X - (width + extra) / 2, Y - 20 - (extra / 2), width + extra, 40 + extra, color);

			this.title.DrawOutline();
			this.text.DrawOutline();
			base.Render();

			if (editing && interval)
			{
				Vector2 p = this.Position;
				// With text present, the cursor sits 7 pixels past the right edge of the scaled
				// text; with no text it is centred.
				if (text.DrawText != "")
					p += new Vector2(text.Width * text.Scale.X / 2 + 7, 0);
				Draw.OutlineTextCentered(TFGame.Font, "_", p, Color.White, Color.Black, SCALE);
			}
		}

		public override void OnMouseEnter()
		{
			base.OnMouseEnter();
			if (!editing)
				Sounds.ed_buttonMouse.Play(160, 1);
		}

		public override void OnMouseClick(Vector2 localPosition)
		{
			base.OnMouseClick(localPosition);
			if (!editing)
			{
				Sounds.ed_buttonClick.Play(160, 1);
				scaleWiggler.Start();
				editing = true;
				Overlay.FocusedTextBox = this;
			}
		}
	}
}
