/*
 * Base for clickable editor widgets: sets up a hitbox and the EditorUI tag, records on Added which
 * editor scene it is in, and offers empty virtual mouse and hotkey hooks for subclasses.
 */
using Microsoft.Xna.Framework;
using Monocle;
using Microsoft.Xna.Framework.Input;

namespace TowerFall.Editor
{
	public abstract class EditorUI : Entity
	{
		public EditorScene Editor { get; private set; }
		public OverlayScene Overlay { get; private set; }
		public EditorSubmit Submit { get; private set; }

		bool clicked;
		bool rightClicked;
		public bool Hovered;
		public EditorBase.HotkeyInfo HotkeyInfo;

		public EditorUI(Vector2 position, int width, int height, int hitboxX = 0, int hitboxY = 0)
			: base(position)
		{
			Collider = new Hitbox(width, height, hitboxX, hitboxY);
			Tag(GameTags.EditorUI);
		}

		public override void Added()
		{
			base.Added();
			if (Scene is EditorScene)
				Editor = Scene as EditorScene;
			else if (Scene is OverlayScene)
			{
				Overlay = Scene as OverlayScene;
				// Inside an overlay, Editor is taken from the overlay so widgets still reach the
				// editor scene.
				Editor = Overlay.Editor;
			}
			else if (Scene is EditorSubmit)
				Submit = Scene as EditorSubmit;
		}

		public override void Removed()
		{
			(Scene as EditorBase).UnregisterHotkeys(this);
			Editor = null;
			Overlay = null;
			base.Removed();
		}

		public virtual void UnFocusTextBox()
		{
		}

		public bool Clicked
		{
			get { return clicked; }
			set
			{
				// Setting the same value does nothing; only a change from true to false calls
				// OnUnClick, and it calls it once.
				if (value != clicked)
				{
					clicked = value;
					if (!clicked)
						OnUnClick();
				}
			}
		}

		public bool RightClicked
		{
			get { return rightClicked; }
			set
			{
				// The same rule applies to the right button, which calls OnUnRightClick.
				if (value != rightClicked)
				{
					rightClicked = value;
					if (!rightClicked)
						OnUnRightClick();
				}
			}
		}

		public virtual void OnHotkey(Keys key, bool repeating)
		{
		}

		public virtual void OnMouseEnter()
		{
		}

		public virtual void OnMouseLeave()
		{
		}

		public virtual void OnMouseOver(Vector2 localPosition)
		{
		}

		public virtual void OnMouseClick(Vector2 localPosition)
		{
		}

		public virtual void OnMouseRightClick(Vector2 localPosition)
		{
		}

		public virtual void OnMouseUp(Vector2 localPosition)
		{
		}

		public virtual void OnMouseRightUp(Vector2 localPosition)
		{
		}

		public virtual void OnUnClick()
		{
		}

		public virtual void OnUnRightClick()
		{
		}
	}
}
