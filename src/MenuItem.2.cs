/*
 * Base menu entry that moves selection between linked neighbours by directional input and passes
 * confirm to subclasses. Only the selected item reads input, and a newly selected item ignores
 * input for its first update.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall {
	public abstract class MenuItem : Entity {

		private bool selected;
		private bool canControl;

		public MainMenu.MenuState CreatedState { get; private set; }
		public MainMenu MainMenu { get; private set; }

		public MenuItem(Vector2 position)
			: base(position) {
		}

		public MenuItem DownItem, UpItem, RightItem, LeftItem;

		public override void Added() {
			base.Added();

			// Outside a MainMenu scene, both properties stay unset.
			if (Scene is MainMenu) {
				MainMenu = Scene as MainMenu;

				CreatedState = MainMenu.State;
			}
		}

		public override void Removed() {
			base.Removed();

			MainMenu = null;
		}

		public bool Selected {
			get { return selected; }
			set {
				// Hooks fire only on a real change, so setting the same value again does nothing.
				if (selected != value) {
					selected = value;

					if (selected) {
						// Without this, an item selected earlier in the same frame could act again
						// on the same press when its own Update runs.
						canControl = false;
						OnSelect();
					} else {
						OnDeselect();
					}
				}
			}
		}

		public abstract void TweenIn();
		public abstract void TweenOut();

		protected abstract void OnSelect();
		protected abstract void OnDeselect();
		protected abstract void OnConfirm();

		public override void Update() {
			base.Update();

			if (selected) {
				if (!canControl) {
					canControl = true;
				} else if (MenuInput.Confirm) {
					OnConfirm();
				} else {
					if (MenuInput.Right) {
						var next = RightItem;
						// Invisible neighbours are skipped by following the same direction; if
						// none is visible, selection stays and the next direction is tried.
						while (next != null && !next.Visible)
							next = next.RightItem;
						if (next != null) {
							Sounds.ui_move1.Play(160);

							Selected = false;
							next.Selected = true;
							return;
						}
					}
					if (MenuInput.Left) {
						var next = LeftItem;
						while (next != null && !next.Visible)
							next = next.LeftItem;
						if (next != null) {
							Sounds.ui_move1.Play(160);

							Selected = false;
							next.Selected = true;
							return;
						}
					}
					if (MenuInput.Up) {
						var next = UpItem;
						while (next != null && !next.Visible)
							next = next.UpItem;
						if (next != null) {
							Sounds.ui_move1.Play(160);

							Selected = false;
							next.Selected = true;
							return;
						}
					}
					if (MenuInput.Down) {
						var next = DownItem;
						while (next != null && !next.Visible)
							next = next.DownItem;
						if (next != null) {
							Sounds.ui_move1.Play(160);

							Selected = false;
							next.Selected = true;
						}
					}
				}
			}
		}
	}
}
