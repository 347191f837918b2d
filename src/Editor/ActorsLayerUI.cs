/*
 * Edits the current level's actors from mouse input, pushing each change as an agent on the
 * level's AgentStack. A left press with a brush adds an actor at the snapped point; without a
 * brush it records which actor and which part was grabbed. Later OnMouseOver calls, while the
 * button stays down, turn the snapped drag offset into a move, node or resize agent: the agent is
 * created once and then updated, so one drag is one stack entry. A right press gathers every actor
 * touched until release into one remove agent.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall.Editor
{
	public class ActorsLayerUI : LayerUI
	{
		private Actor dragActor;
		private Actor.MouseMode dragMode;
		private Vector2 dragStart;
		private Vector2 dragFrom;
		private bool resizeX;
		private bool resizeY;
		private Agent dragAgent;
		private ActorsRemoveAgent removeAgent;

		public ActorsLayerUI()
		{
			this.Depth = 100;
		}

		public override void SetLevel(Level level)
		{
			base.SetLevel(level);
		}

		public override void Render()
		{
			// Draw Actors.
			foreach (Actor actor in this.Level.ActorsLayer.Actors)
				actor.Render();
		}

		public override void OnMouseClick(Vector2 localPosition)
		{
			if (Editor.ActorBrush != null && this.Level.ActorsLayer.CanAddActors)
			{
				// Snaps to a 10-unit level grid, and skips adding when an actor of the brush type
				// is already at that point.
				Vector2 grid = LocalToGrid(localPosition, 10f);
				if (!this.Level.ActorsLayer.AlreadyExists(Editor.ActorBrush, grid))
					this.Level.AgentStack.Do(new ActorAddAgent(grid, Editor.ActorBrush));
				// Holding Ctrl keeps the brush so several actors can be placed; otherwise the
				// brush drops after one placement.
				if (!EditorScene.Ctrl)
					Editor.ActorBrush = null;
			}
			else if (Editor.ActorBrush == null)
			{
				// Without a brush a press grabs the actor under the mouse: its box moves it, its
				// lower or right edge resizes it, and its node moves the node alone.
				dragMode = Actor.MouseMode.None;
				dragAgent = null;
				dragActor = this.Level.ActorsLayer.GetActorAt(localPosition, ref dragMode);
				if (dragActor != null)
				{
					dragStart = localPosition;
					// dragFrom is the value the drag offset is added to: the size for a resize,
					// the node or the position otherwise.
					if (dragMode == Actor.MouseMode.Resize)
						dragFrom = new Vector2(dragActor.Width, dragActor.Height);
					else
						dragFrom = dragMode == Actor.MouseMode.Node ? dragActor.Node : dragActor.Position;
					resizeX = dragActor.OnResizeEdgeX(localPosition);
					resizeY = dragActor.OnResizeEdgeY(localPosition);
				}
			}
		}

		public override void OnMouseOver(Vector2 localPosition)
		{
			if (dragActor != null && Clicked)
			{
				// Example: a 46-pixel drag right halves to 23 and rounds to 20 level units, so a
				// Move grabbed at x 100 targets x 120; for Resize, to.X is the new width.
				Vector2 to = dragFrom + LocalToGrid(localPosition - dragStart, 10f);
				switch (dragMode)
				{
					case Actor.MouseMode.Move:
						// The first frame that would actually change the actor pushes the agent,
						// and later frames only update it; a drag that stays on the start point,
						// after bounds, pushes nothing.
						if (dragAgent is MoveActorAgent)
							(dragAgent as MoveActorAgent).UpdateChange(to);
						else if (dragActor.EnforceBounds(to) != dragActor.Position)
							this.Level.AgentStack.Do(dragAgent = new MoveActorAgent(dragActor, to));
						break;
					case Actor.MouseMode.Node:
						if (dragAgent is NodeActorAgent)
							(dragAgent as NodeActorAgent).UpdateChange(to);
						else if (dragActor.EnforceBounds(to) != dragActor.Node)
							this.Level.AgentStack.Do(dragAgent = new NodeActorAgent(dragActor, to));
						break;
					case Actor.MouseMode.Resize:
						// Only the grabbed edges move.
						int width = resizeX ? (int)MathHelper.Clamp(to.X, dragActor.Data.MinWidth, dragActor.Data.MaxWidth) : -1;
						int height = resizeY ? (int)MathHelper.Clamp(to.Y, dragActor.Data.MinHeight, dragActor.Data.MaxHeight) : -1;
						if (dragAgent is ResizeActorAgent)
							(dragAgent as ResizeActorAgent).UpdateChange(width, height);
						else if ((width != -1 && width != dragActor.Width) || (height != -1 && height != dragActor.Height))
							this.Level.AgentStack.Do(dragAgent = new ResizeActorAgent(dragActor, width, height));
						break;
				}
			}
			else if (RightClicked)
				RemoveAt(localPosition);
			else
			{
				// Once the button is up the drag is forgotten, so the next press starts a new
				// agent.
				dragActor = null;
				dragAgent = null;
			}
		}

		public override void OnMouseRightClick(Vector2 localPosition)
		{
			// Clearing the agent makes each right press start its own undo entry.
			removeAgent = null;
			RemoveAt(localPosition);
		}

		private void RemoveAt(Vector2 localPosition)
		{
			Actor actor = this.Level.ActorsLayer.GetActorAt(localPosition);
			if (actor == null)
				return;
			if (removeAgent == null)
				this.Level.AgentStack.Do(removeAgent = new ActorsRemoveAgent());
			removeAgent.AddChange(actor);
		}
	}
}
