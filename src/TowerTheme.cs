using Microsoft.Xna.Framework;
using Monocle;
using System.Xml;

namespace TowerFall
{
    public class TowerTheme
    {
        public string Name;

        public Subtexture Icon;

        public Vector2 MapPosition;

        public string Music;

        public Color DarknessColor;
        public float DarknessOpacity;

        public int Wind;

        public string Lanterns;

        public Subtexture Tileset;
        public Subtexture BGTileset;
        public AutotileData AutotileData;
        public AutotileData BGAutotileData;

        public XmlElement BackgroundData;
        public XmlElement ForegroundData;

        public float[] InvisibleOpacities;

        public Color DrillParticleColor;

        public enum FireTypes
        {
            Normal,
            FrostFire
        }

        public FireTypes FireType;
        public bool Cold;

        public Color CrackedBlockColor;

        public TowerTheme(XmlElement xml)
        {
            Name = Calc.ChildText(xml, "Name");
            Icon = TFGame.MenuAtlas["towerIcons/" + Calc.ChildText(xml, "Icon")];
            MapPosition = Calc.Position(xml["MapPosition"]);
            Music = Calc.ChildText(xml, "Music", "");
            DarknessColor = Calc.Invert(Calc.ChildHexColor(xml, "DarknessColor", Color.Black));
            DarknessOpacity = Calc.ChildFloat(xml, "DarknessOpacity");
            Wind = Calc.ChildInt(xml, "Wind", 0);
            Lanterns = Calc.ChildText(xml, "Lanterns");

            string bg = Calc.ChildText(xml, "Background");
            BackgroundData = GameData.BGs[bg]["Background"];
            ForegroundData = GameData.BGs[bg]["Foreground"];
            
            if (Calc.HasChild(xml, "PlayerInvisibility"))
            {
                InvisibleOpacities = new float[]
                {
                    0.2f + Calc.ChildInt(xml["PlayerInvisibility"], "Green",    0) * 0.1f,
                    0.2f + Calc.ChildInt(xml["PlayerInvisibility"], "Blue",     0) * 0.1f,
                    0.2f + Calc.ChildInt(xml["PlayerInvisibility"], "Pink",     0) * 0.1f,
				    0.2f + Calc.ChildInt(xml["PlayerInvisibility"], "Orange",   0) * 0.1f,
				    0.2f + Calc.ChildInt(xml["PlayerInvisibility"], "White",    0) * 0.1f,
				    0.2f + Calc.ChildInt(xml["PlayerInvisibility"], "Yellow",   0) * 0.1f,
				    0.2f + Calc.ChildInt(xml["PlayerInvisibility"], "Cyan",     0) * 0.1f,
				    0.2f + Calc.ChildInt(xml["PlayerInvisibility"], "Purple",   0) * 0.1f,
				    0.2f + Calc.ChildInt(xml["PlayerInvisibility"], "Red",      0) * 0.1f,
			    };
            }
            else
                InvisibleOpacities = new float[] { 0.2f, 0.2f, 0.2f, 0.2f, 0.2f, 0.2f, 0.2f, 0.2f, 0.2f };
            DrillParticleColor = Calc.ChildHexColor(xml, "DrillParticleColor", Color.Red);
            FireType = Calc.ChildEnum<FireTypes>(xml, "FireType", FireTypes.Normal);

            Cold = Calc.ChildBool(xml, "Cold", false);
			CrackedBlockColor = Calc.ChildHexColor(xml, "CrackedBlockColor", "4EB1E9");
            
            // Set Tilesets
            XmlElement ts = GameData.Tilesets[Calc.ChildText(xml, "Tileset")];
            XmlElement bgts = GameData.Tilesets[Calc.ChildText(xml, "BGTileset")];

            Tileset = TFGame.Atlas[Calc.Attr(ts, "image")];
            AutotileData = new AutotileData(ts);

            BGTileset = TFGame.Atlas[Calc.Attr(bgts, "image")];
            BGAutotileData = new AutotileData(bgts);
        }

        public void OnLoad()
        {
            // Set Player Invisibility Opacities
            Player.InvisibleOpacities = InvisibleOpacities;

            // Set Particle Color
            Particles.DrillArrowDig.Color = DrillParticleColor;

            // Set Fire Colors
            switch (FireType)
            {
                case FireTypes.Normal:
                    Particles.BGTorch.Color =
                        Particles.Fire.Color = Calc.HexToColor("FCF353");
                    Particles.BGTorch.Color2 =
                        Particles.Fire.Color2 = Calc.HexToColor("F83800");
                    Particles.LavaHeatBottom.Color =
                        Particles.LavaHeatTop.Color =
                        Particles.LavaHeatLeft.Color =
                        Particles.LavaHeatRight.Color = Calc.HexToColor("F8B800");

                    Lava.LavaType = "hot";
                    Lava.BubbleSubtexture = TFGame.Atlas["lavaBubble"];

                    break;
                case FireTypes.FrostFire:
                    Particles.BGTorch.Color =
                        Particles.Fire.Color = Calc.HexToColor("8CFDFF");
                    Particles.BGTorch.Color2 =
                        Particles.Fire.Color2 = Calc.HexToColor("47D4FF");
                    Particles.LavaHeatBottom.Color =
                        Particles.LavaHeatTop.Color =
                        Particles.LavaHeatLeft.Color =
                        Particles.LavaHeatRight.Color = Calc.HexToColor("8CFDFF");

                    Lava.LavaType = "cold";
                    Lava.BubbleSubtexture = TFGame.Atlas["lavaBubbleFrost"];

                    break;
            }
        }

        public static TowerTheme GetDefault()
        {
            return GameData.Themes["SacredGround"];
        }
    }
}
