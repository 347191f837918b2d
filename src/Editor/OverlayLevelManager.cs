/*
 * Keeps the grid of level buttons in step with the tower's level list, so that buttons[i] shows
 * Levels[i] and each button's ID is its index. Every move, duplicate and delete therefore edits
 * both lists in the same way and retargets the affected buttons. The manager holds the selection
 * and creates four action buttons, each enabled by its Can method. While there are fewer than 24
 * levels, it places an add sign on the first empty slot after a 30-frame delay.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall.Editor
{
	public class OverlayLevelManager : EditorUI
	{
		private OverlayScene overlay;
		private List<OverlayLevelButton> buttons;
		private float clickToAddTimer;

		public OverlayLevelButton Selection;

		public OverlayLevelManager(OverlayScene overlay)
			: base(Vector2.Zero, 0, 0, 0, 0)
		{
			this.overlay = overlay;
			buttons = new List<OverlayLevelButton>();
			Collidable = false;
		}

		/// <summary>
		/// Buttons are expected to be added in ID order. The button showing the editor's current
		/// level starts selected.
		/// </summary>
		public void Add(OverlayLevelButton button)
		{
			buttons.Add(button);
			if (button.Level == overlay.Editor.CurrentLevel)
				Selection = button;
		}

		public override void Added()
		{
			base.Added();
			ClickToAddCheck();
			// Shows the first add sign at once and without sound. ClickToAddCheck also arms the
			// timer, but when it fires DoClickToAdd finds the existing sign and returns.
			DoClickToAdd(true);

			OverlayLevelAction action = new OverlayLevelAction(new Vector2(390, 620), TFGame.EditorAtlas["overlay/levels/left"], "MOVE", MoveLevelLeft, CanMoveLevelLeft);
			overlay.ModeUI.Add(action);
			Scene.Add(action);
			action = new OverlayLevelAction(new Vector2(530, 620), TFGame.EditorAtlas["overlay/levels/right"], "MOVE", MoveLevelRight, CanMoveLevelRight);
			overlay.ModeUI.Add(action);
			Scene.Add(action);
			action = new OverlayLevelAction(new Vector2(670, 620), TFGame.EditorAtlas["overlay/levels/duplicate"], "DUPLICATE", DuplicateLevel, CanDuplicateLevel);
			overlay.ModeUI.Add(action);
			Scene.Add(action);
			action = new OverlayLevelAction(new Vector2(810, 620), TFGame.EditorAtlas["overlay/levels/delete"], "DELETE", DeleteLevel, CanDeleteLevel);
			overlay.ModeUI.Add(action);
			Scene.Add(action);
		}

		public override void Update()
		{
			base.Update();
			if (clickToAddTimer > 0)
			{
				clickToAddTimer -= Engine.TimeMult;
				if (clickToAddTimer <= 0)
					DoClickToAdd(false);
			}
		}

		/// <summary>
		/// The 30-frame delay lets a slide settle before the next add sign appears. At 24 levels no
		/// add sign is scheduled.
		/// </summary>
		public void ClickToAddCheck()
		{
			if (Editor.Tower.Levels.Count < 24)
				clickToAddTimer = 30;
		}

		private void DoClickToAdd(bool silent)
		{
			// Scans in order and returns as soon as any button already has the add sign, so no
			// second one is made. Otherwise the first button without a level gets it.
			OverlayLevelButton open = null;
			foreach (OverlayLevelButton button in this.buttons)
			{
				if (button.ClickToAdd)
					return;
				if (button.Level == null)
				{
					open = button;
					break;
				}
			}
			if (open != null)
				open.MakeClickToAdd(silent);
		}

		private void MoveLevelLeft()
		{
			// Swaps the selected button with its left neighbour both in the list and on screen,
			// and makes the same swap in the tower's levels. CanMoveLevelLeft guarantees the index
			// is above 0.
			int index = Selection.ID;

			OverlayLevelButton button1 = buttons[index];
			OverlayLevelButton button2 = buttons[index - 1];
			buttons.Remove(Selection);
			buttons.Insert(index - 1, button1);
			button1.MoveTo(index - 1);
			button2.MoveTo(index);

			Level level = Editor.Tower.Levels[index];
			Editor.Tower.Levels.Remove(level);
			Editor.Tower.Levels.Insert(index - 1, level);

			Editor.Tower.SetDirty();

			Sounds.ed_shiftLeft.Play();
		}

		private bool CanMoveLevelLeft()
		{
			return Selection != null && Selection.ID > 0;
		}

		private void MoveLevelRight()
		{
			int index = Selection.ID;
			OverlayLevelButton button1 = buttons[index];
			OverlayLevelButton button2 = buttons[index + 1];
			buttons.Remove(Selection);
			buttons.Insert(index + 1, button1);
			button1.MoveTo(index + 1);
			button2.MoveTo(index);

			Level level = Editor.Tower.Levels[index];
			Editor.Tower.Levels.Remove(level);
			Editor.Tower.Levels.Insert(index + 1, level);

			Editor.Tower.SetDirty();

			Sounds.ed_shiftRight.Play();
		}

		private bool CanMoveLevelRight()
		{
			return Selection != null && Selection.ID < Editor.Tower.Levels.Count - 1;
		}

		private void DuplicateLevel()
		{
			// Inserts the clone after its source and shifts each later button one cell right, then
			// reuses a spare slot as the copy's button. For example, with 3 levels and from 0,
			// buttons 1 to 3 shift to cells 2 to 4. buttons[4] is nudged to cell 5, then becomes
			// the copy at 1, giving the order b0, b4, b1, b2, b3, so each ID again equals its
			// index.
			int from = Selection.ID;
			Level copyLevel = Editor.Tower.Levels[from].Clone();

			// Move it right
			Editor.Tower.Levels.Insert(from + 1, copyLevel);

			int i = from + 1;
			for (; i < Editor.Tower.Levels.Count; i++)
				buttons[i].MoveTo(i + 1);

			// Link to a button that's not in the map yet
			if (buttons.Count > i)
			{
				buttons[i].MoveTo(i + 1);
				i++;
			}
			i--;
			// DuplicateTo replaces the tween callback set by the MoveTo above, so the reused
			// button slides from cell from to cell from + 1 instead.
			OverlayLevelButton copyButton = buttons[i];
			copyButton.DuplicateTo(from + 1);
			buttons.Remove(copyButton);
			buttons.Insert(from + 1, copyButton);

			// The reused slot may have been carrying the add sign, so the sign is cleared here and
			// a new one is scheduled.
			copyButton.DisableClickToAdd();

			ClickToAddCheck();

			Editor.Tower.SetDirty();
			Sounds.ed_arrowAdd.Play();
		}

		private bool CanDuplicateLevel()
		{
			return Selection != null && Editor.Tower.Levels.Count < 24;
		}

		private void DeleteLevel()
		{
			// For example, deleting index 0 of 3 levels shifts buttons 1 and 2 to cells 0 and 1
			// and the first empty slot to cell 2. The deleted button then jumps, empty, to cell 3
			// and becomes the new first empty slot.
			int from = Selection.ID;
			Level delete = Selection.Level;

			int i = from + 1;
			for (; i < Editor.Tower.Levels.Count; i++)
				buttons[i].MoveTo(i - 1);

			// Link to a button that's not in the map yet
			if (buttons.Count > i)
			{
				buttons[i].MoveTo(i - 1);
				i++;
			}
			i--;
			OverlayLevelButton deleteButton = buttons[from];
			deleteButton.DeleteTo(i);
			buttons.Remove(deleteButton);
			buttons.Insert(i, deleteButton);

			deleteButton.DisableClickToAdd();
			ClickToAddCheck();

			// The level leaves the tower list only after the loops above, because they rely on the
			// count before the delete.
			Editor.Tower.Levels.Remove(delete);

			Selection = null;
			ClickToAddCheck();
			Editor.Tower.SetDirty();
			Sounds.ed_clear.Play();
		}

		private bool CanDeleteLevel()
		{
			return Selection != null && Editor.Tower.Levels.Count > 1;
		}
	}
}
