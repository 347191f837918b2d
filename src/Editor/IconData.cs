/*
 * Holds a 16 by 16 on/off icon bitmap plus the tower type that picks its colours. The bitmap comes
 * from a built-in pattern string, from saved XML or from a texture region. It is written back as a
 * 256-character string of '1' and '0', read row by row.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System.Text;
using System.Xml;

namespace TowerFall.Editor
{
    public class IconData
    {
        public const int ACROSS = 16;
        public const int DOWN = 16;

        /// <summary>
        /// Read with the same row-major layout as saved data: cell (x, y) is character x + y * 16.
        /// </summary>
        private const string DEFAULT = "0000000000000000011111000011111001111000000111100111100000011110011111000011111001001110011100100000011111100000000000111100000000000011110000000000011111100000000111100111100000111100001111000111110000111110000110000001100000010000000010000000000000000000";

        public bool[,] Data;
        /// <summary>
        /// Selects the colour pair returned by SolidColor and EdgeColor.
        /// </summary>
        public MapButton.TowerType Tile;

        public IconData()
        {
            Data = new bool[ACROSS, DOWN];
            Tile = MapButton.TowerType.Normal;
            for (int y = 0; y < DOWN; y++)
                for (int x = 0; x < ACROSS; x++)
                    Data[x, y] = DEFAULT[x + y * ACROSS] == '1';
        }

        public IconData(XmlElement xml)
        {
            Data = new bool[ACROSS, DOWN];
            // Cell (3, 2) comes from character 3 + 2 * 16 = 35, so the text must supply at least
            // 256 characters.
            string dataStr = Calc.ChildText(xml, "data");
            for (int y = 0; y < DOWN; y++)
                for (int x = 0; x < ACROSS; x++)
                    Data[x, y] = dataStr[x + y * ACROSS] == '1';
            // No fallback value is passed here, unlike most other settings read in this editor.
            Tile = Calc.ChildEnum<MapButton.TowerType>(xml, "tile");
        }

        public XmlElement ToXML(XmlDocument doc)
        {
            XmlElement root = doc.CreateElement("icon");
            XmlElement data = doc.CreateElement("data");
            XmlElement tile = doc.CreateElement("tile");
            data.InnerText = DataAsString;
            root.AppendChild(data);
            tile.InnerText = Tile.ToString();
            root.AppendChild(tile);
            return root;
        }

        /// <summary>
        /// Builds the string in the same order the constructors read it, so saving and then loading
        /// gives back the same grid.
        /// </summary>
        public string DataAsString
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                for (int y = 0; y < DOWN; y++)
                    for (int x = 0; x < ACROSS; x++)
                        sb.Append(Data[x, y] ? '1' : '0');
                return sb.ToString();
            }
        }

        public Color SolidColor
        {
            get
            {
                // Only Cataclysm gets a light fill; every other type fills black.
                switch (Tile)
                {
                    case MapButton.TowerType.Cataclysm:
                        return Calc.HexToColor("E0E0D0");
                    default:
                        return Color.Black;
                }
            }
        }

        public Color EdgeColor
        {
            get
            {
                // Cataclysm reverses the usual scheme, pairing a black edge with its light fill.
                switch (Tile)
                {
                    case MapButton.TowerType.Normal:
                        return Calc.HexToColor("E7E3E7");
                    case MapButton.TowerType.Secret:
                        return Calc.HexToColor("DFC28D");
                    case MapButton.TowerType.Ascension:
                        return Calc.HexToColor("5884A7");
                    case MapButton.TowerType.Dark:
                        return Calc.HexToColor("7656A7");
                    case MapButton.TowerType.Cataclysm:
                        return Color.Black;
                    //Random
                    default:
                        return Calc.HexToColor("E7E3E7");
                }
            }
        }

        public void FromSubtexture(Subtexture subtexture)
        {
            // The buffer holds just the subtexture's rectangle, indexed x + y * Width of that
            // rectangle rather than of the whole texture.
            Color[] data = new Color[subtexture.Width * subtexture.Height];
            subtexture.Texture2D.GetData<Color>(0, subtexture.Rect, data, 0, subtexture.Width * subtexture.Height);

            for (int y = 0; y < DOWN; y++)
            {
                for (int x = 0; x < ACROSS; x++)
                {
                    // A region smaller than 16 by 16 leaves the remaining cells off; a larger one
                    // is cropped to its top-left 16 by 16.
                    if (x >= subtexture.Width || y >= subtexture.Height)
                    {
                        Data[x, y] = false;
                        continue;
                    }

                    Color co = data[x + y * subtexture.Width];
                    // A pixel is set only when it is not fully transparent and its red channel is
                    // 50 or less. Dark pixels become icon cells and light ones do not.
                    if (co == Color.Transparent || co.R > 50)
                        Data[x, y] = false;
                    else
                        Data[x, y] = true;
                }
            }
        }
    }
}
