/*
 * Workshop metadata kept with a tower: ID, title, description, the preview tile's position and
 * scale, which level is previewed, and visibility. One constructor builds defaults from a tower,
 * and the other reads a workshop XML element using the same defaults for any missing child. ToXML
 * writes the same child names back, so an element round-trips. ShouldSave becomes true only once a
 * nonzero ID is set.
 */
using System;
using System.Text;
using System.Xml;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall.Editor
{
    public class WorkshopSubmissionData
    {
        public ulong ID;
        public string Title;
        public string Description;
        public Vector2 PreviewTileAt;
        public int PreviewTileScale;
        public int PreviewLevel;
        public Visibilities Visibility;

        public WorkshopSubmissionData(Tower tower)
        {
            this.ID = 0;
            // This flag records whether the previous character was an uppercase A–Z letter. Runs
            // of capitals keep their first letter and lowercase the rest, so "DARK FORTRESS"
            // becomes "Dark Fortress".
            bool flag = false;
            StringBuilder stringBuilder = new StringBuilder();
            foreach (char c in tower.Title)
            {
                if (c >= 'A' && c <= 'Z')
                {
                    if (flag)
                        stringBuilder.Append(char.ToLowerInvariant(c));
                    else
                        stringBuilder.Append(c);
                    flag = true;
                }
                else
                {
                    stringBuilder.Append(c);
                    flag = false;
                }
                this.Title = stringBuilder.ToString();
            }
            this.Description = "Enter a description.";
            // The default sits at the bottom-left limit for scale 3: the margin is 10 + 15·3 = 55,
            // and 240 - 55 = 185.
            this.PreviewTileAt = new Vector2(55f, 185f);
            this.PreviewTileScale = 3;
            this.PreviewLevel = 0;
        }

        public WorkshopSubmissionData(XmlElement xml)
        {
            this.ID = Calc.ChildULong(xml, "id");
            this.Title = Calc.ChildText(xml, "title");
            this.Description = Calc.ChildText(xml, "description", "Enter a description.");
            this.PreviewTileAt = Calc.ChildPosition(xml, "previewTile", new Vector2(55f, 185f));
            this.PreviewTileScale = Calc.ChildInt(xml, "tileScale", 3);
            this.PreviewLevel= Calc.ChildInt(xml, "previewLevel", 0);
            // A missing or unreadable visibility child falls back to Public, which is also the
            // enum's default value in the tower constructor.
            this.Visibility = Calc.ChildEnum<Visibilities>(xml, "visibility", Visibilities.Public);
        }

        public XmlElement ToXML(XmlDocument doc)
        {
            XmlElement xmlElement = doc.CreateElement("workshop");

            XmlElement _ID = Calc.CreateChild(xmlElement, "id");
            _ID.InnerText = this.ID.ToString();

            XmlElement _title = Calc.CreateChild(xmlElement, "title");
            _title.InnerText = this.Title;

            XmlElement _description = Calc.CreateChild(xmlElement, "description");
            _description.InnerText = this.Description;

            XmlElement _previewTile = Calc.CreateChild(xmlElement, "previewTile");
            Calc.SetAttr(_previewTile, "x", this.PreviewTileAt.X);
            Calc.SetAttr(_previewTile, "y", this.PreviewTileAt.Y);

            XmlElement _tileScale = Calc.CreateChild(xmlElement, "tileScale");
            _tileScale.InnerText= this.PreviewTileScale.ToString();

            XmlElement _previewLevel = Calc.CreateChild(xmlElement, "previewLevel");
            _previewLevel.InnerText = this.PreviewLevel.ToString();

            XmlElement _visibility = Calc.CreateChild(xmlElement, "visibility");
            // Visibility is written as its enum name, which ChildEnum parses back on load.
            _visibility.InnerText = this.Visibility.ToString();

            return xmlElement;
        }

        public bool ShouldSave
        {
            get
            {
                return this.ID != 0;
            }
        }

        /// <summary>
        /// This applies the same clamp as the preview widget, without snapping, so the tile stays
        /// inside the image after a scale change. For example, at scale 4 the margin is 70, so (55,
        /// 185) becomes (70, 170).
        /// </summary>
        public void EnforcePreviewBounds()
        {
            float margin = (float)(10 + 15 * PreviewTileScale);
            Vector2 vector = this.PreviewTileAt;
            vector.X = MathHelper.Clamp(vector.X, margin, 320f - margin);
            vector.Y = MathHelper.Clamp(vector.Y, margin, 240f - margin);
            this.PreviewTileAt = vector;
        }

        public enum Visibilities
        {
            Public,
            FriendsOnly,
            Private,
        }
    }
}
