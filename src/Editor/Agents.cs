/*
 * Level-editor edits built as undoable commands. Each Agent subclass records what it needs, in its
 * constructor or while drawing, so that Do applies its change and Undo reverses it. AgentStack
 * runs the agents and keeps up to 30 of them for undo, plus a redo stack that any new action
 * clears. Every agent takes the editor scene and its current level when it is built, and the stack
 * re-reads the editor scene before each Do or Undo. IDs are chained through previousID so that
 * LastID follows the most recently applied agent.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall.Editor {

	public abstract class Agent
	{
		public EditorScene Editor;
		/// <summary>
		/// AgentStack sets this to its LastID just before this agent runs, so undoing the agent can
		/// restore that value.
		/// </summary>
		public ulong previousID;
		
		/// <summary>
		/// Shared by all agents and pre-incremented, so the first ID is 1 and 0 remains the stack's
		/// LastID before any action.
		/// </summary>
		private static ulong nextID;
		
		private Level level;
		private ulong id;

		public Level Level { get => level; private set => level = value; }

		public ulong ID { get => id; private set => id = value; }

		/// <summary>
		/// This must run while an EditorScene is the engine's current scene, because the as-cast
		/// gives null otherwise and reading CurrentLevel then throws. The level is fixed here for
		/// the agent's whole life.
		/// </summary>
		public Agent()
		{
			this.Editor = Monocle.Engine.Instance.Scene as EditorScene;
			this.Level = this.Editor.CurrentLevel;
			ID = (ulong)++nextID;
		}

		public abstract void Do();
		public abstract void Undo();
	}
	
	/// <summary>
	/// Do and Undo keep the layer's TotalWeight in step with its actor list by adding or
	/// subtracting the same actor's weight.
	/// </summary>
	public class ActorAddAgent : Agent
	{
		private Actor actor;

		public ActorAddAgent(Actor actor)
		{
			this.actor = actor;
		}

		public override void Do()
		{
			this.Level.ActorsLayer.Actors.Add(actor);
			this.Level.ActorsLayer.TotalWeight += actor.Data.Weight;
			this.Editor.AddActorParticles(actor);
			this.Editor.LevelTitleDisplay.RefreshModesBanners();
		}

		public override void Undo()
		{
			this.Level.ActorsLayer.Actors.Remove(actor);
			this.Level.ActorsLayer.TotalWeight -= actor.Data.Weight;
			this.Editor.RemoveActorParticles(actor);
			this.Editor.LevelTitleDisplay.RefreshModesBanners();
		}
	}

	public class AgentStack
	{
		/// <summary>
		/// When the undo list grows past this, its oldest entry is dropped, so at most 30 actions
		/// can be undone.
		/// </summary>
		private const int UNDO_LIMIT = 30;

		private List<Agent> undo;
		private Stack<Agent> redo;
		private Level level;
		private ulong lastID;

		public Level Level { get => level; private set => level = value; }

		public ulong LastID { get => lastID; private set => lastID = value; }

		public AgentStack(Level level)
		{
			this.level = level;
			this.undo = new List<Agent>();
			this.redo = new Stack<Agent>();
		}

		/// <summary>
		/// Clears redo because the redone actions would no longer follow from the new state.
		/// Example: with LastID 4 and an agent of ID 7, the agent stores previousID 4 and LastID
		/// becomes 7.
		/// </summary>
		public void Do(Agent agent)
		{
			agent.Editor = Monocle.Engine.Instance.Scene as EditorScene;
			agent.Do();
			this.undo.Add(agent);
			if (this.undo.Count > UNDO_LIMIT)
				this.undo.RemoveAt(0);
			this.redo.Clear();
			agent.previousID = this.LastID;
			this.LastID = agent.ID;
		}

		/// <summary>
		/// Needs at least one entry; with an empty list the index -1 access throws, and CanUndo
		/// reports whether an entry exists. The agent moves to redo, and LastID returns to its
		/// value from before that agent ran.
		/// </summary>
		public void Undo()
		{
			Sounds.ed_undo.Play();
			Agent agent = this.undo[this.undo.Count - 1];
			this.undo.RemoveAt(this.undo.Count - 1);
			agent.Editor = Monocle.Engine.Instance.Scene as EditorScene;
			agent.Undo();
			this.redo.Push(agent);
			this.LastID = agent.previousID;
		}

		/// <summary>
		/// Unlike Do, this keeps the remaining redo entries and does not trim the undo list.
		/// Popping an empty stack throws, which CanRedo guards against.
		/// </summary>
		public void Redo()
		{
			Sounds.ed_redo.Play();
			Agent agent = this.redo.Pop();
			agent.Editor = Monocle.Engine.Instance.Scene as EditorScene;
			agent.Do();
			this.undo.Add(agent);
			agent.previousID = this.LastID;
			this.LastID = agent.ID;
		}

		public bool CanUndo
		{
			get
			{
				return this.undo.Count > 0;
			}
		}

		public bool CanRedo
		{
			get
			{
				return this.redo.Count > 0;
			}
		}

		public void LogStacks()
		{
			Monocle.Commands commands = Monocle.Engine.Instance.Commands;
			commands.Log((object)"UNDO STACK====");
			foreach (Agent agent in this.undo)
				commands.Log((object)agent.GetType().Name);
		}
	}

	/// <summary>
	/// AddChange flips a cell as soon as it is drawn, and Do and Undo replay Flip on every recorded
	/// point. A point that is added twice is listed twice and flipped twice.
	/// </summary>
	public class BGDrawAgent : Agent
	{
		private List<Point> changes;

		public BGDrawAgent()
		{
			this.changes = new List<Point>();
		}

		public void AddChange(Point at)
		{
			this.changes.Add(at);
			this.Level.BGLayer.Flip(at);
			this.Editor.BGLayerUI.HandleGraphicsReset();
		}

		public override void Do()
		{
			foreach (Point change in this.changes)
				this.Level.BGLayer.Flip(change);
			this.Editor.BGLayerUI.HandleGraphicsReset();
		}

		public override void Undo()
		{
			foreach (Point change in this.changes)
				this.Level.BGLayer.Flip(change);
			this.Editor.BGLayerUI.HandleGraphicsReset();
		}

		public int ChangeCount
		{
			get
			{
				return this.changes.Count;
			}
		}
	}

	public class BGFloodAgent : Agent
	{
		private List<Point> changes;
		private bool setTo;

		/// <summary>
		/// Collects the 4-connected region reachable from start inside the 32 by 24 grid without
		/// changing the layer. Solid cells and cells already equal to setTo are skipped, and
		/// Contains stops revisits. If start is solid or already equals setTo, the list stays
		/// empty.
		/// </summary>
		public BGFloodAgent(Point start, bool drawMode)
		{
			this.setTo = drawMode;
			this.changes = new List<Point>();
			Stack<Point> pointStack = new Stack<Point>();
			pointStack.Push(start);
			while (pointStack.Count > 0)
			{
				Point point = pointStack.Pop();
				if (point.X >= 0 && point.Y >= 0 && (point.X < 32 && point.Y < 24) && (this.Level.BGLayer[point] != this.setTo && !this.Level.SolidsLayer[point]) && !this.changes.Contains(point))
				{
					this.changes.Add(point);
					pointStack.Push(new Point(point.X - 1, point.Y));
					pointStack.Push(new Point(point.X, point.Y - 1));
					pointStack.Push(new Point(point.X + 1, point.Y));
					pointStack.Push(new Point(point.X, point.Y + 1));
				}
			}
		}

		public override void Do()
		{
			foreach (Point change in this.changes)
				this.Level.BGLayer[change] = this.setTo;
			this.Editor.BGLayerUI.HandleGraphicsReset();
		}

		/// <summary>
		/// Every collected cell differed from setTo, so as a bool its old value was !setTo, and
		/// writing that value restores the cell exactly.
		/// </summary>
		public override void Undo()
		{
			foreach (Point change in this.changes)
				this.Level.BGLayer[change] = !this.setTo;
			this.Editor.BGLayerUI.HandleGraphicsReset();
		}
	}

	public class BGRectAgent : Agent
	{
		private Rectangle rect;
		private bool[,] oldData;
		private bool anyChanges;
		private bool drawMode;

		public bool AnyChanges { get => anyChanges; private set => anyChanges = value; }

		/// <summary>
		/// Snapshots the bits under the rectangle for Undo. AnyChanges becomes true if any cell
		/// differs from drawMode. The rectangle must lie inside BitData or indexing throws. A
		/// zero-width rectangle records nothing.
		/// </summary>
		public BGRectAgent(Rectangle rect, bool drawMode)
		{
			this.rect = rect;
			this.drawMode = drawMode;
			this.oldData = new bool[rect.Width, rect.Height];
			for (int index1 = 0; index1 < rect.Width; ++index1)
			{
				for (int index2 = 0; index2 < rect.Height; ++index2)
				{
					this.oldData[index1, index2] = this.Level.BGLayer.BitData[rect.X + index1, rect.Y + index2];
					if (!this.AnyChanges && this.oldData[index1, index2] != drawMode)
						this.AnyChanges = true;
				}
			}
		}

		public override void Do()
		{
			for (int index1 = 0; index1 < this.rect.Width; ++index1)
			{
				for (int index2 = 0; index2 < this.rect.Height; ++index2)
					this.Level.BGLayer.BitData[this.rect.X + index1, this.rect.Y + index2] = this.drawMode;
			}
			this.Editor.BGLayerUI.HandleGraphicsReset();
		}

		public override void Undo()
		{
			for (int index1 = 0; index1 < this.rect.Width; ++index1)
			{
				for (int index2 = 0; index2 < this.rect.Height; ++index2)
					this.Level.BGLayer.BitData[this.rect.X + index1, this.rect.Y + index2] = this.oldData[index1, index2];
			}
			this.Editor.BGLayerUI.HandleGraphicsReset();
		}
	}

	/// <summary>
	/// Uses the same recording scheme as BGDrawAgent, but on the solids layer. Each change resets
	/// both the solids and the background UI graphics.
	/// </summary>
	public class SolidDrawAgent : Agent
	{
		private List<Point> changes;

		public SolidDrawAgent()
		{
			this.changes = new List<Point>();
		}

		public void AddChange(Point at)
		{
			this.changes.Add(at);
			this.Level.SolidsLayer.Flip(at);
			this.Editor.SolidsLayerUI.HandleGraphicsReset();
			this.Editor.BGLayerUI.HandleGraphicsReset();
		}

		public override void Do()
		{
			foreach (Point change in this.changes)
				this.Level.SolidsLayer.Flip(change);
			this.Editor.SolidsLayerUI.HandleGraphicsReset();
			this.Editor.BGLayerUI.HandleGraphicsReset();
		}

		public override void Undo()
		{
			foreach (Point change in this.changes)
				this.Level.SolidsLayer.Flip(change);
			this.Editor.SolidsLayerUI.HandleGraphicsReset();
			this.Editor.BGLayerUI.HandleGraphicsReset();
		}

		public int ChangeCount
		{
			get
			{
				return this.changes.Count;
			}
		}
	}
}
