/*
 * Represents one level as four layers (background bits, background tiles, solids and actors), plus
 * a load seed, an undo stack and a 32 by 24 preview texture. Both constructors build the layers
 * first and then call Init, which needs SolidsLayer and BGLayer to draw the first preview. Unsaved
 * changes are detected by comparing the undo stack's last ID with the ID recorded by ConfirmSave.
 * Copies are made by a round trip through XML.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using System;
using System.Xml;

namespace TowerFall.Editor
{
    public class Level
    {
        /// <summary>
        /// Static, so every level shares one scratch array for UpdatePreview and it is allocated
        /// only once.
        /// </summary>
        private static Color[] previewData;

        public Texture2D Preview { get; private set; }

        public int LoadSeed { get; private set; }

        public AgentStack AgentStack { get; private set; }
        /// <summary>
        /// AgentStack.LastID captured at the last ConfirmSave.
        /// </summary>
        private ulong lastSavedID;

        public BGLayer BGLayer { get; private set; }
        public TilesLayer TilesLayer { get; private set; }
        public SolidsLayer SolidsLayer { get; private set; }
        public ActorsLayer ActorsLayer { get; private set; }

        public Level()
        {
            BGLayer = new BGLayer(this);
            TilesLayer = new TilesLayer(this);
            SolidsLayer = new SolidsLayer(this);
            ActorsLayer = new ActorsLayer(this);

            LoadSeed = new Random().Next();

            Init();
        }

        public Level(XmlElement xml)
        {
            // These child names match the NAME constants the layers write in ToXML, so saved
            // levels load back into the same layers.
            BGLayer = new BGLayer(this, xml["BG"]);
            TilesLayer = new TilesLayer(this, xml["BGTiles"]);
            SolidsLayer = new SolidsLayer(this, xml["Solids"]);
            ActorsLayer = new ActorsLayer(this, xml["Entities"]);

            // A level saved without a LoadSeed child gets a fresh random seed.
            LoadSeed = Calc.ChildInt(xml, "LoadSeed", new Random().Next());

            Init();
        }

        private void Init()
        {
            // Runs after the layers exist, because UpdatePreview reads SolidsLayer and BGLayer.
            AgentStack = new AgentStack(this);
            Preview = new Texture2D(Engine.Instance.GraphicsDevice, 32, 24);
            UpdatePreview();
        }

        public Level Clone()
        {
            // The round trip gives the copy its own layer data and a fresh undo stack while
            // keeping LoadSeed.
            XmlDocument doc = new XmlDocument();
            XmlElement xml = ToXML(doc);
            return new Level(xml);
        }

        public bool IsDirty
        {
            get { return AgentStack.LastID != lastSavedID; }
        }

        public XmlElement ToXML(XmlDocument doc)
        {
            XmlElement root = doc.CreateElement("level");

            ModesInfo modes = GetModesInfo();
            // The ffa and teams attributes are derived at save time; the XML constructor does not
            // read them back.
            Calc.SetAttr(root, "ffa", modes.FFAPlayers);
            Calc.SetAttr(root, "teams", modes.Teams);

            Calc.SetChild(root, "LoadSeed", LoadSeed);

            root.AppendChild(SolidsLayer.ToXML(doc));
            root.AppendChild(BGLayer.ToXML(doc));
            root.AppendChild(ActorsLayer.ToXML(doc));
            root.AppendChild(TilesLayer.ToXML(doc));

            return root;
        }

        public void ConfirmSave()
        {
            lastSavedID = AgentStack.LastID;
        }

        public void UpdatePreview()
        {
            if (previewData == null)
                previewData = new Color[32 * 24];

            for (int x = 0; x < 32; x++)
            {
                for (int y = 0; y < 24; y++)
                {
                    Color color;
                    // Solids take priority over background, so a cell set in both layers shows
                    // black.
                    if (SolidsLayer[x, y])
                        color = Color.Black;
                    else if (BGLayer[x, y])
                        color = Color.Gray;
                    else
                        color = Color.White;

                    previewData[x + y * 32] = color;
                }
            }

            Preview.SetData(previewData);
        }

        public ModesInfo GetModesInfo()
        {
            ModesInfo info = new ModesInfo();
            int numRed = 0;
            int numBlue = 0;
            foreach (Actor actor in ActorsLayer.Actors)
            {
                switch (actor.Data.Name)
                {
                    case "PlayerSpawn":
                        info.FFAPlayers++;
                        break;
                    // With the 10-unit cells used by SolidsLayer.Check, 160 is the middle of the
                    // 32-column width. Spawns at or left of it count for one side and the rest
                    // count for the other.
                    case "TeamSpawn":
                        if (actor.Position.X <= 160)
                            numRed++;
                        else
                            numBlue++;
                        break;
                    case "Spawner":
                        info.Portal = true;
                        break;
                    case "BigTreasureChest":
                        info.BigTreasure = true;
                        break;
                    default:
                        // Inside the switch this moves on to the next actor, the same as a break
                        // would here.
                        continue;
                }
            }

            // Teams need at least three spawns on each side; 3 and 2 gives false.
            info.Teams = numRed >= 3 && numBlue >= 3;
            return info;
        }

        /// <summary>
        /// Builds a new texture on every call. Unlike Preview, empty cells are transparent and
        /// background cells are quarter-strength black.
        /// </summary>
        public Monocle.Texture GetPreviewTexture()
        {
            Color[] data = new Color[32 * 24];
            for (int x = 0; x < 32; x++)
            {
                for (int y = 0; y < 24; y++)
                {
                    if (SolidsLayer[x, y])
                        data[x + y * 32] = Color.Black;
                    else if (BGLayer[x, y])
                        data[x + y * 32] = Color.Black * 0.25f;
                    else
                        data[x + y * 32] = Color.Transparent;
                }
            }
            Texture2D tex2d = new Texture2D(Engine.Instance.GraphicsDevice, 32, 24);
            tex2d.SetData(data);
            return new Monocle.Texture(tex2d);
        }
    }
}
