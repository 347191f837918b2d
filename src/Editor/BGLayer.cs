/*
 * Stores a level's background as a 32 by 24 grid of on/off cells indexed [x, y], read and written
 * under the "BG" element as text produced by Calc's bit-data helpers.
 */
using System.Xml;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall.Editor
{
    public class BGLayer : Layer
    {
        public const string NAME = "BG";

        public bool[,] BitData;

        public BGLayer(Level level)
            : base(level)
        {
            // A new layer starts with every cell off.
            BitData = new bool[32, 24];
        }

        public BGLayer(Level level, XmlElement xml)
            : base(level)
        {
            BitData = Calc.GetBitData(xml.InnerText, 32, 24);
        }

        public bool this[int x, int y]
        {
            get { return BitData[x, y]; }
            set { BitData[x, y] = value; }
        }

        public bool this[Point at]
        {
            get { return BitData[at.X, at.Y]; }
            set { BitData[at.X, at.Y] = value; }
        }

        /// <summary>
        /// Toggles one cell; coordinates outside 32 by 24 throw, as any array index would.
        /// </summary>
        public void Flip(int x, int y)
        {
            this[x, y] = !this[x, y];
        }

        public void Flip(Point at)
        {
            this[at] = !this[at];
        }

        public override XmlElement ToXML(XmlDocument doc)
        {
            XmlElement root = doc.CreateElement(NAME);
            root.InnerText = Calc.FormatBitData(BitData);
            return root;
        }
    }
}
