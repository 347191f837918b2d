/*
 * Builds a static, name-keyed table that describes every object the level editor can place: its
 * display title, editor icon, origin offset, default size, resize limits, wrap and node flags,
 * weight, expansion flag and an optional draw callback. Init fills the shared Data dictionary once
 * by calling AddData for each object, and later calls return immediately. Init reads from
 * TFGame.EditorAtlas and TFGame.Atlas as it runs, so both atlases must be loaded before it is
 * called.
 */
namespace TowerFall.Editor
{
    using Microsoft.Xna.Framework;
    using Monocle;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Holds one editor object's settings as public fields. AddData fills every field once, and
    /// nothing in this class changes them afterwards.
    /// </summary>
    public class ActorData
    {
        /// <summary>
        /// Stays null until Init runs. Init treats a non-null value as "already built". Keys are
        /// the Name values passed to AddData.
        /// </summary>
        public static Dictionary<string, ActorData> Data;
        public string Name;
        public string Title;
        public Subtexture Subtexture;
        /// <summary>
        /// Set per entry. For several resizable entries it is minus half the default size; for
        /// example, Ice is 20x10 with origin (-10,-5). Other entries, such as GraniteBlock at 20x20
        /// with (-10,-5), do not follow that pattern.
        /// </summary>
        public Vector2 Origin;
        public int DefaultWidth;
        public int DefaultHeight;
        public bool AllowScreenWrap;
        public bool HasNode;
        /// <summary>
        /// Paired with the Min/Max fields. Entries that cannot resize on an axis pass either 0,0 or
        /// a min and max equal to the default for that axis; for example, Spawner passes
        /// 20,20,20,20.
        /// </summary>
        public bool ResizeableX;
        public bool ResizeableY;
        public int MinWidth;
        public int MaxWidth;
        public int MinHeight;
        public int MaxHeight;
        /// <summary>
        /// Ranges from 1 to 6 in the entries below.
        /// </summary>
        public int Weight;
        /// <summary>
        /// Called with the actor, a position and an alpha value. Many entries leave it null, so
        /// anything that invokes it must check for null first.
        /// </summary>
        public Action<Actor, Vector2, float> Renderer;
        public bool DarkWorldDLC;

        public static void Init()
        {
            // Makes repeated calls no-ops. If an AddData call throws partway through, for example
            // on a missing atlas key, Data stays non-null. Later calls then return early and keep
            // only the entries added before the failure.
            if (Data != null)
            {
                return;
            }
            // Must be assigned before any AddData call, because AddData writes straight into Data
            // and would hit a null reference otherwise.
            Data = new Dictionary<string, ActorData>();
            // Arguments after the icon and origin, in order: default width and height, screen
            // wrap, has node, resizable X, resizable Y, min and max width, min and max height,
            // weight, expansion flag, and renderer.
            AddData("PlayerSpawn", "ARCHER", TFGame.EditorAtlas["actors/playerSpawn"], new Vector2(0f, 0f), 10, 20, false, false, false, false, 0, 0, 0, 0, 1, false, new Action<Actor, Vector2, float>(ActorDraw.PlayerSpawn));
            AddData("TeamSpawn", "TEAM ARCHER", TFGame.EditorAtlas["actors/teamSpawn"], new Vector2(0f, 0f), 10, 20, false, false, false, false, 0, 0, 0, 0, 1, false, new Action<Actor, Vector2, float>(ActorDraw.TeamSpawn));
            AddData("TreasureChest", "TREASURE", TFGame.EditorAtlas["actors/treasureChest"], new Vector2(0f, -5f), 10, 10, true, false, false, false, 0, 0, 0, 0, 1, false, null);
            AddData("BigTreasureChest", "BIG TREASURE", TFGame.EditorAtlas["actors/bigTreasureChest"], new Vector2(0f, 0f), 20, 20, true, false, false, false, 0, 0, 0, 0, 1, false, null);
            // Not resizable on either axis, yet it still passes 20 for every limit; this matches
            // its 20x20 default.
            AddData("Spawner", "PORTAL", TFGame.EditorAtlas["actors/portal"], new Vector2(0f, 0f), 20, 20, false, false, false, false, 20, 20, 20, 20, 1, false, null);
            AddData("BGLantern", "TORCH", TFGame.EditorAtlas["actors/CathedralTorch"], new Vector2(0f, -5f), 10, 10, true, false, false, false, 0, 0, 0, 0, 1, false, null);
            AddData("OrbEd", "ORB", TFGame.EditorAtlas["actors/orb"], new Vector2(0f, 0f), 14, 14, true, false, false, false, 0, 0, 0, 0, 2, false, null);
            AddData("ExplodingOrb", "EXPLODE ORB", TFGame.EditorAtlas["actors/explodingOrb"], new Vector2(0f, 0f), 14, 14, true, false, false, false, 0, 0, 0, 0, 2, true, null);
            AddData("Icicle", "ICICLE", TFGame.EditorAtlas["actors/icicle"], new Vector2(0f, -10f), 12, 22, true, false, false, false, 0, 0, 0, 0, 2, false, null);
            // Resizable only horizontally, from 10 to 120 wide. Because Y is fixed, its height
            // limits are left at 0,0.
            AddData("Ice", "ICE", TFGame.EditorAtlas["actors/ice"], new Vector2(-10f, -5f), 20, 10, false, false, true, false, 10, 120, 0, 0, 2, false, new Action<Actor, Vector2, float>(ActorDraw.Ice));
            AddData("HotCoals", "COALS", TFGame.EditorAtlas["actors/hotCoals"], new Vector2(-10f, -5f), 20, 10, false, false, true, false, 10, 320, 0, 0, 2, false, new Action<Actor, Vector2, float>(ActorDraw.HotCoals));
            // Resizable horizontally from 20 to 320, with height fixed by a min and max of 5,
            // which matches its 5-pixel default height.
            AddData("Mud", "MUD", TFGame.EditorAtlas["actors/mud"], new Vector2(-10f, 0f), 20, 5, false, false, true, false, 20, 320, 5, 5, 2, true, new Action<Actor, Vector2, float>(ActorDraw.Mud));
            AddData("CrackedPlatform", "CRACKED", TFGame.EditorAtlas["actors/crackedPlatform"], new Vector2(-10f, -5f), 20, 10, false, false, true, false, 20, 320, 10, 10, 2, false, new Action<Actor, Vector2, float>(ActorDraw.CrackedPlatform));
            AddData("CrackedWall", "CRACKED WALL", TFGame.EditorAtlas["actors/crackedWall"], new Vector2(-10f, -10f), 22, 22, true, false, false, false, 0, 0, 0, 0, 2, false, null);
            AddData("JumpPad", "JUMPPAD", TFGame.EditorAtlas["actors/jumpPad"], new Vector2(-10f, -5f), 20, 10, false, false, true, false, 20, 320, 10, 10, 2, false, new Action<Actor, Vector2, float>(ActorDraw.JumpPad));
            // Fetched once here and captured by the lambda below, so each draw reuses this
            // Subtexture instead of indexing the atlas again. It comes from TFGame.Atlas, while
            // the icon comes from EditorAtlas.
            Subtexture movingTiles = TFGame.Atlas["movingTiles"];
            // One of the two entries that set HasNode, the other being ShiftBlock. It resizes on
            // both axes, from 20 to 320 wide and 20 to 240 tall.
            AddData("MovingPlatform", "MOVING", TFGame.EditorAtlas["actors/movingTiles"], new Vector2(-10f, -10f), 20, 20, false, true, true, true, 20, 320, 20, 240, 5, false, new Action<Actor, Vector2, float>((Actor actor, Vector2 at, float alpha) => {
                ActorDraw.SimpleTiles(actor, at, alpha, movingTiles);
            }));
            // Uses the same capture-once pattern as movingTiles, here for MoonGlassBlock.
            Subtexture moonglassTiles = TFGame.Atlas["moonGlassTiles"];
            AddData("MoonGlassBlock", "MOONGLASS", TFGame.EditorAtlas["actors/moonGlassTiles"], new Vector2(-10f, -10f), 20, 20, true, false, true, true, 20, 320, 20, 240, 2, false, new Action<Actor, Vector2, float>((Actor actor, Vector2 at, float alpha) => {
                ActorDraw.SimpleTiles(actor, at, alpha, moonglassTiles);
            }));
            AddData("ProximityBlock", "PROXIMITY", TFGame.EditorAtlas["actors/proximityBlock"], new Vector2(0f, 0f), 20, 20, true, false, false, false, 20, 20, 20, 20, 2, false, null);
            // Has the same 320 by 240 upper limits as the tile blocks, but a lower minimum of 10
            // on both axes. It draws through a named method rather than a captured tile lambda.
            AddData("CrumbleBlock", "CRUMBLE", TFGame.EditorAtlas["actors/crumbleBlock"], new Vector2(-10f, -10f), 20, 20, true, false, true, true, 10, 320, 10, 240, 2, true, new Action<Actor, Vector2, float>(ActorDraw.CrumbleTiles));
            Subtexture redSwitchTiles = TFGame.Atlas["redSwitchBlock"];
            AddData("RedSwitchBlock", "RED SWITCH", TFGame.EditorAtlas["actors/redSwitchBlock"], new Vector2(-10f, -10f), 20, 20, true, false, true, true, 20, 320, 20, 240, 2, false, new Action<Actor, Vector2, float>((Actor actor, Vector2 at, float alpha) => {
                ActorDraw.SimpleTiles(actor, at, alpha, redSwitchTiles);
            }));
            Subtexture blueSwitchTiles = TFGame.Atlas["blueSwitchBlock"];
            AddData("BlueSwitchBlock", "BLUE SWITCH", TFGame.EditorAtlas["actors/blueSwitchBlock"], new Vector2(-10f, -10f), 20, 20, true, false, true, true, 20, 320, 20, 240, 2, false, new Action<Actor, Vector2, float>((Actor actor, Vector2 at, float alpha) => {
                ActorDraw.SimpleTiles(actor, at, alpha, blueSwitchTiles);
            }));
            // Same size limits as MovingPlatform, and also sets HasNode.
            AddData("ShiftBlock", "CRUSHER", TFGame.EditorAtlas["actors/shiftBlock"], new Vector2(-10f, -10f), 20, 20, false, true, true, true, 20, 320, 20, 240, 5, false, new Action<Actor, Vector2, float>(ActorDraw.ShiftBlock));
            AddData("SensorBlock", "SENSOR", TFGame.EditorAtlas["actors/sensorBlock"], new Vector2(-10f, -15f), 20, 30, false, false, true, false, 20, 320, 30, 30, 5, true, new Action<Actor, Vector2, float>(ActorDraw.SensorBlock));
            AddData("CrumbleWall", "CRUMBLE BLOCK", TFGame.EditorAtlas["actors/crumbleWall"], new Vector2(-10f, -10f), 20, 20, true, false, false, false, 20, 20, 20, 20, 2, true, null);
            // Resizes only vertically, from 40 to 120, with width fixed at 20. Unlike the tile
            // entries, this lambda looks up TFGame.Atlas each time it is called.
            AddData("SpikeBallEd", "SPIKEBALL", TFGame.EditorAtlas["actors/spikeball"], new Vector2(0f, 0f), 20, 40, false, false, false, true, 20, 20, 40, 120, 5, false, new Action<Actor, Vector2, float>((Actor actor, Vector2 at, float alpha) => {ActorDraw.Spikeball(actor, at, alpha, TFGame.Atlas["spikeBall"]);
            }));
            AddData("ExplodingSpikeBallEd", "EXPLODE SPIKE", TFGame.EditorAtlas["actors/explodingSpikeball"], new Vector2(0f, 0f), 20, 40, false, false, false, true, 20, 20, 40, 120, 5, true, new Action<Actor, Vector2, float>((Actor actor, Vector2 at, float alpha) => {
// Draws with the same EditorAtlas subtexture it uses as its icon, rather than a texture from the
// game atlas.
ActorDraw.Spikeball(actor, at, alpha, TFGame.EditorAtlas["actors/explodingSpikeball"]);
            }));
            AddData("GhostPlatform", "GHOST", TFGame.EditorAtlas["actors/ghostPlatform"], new Vector2(-10f, -5f), 20, 10, false, false, true, false, 20, 320, 10, 10, 3, true, new Action<Actor, Vector2, float>(ActorDraw.GhostPlatform));
            AddData("GraniteBlock", "GRANITE", TFGame.EditorAtlas["actors/graniteBlock"], new Vector2(-10f, -5f), 20, 20, false, false, true, true, 10, 320, 10, 240, 2, false, new Action<Actor, Vector2, float>(ActorDraw.Granite));
            AddData("ChalicePad", "CHALICE PAD", TFGame.EditorAtlas["actors/chalicePad"], new Vector2(-10f, -5f), 20, 10, false, false, true, false, 20, 320, 10, 10, 6, true, new Action<Actor, Vector2, float>(ActorDraw.ChalicePad));
            // Resizes only vertically, from 20 to 60, with width fixed at 10. Its origin sits half
            // its default height above the anchor.
            AddData("Chain", "CHAIN", TFGame.EditorAtlas["actors/chain"], new Vector2(0f, -10f), 10, 20, false, false, false, true, 10, 10, 20, 60, 2, false, new Action<Actor, Vector2, float>(ActorDraw.Chain));
            AddData("Lantern", "LANTERN", TFGame.EditorAtlas["actors/lantern"], new Vector2(0f, -5f), 10, 10, false, false, false, false, 0, 0, 0, 0, 2, false, null);
            AddData("BGSkeleton", "BONES", TFGame.EditorAtlas["actors/bones"], new Vector2(0f, 5f), 20, 10, false, false, false, false, 20, 20, 10, 10, 1, false, new Action<Actor, Vector2, float>(ActorDraw.Skeleton));
            AddData("MushroomEd", "MUSHROOM", TFGame.EditorAtlas["actors/mushroom"], new Vector2(0f, -5f), 10, 10, false, false, false, false, 10, 10, 10, 10, 1, false, new Action<Actor, Vector2, float>(ActorDraw.Mushroom));
            AddData("SnowEd", "SNOW", TFGame.EditorAtlas["actors/snow"], new Vector2(0f, 0f), 10, 10, false, false, true, false, 10, 120, 10, 10, 1, false, new Action<Actor, Vector2, float>(ActorDraw.Snow));
            AddData("WaterDrop", "WATER DROP", TFGame.EditorAtlas["actors/waterDrop"], new Vector2(0f, 0f), 10, 10, false, false, false, false, 10, 10, 10, 10, 1, false, null);
            AddData("PirateBanner", "BANNER", TFGame.EditorAtlas["actors/pirateBanner"], new Vector2(0f, -10f), 20, 20, false, false, false, false, 20, 20, 20, 20, 1, true, new Action<Actor, Vector2, float>(ActorDraw.PirateBanner));
        }

        /// <summary>
        /// Copies every argument into a new instance, stores it under name and returns it. Init
        /// ignores the return value, and every call in Init passes the renderer explicitly even
        /// though it defaults to null.
        /// </summary>
        private static ActorData AddData(string name, string title, Subtexture subtexture, Vector2 origin, int width, int height, bool allowScreenWrap, bool hasNode, bool resizeableX, bool resizeableY, int minWidth, int maxWidth, int minHeight, int maxHeight, int weight, bool darkWorldDLC, Action<Actor, Vector2, float> renderer = null)
        {
            var actorData = new ActorData
            {
                Name = name,
                Title = title,
                Subtexture = subtexture,
                Origin = origin,
                DefaultWidth = width,
                DefaultHeight = height,
                AllowScreenWrap = allowScreenWrap,
                HasNode = hasNode,
                ResizeableX = resizeableX,
                ResizeableY = resizeableY,
                MinWidth = minWidth,
                MaxWidth = maxWidth,
                MinHeight = minHeight,
                MaxHeight = maxHeight,
                Weight = weight,
                DarkWorldDLC = darkWorldDLC,
                Renderer = renderer
            };
            // Dictionary.Add throws ArgumentException if a name is already present, so every name
            // passed in must be unique. The default string comparer is case-sensitive, so "Ice"
            // and "ICE" would count as different keys.
            Data.Add(name, actorData);
            return actorData;
        }
    }
}
