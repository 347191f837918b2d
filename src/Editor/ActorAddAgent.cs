/*
 * Undoable step that places one actor of a given type at a given position in the level's actor
 * layer. Do builds the actor and Undo removes it again.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace TowerFall.Editor
{
    public class ActorAddAgent : Agent
    {
        private Vector2 position;
        private Actor.Types type;
        private Actor actor;

        public ActorAddAgent(Vector2 position, Actor.Types type)
            : base()
        {
            this.position = position;
            this.type = type;
        }

        public override void Do()
        {
            // A new Actor is built on every Do, so a redo adds a fresh instance, and Undo removes
            // whichever instance was added last.
            this.actor = new Actor(this.position, this.type);
            Level.ActorsLayer.Actors.Add(this.actor);
        }

        public override void Undo()
        {
            Level.ActorsLayer.Actors.Remove(this.actor);
        }
    }
}
