/*
 * A confirmation scene that draws the editor scene underneath, then its own title and option
 * buttons on top. SetOption gives each button its index in call order.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall.Editor
{
	public class EditorConfirm : EditorBase
	{
		private EditorScene editor;

		private int actions;

		public EditorConfirm(EditorScene editor, string title)
		{
			this.editor = editor;
			this.SetLayer(0, new Monocle.Layer());
			this.Add(new EditorConfirmTitle(title));
		}

		public void SetOption(string name, Color color, Action onSelect)
		{
			this.Add(new EditorConfirmButton(this.actions, name, color, onSelect));
			this.actions++;
		}

		public override void Render()
		{
			this.editor.Render();
			base.Render();
		}
	}
}
