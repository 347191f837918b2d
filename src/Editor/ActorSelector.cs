/*
 * Shows one actor type as a clickable palette tile that sets the editor's actor brush to its data
 * when clicked or hotkeyed. The tile starts hidden and non-collidable, so the palette has to turn
 * both on before it can be seen or used. Two wigglers drive the feedback: one swings the image's
 * rotation when the pointer enters or leaves, the other pulses its scale on selection.
 */
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;

namespace TowerFall.Editor
{
	public class ActorSelector : EditorUI
	{
		private static readonly Color cHovered = Calc.HexToColor("FFE83F");
		private static readonly Color cSelected = Calc.HexToColor("FF843D");

		private ActorData data;

		private Image image;
		private Wiggler rotateWiggler;
		private Wiggler scaleWiggler;

		public ActorSelector (Vector2 position, ActorData data) : base(position, 40, 40, -20, -20)
		{
			this.data = data;
			Tag(GameTags.EditorActorPalette);

			image = new Image(data.Subtexture);
			image.CenterOrigin();
			image.Scale = Vector2.One * 2;
			Add(image);

			Visible = Collidable = false;

			rotateWiggler = Wiggler.Create(30, 5f, null, (float v) =>
			{
				// Hover is read on every wiggler tick, so the hovered swing is twice the other,
				// and leaving during a wiggle shrinks it at once.
				if (Hovered)
					image.Rotation = -0.34906587f * v;
				else
					image.Rotation = -0.17453294f * v;
			}, false, false);
			Add(rotateWiggler);

			scaleWiggler = Wiggler.Create(30, 5f, null, (float v) =>
			{
				// Scale swings around the base of 2 by 0.2 times the wiggle value.
				image.Scale = Vector2.One * (2f + 0.2f * v);
			}, false, false);
			Add(scaleWiggler);
		}

		public void RefreshImage ()
		{
			image.SwapSubtexture(data.Subtexture);
			image.CenterOrigin();
		}

		public override void Render ()
		{
			var hover = Color.Transparent;
			// Selection wins over hover. The 44-pixel rect reaches 2 pixels past the 40-pixel hit
			// box on every side.
			if (Editor.ActorBrush == data)
				hover = cSelected;
			else if (Hovered)
				hover = cHovered;
			if (hover != Color.Transparent)
				Draw.Rect(X - 22, Y - 22, 44, 44, hover);
			base.Render();

			if (Hovered)
			{
				var at = Position + new Vector2(0, -30);
				// Caps the tooltip centre at 880 so tiles near the right side keep their tooltip
				// in view.
				at.X = Math.Min(at.X, 880f);
				Draw.OutlineTextureCentered(TFGame.EditorAtlas["actors/tooltip"], at, Color.White);
				Draw.TextCentered(TFGame.Font, data.Title, at + new Vector2(0, 0), Color.Black, 2f);
			}
		}

		public override void OnMouseEnter ()
		{
			// Lowers depth while hovered so this tile draws in front of its neighbours.
			// OnMouseLeave adds it back, so enter and leave must stay paired.
			Depth -= 1;
			if (Editor.ActorBrush != data)
			{
				Sounds.ed_buttonMouse.Play(160f, 1f);
				rotateWiggler.Start();
			}
		}

		public override void OnMouseLeave ()
		{
			Depth += 1;
			if (Editor.ActorBrush != data)
				rotateWiggler.Start();
		}

		public override void OnHotkey (Keys key, bool repeating)
		{
			Select();
		}

		public override void OnMouseClick (Vector2 localPosition)
		{
			Select();
		}

		private void Select ()
		{
			Sounds.ed_buttonClick.Play(160f, 1f);
			scaleWiggler.Start();
			Editor.ActorBrush = data;
		}
	}
}
