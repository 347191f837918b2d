/*
 * Undoable step that places one actor of a given type at a given position in the level's actor
 * layer. The actor is built once, so a redo adds back the same one that later steps hold, and
 * Undo removes it again.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace TowerFall.Editor
{
    public class ActorAddAgent : Agent
    {
        private Vector2 position;
        private ActorData type;
        private Actor actor;

        public ActorAddAgent(Vector2 position, ActorData type)
            : base()
        {
            this.position = position;
            this.type = type;
            this.actor = new Actor(Level, this.type, this.position);
        }

        public override void Do()
        {
            Level.ActorsLayer.Actors.Add(this.actor);
            Level.ActorsLayer.TotalWeight += this.actor.Data.Weight;
            Editor.AddActorParticles(this.actor);
            Editor.LevelTitleDisplay.RefreshModesBanners();
        }

        public override void Undo()
        {
            Level.ActorsLayer.Actors.Remove(this.actor);
            Level.ActorsLayer.TotalWeight -= this.actor.Data.Weight;
            Editor.RemoveActorParticles(this.actor);
            Editor.LevelTitleDisplay.RefreshModesBanners();
        }
    }
}
