/*
 * Declares the shared enumerations and the per-frame input record used by both the engine and the
 * game code. None of the enums here carry behaviour. GameTags, ArrowTypes, Pickups and the other
 * enums without explicit values count up from zero in declaration order, so code that stores or
 * converts them as integers depends on that order.
 */
using Microsoft.Xna.Framework;

namespace Monocle
{
    public enum GameTags
    {
        Player,
        Corpse,
        PlayerGhost,
        Solid,
        Actor,
        Arrow,
        JumpPad,
        Target,
        Chain,
        TreasureChest,
        PlayerCollider,
        PlayerCollectible,
        ExplosionCollider,
        LavaCollider,
        PlayerGhostCollider,
        Orb,
        Enemy,
        Brambles,
        Dummy,
        LightSource,
        PlayerOnlySolid,
        Moonglass,
        Ice,
        HotCoals,
        Hat,
        BGTorch,
        Granite,
        EditorUI
    }
}

namespace TowerFall
{
    public enum Allegiance
    {
        /// <summary>
        /// Neutral is placed at -1 so that Blue and Red keep the values 0 and 1.
        /// </summary>
        Neutral = -1,
        Blue = 0,
        Red = 1
    }

    /// <summary>
    /// The nine members run from 0 to 8. The arrows console command in TFGame casts an integer
    /// checked against exactly that range, so adding or reordering members changes what it accepts.
    /// </summary>
    public enum ArrowTypes
    {
        Normal,
        Bomb,
        SuperBomb,
        Laser,
        Bramble,
        Drill,
        Bolt,
        Toy,
        Feather
    }

    public enum DeathCause
    {
        Arrow,
        Explosion,
        Brambles,
        JumpedOn,
        Lava,
        Shock,
        SpikeBall,
        FallingObject,
        Squish,
        Curse,
        Countdown,
        Enemy
    }

    public enum DeathType
    {
        Normal,
        Self,
        Team
    }

    /// <summary>
    /// Right and Left are +1 and -1, so a facing cast to int can serve directly as a horizontal
    /// sign.
    /// </summary>
    public enum Facing
    {
        Right = 1,
        Left = -1
    }

    public enum GameMode
    {
        Quest,
        Versus
    }

    public enum Modes
    {
        Quest,
        Trials,
        LastManStanding,
        HeadHunters,
        TeamDeathmatch,
        LevelTest
    }

    public enum Pickups
    {
        Arrows,
        BombArrows,
        SuperBombArrows,
        LaserArrows,
        BrambleArrows,
        DrillArrows,
        BoltArrows,
        FeatherArrows,
        Shield,
        Wings,
        Mirror,
        TimeOrb,
        DarkOrb,
        LavaOrb,
        SpaceOrb,
        ChaosOrb,
        Bomb,
        Gem
    }

    public struct InputState
    {
        public bool JumpCheck;
        public bool JumpPressed;
        public bool ShootCheck;
        public bool ShootPressed;
        public bool DodgeCheck;
        public bool DodgePressed;
        public bool ArrowsPressed;
        public int MoveX;
        public int MoveY;
        public Vector2 AimAxis;
    }
}
