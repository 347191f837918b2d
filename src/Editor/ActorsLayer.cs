/*
 * Holds one level's placed actors and their summed weight. It loads them from the level's
 * "Entities" XML, writes them back, and answers the editor's hit tests. Hit-test lookups scan the
 * list from the end, so an actor later in the list wins over an earlier one at the same spot.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections.Generic;
using System.Xml;

namespace TowerFall.Editor
{
    public class ActorsLayer : Layer
    {
        public const string NAME = "Entities";
        /// <summary>
        /// Weight budget for the layer; CanAddActors compares TotalWeight against it.
        /// </summary>
        public const float MAX_WEIGHT = 110f;

        public List<Actor> Actors;
        /// <summary>
        /// Sum of the loaded actors' data weights; this class adds to it only while loading from
        /// XML.
        /// </summary>
        public int TotalWeight;

        public ActorsLayer(Level level)
            : base(level)
        {
            Actors = new List<Actor>();
        }

        public ActorsLayer(Level level, XmlElement xml)
            : base(level)
        {
            Actors = new List<Actor>();
            foreach (object obj in xml)
            {
                if (obj is XmlElement)
                {
                    XmlElement element = obj as XmlElement;
                    // Both team-spawn element names share the single "TeamSpawn" data entry, so
                    // the Actor is built with that shared name; any name not found in
                    // ActorData.Data is skipped without error.
                    string name = element.Name == "TeamSpawnA" || element.Name == "TeamSpawnB" ? "TeamSpawn" : element.Name;
                    if (ActorData.Data.ContainsKey(name))
                    {
                        Actor actor = new Actor(Level, element, name);
                        Actors.Add(actor);
                        TotalWeight += actor.Data.Weight;
                    }
                }
            }
        }

        public override XmlElement ToXML(XmlDocument doc)
        {
            XmlElement root = doc.CreateElement(NAME);
            foreach (Actor actor in Actors)
                root.AppendChild(actor.ToXML(doc));
            return root;
        }

        public Actor GetActorAt(Vector2 position)
        {
            // Walks backwards, so the last listed actor under the point is the one returned.
            for (int i = Actors.Count - 1; i >= 0; i--)
            {
                if (Actors[i].CheckPosition(position) != Actor.MouseMode.None)
                    return Actors[i];
            }
            return null;
        }

        public Actor GetActorAt(Vector2 position, ref Actor.MouseMode mouseMode)
        {
            for (int i = Actors.Count - 1; i >= 0; i--)
            {
                Actor.MouseMode res = Actors[i].CheckPosition(position);
                if (res != Actor.MouseMode.None)
                {
                    // mouseMode is written only on a hit; when null is returned the caller's value
                    // is left unchanged.
                    mouseMode = res;
                    return Actors[i];
                }
            }
            return null;
        }

        public bool AlreadyExists(ActorData data, Vector2 position)
        {
            foreach (Actor actor in Actors)
                if (actor.Position == position && actor.Data == data)
                    return true;
            return false;
        }

        public bool CanAddActors
        {
            // The comparison is strict, so at exactly 110 no more actors can be added.
            get { return TotalWeight < MAX_WEIGHT; }
        }
    }
}
