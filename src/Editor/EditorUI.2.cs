/*
 * Base for every editor widget: an entity tagged EditorUI with a hitbox, which the scene finds
 * under the mouse and drives through the virtual event methods. The scene sets Clicked and
 * RightClicked; a change from true to false fires OnUnClick or OnUnRightClick once, whether the
 * button was released over this widget or elsewhere.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall.Editor
{
	public abstract class EditorUI : Entity
	{
		// UI Data
		public EditorScene Editor
		{
			get;
			private set;
		}
		public bool Hovered;
		
		public EditorUI(Vector2 position, int width, int height, int hitboxX = 0, int hitboxY = 0) : base(position, 0)
		{
			// The hitbox offsets let subclasses centre the box on Position, as the layer tabs do
			// with -30,-50.
			Collider = new Hitbox(width, height, hitboxX, hitboxY);
			Tag(GameTags.EditorUI);
		}

		public override void Added()
		{
			base.Added();
			// Editor is null until the entity is added, and stays null if the scene is not an
			// EditorScene.
			this.Editor = this.Scene as EditorScene;
		}

		// Mouse Events
		private bool clicked;
		public bool Clicked
		{
			get { return clicked; }
			set
			{
				// Only a real change fires the handler, so repeated clears do not call OnUnClick
				// again.
				if (value != clicked)
				{
					clicked = value;
					if (!clicked)
						OnUnClick();
				}
			}
		}

		private bool rightClicked;
		public bool RightClicked
		{
			get { return rightClicked; }
			set
			{
				if (value != rightClicked)
				{
					rightClicked = value;
					if (!rightClicked)
						OnUnRightClick();
				}
			}
		}

		// Events
		public virtual void OnHotkey() { }
		public virtual void OnMouseEnter() { }
		public virtual void OnMouseLeave() { }
		public virtual void OnMouseOver(Vector2 localPosition) { }
		public virtual void OnMouseClick(Vector2 localPosition) { }
		public virtual void OnMouseRightClick(Vector2 localPosition) { }
		public virtual void OnMouseUp(Vector2 localPosition) { }
		public virtual void OnMouseRightUp(Vector2 localPosition) { }
		public virtual void OnUnClick() { }
		public virtual void OnUnRightClick() { }
	}
}
