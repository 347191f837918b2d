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

        public enum LanternTypes
        {
            CathedralTorch,
            MoonstoneCrystal
        }

        public LanternTypes Lanterns;

        public enum Worlds
        {
            Normal,
            Dark
        }

        public Worlds World;
        public MapButton.TowerType TowerType;

        // Ids into GameData.Tilesets and GameData.BGs ("Custom" for a workshop tower's own data).
        public string Tileset;
        public string BGTileset;
        public string BackgroundID;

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

        public TowerTheme()
        {
            // The same defaults an element without these children gets.
            InvisibleOpacities = new float[] { 0.2f, 0.2f, 0.2f, 0.2f, 0.2f, 0.2f, 0.2f, 0.2f, 0.2f };
            DrillParticleColor = Color.Red;
            CrackedBlockColor = Calc.HexToColor("4EB1E9");
        }

        public TowerTheme(XmlElement xml)
        {
            Name = Calc.ChildText(xml, "Name");
            Icon = TFGame.MenuAtlas["towerIcons/" + Calc.ChildText(xml, "Icon")];
            MapPosition = Calc.Position(xml["MapPosition"]);
            Music = Calc.ChildText(xml, "Music", "");
            DarknessColor = Calc.Invert(Calc.ChildHexColor(xml, "DarknessColor", Color.Black));
            DarknessOpacity = Calc.ChildFloat(xml, "DarknessOpacity");
            Wind = Calc.ChildInt(xml, "Wind", 0);
            Lanterns = Calc.ChildEnum<LanternTypes>(xml, "Lanterns", LanternTypes.CathedralTorch);
            World = Calc.ChildEnum<Worlds>(xml, "World", Worlds.Normal);
            TowerType = Calc.ChildEnum<MapButton.TowerType>(xml, "TowerType", MapButton.TowerType.Normal);

            BackgroundID = Calc.ChildText(xml, "Background");
            BackgroundData = GameData.BGs[BackgroundID]["Background"];
            ForegroundData = GameData.BGs[BackgroundID]["Foreground"];
            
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
            
            Tileset = Calc.ChildText(xml, "Tileset");
            BGTileset = Calc.ChildText(xml, "BGTileset");
        }

        public void OnLoad()
        {
            // Set Player Invisibility Opacities
            Player.InvisibleOpacities = InvisibleOpacities;

            // Set Particle Color
            Particles.DrillArrowDig.Color = DrillParticleColor;

            SetFireColors(FireType);
        }

        /// <summary>
        /// At the end of the final dark-world fight the world turns back to normal: torches and
        /// lava take the normal fire colours again.
        /// </summary>
        public static void EndingSwitchToNormalWorld()
        {
            SetFireColors(FireTypes.Normal);
        }

        private static void SetFireColors(FireTypes fireType)
        {
            switch (fireType)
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
