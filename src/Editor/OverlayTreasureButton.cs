/*
 * Overlay button for one pickup type that edits its spawn rate in the tower's TreasureMask. Left
 * click raises the rate and right click lowers it, both wrapping within 0 to 4, and each click
 * refreshes the shared treasure display. Render dims the icon when the rate is 0 and draws one
 * green pip per rate level below it.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace TowerFall.Editor
{
	public class OverlayTreasureButton : EditorUI
	{
		const int MAX_RATE = 5;

		public Pickups Pickup { get; private set; }

		private OverlayTreasureDisplay display;
		private Image image;
		private Wiggler rotateWiggler;
		private Wiggler scaleWiggler;
		private SineWave alphaSine;

		public OverlayTreasureButton(OverlayTreasureDisplay display, Vector2 position, Pickups pickup, Subtexture icon)
			: base(position, 40, 40, -20, -20)
		{
			this.display = display;
			this.Pickup = pickup;

			this.image = new Image(icon);
			this.image.CenterOrigin();
			this.image.Scale = Vector2.One * 3;
			Add(this.image);
            this.rotateWiggler = Wiggler.Create(30, 4, null, delegate(float v) {
                this.image.Rotation = (float)Math.PI / 18 * v;
            });
			Add(this.rotateWiggler);
            this.scaleWiggler = Wiggler.Create(30, 4, null, delegate(float v) {
                this.image.Scale = Vector2.One * (3 + 0.5f * v);
            });
			Add(this.scaleWiggler);

			this.alphaSine = new SineWave(120);
			Add(this.alphaSine);
		}

		public override void Render()
		{
			// The Pickups value is used directly as the index into TreasureMask.
			int rate = this.Editor.Tower.TreasureMask[(int)Pickup];

			if (rate > 0)
			{
				this.image.Color = Color.White;
				this.image.DrawOutline();
			}
			else
				this.image.Color = Color.White * 0.3f;

			base.Render();

			if (rate > 0)
				Draw.Rect(X - 22, Y + 18, rate * 11, 14, Color.Black);
			for (int i = 0; i < rate; i++)
				Draw.Rect(X - 20 + 10 * i, Y + 20, 9, 10, Color.Lime);
		}
		
		public override void OnMouseEnter()
		{
			base.OnMouseEnter();
			Sounds.ed_buttonMouse.Play(160, 1);
			rotateWiggler.Start();
		}

		public override void OnMouseClick(Vector2 localPosition)
		{
			base.OnMouseClick(localPosition);
			scaleWiggler.Start();
			// Steps up with wrap, so 4 goes back to 0, and reaching 0 plays the erase sound
			// instead of the click.
			int rate = (this.Editor.Tower.TreasureMask[(int)Pickup] = (this.Editor.Tower.TreasureMask[(int)Pickup] + 1) % MAX_RATE);
			display.Refresh();
			
			if (rate == 0)
				Sounds.ed_actorErase.Play(160, 1);
			else
				Sounds.ed_buttonClick.Play(160, 1);
		}

		public override void OnMouseRightClick(Vector2 localPosition)
		{
			base.OnMouseRightClick(localPosition);
			scaleWiggler.Start();
			// Adding MAX_RATE - 1 before the modulo steps down without going negative, so 0 wraps
			// to 4, which plays the place sound.
			int rate = (this.Editor.Tower.TreasureMask[(int)Pickup] = (this.Editor.Tower.TreasureMask[(int)Pickup] + MAX_RATE - 1) % MAX_RATE);
			display.Refresh();

			if (rate == MAX_RATE - 1)
				Sounds.ed_actorPlace.Play(160, 1);
			else
				Sounds.ed_blockErase.Play(160, 1);
		}
	}
}
