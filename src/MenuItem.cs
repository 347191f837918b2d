/*
 * Defines the base for menu entries that the player moves between using four neighbour links. The
 * selected item reads menu input in Update and either confirms or passes selection to the nearest
 * visible neighbour. Subclasses supply the tween and the select, deselect and confirm reactions.
 * When the item is added to a MainMenu scene, it records that menu and the menu's state at that
 * moment.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace TowerFall
{
	public abstract class MenuItem : Entity
	{
		private bool selected;

		private bool canControl;

		/// <summary>
		/// Neighbour links may be null, and a chain of links in one direction is followed past
		/// invisible items.
		/// </summary>
		public MenuItem DownItem;

		public MenuItem UpItem;

		public MenuItem RightItem;

		public MenuItem LeftItem;

		private MainMenu.MenuState createdState;

		private MainMenu menu;

		public abstract void TweenIn();

		public abstract void TweenOut();

		protected abstract void OnSelect();

		protected abstract void OnDeselect();

		protected abstract void OnConfirm();

		public MainMenu.MenuState CreatedState
		{
			get
			{
				return this.createdState;
			}
			private set
			{
				this.createdState = value;
			}
		}

		public MainMenu MainMenu
		{
			get
			{
				return this.menu;
			}
			private set
			{
				this.menu = value;
			}
		}

		public MenuItem(Vector2 position) : base(position, -1)
		{
		}

		public override void Added()
		{
			base.Added();
			// Items added to other scenes leave MainMenu null and CreatedState at its default.
			if (this.Scene is MainMenu)
			{
				this.MainMenu = (this.Scene as MainMenu);
				this.CreatedState = this.MainMenu.State;
			}
		}

		public override void Removed()
		{
			base.Removed();
			// Only the menu reference is cleared on removal. CreatedState keeps its last value.
			this.MainMenu = null;
		}

		public bool Selected
		{
			get
			{
				return this.selected;
			}
			set
			{
				// Assigning the current value does nothing, so OnSelect and OnDeselect fire only
				// on a real change.
				if (this.selected != value)
				{
					this.selected = value;
					if (this.selected)
					{
						// An item that has just been selected ignores input for one update, so the
						// same press that moved selection here is not acted on again by this item.
						this.canControl = false;
						this.OnSelect();
					}
					else
					{
						this.OnDeselect();
					}
				}
			}
		}

		public override void Update()
		{
			base.Update();
			if (this.selected)
			{
				if (!canControl)
				{
					canControl = true;
				}
				else if (MenuInput.Confirm)
				{
					this.OnConfirm();
				}
				else
				{
					// Directions are tried in the order right, left, up, down. Each successful
					// move returns at once, so at most one move happens per update. If a direction
					// has no visible item, the next direction is tried.
					if (MenuInput.Right)
					{
						MenuItem next = this.RightItem;
						while (next != null && !next.Visible)
						{
							next = next.RightItem;
						}
						if (next != null)
						{
							Sounds.ui_move1.Play(160f, 1f);
							this.Selected = false;
							next.Selected = true;
							return;
						}
					}
					if (MenuInput.Left)
					{
						MenuItem next2 = this.LeftItem;
						while (next2 != null && !next2.Visible)
						{
							next2 = next2.LeftItem;
						}
						if (next2 != null)
						{
							Sounds.ui_move1.Play(160f, 1f);
							this.Selected = false;
							next2.Selected = true;
							return;
						}
					}
					if (MenuInput.Up)
					{
						MenuItem next3 = this.UpItem;
						while (next3 != null && !next3.Visible)
						{
							next3 = next3.UpItem;
						}
						if (next3 != null)
						{
							Sounds.ui_move1.Play(160f, 1f);
							this.Selected = false;
							next3.Selected = true;
							return;
						}
					}
					if (MenuInput.Down)
					{
						MenuItem next4 = this.DownItem;
						while (next4 != null && !next4.Visible)
						{
							next4 = next4.DownItem;
						}
						if (next4 != null)
						{
							Sounds.ui_move1.Play(160f, 1f);
							this.Selected = false;
							next4.Selected = true;
						}
					}
				}
			}
		}
	}
}
