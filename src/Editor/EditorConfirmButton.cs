/*
 * A confirm-dialog choice: centred text that runs onSelect when clicked. Entering or leaving
 * restarts a wiggler that pulses the text scale around 3.5 while hovered and 3 otherwise.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall.Editor
{
	public class EditorConfirmButton : EditorUI
	{
		Text text;
		Wiggler wiggler;
		Action onSelect;

		public EditorConfirmButton(int num, string name, Color color, Action onSelect)
			: base(new Vector2(480, 320 + 60 * num), 360, 40, -180, -20)
		{
			this.onSelect = onSelect;
			text = new Text(TFGame.Font, name, Vector2.Zero, Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
			text.Scale = Vector2.One * 3f;
			text.Color = color;
			Add(text);
			Add(wiggler = Wiggler.Create(20, 4f, null, delegate(float v)
			{
				if (Hovered)
					text.Scale = Vector2.One * (3.5f + 0.2f * v);
				else
					text.Scale = Vector2.One * (3f + 0.2f * v);
			}));
		}

		public override void Render()
		{
			text.DrawOutline();
			base.Render();
		}

		public override void OnMouseClick(Vector2 localPosition)
		{
			base.OnMouseClick(localPosition);
			onSelect();
		}

		public override void OnMouseEnter()
		{
			base.OnMouseEnter();
			Sounds.ed_buttonMouse.Play(160f, 1f);
			wiggler.Start();
		}

		public override void OnMouseLeave()
		{
			base.OnMouseLeave();
			wiggler.Start();
		}
	}
}
