/*
 * Stores a level's solid cells as a 32 by 24 grid indexed [x, y] and saves it under "Solids" with
 * Calc's bit-data helpers. It also tests world-unit points or rectangles against the grid, with
 * each cell covering 10 by 10 units.
 */
using System.Xml;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall.Editor
{
    public class SolidsLayer : Layer
    {
        public const string NAME = "Solids";

        public bool[,] BitData;

        public SolidsLayer(Level level)
            : base(level)
        {
            BitData = new bool[32, 24];
        }

        public SolidsLayer(Level level, XmlElement xml)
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

        public bool Check(Vector2 at)
        {
            int x = (int)(at.X / 10);
            // Wraps one grid width either way: X = -15 gives cell -1, then 31, and X = 325 gives
            // 32, then 0. Truncation toward zero maps X = -5 to cell 0.
            x = (x + 32) % 32;
            int y = (int)(at.Y / 10);
            y = (y + 24) % 24;
            return BitData[x, y];
        }

        public bool Check(Rectangle rect)
        {
            // The end bounds add 5 before dividing, so a column is checked once the rectangle's
            // far edge reaches its middle. X 12 with Width 10 ends at 22 and checks column 1 only;
            // Width 14 ends at 26 and also checks column 2. Unlike the point overload, no wrapping
            // is applied here.
            int startX = rect.X / 10,
                startY = rect.Y / 10,
                endX = (rect.X + rect.Width + 5) / 10,
                endY = (rect.Y + rect.Height + 5) / 10;

            for (int x = startX; x < endX; x++)
                for (int y = startY; y < endY; y++)
                    if (BitData[x, y])
                        return true;

            return false;
        }
    }
}
