/*
 * Loads every archer's look and sound settings, plus the blue team, red team and enemy settings,
 * from one XML file into static arrays. It then answers lookups for colors, aimers and particle
 * types by character or by team. Initialize must run before any other static member, because every
 * lookup reads the arrays it fills. Each Archer element builds a base entry. An AltArcher or
 * SecretArcher element after it copies that entry and overrides only the child elements it lists,
 * and is stored at the base's index so Get can fall back to the base.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;
using System.Xml;

namespace TowerFall
{
    public class ArcherData
    {
        /// <summary>
        /// Base archers in file order; the index is the character index that Get expects and that
        /// TFGame.Characters supplies.
        /// </summary>
        public static ArcherData[] Archers { get; private set; }
        /// <summary>
        /// Same length as Archers; a slot stays null when that archer has no AltArcher element, and
        /// Get then returns the base entry.
        /// </summary>
        public static ArcherData[] AltArchers { get; private set; }
        /// <summary>
        /// Same length as Archers; a slot stays null when that archer has no SecretArcher element,
        /// and Get then returns the base entry.
        /// </summary>
        public static ArcherData[] SecretArchers { get; private set; }
        /// <summary>
        /// Index 0 is read from BlueTeam and index 1 from RedTeam; Get(Allegiance) and
        /// GetTeamParticleTypes rely on that order.
        /// </summary>
        public static TeamData[] Teams { get; private set; }
        /// <summary>
        /// Colors and aimer returned when a lookup is given player or character index -1.
        /// </summary>
        public static TeamData Enemies { get; private set; }
        /// <summary>
        /// Counts base archers only, because variants share their base's slot.
        /// </summary>
        public static int Amount
        {
            get
            {
                return Archers.Length;
            }
        }

        public enum ArcherTypes
        {
            Normal,
            Alt,
            Secret,
        }

        public string Name0;
        public string Name1;
        public Color ColorA;
        public Color ColorB;
        public Color LightbarColor;
        public Subtexture Aimer;
        public bool Hair;
        /// <summary>
        /// Index into Sounds.Characters, read through the SFX property; a value of 8 or more marks
        /// the entry as needing the Dark World DLC.
        /// </summary>
        public int SFXID;
        /// <summary>
        /// Also read by CheckIfRequiresDarkWorldDLC, where the value Red marks the entry as needing
        /// the DLC.
        /// </summary>
        public string Corpse;
        public bool StartNoHat;
        /// <summary>
        /// Suffix appended to Victory to form the track name; a base archer whose XML omits it gets
        /// Team.
        /// </summary>
        public string VictoryMusic;
        public bool PurpleParticles;
        /// <summary>
        /// -1 when a base archer's XML has no SleepHeadFrame element.
        /// </summary>
        public int SleepHeadFrame;
        public TFGame.Genders Gender;
        public SpriteInfo Sprites;
        public HatInfo Hat;
        public PortraitInfo Portraits;
        public StatueInfo Statue;
        public GemInfo Gems;
        public BreathingInfo Breathing;
        /// <summary>
        /// Set once at the end of each constructor; the public property only exposes it for
        /// reading.
        /// </summary>
        private bool _requiresDarkWorldDLC;
        public bool RequiresDarkWorldDLC
        {
            get { return _requiresDarkWorldDLC; }
            private set { _requiresDarkWorldDLC = value; }
        }

        public enum HatMaterials
        {
            Default,
            Wood,
            Steel,
        }

        public static void Initialize()
        {
            XmlDocument archerDataFile = Calc.LoadXML("Content/Atlas/GameData/archerData.xml");

            // The count of Archer elements sizes all three arrays, so each alt and secret slot
            // lines up with its base by index.
            int count = archerDataFile["Archers"].GetElementsByTagName("Archer").Count;

            Archers = new ArcherData[count];
            AltArchers = new ArcherData[count];
            SecretArchers = new ArcherData[count];

            // Most recent base archer; each variant element copies its values from this one.
            ArcherData lastArcher = null;

            // Next free slot in Archers; after a base is stored, i - 1 is that base's index.
            int i = 0;
            // ChildNodes keeps file order, and the pairing depends on it: a variant element
            // belongs to the nearest Archer before it, and a variant placed before any Archer
            // would index -1 and throw.
            foreach (XmlNode node in archerDataFile["Archers"].ChildNodes)
            {
                // Skips text, comment and other non-element nodes.
                if (node is XmlElement)
                {
                    XmlElement xml = node as XmlElement;
                    // Alt variants are built with the DLC flag forced true; secret variants get
                    // false and need the DLC only if their own content check finds a marker.
                    if (xml.Name == "Archer")
                    {
                        Archers[i] = lastArcher = new ArcherData(xml);
                        i++;
                    }
                    else if (xml.Name == "AltArcher")
                        AltArchers[i - 1] = new ArcherData(lastArcher, xml, true);
                    else if (xml.Name == "SecretArcher")
                        SecretArchers[i - 1] = new ArcherData(lastArcher, xml, false);
                }
            }

            Teams = new TeamData[2];
            // Teams and Enemies are looked up by element name under the same root, so their place
            // among the Archer elements does not matter.
            Teams[0] = new TeamData(archerDataFile["Archers"]["BlueTeam"]);
            Teams[1] = new TeamData(archerDataFile["Archers"]["RedTeam"]);
            Enemies = new TeamData(archerDataFile["Archers"]["Enemies"]);
        }

        /// <summary>
        /// Returns the requested variant when its slot is filled and the base archer otherwise, so
        /// asking for Alt on a character without one is not an error. For example, Get(2, Secret)
        /// with SecretArchers[2] null gives Archers[2]. characterIndex must be from 0 to Amount -
        /// 1.
        /// </summary>
        public static ArcherData Get(int characterIndex, ArcherTypes type)
        {
            if (type == ArcherTypes.Alt && AltArchers[characterIndex] != null)
                return AltArchers[characterIndex];
            else if (type == ArcherTypes.Secret && SecretArchers[characterIndex] != null)
                return SecretArchers[characterIndex];
            return Archers[characterIndex];
        }

        /// <summary>
        /// Maps Blue to Teams[0] and Red to Teams[1]; Neutral, or any other value, throws.
        /// </summary>
        public static TeamData Get(Allegiance team)
        {
            if (team == Allegiance.Blue) return Teams[0];
            else if (team == Allegiance.Red) return Teams[1];
            throw new Exception("No team data for neutral team!");
        }

        /// <summary>
        /// Chooses in priority order: index -1 means enemies. A Neutral team means the player's own
        /// character and selected variant, read from TFGame.Characters and TFGame.AltSelect. Any
        /// other team means that team's shared aimer, whatever character the player picked.
        /// </summary>
        public static Subtexture GetAimer(int playerIndex, Allegiance team = Allegiance.Neutral)
        {
            if (playerIndex == -1)
                return Enemies.Aimer;
            else if (team == Allegiance.Neutral)
                return Get(TFGame.Characters[playerIndex], TFGame.AltSelect[playerIndex]).Aimer;
            return Get(team).Aimer;
        }

        /// <summary>
        /// Same three-way choice as GetAimer, returning the first color.
        /// </summary>
        public static Color GetColorA(int playerIndex, Allegiance team = Allegiance.Neutral)
        {
            if (playerIndex == -1)
                return Enemies.ColorA;
            else if (team == Allegiance.Neutral)
                return Get(TFGame.Characters[playerIndex], TFGame.AltSelect[playerIndex]).ColorA;
            return Get(team).ColorA;
        }

        /// <summary>
        /// Same three-way choice as GetAimer, returning the second color.
        /// </summary>
        public static Color GetColorB(int playerIndex, Allegiance team = Allegiance.Neutral)
        {
            if (playerIndex == -1)
                return Enemies.ColorB;
            else if (team == Allegiance.Neutral)
                return Get(TFGame.Characters[playerIndex], TFGame.AltSelect[playerIndex]).ColorB;
            return Get(team).ColorB;
        }

        /// <summary>
        /// Same choice as the player-index overload, but takes the character and variant directly
        /// instead of reading a player's selection.
        /// </summary>
        public static Subtexture GetAimer(int characterIndex, ArcherTypes isAlt, Allegiance team)
        {
            if (characterIndex == -1)
                return Enemies.Aimer;
            else if (team == Allegiance.Neutral)
                return Get(characterIndex, isAlt).Aimer;
            return Get(team).Aimer;
        }

        public static Color GetColorA(int characterIndex, ArcherTypes isAlt, Allegiance team)
        {
            if (characterIndex == -1)
                return Enemies.ColorA;
            else if (team == Allegiance.Neutral)
                return Get(characterIndex, isAlt).ColorA;
            return Get(team).ColorA;
        }

        public static Color GetColorB(int characterIndex, ArcherTypes isAlt, Allegiance team)
        {
            if (characterIndex == -1)
                return Enemies.ColorB;
            else if (team == Allegiance.Neutral)
                return Get(characterIndex, isAlt).ColorB;
            return Get(team).ColorB;
        }

        /// <summary>
        /// Builds one particle type per base archer, in Archers order, each constructed from
        /// prototype with its two colors replaced; alt and secret colors are not used. The flags
        /// pair oppositely: firstLight picks ColorB for Color, but secondLight picks ColorA for
        /// Color2. With both flags true, Color is ColorB * firstColorMult and Color2 is ColorA *
        /// secondColorMult.
        /// </summary>
        public static ParticleType[] GetArcherParticleTypes(ParticleType prototype, bool firstLight, float firstColorMult, bool secondLight, float secondColorMult)
        {
            ParticleType[] particles = new ParticleType[Archers.Length];
            for (int i = 0; i < particles.Length; i++)
            {
                particles[i] = new ParticleType(prototype);
                if (firstLight)
                    particles[i].Color = Archers[i].ColorB * firstColorMult;
                else
                    particles[i].Color = Archers[i].ColorA * firstColorMult;
                if (secondLight)
                    particles[i].Color2 = Archers[i].ColorA * secondColorMult;
                else
                    particles[i].Color2 = Archers[i].ColorB * secondColorMult;
            }
            return particles;
        }

        /// <summary>
        /// Same color scheme as GetArcherParticleTypes, but for the two teams, so index 0 is blue
        /// and index 1 is red; Enemies gets no entry.
        /// </summary>
        public static ParticleType[] GetTeamParticleTypes(ParticleType prototype, bool firstLight, float firstColorMult, bool secondLight, float secondColorMult)
        {
            ParticleType[] particles = new ParticleType[2];
            for (int i = 0; i < particles.Length; i++)
            {
                particles[i] = new ParticleType(prototype);
                if (firstLight)
                    particles[i].Color = Teams[i].ColorB * firstColorMult;
                else
                    particles[i].Color = Teams[i].ColorA * firstColorMult;
                if (secondLight)
                    particles[i].Color2 = Teams[i].ColorA * secondColorMult;
                else
                    particles[i].Color2 = Teams[i].ColorB * secondColorMult;
            }
            return particles;
        }

        /// <summary>
        /// Builds a base archer. Values read without a fallback, including those in the Sprites,
        /// Portraits, Statue and Gems groups, are expected in the XML. Hair, StartNoHat,
        /// PurpleParticles, VictoryMusic, SleepHeadFrame and Gender get defaults here.
        /// </summary>
        public ArcherData(XmlElement xml)
        {
            Name0 = Calc.ChildText(xml, "Name0");
            Name1 = Calc.ChildText(xml, "Name1");
            ColorA = Calc.ChildHexColor(xml, "ColorA");
            ColorB = Calc.ChildHexColor(xml, "ColorB");
            LightbarColor = Calc.ChildHexColor(xml, "LightbarColor");
            // Aimer and statue names are looked up in TFGame.Atlas, while portraits come from
            // TFGame.MenuAtlas.
            Aimer = TFGame.Atlas[Calc.ChildText(xml, "Aimer")];
            Hair = Calc.ChildBool(xml, "Hair", false);
            SFXID = Calc.ChildInt(xml, "SFX");
            Corpse = Calc.ChildText(xml, "Corpse");
            StartNoHat = Calc.ChildBool(xml, "StartNoHat", false);
            VictoryMusic = Calc.ChildText(xml, "VictoryMusic", "Team");
            PurpleParticles = Calc.ChildBool(xml, "PurpleParticles", false);
            SleepHeadFrame = Calc.ChildInt(xml, "SleepHeadFrame", -1);
            Gender = Calc.ChildEnum<TFGame.Genders>(xml, "Gender", TFGame.Genders.Female);

            Sprites.Body = Calc.ChildText(xml["Sprites"], "Body");
            Sprites.HeadNormal = Calc.ChildText(xml["Sprites"], "HeadNormal");
            Sprites.HeadNoHat = Calc.ChildText(xml["Sprites"], "HeadNoHat");

            Sprites.HeadCrown = Calc.ChildText(xml["Sprites"], "HeadCrown");
            // HeadBack is the only sprite name with a fallback, an empty string.
            Sprites.HeadBack = Calc.ChildText(xml["Sprites"], "HeadBack", "");
            Sprites.Bow = Calc.ChildText(xml["Sprites"], "Bow");

            // Hat is optional; without it every hat texture stays null and Material stays Default,
            // the enum's zero value.
            if (Calc.HasChild(xml, "Hat"))
            {
                Hat.Material = Calc.ChildEnum<HatMaterials>(xml["Hat"], "Material", HatMaterials.Default);
                Hat.Normal = TFGame.Atlas[Calc.ChildText(xml["Hat"], "Normal")];
                Hat.Blue = TFGame.Atlas[Calc.ChildText(xml["Hat"], "Blue")];
                Hat.Red = TFGame.Atlas[Calc.ChildText(xml["Hat"], "Red")];
            }
            
            Portraits.NotJoined = TFGame.MenuAtlas[Calc.ChildText(xml["Portraits"], "NotJoined")];
            Portraits.Joined = TFGame.MenuAtlas[Calc.ChildText(xml["Portraits"], "Joined")];
            Portraits.Win = TFGame.MenuAtlas[Calc.ChildText(xml["Portraits"], "Win")];
            Portraits.Lose = TFGame.MenuAtlas[Calc.ChildText(xml["Portraits"], "Lose")];

            Statue.Image = TFGame.Atlas[Calc.ChildText(xml["Statue"], "Image")];
            Statue.Glow = TFGame.Atlas[Calc.ChildText(xml["Statue"], "Glow")];

            Gems.Menu = Calc.ChildText(xml["Gems"], "Menu");
            Gems.Gameplay = Calc.ChildText(xml["Gems"], "Gameplay");

            // An Interval of -1 records that the XML had no Breathing element; Offset and
            // DuckingOffset then stay zero vectors.
            if (Calc.HasChild(xml, "Breathing"))
            {
                Breathing.Interval = Calc.ChildInt(xml["Breathing"], "Interval");
                Breathing.Offset = Calc.ChildPosition(xml["Breathing"], "Offset");
                Breathing.DuckingOffset = Calc.ChildPosition(xml["Breathing"], "DuckingOffset");
            }
            else
                Breathing.Interval = -1;

            // Runs last because the check reads SFXID, Corpse, Sprites and Gems, all of which are
            // set above.
            RequiresDarkWorldDLC = CheckIfRequiresDarkWorldDLC();
        }

        /// <summary>
        /// Builds an alt or secret variant from the base archer passed in. Each scalar field is
        /// read with the base's value as the fallback argument. Each grouped struct is first copied
        /// whole from the base, then each member is replaced only when its own child element
        /// exists, so a partial Hat or Portraits block keeps the base's other entries. These groups
        /// are structs, so the copies are separate values and editing them leaves the base
        /// unchanged.
        /// </summary>
        public ArcherData(ArcherData original, XmlElement xml, bool requiresDarkWorldDLC)
        {
            Name0 = Calc.ChildText(xml, "Name0", original.Name0);
            Name1 = Calc.ChildText(xml, "Name1", original.Name1);
            ColorA = Calc.ChildHexColor(xml, "ColorA", original.ColorA);
            ColorB = Calc.ChildHexColor(xml, "ColorB", original.ColorB);
            LightbarColor = Calc.ChildHexColor(xml, "LightbarColor", original.LightbarColor);
            // Checked with HasChild because the atlas lookup needs a name; without the element the
            // base's aimer is reused.
            if (Calc.HasChild(xml, "Aimer"))
                Aimer = TFGame.Atlas[Calc.ChildText(xml, "Aimer")];
            else Aimer = original.Aimer;
            Hair = Calc.ChildBool(xml, "Hair", original.Hair);
            SFXID = Calc.ChildInt(xml, "SFX", original.SFXID);
            Corpse = Calc.ChildText(xml, "Corpse", original.Corpse);
            StartNoHat = Calc.ChildBool(xml, "StartNoHat", original.StartNoHat);
            VictoryMusic = Calc.ChildText(xml, "VictoryMusic", original.VictoryMusic);
            PurpleParticles = Calc.ChildBool(xml, "PurpleParticles", original.PurpleParticles);
            SleepHeadFrame = Calc.ChildInt(xml, "SleepHeadFrame", original.SleepHeadFrame);
            Gender = Calc.ChildEnum<TFGame.Genders>(xml, "Gender", original.Gender);
            Sprites = original.Sprites;
            if (Calc.HasChild(xml, "Sprites"))
            {
                Sprites.Body = Calc.ChildText(xml["Sprites"], "Body", original.Sprites.Body);
                Sprites.HeadNormal = Calc.ChildText(xml["Sprites"], "HeadNormal", original.Sprites.HeadNormal);
                Sprites.HeadNoHat = Calc.ChildText(xml["Sprites"], "HeadNoHat", original.Sprites.HeadNoHat);
                Sprites.HeadCrown = Calc.ChildText(xml["Sprites"], "HeadCrown", original.Sprites.HeadCrown);
                Sprites.HeadBack = Calc.ChildText(xml["Sprites"], "HeadBack", original.Sprites.HeadBack);
                Sprites.Bow = Calc.ChildText(xml["Sprites"], "Bow", original.Sprites.Bow);
            }
            Hat = original.Hat;
            if (Calc.HasChild(xml, "Hat"))
            {
                // Material is read only when present, so the base's material survives a Hat block
                // that only swaps textures.
                if (Calc.HasChild(xml["Hat"], "Material"))
                    Hat.Material = Calc.ChildEnum<HatMaterials>(xml["Hat"], "Material");
                if (Calc.HasChild(xml["Hat"], "Normal"))
                    Hat.Normal = TFGame.Atlas[Calc.ChildText(xml["Hat"], "Normal")];
                if (Calc.HasChild(xml["Hat"], "Blue"))
                    Hat.Blue = TFGame.Atlas[Calc.ChildText(xml["Hat"], "Blue")];
                if (Calc.HasChild(xml["Hat"], "Red"))
                    Hat.Red = TFGame.Atlas[Calc.ChildText(xml["Hat"], "Red")];
            }
            Portraits = original.Portraits;
            if (Calc.HasChild(xml, "Portraits"))
            {
                if (Calc.HasChild(xml["Portraits"], "NotJoined"))
                    Portraits.NotJoined = TFGame.MenuAtlas[Calc.ChildText(xml["Portraits"], "NotJoined")];
                if (Calc.HasChild(xml["Portraits"], "Joined"))
                    Portraits.Joined = TFGame.MenuAtlas[Calc.ChildText(xml["Portraits"], "Joined")];
                if (Calc.HasChild(xml["Portraits"], "Win"))
                    Portraits.Win = TFGame.MenuAtlas[Calc.ChildText(xml["Portraits"], "Win")];
                if (Calc.HasChild(xml["Portraits"], "Lose"))
                    Portraits.Lose = TFGame.MenuAtlas[Calc.ChildText(xml["Portraits"], "Lose")];
            }
            Statue = original.Statue;
            if (Calc.HasChild(xml, "Statue"))
            {
                if (Calc.HasChild(xml["Statue"], "Image"))
                    Statue.Image = TFGame.Atlas[Calc.ChildText(xml["Statue"], "Image")];
                if (Calc.HasChild(xml["Statue"], "Glow"))
                    Statue.Glow = TFGame.Atlas[Calc.ChildText(xml["Statue"], "Glow")];
            }
            Gems = original.Gems;
            if (Calc.HasChild(xml, "Gems"))
            {
                if (Calc.HasChild(xml["Gems"], "Menu"))
                    Gems.Menu = Calc.ChildText(xml["Gems"], "Menu");
                if (Calc.HasChild(xml["Gems"], "Gameplay"))
                    Gems.Gameplay = Calc.ChildText(xml["Gems"], "Gameplay");
            }
            // A variant of a base whose Interval is -1 keeps -1 unless its own Breathing block
            // sets Interval.
            Breathing = original.Breathing;
            if (Calc.HasChild(xml, "Breathing"))
            {
                if (Calc.HasChild(xml["Breathing"], "Interval"))
                    Breathing.Interval = Calc.ChildInt(xml["Breathing"], "Interval");
                if (Calc.HasChild(xml["Breathing"], "Offset"))
                    Breathing.Offset = Calc.ChildPosition(xml["Breathing"], "Offset");
                if (Calc.HasChild(xml["Breathing"], "DuckingOffset"))
                    Breathing.DuckingOffset = Calc.ChildPosition(xml["Breathing"], "DuckingOffset");
            }
            // The flag can be added but never cleared here. Alt variants always need the DLC, and
            // any variant also needs it when its merged content passes the check, for example a
            // secret variant whose SFX element is 9.
            RequiresDarkWorldDLC = requiresDarkWorldDLC || CheckIfRequiresDarkWorldDLC();
        }

        /// <summary>
        /// Looks the sound set up by SFXID on every read; SFXID must be a valid index into
        /// Sounds.Characters.
        /// </summary>
        public CharacterSounds SFX
        {
            get
            {
                return Sounds.Characters[SFXID];
            }
        }

        /// <summary>
        /// Returns true when any one marker is found: an SFX ID of 8 or more, the corpse Red, any
        /// of the six sprite names appearing in CheckSprite's list, or Gem8 as either gem. For
        /// example, SFX 3 with corpse Blue and sprite Green_Alt still returns true through the
        /// sprite check.
        /// </summary>
        public bool CheckIfRequiresDarkWorldDLC()
        {
            if (SFXID >= 8)
            {
                return true;
            }
            else
            {
                switch (Corpse)
                {
                    case "Red":
                        return true;
                }
            }

            if (CheckSprite(Sprites.Body) || CheckSprite(Sprites.HeadNormal) || CheckSprite(Sprites.HeadNoHat) || CheckSprite(Sprites.HeadCrown) || CheckSprite(Sprites.HeadBack) || CheckSprite(Sprites.Bow))
                return true;

            if (Gems.Gameplay == "Gem8" || Gems.Menu == "Gem8")
                return true;

            return false;
        }

        /// <summary>
        /// Tests membership in a fixed list of sprite names; a null name, or any name not listed,
        /// returns false.
        /// </summary>
        private bool CheckSprite(string sprite)
        {
            switch (sprite)
            {
                case "PlayerBody8":
                case "PlayerHeadNormal8":
                case "PlayerHeadNoHat8":
                case "PlayerHeadCrown8":
                case "PlayerHeadWarlord8":
                case "PlayerBow8":
                case "Green_Alt":
                case "Green_AltHead":
                case "Green_AltNoHead":
                case "Green_AltHeadCrown":
                case "Green_AltBow":
                case "Blue_Alt":
                case "Blue_AltHead":
                case "Blue_AltNoHead":
                case "Blue_AltHeadCrown":
                case "Blue_AltBow":
                case "Pink_Alt":
                case "Pink_AltHead":
                case "Pink_AltNoHead":
                case "Pink_AltCrown":
                case "Pink_AltBow":
                case "Orange_Alt":
                case "Orange_AltHead":
                case "Orange_AltNoHead":
                case "Orange_AltCrown":
                case "Orange_AltBow":
                case "White_Alt":
                case "White_AltHead":
                case "White_AltNoHead":
                case "White_AltCrown":
                case "White_AltBow":
                case "Yellow_Alt":
                case "Yellow_AltHead":
                case "Yellow_AltNoHead":
                case "Yellow_AltCrown":
                case "Yellow_AltBow":
                case "Cyan_Alt":
                case "Cyan_AltHead":
                case "Cyan_AltNoHead":
                case "Cyan_AltCrown":
                case "Cyan_AltBow":
                case "Purple_Alt":
                case "Purple_AltHead":
                case "Purple_AltNoHead":
                case "Purple_AltCrown":
                case "Purple_AltBow":
                case "Red_Alt":
                case "Red_AltHead":
                case "Red_AltNoHead":
                case "Red_AltCrown":
                case "Red_AltBow":
                    return true;
            }

            return false;

        }

        /// <summary>
        /// Plays at once the track named Victory plus VictoryMusic, for example VictoryTeam for a
        /// base archer whose XML omits the element.
        /// </summary>
        public void PlayVictoryMusic()
        {
            Music.PlayImmediate("Victory" + VictoryMusic);
        }

        /// <summary>
        /// Hat textures per team color; the indexer returns Red or Blue for those allegiances and
        /// Normal for any other, such as Neutral.
        /// </summary>
        public struct HatInfo
        {
            public HatMaterials Material;
            public Subtexture Normal;
            public Subtexture Blue;
            public Subtexture Red;
            public Subtexture this[Allegiance teamColor]
            {
                get
                {
                    switch (teamColor)
                    {
                        case Allegiance.Red:
                            return Red;
                        case Allegiance.Blue:
                            return Blue;
                    }
                    return Normal;
                }
            }
        }

        /// <summary>
        /// Images from TFGame.MenuAtlas, not from the gameplay atlas the other groups use.
        /// </summary>
        public struct PortraitInfo
        {
            public Subtexture NotJoined;
            public Subtexture Joined;
            public Subtexture Win;
            public Subtexture Lose;
        }

        public struct StatueInfo
        {
            public Subtexture Image;
            public Subtexture Glow;
        }

        public struct BreathingInfo
        {
            public int Interval;
            public Vector2 Offset;
            public Vector2 DuckingOffset;
        }

        /// <summary>
        /// Holds sprite names rather than textures. The indexer maps NoHat to HeadNoHat, Crown to
        /// HeadCrown, and every other hat state to HeadNormal, so HeadBack is reached only through
        /// its field.
        /// </summary>
        public struct SpriteInfo
        {
            public string Body;
            public string HeadNormal;
            public string HeadNoHat;
            public string HeadCrown;
            public string HeadBack;
            public string Bow;
            public string this[Player.HatStates hatState]
            {
                get
                {
                    switch (hatState)
                    {
                        case Player.HatStates.NoHat:
                            return HeadNoHat;
                        case Player.HatStates.Crown:
                            return HeadCrown;
                    }
                    return HeadNormal;
                }
            }
        }

        public struct GemInfo
        {
            public string Menu;
            public string Gameplay;
        }
    }

    /// <summary>
    /// Shared look for a team or for enemies, used instead of per-archer values when a lookup names
    /// a team or index -1.
    /// </summary>
    public class TeamData
    {
        public Color ColorA;
        public Color ColorB;
        public Subtexture Aimer;
        public string VictoryMusic;

        /// <summary>
        /// All four children are read without fallbacks, so each team element is expected to define
        /// them.
        /// </summary>
        public TeamData(XmlElement xml)
        {
            ColorA = Calc.ChildHexColor(xml, "ColorA");
            ColorB = Calc.ChildHexColor(xml, "ColorB");
            Aimer = TFGame.Atlas[Calc.ChildText(xml, "Aimer")];
            VictoryMusic = Calc.ChildText(xml, "VictoryMusic");
        }

        /// <summary>
        /// Uses the same track naming as ArcherData.PlayVictoryMusic, with the team's own suffix.
        /// </summary>
        public void PlayVictoryMusic()
        {
            Music.PlayImmediate("Victory" + VictoryMusic);
        }
    }
}
