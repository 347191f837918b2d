/*
 * Holds the Level given at construction; each subclass serializes itself through ToXML.
 */
namespace TowerFall.Editor {
    using System.Xml;

    public abstract class Layer {
        public Level Level { get; private set; }

        public Layer(Level level) {
            Level = level;
        }

        public abstract XmlElement ToXML(XmlDocument doc);
    }
}
