/*
 * A 40 by 40 editor button, centered on its position, that switches the editor to its previous
 * level when clicked or when its hotkey fires, and does nothing while the editor has no previous
 * level. It tracks two textures, an idle one and a pressed one; a click swaps in the pressed one
 * and Update swaps back once a short countdown runs out. OnSetLevel re-picks both textures from
 * whether a previous level exists, so the arrow shows a separate texture when there is nowhere to
 * go back to.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall.Editor
{
	public class LevelLeftButton : EditorUI
	{
		private Image image;
		private Wiggler rotateWiggler;
		private Wiggler scaleWiggler;
		private float pressedCounter;
		private Subtexture subA;
		private Subtexture subB;

		public LevelLeftButton(Vector2 position)
			: base(position, 40, 40, -20, -20)
		{
			this.subA = TFGame.EditorAtlas["levels/left"];
			this.subB = TFGame.EditorAtlas["levels/leftP"];
			this.image = new Image(this.subA);
			this.image.CenterOrigin();
			this.image.Color = Color.LightGray;
			this.image.Scale = Vector2.One * 2f;
			base.Add(this.image);
			// Turns the wiggle value into a tilt of up to 6 degrees while hovered and 3 otherwise;
			// 0.017453292 converts degrees to radians.
			this.rotateWiggler = Wiggler.Create(30, 5f, null, delegate(float v)
			{
				if (this.Hovered)
				{
					this.image.Rotation = v * -6f * 0.017453292f;
					return;
				}
				this.image.Rotation = v * -3f * 0.017453292f;
			}, false, false);
			base.Add(this.rotateWiggler);
			// Pulses the scale around the base of 2, reaching 2.25 at a wiggle value of 1.
			this.scaleWiggler = Wiggler.Create(20, 6f, null, (float v) =>
			{
				this.image.Scale = Vector2.One * (2f + v * 0.25f);
			}, false, false);
			base.Add(this.scaleWiggler);
		}

		public override void Update()
		{
			base.Update();
			if (this.pressedCounter > 0f)
			{
				// Set to 6 by a click; counts down by Engine.TimeMult each update and restores the
				// idle texture on reaching zero or below.
				this.pressedCounter -= Engine.TimeMult;
				if (this.pressedCounter <= 0f)
				{
					this.image.SwapSubtexture(this.subA);
				}
			}
		}

		public void OnSetLevel(EditorScene editor)
		{
			if (editor.PreviousLevel == null)
			{
				// Both textures are the same here, so a press shows no visible change.
				this.subA = TFGame.EditorAtlas["levels/leftNone"];
				this.subB = TFGame.EditorAtlas["levels/leftNone"];
			}
			else
			{
				this.subA = TFGame.EditorAtlas["levels/left"];
				this.subB = TFGame.EditorAtlas["levels/leftP"];
			}
			// Keeps the pressed look if the texture set is re-picked while a press is still
			// counting down.
			if (this.pressedCounter > 0f)
			{
				this.image.SwapSubtexture(this.subB);
				return;
			}
			this.image.SwapSubtexture(this.subA);
		}

		public override void OnHotkey(Microsoft.Xna.Framework.Input.Keys key, bool repeating)
		{
			this.OnMouseClick(Vector2.Zero);
		}

		public override void OnMouseEnter()
		{
			if (base.Editor.PreviousLevel != null)
			{
				Sounds.ed_buttonMouse.Play(160f, 1f);
				this.rotateWiggler.Start();
				this.image.Color = Color.White;
			}
		}

		public override void OnMouseLeave()
		{
			if (base.Editor.PreviousLevel != null)
			{
				this.rotateWiggler.Start();
				this.image.Color = Color.LightGray;
			}
		}

		public override void OnMouseClick(Vector2 localPosition)
		{
			if (base.Editor.PreviousLevel != null)
			{
				base.Editor.SetLevel(base.Editor.PreviousLevel, false);
				this.scaleWiggler.Start();
				this.image.SwapSubtexture(this.subB);
				this.pressedCounter = 6f;
				Sounds.ed_arrowBrowse.Play(160f, 1f);
			}
		}
	}
}
