/*
 * A word-button of the tower overlay (IMPORT, EXPORT): clicking runs its action while its
 * clickable check holds; otherwise it is drawn faint and ignores the mouse.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall.Editor
{
	public class OverlayTextButton : EditorUI
	{
		private const float TEXT_SCALE = 3;

		private Text text;
		private Action onClick;
		private Func<bool> clickable;
		private Wiggler wiggler;

		public OverlayTextButton(Vector2 position, string label, Action onClick, Func<bool> clickable)
			: base(position, 140, 36, -70, -18)
		{
			this.onClick = onClick;
			this.clickable = clickable;

			text = new Text(TFGame.Font, label, Vector2.Zero, Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
			text.Scale = Vector2.One * TEXT_SCALE;
			Add(text);

			Add(wiggler = Wiggler.Create(20, 4, f =>
			{
				text.Scale = Vector2.One * (TEXT_SCALE + 0.5f * f);
			}));
		}

		public override void Update()
		{
			base.Update();

			if (!clickable())
				text.Color = Color.White * 0.1f;
			else
				text.Color = Hovered ? Color.Yellow : Color.White;
		}

		public override void OnMouseClick(Vector2 localPosition)
		{
			base.OnMouseClick(localPosition);
			if (clickable())
			{
				Sounds.ed_overlayClick.Play();
				onClick();
				wiggler.Start();
			}
		}

		public override void OnMouseEnter()
		{
			base.OnMouseEnter();
			if (clickable())
			{
				Sounds.ed_overlayMouse.Play();
				wiggler.Start();
			}
		}
	}
}
