/*
 * Reads a tile light entry from XML: a CSV list of tile indices from the element text, a hex
 * colour attribute and a radius that defaults to 12.
 */
using Microsoft.Xna.Framework;
using System.Xml;

namespace Monocle
{
    public struct TileLightData
    {
        public int[] Tiles;
        public Color Color;
        public float Radius;

        public TileLightData(XmlElement xml)
        {
            Tiles = Calc.ReadCSVInt(xml.InnerText);
            Color = Calc.AttrHexColor(xml, "color");
            Radius = Calc.AttrFloat(xml, "radius", 12f);
        }
    }
}
