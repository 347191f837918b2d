/*
 * A 40 by 40 toolbar button with an icon, a title shown on hover and an action run on click or
 * hotkey. An optional enabledCheck is polled every Update; while it returns false the button is
 * drawn gray and ignores hover wiggles, clicks and hotkeys. An optional second icon replaces the
 * main one while Shift is held. Two wigglers drive the rotation and scale of the button and main
 * icon together.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall.Editor
{
	public class ToolbarButton : EditorUI
	{
		private string title;
		private Image button;
		private Image icon;
		private Image shiftIcon;
		private Action onClick;
		private Func<bool> enabledCheck;
		private Wiggler rotateWiggler;
		private Wiggler scaleWiggler;
		private Vector2 textAt;
		private bool enabled;
		private bool clickSound;

		public ToolbarButton(Vector2 position, string title, string iconName, bool clickSound, Action onClick, Func<bool> enabledCheck = null, string shiftIconName = null)
			: base(position, 40, 40, -20, -20)
		{
			this.title = title;
			this.onClick = onClick;
			this.enabledCheck = enabledCheck;
			this.clickSound = clickSound;
			this.enabled = true;
			this.button = new Image(TFGame.EditorAtlas["toolbarButton/button"]);
			this.button.CenterOrigin();
			this.button.Scale = Vector2.One * 2f;
			base.Add(this.button);
			this.icon = new Image(TFGame.EditorAtlas["toolbarButton/" + iconName]);
			this.icon.CenterOrigin();
			this.icon.Scale = Vector2.One * 2f;
			base.Add(this.icon);
			if (shiftIconName != null)
			{
				this.shiftIcon = new Image(TFGame.EditorAtlas["toolbarButton/" + shiftIconName]);
				this.shiftIcon.CenterOrigin();
				// Starts hidden; Update switches between it and the main icon from
				// EditorBase.Shift.
				this.shiftIcon.Visible = false;
				base.Add(this.shiftIcon);
			}
			// Rotates the button and icon together by up to 10 degrees while hovered and 4
			// otherwise.
			this.rotateWiggler = Wiggler.Create(20, 5f, null, delegate(float f)
			{
				float rotation;
				if (this.Hovered)
				{
					Image image = this.button;
					Image image2 = this.icon;
					rotation = -10f * 0.017453292f * f;
					image2.Rotation = rotation;
					image.Rotation = rotation;
					return;
				}
				Image image3 = this.button;
				Image image4 = this.icon;
				rotation = -4f * 0.017453292f * f;
				image4.Rotation = rotation;
				image3.Rotation = rotation;
			}, false, false);
			base.Add(this.rotateWiggler);
			this.scaleWiggler = Wiggler.Create(20, 4f, null, delegate(float f)
			{
				this.button.Scale = (this.icon.Scale = Vector2.One * (2f + 0.2f * f));
			}, false, false);
			base.Add(this.scaleWiggler);
			// The label position is fixed here from the constructor position, and its x is kept at
			// least the text width plus 5, so the centered title's left edge stays right of x = 0.
			float x = TFGame.Font.MeasureString(title).X;
			this.textAt = this.Position + new Vector2(0f, 25f);
			this.textAt.X = Math.Max(this.textAt.X, x + 5f);
		}

		public override void Update()
		{
			base.Update();
			if (this.shiftIcon)
			{
				this.icon.Visible = !EditorBase.Shift;
				this.shiftIcon.Visible = EditorBase.Shift;
			}
			// Without an enabledCheck the button stays enabled.
			if (this.enabledCheck != null)
			{
				this.enabled = this.enabledCheck();
			}
		}

		public override void OnMouseEnter()
		{
			if (this.enabled)
			{
				Sounds.ed_buttonMouse.Play(160f, 1f);
				this.rotateWiggler.Start();
			}
		}

		public override void OnMouseLeave()
		{
			if (this.enabled)
			{
				this.rotateWiggler.Start();
			}
		}

		public override void OnMouseClick(Vector2 localPosition)
		{
			if (this.enabled)
			{
				if (this.clickSound)
				{
					Sounds.ed_buttonClick.Play(160f, 1f);
				}
				this.onClick();
				this.scaleWiggler.Start();
			}
		}

		public override void OnHotkey(Microsoft.Xna.Framework.Input.Keys key, bool repeating)
		{
			if (this.enabled)
			{
				// Unlike a click, a hotkey never plays the click sound.
				this.onClick();
				this.scaleWiggler.Start();
			}
		}

		public override void Render()
		{
			if (!this.enabled)
			{
				this.button.Color = Color.Gray;
			}
			else if (this.Hovered)
			{
				this.button.Color = EditorScene.SelectedColor;
			}
			else
			{
				this.button.Color = Color.White;
			}
			if (this.shiftIcon)
			{
				// The wigglers drive only the main icon, so the Shift icon copies its scale and
				// rotation before drawing.
				this.shiftIcon.Scale = this.icon.Scale;
				this.shiftIcon.Rotation = this.icon.Rotation;
			}
			base.Render();
			if (this.Hovered)
			{
				Draw.OutlineTextCentered(TFGame.Font, this.title, this.textAt, Color.White, 2f);
			}
		}
	}
}
