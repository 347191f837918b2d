/*
 * Base class for one undoable level-editor action. Each agent captures the active EditorScene and
 * its current level when it is built, and takes a unique ID. AgentStack then links those IDs
 * through previousID to track the latest step.
 */
namespace TowerFall.Editor
{
    public abstract class Agent
    {
        /// <summary>
        /// Shared by all agents and pre-incremented, so the first ID is 1 and 0 never belongs to an
        /// agent.
        /// </summary>
        private static ulong nextID;

        public EditorScene Editor { get; private set; }
        public Level Level { get; private set; }
        public ulong ID { get; private set; }
        public ulong previousID;

        public Agent()
        {
            // Agents must be built while an EditorScene is the engine's scene; otherwise Editor is
            // null and the next line throws.
            Editor = (Monocle.Engine.Instance.Scene as EditorScene);
            Level = Editor.CurrentLevel;
            ID = ++nextID;
        }

        public abstract void Do();
        public abstract void Undo();
    }
}
