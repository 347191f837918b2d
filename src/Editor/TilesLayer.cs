/*
 * Stores a 32 by 24 grid of background tile numbers indexed [x, y], read from and written to CSV
 * text under the "BGTiles" element.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System.Xml;

namespace TowerFall.Editor
{
    public class TilesLayer : Layer
    {
        public const string NAME = "BGTiles";

        public int[,] TileData;

        public TilesLayer(Level level)
            : base(level)
        {
            // A new layer fills every cell with -1 rather than the array default of 0.
            TileData = new int[32, 24];
            for (int x = 0; x < 32; x++)
                for (int y = 0; y < 24; y++)
                    TileData[x, y] = -1;
        }

        public TilesLayer(Level level, XmlElement xml)
            : base(level)
        {
            TileData = Calc.ReadCSVIntGrid(xml.InnerText, 32, 24);
        }

        public override XmlElement ToXML(XmlDocument doc)
        {
            XmlElement root = doc.CreateElement(NAME);
            root.InnerText = Calc.IntGridToCSV(TileData);
            return root;
        }

        /// <summary>
        /// Read-only; this class offers no setter for single cells.
        /// </summary>
        public int this[Point at]
        {
            get { return TileData[at.X, at.Y]; }
        }
    }
}
