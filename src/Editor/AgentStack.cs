/*
 * Undo and redo history for editor agents. Do runs an agent and records it, Undo reverses the
 * newest one onto the redo stack, and Redo reapplies it. LastID always names the newest applied
 * agent; it falls back through each agent's previousID on undo, and 0 means nothing is applied.
 */
using System.Collections.Generic;

namespace TowerFall.Editor
{
    public class AgentStack
    {
        /// <summary>
        /// The undo list keeps at most this many steps; the oldest is dropped first.
        /// </summary>
        private const int UNDO_LIMIT = 30;
        public Level Level { get; private set; }
        public ulong LastID { get; private set; }

        private List<Agent> undo;
        private Stack<Agent> redo;

        public AgentStack(Level level)
        {
            Level = level;
            this.undo = new List<Agent>();
            this.redo = new Stack<Agent>();
        }

        public void Do(Agent agent)
        {
            agent.Do();
            undo.Add(agent);
            if (undo.Count > UNDO_LIMIT)
                undo.RemoveAt(0);
            // A new action invalidates everything that was undone, so redo history is discarded.
            redo.Clear();

            // For example, after agents 1 and 2 are applied, LastID is 2 and agent 2's previousID
            // is 1. Undoing agent 2 sets LastID back to 1.
            agent.previousID = LastID;
            LastID = agent.ID;
        }

        /// <summary>
        /// Callers must check CanUndo first, because an empty list makes the index throw.
        /// </summary>
        public void Undo()
        {
            Agent agent = undo[undo.Count - 1];
            undo.RemoveAt(undo.Count - 1);
            agent.Undo();
            redo.Push(agent);

            LastID = agent.previousID;
        }

        /// <summary>
        /// Callers must check CanRedo first, because popping an empty stack throws.
        /// </summary>
        public void Redo()
        {
            Agent agent = redo.Pop();
            agent.Do();
            undo.Add(agent);

            agent.previousID = LastID;
            LastID = agent.ID;
        }

        public bool CanUndo
        {
            get { return undo.Count > 0; }
        }

        public bool CanRedo
        {
            get { return redo.Count > 0; }
        }
    }
}
