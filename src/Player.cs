/*
 * Runs one archer's frame-by-frame movement, combat and drawing. Update refreshes input, the
 * variant counters, ground and mud data, and then calls base.Update, which runs the StateMachine;
 * the state callbacks change Speed, move the actor, and return the index of the next PlayerStates
 * value. Colliders are swapped in and out for pickups, hats, catches and ducking, and each swap is
 * put back before the step ends. Damage goes through the Hurt overloads and HurtDelayed, and each
 * of them ends in the Die overload that creates a PlayerCorpse. The static ResolvePlayerCollisions
 * checks every pair of players for stomps, side bounces and arrow steals.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using System.IO;

namespace TowerFall
{
	public partial class Player : Actor
	{
		/// <summary>
		/// The StateMachine stores these values as integers. CanTarget, CanHurt and
		/// CanHurtIgnoreDodge compare states with "&lt;", so the order matters: Normal, LedgeGrab
		/// and Ducking come before Dodging, and Frozen comes last.
		/// </summary>
		public enum PlayerStates { Normal, LedgeGrab, Ducking, Dodging, Dying, Frozen };
		/// <summary>
		/// InitHead uses the hat state as the key into ArcherData.Sprites to choose the head
		/// sprite, so each value needs a matching sprite entry.
		/// </summary>
		public enum HatStates { NoHat, Normal, Crown };

		#region Constants

		//Movement
		public const float GRAVITY = 0.3f;
		/// <summary>
		/// Terminal fall speed in NormalUpdate and DuckingUpdate. OnCollideV also divides the
		/// landing speed by it: landing at exactly 2.8 gives a squash scale of (1.5, 0.5).
		/// </summary>
		public const float MAX_FALL = 2.8f;
		private const float FAST_FALL = 3.5f;

		/// <summary>
		/// Negative because Y grows downward. NormalUpdate also treats any Speed.Y below this value
		/// as a jump-pad launch and emits trail particles while canPadParticles is set.
		/// </summary>
		private const float JUMP = -3.2f;
		private const float JUMP_ONPAD = -4.3f;
		private const float JUMP_HBOOST = 0.5f;
		/// <summary>
		/// NormalUpdate halves gravity (0.3 becomes 0.15) while Speed.Y is at most 1, canVarJump is
		/// set, and either jump is held or autoBounce is active. Holding jump therefore gives a
		/// higher arc.
		/// </summary>
		private const float VARJUMP_MULT = 0.5f;
		/// <summary>
		/// While grounded, jumpGraceCounter is held at this value. It also sets how many frames
		/// autoMove lasts after a ledge jump in Jump.
		/// </summary>
		private const int JUMP_GRACE = 6;

		private const float MAX_RUN = 1.5f;
		private const float RUN_ACCEL = 0.15f;
		/// <summary>
		/// Used only when the player is already above MaxRunSpeed and pushing the same way, so
		/// extra speed fades by 0.03 per frame instead of being cut to the cap.
		/// </summary>
		private const float RUN_DECCEL = 0.03f;
		private const float AIR_RUN_ACCEL = 0.1f;
		
		private const float FRICTION = 0.2f;
		private const float AIR_FRICTION = 0.14f;

		private const float AIMING_MAX_RUN = 0.0f;

		/// <summary>
		/// Serves two purposes: it scales how much horizontal speed a landing removes in
		/// OnCollideV, and it is the Y squash given when a dodge starts.
		/// </summary>
		private const float LAND_H_MULT = 0.6f;

		//Ducking
		private const float DUCK_SLIDE_SPEED = 0.8f;
		/// <summary>
		/// Per-frame step toward the target X speed while ducking; it is 0 when the player can
		/// stand up.
		/// </summary>
		private const float DUCK_FRICTION = 0.4f;

		//Buffers
		private const int JUMP_BUFFER = 6;

		//Mud
		private const float MUD_FRICTION = 0.1f;
		/// <summary>
		/// Multiplies MaxRunSpeed only while OnGround and inMud are both set, so a player who jumps
		/// out of mud gets the full run speed back.
		/// </summary>
		private const float MUD_MAX_MULT = 0.4f;
		private const float DODGE_MUD_MULT = 0.4f;

		//Variants
		private const float ENCUMBER_SUBTRACT = 0.25f;
		/// <summary>
		/// Applies twice: to MaxRunSpeed and to the run acceleration in NormalUpdate.
		/// </summary>
		private const float SPEED_BOOTS_MULT = 1.4f;
		private const float DJUMP_HBOOST = 1f;
		/// <summary>
		/// Minimum horizontal speed a double jump gives in the held direction; see the example in
		/// Jump.
		/// </summary>
		private const float DJUMP_HMIN = 2f;
		/// <summary>
		/// Frames after RegisterTriggerArrow during which DetonateTriggerArrows does nothing, so
		/// the shot that creates a trigger arrow cannot also detonate it.
		/// </summary>
		private const int DETONATE_COOLDOWN = 4;

		//Pushing
		private const float PUSH_SPEED = 1.8000001f;
		/// <summary>
		/// SideBouncePlayer picks one of these push speeds from the other player's state: 1.8 by
		/// default, 2.7 against a dodge, 3.6 against a dodge slide, and 4.5 when the other player
		/// has SuperDodging.
		/// </summary>
		private const float DODGE_PUSH_SPEED = 2.6999998f;
		private const float SLIDE_PUSH_SPEED = 3.6000001f;
		private const float SUPER_PUSH_SPEED = 4.5f;

		//Scorching coals
		private const float COALS_ACCEL = 0.3f;
		private const float COALS_MAX_RUN = 3.0f;
		private const int COALS_LEDGE_TIME = 30;

		//Wall Jump
		private const int WALLJUMP_CHECK = 2;
		/// <summary>
		/// Number of frames autoMove holds the wall-jump direction before FinishAutoMove clears it.
		/// </summary>
		private const int WALLJUMP_TIME = 12;
		private const float WALLJUMP = -3.2f;
		/// <summary>
		/// The wall-slide fall cap starts at 0.5 and rises by 0.01 per frame toward 1.6, so it
		/// reaches the cap after about 110 frames of sliding. Landing and every kind of jump reset
		/// it.
		/// </summary>
		private const float WALLSTICK_START = 0.5f;
		private const float WALLSTICK_ADD = 0.01f;
		private const float WALLSTICK_MAX_FALL = 1.6f;

		//Auto Lock
		private const float AUTO_LOCK_DIST_SQ = 1296f;
		/// <summary>
		/// FindAutoLockAngle only snaps to a target within this many radians (about 65 degrees) of
		/// the aim. Together with AUTO_LOCK_DIST_SQ (1296, which is 36 squared) this limits
		/// auto-lock to nearby targets roughly ahead of the player.
		/// </summary>
		private const float AUTO_LOCK_MAX_ANGLE = 1.134464f;

		//Dodge
		private const float DODGE_MULT = 0.85f;
		/// <summary>
		/// Magnitude of the initial dodge velocity. DodgeBegin then multiplies it for super dodges,
		/// slides and mud.
		/// </summary>
		private const float DODGE_SPEED = 5.5f;
		private const float DODGE_SLIDE_SPEED_MULT = 1.4f;
		private const float DODGE_SUPER_SPEED_MULT = 1.8f;
		/// <summary>
		/// Number of frames dodgeEndCounter runs. Other code also uses this value as a delay or a
		/// rumble length.
		/// </summary>
		private const int DODGE_TIME = 20;
		/// <summary>
		/// Scheduled in DodgeEnd, so this cooldown starts when the dodge ends rather than when it
		/// begins.
		/// </summary>
		private const int DODGE_COOLDOWN = 25;
		private const float DODGE_COOLDOWN_MULT = 0.8f;
		/// <summary>
		/// Jump grace given when a dodge starts on the ground, which allows jumping out of the
		/// dodge for that many frames.
		/// </summary>
		private const int DODGE_JUMP_COUNTER = 12;
		private const int DODGE_NOWALL_UP_TIME = 25;
		private const int DODGE_NOWALL_SIDE_TIME = 16;
		/// <summary>
		/// Frames for which dodge movement pauses after an arrow is caught, because DodgingUpdate
		/// only counts this timer down while it runs.
		/// </summary>
		private const int DODGE_CATCH_DELAY = 10;
		/// <summary>
		/// dodgeEndCounter counts down from 20. DodgeWallJump only performs the diagonal dodge wall
		/// jump while the counter is at least 12, which is the first 8 frames; after that it falls
		/// back to WallJump.
		/// </summary>
		private const int DODGE_WALLJUMP_LIMIT = 12;
		/// <summary>
		/// Extra frames a dodge may last after dodgeEndCounter runs out, but only while dodge is
		/// still held.
		/// </summary>
		private const int DODGE_STALL_TIME = 5;
		private const float DODGE_JUMP_SPEED_MAX = 1.8f;
		private const float DODGE_SLIDE_JUMP_SPEED_MIN = 1.75f;
		/// <summary>
		/// When a slide jump starts at a speed of at least 1.75, its X speed is raised to 2.8 in
		/// the same direction.
		/// </summary>
		private const float DODGE_SLIDE_JUMP_SPEED_SET = 2.8f;
		private const int DODGE_SLIDE_JUMP_AUTOMOVE_TIME = 16;

		//Slipping
		private const float SLIPPERY_RETURN_RATE = 0.1f;
		/// <summary>
		/// NormalUpdate computes accelMult as a lerp from 0.35 to 1 by slipperyControl, so on ice
		/// (control 0) acceleration and friction drop to 35%.
		/// </summary>
		private const float SLIPPERY_ACCEL_MULT = 0.35f;

		//Hurting
		public const float HURT_BOUNCE = 3.2f;

		//Ledges
		private const int LEDGE_OFFSET = 2; // Player is 2 pixels lower when ledging
		private const int LEDGE_CHECK_X = 2;
		private const int LEDGE_CHECK_Y = 10; // Player will search 10 pixels up for an edge
		private const float LEDGE_HOP = -2.2f;
		private const int LEDGE_RELEASE_GRACE = 12; // Frames after letting go of a ledge in which a ledge jump is still possible

		//Wiggling out of Squish
		private const int SQUISH_WIGGLE_STEP = 3;
		/// <summary>
		/// DoSquish tries offsets of 0, 1 or 2 steps of 3 pixels, which is 0, 3 or 6 pixels, along
		/// each axis in both directions.
		/// </summary>
		private const int SQUISH_WIGGLE_CHECKS = 2;

		//Shield
		private const int LOSE_SHIELD_FLASH_TIME = 30;

		//Wings
		private const float WINGS_JUMP = -1.4f;
		/// <summary>
		/// Fall cap while gliding with wings, which replaces MAX_FALL while jump is held.
		/// </summary>
		private const float WINGS_MAX_FALL = 0.8f;
		private const float WINGS_ROOF_BOUNCE = 1.5f;
		private const int WINGS_BOUNCE_TIME = 4;
		/// <summary>
		/// flapGravity rises toward 1 by 0.012 per frame while below 0.5, and by 0.048 per frame
		/// above that. After a wing flap sets it to 0, the recovery takes about 42 frames plus
		/// about 11 more.
		/// </summary>
		private const float GRAVITY_RETURN = 0.012f;

		//Arrows
		private const int ARROWS_MAX = 6;
		private const int SPAWN_TIME = 30;
		private const int SPAWN_FLASH = 120;
		/// <summary>
		/// Also used as the delay before starting invisibility and as the snore interval in
		/// DuckingUpdate.
		/// </summary>
		public const int BURN_TIME = 60;
		private const int WINGS_BURN_TIME = 30;
		public const float INVIS_BASE_OPACITY = 0.2f;
		public const float INVIS_CHANGE_OPACITY = 0.1f;

		//Death
		public const int DYING_FRAMES = 3;
		/// <summary>
		/// A shot fired while the previous shot's timer of this length is still running counts as a
		/// spam shot.
		/// </summary>
		private const int SPAM_SHOT_FRAMES = 10;
		
		/// <summary>
		/// Number of frames with an empty quiver before RegeneratingArrows gives an arrow.
		/// </summary>
		private const int ARROW_REGEN_TIME = 90;
		private const int SHIELD_REGEN_TIME = 240;
		
		/// <summary>
		/// IsHyper compares this with Speed.LengthSquared(), so the real speed threshold is about
		/// 1.9 pixels per frame.
		/// </summary>
		private const float HYPER_THRESHOLD = 3.6f;

		//Prism
		private const float PRISM_DODGE_SPEED_MULT = 0.5f;
		private const float PRISM_CONTROL_RADIUS = 2f;
		private const float PRISM_SLOW_RADIUS = 4f;
		private const float PRISM_FAST_ACCEL = 2f;
		private const float PRISM_SLOW_ACCEL = 0.4f;

		//Ducking
		private const int DUCK_SLIP_DIST = 3;
		/// <summary>
		/// Number of frames (scaled by TimeMult) after ducking starts before the edge slip in
		/// DuckingUpdate may move the player.
		/// </summary>
		private const float DUCK_SLIP_DELAY = 4f;

		#endregion

		#region Static Variables

		/// <summary>
		/// Shared table of target opacities for TargetInvisibleOpacity. It is indexed by
		/// CharacterIndex for neutral players and by fixed slots for teams, so it must be filled
		/// before any invisible player updates.
		/// </summary>
		public static float[] InvisibleOpacities;
		/// <summary>
		/// Static, so it affects every player at once. While it is set, NormalUpdate and
		/// DuckingUpdate skip all aiming and shooting input.
		/// </summary>
		public static bool ShootLock;
		/// <summary>
		/// Offset from Position at which shot and dropped arrows spawn, and where auto-lock
		/// measures from.
		/// </summary>
		public static readonly Vector2 ArrowOffset = new Vector2(0, -1);
		public static readonly Vector2 NormalSeekOffset = Vector2.Zero;
		/// <summary>
		/// The seek point moves 5 pixels down while the ducking hitbox is active, so it stays
		/// inside the shorter box.
		/// </summary>
		public static readonly Vector2 DuckSeekOffset = new Vector2(0, 5);

		#endregion

		#region Member Variables

		# region Player Index

		/// <summary>
		/// Indexes TFGame.Characters, PlayerInputs, the match stats and the static wasColliders
		/// array, which has only four slots.
		/// </summary>
		public int PlayerIndex { get; private set; }

		# endregion

		#region Environment

		/// <summary>
		/// The update callbacks return an int state; the State property casts between that int and
		/// PlayerStates.
		/// </summary>
		private StateMachine state;
		/// <summary>
		/// Reread at the start of each non-null Update. If the input slot is null, the previous
		/// frame's state stays in use.
		/// </summary>
		private InputState input;

		private Scheduler scheduler;

		/// <summary>
		/// Taken from input each frame, and its X is then replaced by autoMove while that is
		/// non-zero.
		/// </summary>
		private Vector2 moveAxis;
		
		/// <summary>
		/// Set by every jump and cleared when a dodge begins. It gates the halved variable-jump
		/// gravity.
		/// </summary>
		private bool canVarJump;
		private bool aiming;

		/// <summary>
		/// Arrow frozen in the player during the Dying grace window. It is either caught in
		/// DyingUpdate or released and used as the killer.
		/// </summary>
		private Arrow deathArrow;

		private bool onHotCoals;

		/// <summary>
		/// Mud currently overlapped; it is rechecked each frame. A change from null to non-null
		/// triggers the splash-down.
		/// </summary>
		private Mud inMud;
		/// <summary>
		/// Set when a dodge is cancelled into another dodge. Update clears it as soon as IsHyper is
		/// false.
		/// </summary>
		private bool canHyper;

		/// <summary>
		/// Set by a jump-pad launch and cleared when upward speed falls back below JUMP.
		/// </summary>
		private bool canPadParticles;

		#endregion

		#region Facing Direction

		public Facing Facing { get; private set; }
		/// <summary>
		/// 1 normally and 2 with the BigHeads variant. It multiplies the head sprite scale and
		/// shifts Hair.
		/// </summary>
		private float baseHeadScale = 1f;

		#endregion

		#region Grounded

		public bool OnGround { get; private set; }

		#endregion

		#region Movement Counters

		// JUMP GRACE - A grace period where you can still jump, after you've run out of ground to walk on. Counts down while on the air.
		private Counter jumpGraceCounter;

		// JUMP BUFFER - Buffer counter for the jump button, useful for that one desperate jump you make right before landing on the ground
		private Counter jumpBufferCounter;

		// DODGE CATCH - While catching an arrow, you're invincible for a brief moment. 
		private Counter dodgeCatchCounter;

		#endregion

		#region Sprites

		private Sprite<string> bodySprite;
		private Sprite<string> headSprite;
		private Sprite<string> headBackSprite;
		private Sprite<string> bowSprite;
		private PlayerShield shield;
		private PlayerWings wings;
		private Image aimer;

		/// <summary>
		/// Per-body-frame head origins read from the body sprite XML. X origins are optional and
		/// checked for length; Y origins are indexed with no length check.
		/// </summary>
		private int[] headXOrigins;
		private int[] headYOrigins;

		private int[] bowXOffsets;
		private int[] bowYOffsets;

		/// <summary>
		/// Resting bow position captured in the constructor. UpdateAnimation resets the bow to it
		/// each frame before adding per-frame offsets.
		/// </summary>
		private Vector2 bowPosition;
		private int bowDownY;

		/// <summary>
		/// Cleared each frame before base.Update, so it is true only on frames where NormalUpdate
		/// chose the glide branch.
		/// </summary>
		private bool gliding;

		private bool slideHead;
		private bool hideBow;

		/// <summary>
		/// Base origin of the head-back sprite, added to the per-frame head origins so the back
		/// layer follows the head.
		/// </summary>
		private Vector2 headBackOriginOffset;

		public ArrowHUD ArrowHUD { get; private set; }

		#endregion

		#region Collider

		/// <summary>
		/// Box sizes are (width, height, x offset, y offset). The normal box spans y -6 to 8 and
		/// the ducking box spans y 2 to 8, so both share a bottom edge and swapping them does not
		/// lift or sink the player.
		/// </summary>
		private WrapHitbox normalHitbox;
		private WrapHitbox duckingHitbox;
		private WrapHitbox arrowPickupHitbox;
		private WrapHitbox dodgeCatchHitbox;
		/// <summary>
		/// Its position is reset each frame so its bottom touches the active collider's top, which
		/// makes it sit just above the head.
		/// </summary>
		private WrapHitbox hatHitbox;
		private WrapHitbox shieldHitbox;
		/// <summary>
		/// Corner points for explosion checks. The right and bottom corners are pulled in by one
		/// pixel so every point lies inside the box; for the normal box TopRight (4,-6) becomes
		/// (3,-6).
		/// </summary>
		private Vector2[] normalExplosionChecks;
		private Vector2[] duckingExplosionChecks;

		#endregion

		#region State

		/// <summary>
		/// Writing this property changes the StateMachine state directly, which runs that machine's
		/// begin and end callbacks for the states.
		/// </summary>
		public PlayerStates State
		{
			get { return (PlayerStates)state.State; }
			set { state.State = (int)value; }
		}

		#endregion

		#region Movement

		/// <summary>
		/// Non-zero values of -1 or 1 override moveAxis.X. Jumps set it, and FinishAutoMove clears
		/// it after a scheduled delay.
		/// </summary>
		private int autoMove = 0;
		/// <summary>
		/// In pixels per frame. Each move multiplies it by Engine.TimeMult.
		/// </summary>
		public Vector2 Speed;

		#endregion

		#region Platforms

		/// <summary>
		/// Last ground platform, which Jump checks for a JumpPad. LedgeBegin clears it so a ledge
		/// jump does not launch from a pad that was touched earlier.
		/// </summary>
		private Platform lastPlatform;

		#endregion

		#region Dodging

		/// <summary>
		/// True from DodgeBegin until the scheduled DodgeCooldown runs. It blocks new dodges and
		/// lowers run acceleration by 20%.
		/// </summary>
		private bool dodgeCooldown;
		private float wallStickMax = WALLSTICK_START;
		/// <summary>
		/// Acts like a held jump button for variable-jump gravity after bounces and hot coals,
		/// until the player starts falling.
		/// </summary>
		private bool autoBounce ;
		/// <summary>
		/// Tells DuckBegin that ducking came from a dodge slide, so it skips the duck squash and
		/// sound.
		/// </summary>
		private bool wasDodgeSliding;
		private Counter dodgeEndCounter;
		private Counter dodgeStallCounter;
		private Counter wingsFireCounter;
		private Alarm breathAlarm;

		private bool startAimingDown;
		/// <summary>
		/// Cleared at the start of each dodge unless that dodge came from Dying. Catching an arrow
		/// or stomping sets it, and the CursedDodges variant kills the player in DodgeEnd if it is
		/// still false.
		/// </summary>
		private bool dodgeCurseSatisfied;
		/// <summary>
		/// Start velocity of the dodge, kept so a cursed death can throw the corpse the opposite
		/// way.
		/// </summary>
		private Vector2 dodgeSpeed;

		/// <summary>
		/// Arrow that was caught but could not be stored. CatchArrow refuses it until a new dodge
		/// clears this field.
		/// </summary>
		private Arrow lastCaught;
		/// <summary>
		/// Counts snore intervals from 0 to 3, so the snore sound starts once every four intervals.
		/// </summary>
		private int snoreIndex;

		public bool DodgeSliding { get; private set; }

		#endregion

		#region Flapping

		/// <summary>
		/// Multiplies gravity. A wing flap sets it to 0, and it climbs back to 1 in the air;
		/// landing or a wall jump resets it at once.
		/// </summary>
		private float flapGravity = 1f;

		#endregion

		#region Arrows & Hats

		public ArrowList Arrows { get; private set; }
		/// <summary>
		/// Short timer after a wing flap bounces off a ceiling. While it runs, no new wing flap can
		/// start.
		/// </summary>
		private Counter flapBounceCounter;

		public Player.HatStates HatState { get; private set; }

		/// <summary>
		/// -1, 0 or 1: the side of the wall the player is sliding on. IsRiding and UpdateAnimation
		/// read it.
		/// </summary>
		public int Cling { get; private set; }

		/// <summary>
		/// Remembers whether the previous frame popped through a jump-thru, so the pop sound plays
		/// only on the first frame.
		/// </summary>
		private bool didPopThroughJumpThru;

		#endregion

		#region Trigger Arrows

		private Counter spamShotCounter;
		private Counter arrowRegenCounter;
		private Counter shieldRegenCounter;
		/// <summary>
		/// Runs after a trigger arrow is registered. DetonateTriggerArrows waits until it reaches
		/// zero.
		/// </summary>
		private Counter canDetonateCounter;
		private List<TriggerArrow> triggerArrows;
		/// <summary>
		/// Set after a detonation and held until alt-shoot is released, so the press that detonated
		/// does not also start aiming.
		/// </summary>
		private bool didDetonate;

		#endregion

		#region Dying

		/// <summary>
		/// Counts down the DYING_FRAMES window in which a dodge can still catch the death arrow.
		/// </summary>
		private Counter dyingCounter;
		private PlayerCorpse corpse;
		public bool Dead { get; private set; }

		#endregion

		#region Camera & Indicator

		/// <summary>
		/// -1 means no direction has been recorded yet. Aiming resets it so starting to aim never
		/// plays the aim-direction sound.
		/// </summary>
		private float lastAimDirection = -1;
		public Allegiance TeamColor { get; private set; }
		public PlayerIndicator Indicator { get; private set; }
		public PlayerHair Hair { get; private set; }

		#endregion

		#region Invisibility

		/// <summary>
		/// Current draw alpha. It moves toward TargetInvisibleOpacity while invisible and back to 1
		/// otherwise; dodging and player collisions snap it to 1.
		/// </summary>
		public float InvisOpacity = 1f;
		public bool Invisible;

		#endregion

		#region Callbacks

		/// <summary>
		/// The constructor creates these delegates once, and Update, MoveH and MoveV reuse them
		/// each frame.
		/// </summary>
		private Action<Entity> playerColliderDo;

		//Allocated Actions
		private Action<Platform> onCollideH;
		private Action<Platform> onCollideV;
		private Action<Platform> onDodgeCollideH;
		private Action<Platform> onDodgeCollideV;

		#endregion

		#region Fire

		public FireControl Fire { get; private set; }

		#endregion

		#region Aiming

		/// <summary>
		/// In radians: 0 is right, PI is left, and HalfPI points down because Y grows downward.
		/// </summary>
		public float AimDirection { get; private set; }

		#endregion

		#region Speed Boots

		public bool HasSpeedBoots = false;

		#endregion

		#region Collab Variables

		public Prism Prism { get; private set; }
		public ArcherData ArcherData { get; private set; }

		/// <summary>
		/// Toggled by the flash callbacks. When false, DoWrapRender hides the sprites for that
		/// frame.
		/// </summary>
		public bool DrawSelf { get; private set; }

		/// <summary>
		/// Direction of the ledge jump still allowed during the release grace, set to point away
		/// from the wall when a ledge is let go.
		/// </summary>
		private int graceLedgeDir = 0;
		/// <summary>
		/// Set to 0 on icy ground and 1 on normal ground. In the air it climbs back by 0.1 per
		/// frame, so leaving ice gives full control again after 10 frames.
		/// </summary>
		private float slipperyControl = 1f;

		#endregion

		#region Ducking

		/// <summary>
		/// Float, so it can be counted down by Engine.TimeMult.
		/// </summary>
		private float duckSlipCounter;

		#endregion

		#region Starstruck

		/// <summary>
		/// hyperDir records the direction of a jump made while hyper and hyperStartX where it
		/// began. Update measures the distance once hyper ends.
		/// </summary>
		private int hyperDir;
		private float hyperStartX = -1f;

		#endregion

		#region Double jump

		/// <summary>
		/// Refilled on the ground, on a ledge, or by Bounce; used up by one mid-air jump when the
		/// DoubleJumping variant is on.
		/// </summary>
		private bool canDoubleJump;

		#endregion

		#endregion

		#region Constructor

		/// <summary>
		/// The build order matters. PlayerIndex must be set before ArcherData.Get, because
		/// CharacterIndex and AltSelect read TFGame arrays by that index. The hitboxes exist before
		/// the explosion corners copy their points, and the sprites exist before the team textures
		/// are swapped onto them.
		/// </summary>
		public Player(int playerIndex, Vector2 position, Allegiance allegiance, Allegiance teamColor,
			PlayerInventory inventory, HatStates hatState, bool frozen, bool flash, bool indicator)
			: base(position)
		{
			PlayerIndex = playerIndex;

			// Player marks the entity for player lookups, ExplosionCollider lets explosions call
			// OnExplode, and LightSource is removed again in Added for StealthArchers.
			Tag(
				GameTags.Player,
				GameTags.ExplosionCollider,
				GameTags.LightSource
			);
			LightRadius = 50;

			EnableTarget(true, 100, allegiance);

			Depth = -100;
			ScreenWrap = true;
			DrawSelf = true;

			TeamColor = teamColor;
			Arrows = new ArrowList(inventory.Arrows);

			Add(scheduler = new Scheduler());
			triggerArrows = new List<TriggerArrow>();

			HatState = hatState;
			ArcherData = ArcherData.Get(CharacterIndex, AltSelect);

			// Setting up Fire control
			Fire = new FireControl(true, Vector2.UnitY * 4, new Vector2(4, 6), BURN_TIME);
			// The lambda reads wingsFireCounter only when fire starts. The counter is created
			// further down, so the late read finds it already assigned.
			Fire.OnStart = () =>
			{
				if (HasWings)
					wingsFireCounter.Set(WINGS_BURN_TIME);
			};
			Add(Fire);

			// Colliders
			Collider = normalHitbox = new WrapHitbox(8, 14, -4, -6);
			shieldHitbox = new WrapHitbox(16, 18, -8, -10);
			duckingHitbox = new WrapHitbox(8, 6, -4, 2);
			arrowPickupHitbox = new WrapHitbox(22, 30, -11, -16);
			dodgeCatchHitbox = new WrapHitbox(12, 16, -6, -8);
			hatHitbox = new WrapHitbox(8, 7, -4, -2);

			SeekOffset = NormalSeekOffset;
			// Normal box corners (-4,-6), (3,-6), (-4,7) and (3,7); the ducking set is built the
			// same way.
			ExplosionCheckOffsets = normalExplosionChecks = new Vector2[]
			{
				normalHitbox.TopLeft,
				normalHitbox.TopRight - Vector2.UnitX,
				normalHitbox.BottomLeft - Vector2.UnitY,
				normalHitbox.BottomRight - Vector2.One
			};
			duckingExplosionChecks = new Vector2[]
			{
				duckingHitbox.TopLeft,
				duckingHitbox.TopRight - Vector2.UnitX,
				duckingHitbox.BottomLeft - Vector2.UnitY,
				duckingHitbox.BottomRight - Vector2.One
			};

			// Control
			state = new StateMachine(frozen ? (int)PlayerStates.Frozen : (int)PlayerStates.Normal);
			state.SetCallbacks((int)PlayerStates.Normal, NormalUpdate, null, null);
			state.SetCallbacks((int)PlayerStates.Dodging, DodgingUpdate, DodgeBegin, DodgeEnd);
			state.SetCallbacks((int)PlayerStates.Ducking, DuckingUpdate, DuckBegin, DuckEnd);
			state.SetCallbacks((int)PlayerStates.LedgeGrab, LedgeGrabUpdate, LedgeBegin, LedgeEnd);
			state.SetCallbacks((int)PlayerStates.Dying, DyingUpdate, DyingBegin, DyingEnd);
			state.SetCallbacks((int)PlayerStates.Frozen, null, FrozenStart, FrozenEnd);
			Add(state);

			if (frozen)
				FrozenStart();

			if (flash)
				Flash();

			// Counters
			jumpGraceCounter = new Counter();
			jumpBufferCounter = new Counter();
			dodgeCatchCounter = new Counter();
			flapBounceCounter = new Counter();
			dodgeEndCounter = new Counter();
			dodgeStallCounter = new Counter();
			wingsFireCounter = new Counter();
			dyingCounter = new Counter();
			spamShotCounter = new Counter();
			arrowRegenCounter = new Counter(ARROW_REGEN_TIME);
			shieldRegenCounter = new Counter(SHIELD_REGEN_TIME);
			canDetonateCounter = new Counter();

			// Some archers always spawn without a normal hat, but a crown is kept.
			if (ArcherData.StartNoHat && HatState == HatStates.Normal)
				HatState = HatStates.NoHat;

			// Data storage

			var bodyData = TFGame.SpriteData.GetXML(ArcherData.Sprites.Body);
			var bowData = TFGame.SpriteData.GetXML(ArcherData.Sprites.Bow);

			// Neutral players use the archer's own aimer; team players use the aimer for their
			// team, indexed by the Allegiance value.
			if (TeamColor == Allegiance.Neutral)
				aimer = new Image(ArcherData.Aimer);
			else
				aimer = new Image(ArcherData.Teams[(int)TeamColor].Aimer);
			// Origin Y of 5 with the ArrowOffset position places the aimer's pivot at the arrow
			// spawn point.
			aimer.Origin.Y = 5;
			aimer.Visible = false;
			aimer.Position = ArrowOffset;
			Add(aimer);

			// Wings
			wings = new PlayerWings(this);
			Add(wings);

			// Head Back
			if (ArcherData.Sprites.HeadBack != "")
			{
				// Optional layer behind the head. Every later use checks headBackSprite for null.
				headBackSprite = TFGame.SpriteData.GetSpriteString(ArcherData.Sprites.HeadBack);
				Add(headBackSprite);
				headBackOriginOffset = headBackSprite.Origin;
			}

			// The Body and Head and Bow
			bodySprite = TFGame.SpriteData.GetSpriteString(ArcherData.Sprites.Body);
			bodySprite.Play("stand", false);
			Add(bodySprite);

			// headSprite is still null here, so InitHead starts the "idle" animation at frame 0.
			InitHead();

			// X origins are optional; UpdateHead keeps the sprite's own X origin when they are
			// missing.
			if (bodyData.HasChild("HeadXOrigins"))
				headXOrigins = Calc.ReadCSVInt(bodyData["HeadXOrigins"].InnerText);
			// Read with no HasChild check, and UpdateHead indexes it with no null or length check.
			headYOrigins = Calc.ReadCSVInt(bodyData["HeadYOrigins"].InnerText);

			if (bodyData.HasChild("BowXOffsets"))
				bowXOffsets = Calc.ReadCSVInt(bodyData.ChildText("BowXOffsets"));
			if (bodyData.HasChild("BowYOffsets"))
				bowYOffsets = Calc.ReadCSVInt(bodyData.ChildText("BowYOffsets"));

			bowSprite = TFGame.SpriteData.GetSpriteString(ArcherData.Sprites.Bow);
			// Rotation is set before bowPosition is captured, but only the sprite's Position is
			// stored.
			SetBowRotation();
			bowPosition = bowSprite.Position;
			// Alternative bow Y used only when aiming straight down.
			bowDownY = bowData.ChildInt("DownY");
			Add(bowSprite);

			// Shield
			shield = new PlayerShield(this);
			Add(shield);

			// Write team colors!
			if (TeamColor == Allegiance.Blue)
			{
				// Team players swap in the subtextures named in the body and bow XML; neutral
				// players keep the default texture.
				bodySprite.SwapSubtexture(TFGame.Atlas[bodyData.ChildText("BlueTexture")]);
				bowSprite.SwapSubtexture(TFGame.Atlas[bowData.ChildText("BlueTexture")]);
			}
			else if (TeamColor == Allegiance.Red)
			{
				bodySprite.SwapSubtexture(TFGame.Atlas[bodyData.ChildText("RedTexture")]);
				bowSprite.SwapSubtexture(TFGame.Atlas[bowData.ChildText("RedTexture")]);
			}

			// SlideHead defaults to true. When false, the head is hidden during a dodge slide.
			slideHead = bodyData.ChildBool("SlideHead", true);
			hideBow = bodyData.ChildBool("HideBow");

			// Allocate action objects
			playerColliderDo = (e) =>
			{
				(e as LevelEntity).OnPlayerCollide(this);
			};
			// Cached delegates for the collision callbacks; see playerColliderDo above.
			onCollideH = OnCollideH;
			onCollideV = OnCollideV;
			onDodgeCollideH = OnCollideHDodging;
			onDodgeCollideV = OnCollideVDodging;

			// Deal with starting Inventory
			if (inventory.Shield)
				scheduler.ScheduleAction(() => HasShield = true, DODGE_TIME + 10 * PlayerIndex);
			if (inventory.Wings)
				scheduler.ScheduleAction(wings.Gain, 40 + 10 * PlayerIndex);
			if (inventory.Invisible)
				scheduler.ScheduleAction(() => Invisible = true, BURN_TIME);
			if (inventory.SpeedBoots)
				HasSpeedBoots = true;

			// HUD
			Add(ArrowHUD = new ArrowHUD());
			// The indicator shows a crown when the player spawns with the crown hat state.
			if (indicator)
				Add(Indicator = new PlayerIndicator(Vector2.Zero, PlayerIndex, hatState == HatStates.Crown));

			// Counts each screen wrap in the match stats.
			OnWrap = () =>
			{
				Level.Session.MatchStats[PlayerIndex].ScreenWraps++;
			};
		}

		// Getter shortcut
		public int CharacterIndex { get { return TFGame.Characters[PlayerIndex]; } }
		/// <summary>
		/// Together with CharacterIndex, this selects the ArcherData variant used for this player.
		/// </summary>
		public ArcherData.ArcherTypes AltSelect { get { return TFGame.AltSelect[PlayerIndex]; } }

		#endregion

		#region Sprite Management

		#region Bow

		/// <summary>
		/// For any aim in the left half-plane the bow is flipped and turned by PI, so it never
		/// draws upside down. Aiming left (PI) gives scale -1 with rotation 2PI, which looks the
		/// same as 0. Straight up (-HalfPI) is not less than -HalfPI, so it stays unflipped.
		/// </summary>
		private void SetBowRotation()
		{
			if (AimDirection >= Calc.HalfPI || AimDirection < -Calc.HalfPI)
			{
				bowSprite.Scale.X = -1;
				bowSprite.Rotation = AimDirection + Calc.PI;
			}
			else
			{
				bowSprite.Scale.X = 1;
				bowSprite.Rotation = AimDirection;
			}
		}

		#endregion

		#region Head

		/// <summary>
		/// Rebuilds the head sprite for the current HatState. The previous animation and frame are
		/// kept so a hat change does not restart the animation. Team textures apply only to the
		/// normal hat, and the back layer is synced to the same animation.
		/// </summary>
		private void InitHead()
		{
			string key = ArcherData.Sprites[HatState];
			var headData = TFGame.SpriteData.GetXML(key);

			string currAnim = "idle";
			int currFrame = 0;

			if (headSprite != null)
			{
				currAnim = headSprite.CurrentAnimID;
				currFrame = headSprite.AnimationFrame;
				Remove(headSprite);
			}

			headSprite = TFGame.SpriteData.GetSpriteString(key);
			headSprite.Play(currAnim, currFrame, false);
			Add(headSprite);

			if (HatState == HatStates.Normal)
			{
				if (TeamColor == Allegiance.Blue)
					headSprite.SwapSubtexture(TFGame.Atlas[headData.ChildText("BlueTexture")]);
				else if (TeamColor == Allegiance.Red)
					headSprite.SwapSubtexture(TFGame.Atlas[headData.ChildText("RedTexture")]);
			}

			if (headBackSprite != null)
				headBackSprite.Play(currAnim, false);
		}

		#endregion

		#region Updating Animation

		/// <summary>
		/// Picks body and bow animations by priority: dodge or slide first, then duck, then ledge
		/// grab. The general path then checks wall cling, glide, ground (stand or run), rising, and
		/// falling. Aim variants are used only when the sprite defines them.
		/// </summary>
		private void UpdateAnimation()
		{
			aimer.Rotation = AimDirection;
			SetBowRotation();

			if (State == PlayerStates.Dodging)
			{
				if (DodgeSliding)
				{
					switch (HatState)
					{
						case HatStates.Normal:
							bodySprite.Play("slide_normal", false);
							break;
						case HatStates.NoHat:
							bodySprite.Play("slide_nohat", false);
							break;
						case HatStates.Crown:
							bodySprite.Play("slide_crown", false);
							break;
					}
				}
				else
					bodySprite.Play("dodge", false);
				bowSprite.Visible = false;
			}
			else if (State == PlayerStates.Ducking)
			{
				bodySprite.Play("duck", false);
				bowSprite.Visible = false;
			}
			else if (State == PlayerStates.LedgeGrab)
			{
				bodySprite.Play("ledge", false);
				bowSprite.Visible = false;
			}
			else
			{
				// A sprite with HideBow shows the bow only while aiming; the stand branch below
				// may turn it back on.
				bowSprite.Visible = (!hideBow || Aiming);

				// This is an exact comparison, so only a straight-down aim uses bowDownY.
				if (AimDirection == Calc.HalfPI)
					bowSprite.Y = bowDownY;
				else
					bowSprite.Y = bowPosition.Y;
				bowSprite.X = bowPosition.X;
				// Bow offsets are looked up per body frame. X is mirrored by Facing, and frames
				// past the end of a table get no offset.
				if (bowXOffsets != null && bodySprite.CurrentFrame < bowXOffsets.Length)
					bowSprite.X += bowXOffsets[bodySprite.CurrentFrame] * (int)Facing;
				if (bowYOffsets != null && bodySprite.CurrentFrame < bowYOffsets.Length)
					bowSprite.Y += bowYOffsets[bodySprite.CurrentFrame];

				//Update Animation!
				if (Cling != 0 && Speed.Y >= 0)
				{
					// Clinging to a wall while not rising uses the ledge pose without a bow,
					// whatever the other movement flags are.
					bowSprite.Visible = false;
					bodySprite.Play("ledge", false);
				}
				else if (gliding)
				{
					if (Aiming && bodySprite.ContainsAnimation("glide_aim"))
						bodySprite.Play("glide_aim", false);
					else
						bodySprite.Play("glide", false);
				}
				else if (OnGround)
				{
					// Counts as standing below 0.39 horizontal speed, provided the player is
					// aiming, not pressing left or right, or frozen. Otherwise a sliding player
					// would show the run animation.
					if (Math.Abs(Speed.X) <= 0.39f && (Aiming || input.MoveX == 0 || State == PlayerStates.Frozen))
					{
						if (hideBow)
						{
							if (Aiming && bodySprite.ContainsAnimation("stand_aim"))
								bodySprite.Play("stand_aim", false);
							else
								bodySprite.Play("stand", false);
						}
						else
						{
							bowSprite.Visible = true;
							if (bodySprite.ContainsAnimation("stand_aim"))
								bodySprite.Play("stand_aim", false);
							else
								bodySprite.Play("stand", false);
						}
					}
					else
					{
						if (Aiming && bodySprite.ContainsAnimation("run_aim"))
							bodySprite.Play("run_aim", false);
						else
							bodySprite.Play("run", false);
					}
				}
				else if (Speed.Y < 0) //Rising
				{
					if (Aiming && bodySprite.ContainsAnimation("jump_aim"))
						bodySprite.Play("jump_aim", false);
					else
						bodySprite.Play("jump", false);
				}
				else
				{
					if (Aiming && bodySprite.ContainsAnimation("fall_aim"))
						bodySprite.Play("fall_aim", false);
					else
						bodySprite.Play("fall", false);
				}

				// The drawn bow shows an empty variant when the quiver is empty.
				bowSprite.Play(Aiming ? (Arrows.Count > 0 ? "drawn" : "drawnEmpty") : "idle", false);
			}
		}

		/// <summary>
		/// Places the head and hair for the current body frame and picks the head animation.
		/// headYOrigins is indexed by bodySprite.CurrentFrame with no bounds check. Hair Y is 12
		/// minus the origin times the Y scale, so an origin of 10 at scale 1 puts the hair at Y 2;
		/// big heads move it 6 higher.
		/// </summary>
		private void UpdateHead()
		{
			if (Hair)
			{
				Hair.Position.X = -(int)Facing * 3;
				Hair.Position.Y = 12 - headYOrigins[bodySprite.CurrentFrame] * bodySprite.Scale.Y;

				if (baseHeadScale == 2)
				{
					Hair.Position.X -= (int)Facing * 2;
					Hair.Position.Y -= 6;
				}
			}

			if (headXOrigins != null && bodySprite.CurrentFrame < headXOrigins.Length)
				headSprite.Origin.X = headXOrigins[bodySprite.CurrentFrame];
			headSprite.Origin.Y = headYOrigins[bodySprite.CurrentFrame];

			if (State == PlayerStates.Ducking)
			{
				headSprite.Play("duck", false);
			}
			else
			{
				// Grounded, ledging, or near the top of a jump (|Speed.Y| < 1) uses the plain head
				// animations; rising uses the "Jump" ones and falling the "Fall" ones. Within each
				// group, an aim opposite to Facing chooses the look-back animation before the up
				// or down checks at ±0.5.
				if (OnGround || State == PlayerStates.LedgeGrab || Math.Abs(Speed.Y) < 1)
				{
					if (Math.Sign(input.AimAxis.X) == -(int)Facing)
						headSprite.Play("lookBack", false);
					else if (input.AimAxis.Y <= -0.5f)
						headSprite.Play("lookUp", false);
					else if (input.AimAxis.Y >= 0.5f)
						headSprite.Play("lookDown", false);
					else
						headSprite.Play("idle", false);
				}
				else if (Speed.Y < 0)
				{
					if (Math.Sign(input.AimAxis.X) == -(int)Facing)
						headSprite.Play("lookBackJump", false);
					else if (input.AimAxis.Y <= -0.5f)
						headSprite.Play("lookUpJump", false);
					else if (input.AimAxis.Y >= 0.5f)
						headSprite.Play("lookDownJump", false);
					else
						headSprite.Play("idleJump", false);
				}
				else
				{
					if (Math.Sign(input.AimAxis.X) == -(int)Facing)
						headSprite.Play("lookBackFall", false);
					else if (input.AimAxis.Y <= -0.5f)
						headSprite.Play("lookUpFall", false);
					else if (input.AimAxis.Y >= 0.5f)
						headSprite.Play("lookDownFall", false);
					else
						headSprite.Play("idleFall", false);
				}
			}
			// The back layer copies the head's animation, scale and per-frame origin, shifted by
			// its own base origin.
			if (headBackSprite != null)
			{
				headBackSprite.Play(headSprite.CurrentAnimID, false);
				if (headXOrigins != null && bodySprite.CurrentFrame < headXOrigins.Length)
					headBackSprite.Origin.X = headXOrigins[bodySprite.CurrentFrame] + headBackOriginOffset.X;
				else
					headBackSprite.Origin.X = headBackOriginOffset.X;
				headBackSprite.Origin.Y = headYOrigins[bodySprite.CurrentFrame] + headBackOriginOffset.Y;
				headBackSprite.Scale = headSprite.Scale;
			}
		}

		#endregion

		#endregion

		#region Init

		/// <summary>
		/// Runs when the player joins the level; variant settings are read here because Level
		/// exists now. Big heads shift every head Y origin up by 5 in this player's array before
		/// Hair is created with the scale. The spawn check runs last, so it sees the final setup.
		/// </summary>
		public override void Added()
		{
			base.Added();

			if (Level.HasBegun)
				SceneBegin();

			//Variants:
			if(Level.Session.MatchSettings.Variants.StealthArchers[PlayerIndex]) Untag(GameTags.LightSource);

			if (Level.Session.MatchSettings.Variants.BigHeads[PlayerIndex])
			{
				baseHeadScale = 2f;
				for (int i = 0; i < headYOrigins.Length; i++)
					headYOrigins[i] -= 5;
			}

			if (ArcherData.Hair)
			{
				Hair = new PlayerHair(this, new Vector2(0, -6), baseHeadScale);
				if (HatState == HatStates.Normal)
					Hair.Visible = false;
			}

			if (HatState == HatStates.Crown)
				Level.Session.MatchStats[PlayerIndex].CrownSpawns++;

			ArcherData archerData = ArcherData.Get(TFGame.Characters[PlayerIndex], TFGame.AltSelect[PlayerIndex]);
			// Breathing only starts on cold themes. The first breath is staggered by player index,
			// for example 20 + 100 + 0..9 frames for player 2 with an interval of 100.
			if (Level.Session.MatchSettings.LevelSystem.Theme.Cold && archerData.Breathing.Interval > 0)
			{
				breathAlarm = Alarm.Create(Alarm.AlarmMode.Persist, ColdBreath, PlayerIndex * 10 + archerData.Breathing.Interval + Calc.Random.Next(10));
				Add(breathAlarm);
			}

			if (Level.Session.MatchSettings.Variants.ShowDodgeCooldown[PlayerIndex])
				Add(new CooldownDisplay(new Vector2(0, -10), () => dodgeCooldown));

			// NoQuivers caps the quiver at 1 arrow and SmallQuivers at 3; NoQuivers wins if both
			// are set.
			if (Level.Session.MatchSettings.Variants.NoQuivers[PlayerIndex]) Arrows.SetMaxArrows(1); else if (Level.Session.MatchSettings.Variants.SmallQuivers[PlayerIndex]) Arrows.SetMaxArrows(3);
			
			SpawnedInsideSolidCheck();
		}

		/// <summary>
		/// Checks if the player has spawned inside a wall, and kills them if that is the case.
		/// </summary>
		private void SpawnedInsideSolidCheck()
		{
			// Tries four ways out of the first overlapping solid: stand on it, hang under it, then
			// its right side, then its left side. Each attempt is kept only if no solid overlaps.
			// Up and down do not restore Position in between, because each sets one full edge.
			// Left restores Position first. If every try fails, the player is placed on top of the
			// solid and dies from a squish with no killer.
			Entity solid = CollideFirst(GameTags.Solid);
			if (solid != null)
			{
				Vector2 position = Position;
				// Try pushing the player up
				Bottom = solid.Top;
				if (CollideCheck(GameTags.Solid)) // Try pushing down
				{
					Top = solid.Bottom;
					if (CollideCheck(GameTags.Solid)) // Try pushing left
					{
						Position = position;
						Left = solid.Right;
						if (CollideCheck(GameTags.Solid)) // Try pushing right
						{
							Right = solid.Left;
							if (CollideCheck(GameTags.Solid))
							{
								// Cannot escape, kill the player
								Position = position;
								Bottom = solid.Top;
								Die(DeathCause.Squish, -1);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs from the alarm and from hard landings. The FramesLeft test allows a breath only
		/// after at least 20 frames (DODGE_TIME) since the alarm was last started, so a landing
		/// right after a breath adds no second puff. Aiming skips the breath, and ducking doubles
		/// the next interval.
		/// </summary>
		private void ColdBreath()
		{
			ArcherData archerData = ArcherData.Get(TFGame.Characters[PlayerIndex], TFGame.AltSelect[PlayerIndex]);
			if (breathAlarm != null && !Aiming && breathAlarm.FramesLeft < archerData.Breathing.Interval - DODGE_TIME)
			{
				Vector2 offset = State == PlayerStates.Ducking || (State == PlayerStates.Dodging && DodgeSliding) ? archerData.Breathing.DuckingOffset : archerData.Breathing.Offset;
				offset.X *= (int)Facing;
				PlayerBreath breath = Cache.Create<PlayerBreath>();
				breath.Init(Position + offset, this, (int)Facing);
				Level.Add(breath);

				int interval = archerData.Breathing.Interval + Calc.Random.Next(10);
				if (State == PlayerStates.Ducking)
					interval *= 2;
				breathAlarm.Start(interval);
			}
		}

		/// <summary>
		/// Stops the looping wall-slide sound and releases a frozen death arrow, so neither
		/// outlasts the player.
		/// </summary>
		public override void Removed()
		{
			base.Removed();
			ArcherData.SFX.WallSlide.Stop();
			if (deathArrow != null)
				deathArrow.Unfreeze();
		}

		/// <summary>
		/// Faces the centre of the arena (X above 160 faces left), but turns around if a wall is 12
		/// pixels ahead and open space is behind. Aim starts along the facing. Frozen players also
		/// get OnGround and a pose at once.
		/// </summary>
		public override void SceneBegin()
		{
			Facing = X > 160 ? Facing.Left : Facing.Right;
			if (CollideCheck(GameTags.Solid, X + (int)Facing * 12, Y) && !CollideCheck(GameTags.Solid, X + (int)Facing * -12, Y))
				Facing = (Facing)(-(int)Facing);

			AimDirection = Facing == Facing.Left ? Calc.PI : 0;

			if (State == PlayerStates.Frozen)
			{
				OnGround = CollideCheck(GameTags.Solid, Position + Vector2.UnitY);
				UpdateAnimation();
			}
		}

		#endregion

		#region Movement & Updating

		/// <summary>
		/// Starting to aim plays the aim sound and clears lastAimDirection; stopping clears
		/// startAimingDown. Writing the same value again does nothing.
		/// </summary>
		public bool Aiming
		{
			get { return aiming; }
			set
			{
				if (value != aiming)
				{
					aiming = value;
					if (aiming)
					{
						lastAimDirection = -1;
						ArcherData.SFX.Aim.Play(X, 1);
					}
					else
						startAimingDown = false;
				}
			}
		}
		/// <summary>
		/// Computed each time it is read. With Encumbrance and 5 arrows, integer division gives 2
		/// steps, so 1.5 - 0.5 = 1.0. Speed boots raise that to 1.4, and grounded mud lowers it to
		/// 0.56.
		/// </summary>
		private float MaxRunSpeed
		{
			get
			{
				float maxRun;
				if (Level.Session.MatchSettings.Variants.Encumbrance[PlayerIndex]) maxRun = MAX_RUN - (Arrows.Count / 2) * ENCUMBER_SUBTRACT; else maxRun = MAX_RUN;
				if (HasSpeedBoots)
					maxRun *= SPEED_BOOTS_MULT;
				if (OnGround && inMud != null)
					maxRun *= MUD_MAX_MULT;
				return maxRun;
			}
		}
		/// <summary>
		/// Has no effect unless the player is frozen.
		/// </summary>
		public void Unfreeze()
		{
			if (State == PlayerStates.Frozen)
				State = PlayerStates.Normal;
		}

		/// <summary>
		/// Removes the start indicator once, then shows the arrow HUD in its place.
		/// </summary>
		public void RemoveIndicator()
		{
			if (Indicator != null)
			{
				Remove(Indicator);
				Indicator = null;
				ArrowHUD.ShowAtStart();
			}
		}

		/// <summary>
		/// Floor for InvisOpacity while invisible. HeadHunters and DarkWorld always use 0.5.
		/// </summary>
		private float TargetInvisibleOpacity
		{
			get
			{
				if (Level.Session.MatchSettings.Mode == Modes.HeadHunters || Level.Session.MatchSettings.Mode == Modes.DarkWorld)
					return 0.5f;
				else if (TeamColor == Allegiance.Neutral && CharacterIndex > 8)
					return 0.4f;
				else if (TeamColor == Allegiance.Neutral)
					return InvisibleOpacities[CharacterIndex];
				else if (TeamColor == Allegiance.Blue)
					return InvisibleOpacities[1];
				else
					return InvisibleOpacities[8];
			}
		}

		/// <summary>
		/// Per-player solids are enabled first and disabled at the end of either branch, so they
		/// only block this player during its own update. Stats, regeneration, opacity, squash,
		/// light, ground, input and aim are refreshed before base.Update runs the state callback.
		/// </summary>
		public override void Update()
		{
			if (spamShotCounter) 
				spamShotCounter.Update();
			EnableSolids();

			Level.Session.MatchStats[PlayerIndex].FramesAlive += Engine.TimeMult;

			// Update arrow regen
			if (Level.Session.MatchSettings.Variants.RegeneratingArrows[PlayerIndex] && State != PlayerStates.Frozen)
			{
				// The regen timer is reset while any arrow is held and only counts down with an
				// empty quiver. After an arrow is given, the timer reset on the next frame stops a
				// second one.
				if (Arrows.HasArrows)
					arrowRegenCounter.Set(ARROW_REGEN_TIME);
				else
				{
					arrowRegenCounter.Update();
					if (!arrowRegenCounter)
					{
						Sounds.sfx_regenArrow.Play(X);
						Arrows.AddArrows(Level.Session.GetRegenArrow(PlayerIndex));
					}
				}
			}
			if (Level.Session.MatchSettings.Variants.RegeneratingShields[PlayerIndex] && State != PlayerStates.Frozen)
			{
				if (HasShield)
					shieldRegenCounter.Set(SHIELD_REGEN_TIME);
				else
				{
					shieldRegenCounter.Update();
					if (!shieldRegenCounter)
						HasShield = true;
				}
			}

			// Fading runs at 0.02 per frame, so going from 1 down to a 0.5 floor takes 25 frames.
			// Reappearing runs at 0.05 per frame, and aiming snaps to fully visible.
			if (Invisible)
			{
				if (Aiming)
					InvisOpacity = 1f;
				else
					InvisOpacity = Math.Max(InvisOpacity - 0.02f * Engine.TimeMult, TargetInvisibleOpacity);
			}
			else
				InvisOpacity = Math.Min(InvisOpacity + 0.05f * Engine.TimeMult, 1);

			//Squash and stretch
			if (State != PlayerStates.Dodging)
			{
				// Stretches the body only while moving faster than MAX_FALL, which in practice
				// means fast falls and launches.
				if (Math.Abs(Speed.Y) > MAX_FALL)
				{
					bodySprite.Scale.X = Calc.Approach(bodySprite.Scale.X, 0.8f, 0.04f * Engine.TimeMult);
					bodySprite.Scale.Y = Calc.Approach(bodySprite.Scale.Y, 1.2f, 0.04f * Engine.TimeMult);
				}
				else
				{
					bodySprite.Scale.X = Calc.Approach(bodySprite.Scale.X, 1f, 0.04f * Engine.TimeMult);
					bodySprite.Scale.Y = Calc.Approach(bodySprite.Scale.Y, 1f, 0.04f * Engine.TimeMult);
				}
			}

			// Darkness
			if (State == PlayerStates.Ducking && !Level.Session.MatchSettings.SoloMode)
				LightAlpha = Calc.Approach(LightAlpha, 0f, 0.05f * Engine.TimeMult);
			else
				LightAlpha = Calc.Approach(LightAlpha, 1f, 0.05f * Engine.TimeMult);

			// OnGround is set here, before input or the state callback, so the whole frame uses
			// the same ground result.
			Platform ground = GetBelow();
			OnGround = (ground != null);

			if (OnGround)
			{
				// The SlipperyFloors variant makes all ground icy, while NoSlipping turns off ice
				// tiles only.
				bool ice = Level.Session.MatchSettings.Variants.SlipperyFloors[PlayerIndex] || (!Level.Session.MatchSettings.Variants.NoSlipping[PlayerIndex] && CollideCheck(GameTags.Ice, Position + Vector2.UnitY));
				slipperyControl = ice ? 0f : 1f;
                lastPlatform = ground;
			}
			else
			{
				slipperyControl = Math.Min(slipperyControl + SLIPPERY_RETURN_RATE, 1f);
			}

			if (OnGround)
			{
				onHotCoals = CollideCheck(GameTags.HotCoals, Position + Vector2.UnitY);
			}
			else
			{
				onHotCoals = false;
			}

			// Update Input first
			if (TFGame.PlayerInputs[PlayerIndex] != null)
				input = TFGame.PlayerInputs[PlayerIndex].GetState();

			// Axes are copied before autoMove replaces X.
			moveAxis = new Vector2(input.MoveX, input.MoveY);
			//Aiming Direction (falls back to the facing direction without aim input):
			float? axisDir = PlayerInput.GetAimDirection(input.AimAxis, !Level.Session.MatchSettings.Variants.FreeAiming[PlayerIndex]);
			// Without aim input, the aim follows Facing.
			AimDirection = axisDir != null ? (float)axisDir : (Facing == Facing.Right) ? 0 : Calc.PI;

            //Mud
            if (inMud == null)
			{
				// Entering mud splashes once. While in mud, horizontal motion leaves particles
				// ahead of the player.
				inMud = CollideFirst(GameTags.Mud) as Mud;
				if (inMud != null)
				{
					inMud.SplashDown(X);
		            Sounds.env_mudPlayerLand.Play(X);
                }
			}
			else
			{
				inMud = CollideFirst(GameTags.Mud) as Mud;
				if (inMud != null && Speed.X != 0)
					inMud.ParticleSplash(X + Speed.X * 4);
			}
			
			//Hyper particles!
			if (IsHyper && Level.OnInterval(1))
				Level.Particles.Emit(HyperJumpParticleType, 2, Position, Vector2.One * 4);

			// Once hyper speed ends, the distance flown is measured with wrapping at 320. For
			// example, starting at X 300 moving right and stopping at X 40 gives 320 - 300 + 40 =
			// 60. A flight of 100 or more unlocks the achievement.
			if (hyperDir != 0 && !IsHyper)
			{
				float dist;
				//How far have we flown?
				if (hyperDir == 1)
				{
					if (X < hyperStartX) dist = 320 - hyperStartX + X; else
						dist = (X - hyperStartX);
				}
				else
				{
					if (X > hyperStartX) dist = (hyperStartX) + (320 - X); else
						dist = hyperStartX - X;
				}
				dist = Math.Abs(dist);
				hyperDir = 0;
				if (dist >= 100)
					UnlockData.UnlockAchievement("SPEED_OF_LIGHT");
			}

			//Reset double jumps on ground
			if (Level.Session.MatchSettings.Variants.DoubleJumping[PlayerIndex])
				if (OnGround || State == PlayerStates.LedgeGrab) canDoubleJump = true;

			// Frozen players only update components, turn toward the input, and animate. No
			// physics, shooting or pickups run.
			if (State == PlayerStates.Frozen)
			{
				base.Update();

				if (!(moveAxis.X == 0))
					Facing = (Facing)Math.Sign(moveAxis.X);
				UpdateAnimation();

				DisableSolids();
			}
			else
			{
				// Pressing jump refills the 6-frame buffer, so a press made just before landing
				// still counts.
				jumpBufferCounter.Update();
				if (input.JumpPressed)
					jumpBufferCounter.Set(JUMP_BUFFER);

				if (Aiming)
				{
					// Plays a tick each time the aim direction changes while aiming.
					if (lastAimDirection != -1 && lastAimDirection != AimDirection)
						ArcherData.SFX.AimDir.Play(X, 1);
					lastAimDirection = AimDirection;
				}

				// Replaces horizontal input after a wall jump, ledge jump or slide jump, until
				// FinishAutoMove runs.
				if (autoMove != 0)
					moveAxis.X = autoMove;

				if (canDetonateCounter) canDetonateCounter.Update();

				// Jump Grace - When on ground, a timer is kept for ledge jumps

				if (OnGround && Speed.Y > -0.02f)
				{
					// The grace is kept full while grounded, but only when not moving upward, so
					// the frame a jump starts does not refill it.
					jumpGraceCounter.SetMax(JUMP_GRACE);
					wallStickMax = WALLSTICK_START; // While you're on the ground, you're not on the wall, too.
					flapGravity = 1f;
					graceLedgeDir = 0;
				}
				else // While on the air, the timer is counting down
				{
					jumpGraceCounter.Update();
				}

				// A ceiling bounce timer stops as soon as the player rises again.
				if (flapBounceCounter)
				{
					if (Speed.Y <= 0) // Either way, stop it if it's on the rising part of the curve
						flapBounceCounter.Set(0);
					else
						flapBounceCounter.Update();
				}

				// Cleared before base.Update so that only NormalUpdate's glide branch can set it
				// this frame.
				gliding = false;

				// Arrow Toggle
				if (input.ArrowsPressed)
					if (Arrows.ToggleSort())
						Sounds.sfx_arrowToggle.Play(X);

				// Update Components
				base.Update();

				// canHyper does not survive a frame in which the player is not hyper, so slowing
				// down ends it for good.
				if (canHyper && !IsHyper)
					canHyper = false;

				// Collectibles use the body box, while PlayerCollider entities see the larger
				// shield box when one is active; Collider is restored afterwards.
				Collider colTemp = Collider;
				CollideDo(GameTags.PlayerCollectible, playerColliderDo);
				if (TargetCollider != null)
					Collider = TargetCollider;
				CollideDo(GameTags.PlayerCollider, playerColliderDo);
				Collider = colTemp;

				// Check for Arrow Collector
				this.Collider = arrowPickupHitbox;
				// The 22 by 30 pickup box collects one arrow per frame from a wider area than the
				// body.
				Entity arrowPickup = CollideFirst(GameTags.Arrow);
				if (arrowPickup != null)
					(arrowPickup as Arrow).OnPlayerCollect(this, false);
				this.Collider = colTemp;

				// Hat lost
				if (!Dead && !HasShield && HatState != HatStates.NoHat)
				{
					// The hat box sits above the head: under the normal collider it covers Y -13
					// to -6. Only dangerous arrows from others moving down slower than 2 knock the
					// hat off, and the loop stops at the first hit.
					hatHitbox.Bottom = Collider.Top;
					this.Collider = hatHitbox;
					foreach (Arrow arrow in Level[GameTags.Arrow])
					{
						if (arrow.CannotHit != this && arrow.Dangerous && arrow.Speed.Y < 2f
							&& CollideCheck(arrow))
						{
							if (arrow.PlayerIndex != -1)
								Level.Session.MatchStats[arrow.PlayerIndex].HatsShotOff++;
							LoseHat(arrow);
							break;
						}
					}
					this.Collider = colTemp;
				}

				//Wings lost, count the fuse
				if (Fire.OnFire && wingsFireCounter)
				{
					// Wings burn after 30 frames of continuous fire; the fuse is refilled only
					// when fire starts again.
					wingsFireCounter.Update();
					if (!wingsFireCounter)
					{
						Sounds.sfx_burn.Play(X);
						HasWings = false;
					}
				}

				UpdateAnimation();

				// Solids are disabled before Hair and particle updates, which do not need them.
				DisableSolids();

				if (Hair)
					Hair.Update();

				// Particles
				if (ArcherData.PurpleParticles && InvisOpacity >= 1)
				{
					// Ducking emits less often and from a lower, shorter area.
					if (State == PlayerStates.Ducking)
					{
						if (Level.OnInterval(5))
						{
							Vector2 spawnAt = new Vector2(7, 6);
							Level.ParticlesBG.Emit(Particles.PurpleAmbience, 1, Position + Vector2.UnitY * 4, spawnAt);
						}
					}
					else
					{
						if (Level.OnInterval(3))
						{
							Vector2 spawnAt = new Vector2(7, 11);
							Level.ParticlesBG.Emit(Particles.PurpleAmbience, 1, Position, spawnAt);
						}
					}
				}
			}
		}

		/// <summary>
		/// Draws the silhouette layers in the same back-to-front order as normal rendering.
		/// </summary>
		public void BlackRender()
		{
			if (Hair && Hair.Visible)
				Hair.RenderBlack();
			if (HasWings)
				wings.RenderBlack();
			if (headBackSprite != null)
				headBackSprite.RenderBlack();
			bodySprite.RenderBlack();
			headSprite.RenderBlack();
		}

		/// <summary>
		/// Scale.X is multiplied by Facing (±1) at the start and again at the end, which restores
		/// it; the flipped scale is only live during this draw. On flash frames every visual part
		/// is hidden and the rest rendered, then visibility is restored. Otherwise outlines are
		/// drawn only at 0.8 opacity or more, and every layer is tinted by InvisOpacity.
		/// </summary>
		public override void DoWrapRender()
		{
			// Update wings
			if (HasWings)
			{
				// Wing height follows the body squash: at scale 1 the normal offset is 0, and
				// ducking gives 4.
				if (State == PlayerStates.Ducking)
					wings.PlayerUpdate(6 - (2 * bodySprite.Scale.Y));
				else
					wings.PlayerUpdate(6 - (6 * bodySprite.Scale.Y));
			}

			// Update aimer
			if (Aiming)
				aimer.Visible = Arrows.HasArrows;
			else
				aimer.Visible = false;

			// Scales + Big Head
			bodySprite.Scale.X *= (int)Facing;
			headSprite.Scale = bodySprite.Scale * baseHeadScale;
			if (!DrawSelf)
			{
				// Graphics
				bool aimerVisible = aimer.Visible;
				bool shieldVisible = shield.Visible;
				bool wingsVisible = wings.Visible;
				bool bodyVisible = bodySprite.Visible;
				bool headVisible = headSprite.Visible;
				bool bowVisible = bowSprite.Visible;
				bool headBackVisible = false;
				if (headBackSprite != null)
					headBackVisible = headBackSprite.Visible;

				aimer.Visible =
					shield.Visible =
					wings.Visible =
					bodySprite.Visible =
					headSprite.Visible =
					bowSprite.Visible =
						false;
				if (headBackSprite != null)
					headBackSprite.Visible = false;
				base.DoWrapRender();

				aimer.Visible = aimerVisible;
				shield.Visible = shieldVisible;
				wings.Visible = wingsVisible;
				bodySprite.Visible = bodyVisible;
				headSprite.Visible = headVisible;
				bowSprite.Visible = bowVisible;

				if (headBackSprite != null)
					headBackSprite.Visible = headBackVisible;
			}
			else
			{
				//Render Stuff:
				bool headVisible = headSprite.Visible;
				if (!slideHead && State == Player.PlayerStates.Dodging && DodgeSliding)
					headSprite.Visible = false;

				// Graphical update
				UpdateHead();

				// Opacity and Outline
				if (InvisOpacity >= 0.8f)
				{
					if (Hair != null && Hair.Visible)
						Hair.RenderOutline();
					if (HasWings)
						wings.DrawOutline();
					if (aimer.Visible)
						aimer.DrawOutline();
					if (headBackSprite != null && headBackSprite.Visible)
						headBackSprite.DrawOutline();
					bodySprite.DrawOutline();
					if (headSprite.Visible)
						headSprite.DrawOutline();
					if (bowSprite.Visible)
						bowSprite.DrawOutline();
				}

				aimer.Color = bowSprite.Color = bodySprite.Color = headSprite.Color = Color.White * InvisOpacity;
				if (headBackSprite != null)
					headBackSprite.Color = Color.White * InvisOpacity;
				if (Hair != null && Hair.Visible)
				{
					Hair.Alpha = InvisOpacity;
					Hair.Render();
				}

				// Render for real
				base.DoWrapRender();

				// Restore visibility
				headSprite.Visible = headVisible;
			}
			bodySprite.Scale.X *= (int)Facing;
		}

		/// <summary>
		/// The indicator is skipped on the wrapped copy so it is drawn once.
		/// </summary>
		public void HUDRender(bool wrapped)
		{
			ArrowHUD.Render();
			if (Indicator && !wrapped)
				Indicator.Render();
		}

		#endregion

		#region State Machine

		/// <summary>
		/// Steps run in this order: duck, horizontal friction and acceleration, gravity with wall
		/// slide, fast fall or glide, dodge, jump, shooting, jump-thru pop, movement, then ledge
		/// grab. The returned int is the next state. An early return skips the later steps for this
		/// frame.
		/// </summary>
		private int NormalUpdate()
		{
			if (OnGround && inMud != null && Speed.X != 0 && Level.OnInterval(10))
				Sounds.env_mudPlayerMove.Play(X);

			// DUCK

			if (!onHotCoals && InputDucking)
			{
				// After starting to aim from a duck, startAimingDown stops the player dropping
				// straight back into the duck while down is held.
				if (!startAimingDown)
					return (int)PlayerStates.Ducking;
			}
			else
			{
				if (startAimingDown)
					startAimingDown = false; // if switching from ducking
			}

			// WALKING

			float accelMult = MathHelper.Lerp(SLIPPERY_ACCEL_MULT, 1f, slipperyControl);

			// Mud slows anyone not pushing along their speed. Otherwise friction applies when
			// aiming on the ground, or when not aiming with full grip and not pushing along the
			// speed. On ice (slipperyControl below 1) a non-aiming player keeps the slide.
			if (inMud != null && OnGround && (moveAxis.X != Math.Sign(Speed.X)))
                Speed.X = Calc.Approach(Speed.X, 0, MUD_FRICTION);
            else if ((Aiming && OnGround) || (!Aiming && slipperyControl == 1 && moveAxis.X != Math.Sign(Speed.X)))
			{
                float fric;
                if (HasWings)
				{
					// With wings, only 0.14 friction is used while above max run speed, so wings
					// keep ground friction in the air below that speed.
					fric = ((Math.Abs(Speed.X) > MaxRunSpeed ? AIR_FRICTION : FRICTION) * accelMult * Engine.TimeMult);
				}
				else
				{
					fric = (OnGround || HasWings ? FRICTION : AIR_FRICTION) * accelMult * Engine.TimeMult;
				}
                Speed.X = Calc.Approach(Speed.X, 0, fric);
            }

			if (!Aiming && moveAxis.X != 0)
			{
				// Dust appears only on full-grip, mud-free ground: a burst each frame when
				// turning, and a trail when boots take the player past MAX_RUN.
				if (OnGround && accelMult == 1f && inMud == null)
				{
					// Particles for changing direction
					if (Math.Sign(moveAxis.X) == -Math.Sign(Speed.X) && Scene.OnInterval(1))
						Level.Particles.Emit(
							DustParticleType,
							2,
							Position + new Vector2(-4 * Math.Sign(moveAxis.X), 6),
							Vector2.One * 2
						);
					// Particles for speed boots
					else if (moveAxis.X != 0 && HasSpeedBoots && Math.Abs(Speed.X) >= MAX_RUN && Scene.OnInterval(2))
						Level.Particles.Emit(
							DustParticleType,
							1,
							Position + new Vector2(-4 * Math.Sign(moveAxis.X), 6),
							Vector2.One * 2
						);
				}

				// Above the cap and pushing the same way, speed fades by 0.03. Otherwise the base
				// acceleration of 0.15 (0.1 in the air) is scaled by ice, dodge cooldown and
				// boots; for example 0.15 × 0.8 × 1.4 = 0.168.
				if (Math.Abs(Speed.X) > MaxRunSpeed && Math.Sign(Speed.X) == moveAxis.X)
					Speed.X = Calc.Approach(Speed.X, MaxRunSpeed * moveAxis.X, RUN_DECCEL * Engine.TimeMult);
				else
				{
					// standard accel = 0.15
					float accel = OnGround ? RUN_ACCEL : AIR_RUN_ACCEL;
					accel *= accelMult;
					if (dodgeCooldown)
						accel *= DODGE_COOLDOWN_MULT;
					if (HasSpeedBoots)
						accel *= SPEED_BOOTS_MULT;
					Speed.X = Calc.Approach(Speed.X, MaxRunSpeed * moveAxis.X, accel * Engine.TimeMult);
				}
			}
			
			// Upward speed beyond a normal jump means a pad launch; trail particles last until it
			// drops below that.
			if (Speed.Y < JUMP)
			{
				if (canPadParticles && Level.OnInterval(1))
					Level.Particles.Emit(Particles.JumpPadTrail, Calc.Range(Calc.Random, Position, Vector2.One * 4));
			}
			else
				canPadParticles = false;

			// Cleared here and set below only while wall sliding this frame.
			Cling = 0;

			// FALLING / GLIDING

			if (OnGround)
			{
				wings.Normal();
			}
			else
			{
				// Wing flap gravity recovers slowly below 0.5 and faster above; see
				// GRAVITY_RETURN.
				flapGravity = Calc.Approach(flapGravity, 1, (flapGravity < 0.5f ? GRAVITY_RETURN : 0.048f) * Engine.TimeMult);

				// autoBounce lasts only while rising.
				if (autoBounce && Speed.Y > 0)
					autoBounce = false;
				// Full gravity applies once falling faster than 1, when no jump is held and there
				// is no bounce, or when canVarJump is off. Otherwise gravity is halved to 0.15.
				float mult = (Speed.Y > 1 || (!input.JumpCheck && !autoBounce) || !canVarJump) ? GRAVITY : GRAVITY * VARJUMP_MULT;
				mult *= flapGravity;
				float max = MAX_FALL;

				// Pushing into a jumpable wall caps the fall at wallStickMax, which grows each
				// frame. This sets Cling, plays the slide sound while falling, and drops dust.
				if (!(moveAxis.X == 0) && CanWallSlide((Facing)moveAxis.X))
				{
					wings.Normal();
					max = wallStickMax;
					wallStickMax = Calc.Approach(wallStickMax, WALLSTICK_MAX_FALL, WALLSTICK_ADD * Engine.TimeMult);
					Cling = (int)moveAxis.X;

					if (Speed.Y > 0)
						ArcherData.SFX.WallSlide.Play(X, 1);

					if (Level.OnInterval(3))
					Level.Particles.Emit(DustParticleType, 1, Position + new Vector2(3 * Cling, 0), new Vector2(1, 3));
				}
				else if (input.MoveY == (int)Facing.Right && Speed.Y > 0)
				{
					// Holding down (MoveY equal to the integer value of Facing.Right) while
					// falling raises the cap to FAST_FALL and counts fast-fall frames.
					wings.FallFast();
					Level.Session.MatchStats[PlayerIndex].FastFallFrames += Engine.TimeMult;
					max = FAST_FALL;
				}
				else if (input.JumpCheck && HasWings && Speed.Y >= -1)
				{
					wings.Glide();
					gliding = true;
					max = WINGS_MAX_FALL;
				}
				else
				{
					wings.Normal();
				}

				if (Cling == 0 || Speed.Y <= 0)
					ArcherData.SFX.WallSlide.Stop();

				// Speed.Y moves toward the chosen cap by the chosen gravity, scaled for the frame.
				Speed.Y = Calc.Approach(Speed.Y, max, mult * Engine.TimeMult);
			}

			// DODGE

			if (!dodgeCooldown && input.DodgePressed && !Level.Session.MatchSettings.Variants.NoDodging[PlayerIndex])
			{
				// A dodge turns the player toward the held direction before DodgeBegin reads
				// Facing for a neutral dodge.
				if (!(moveAxis.X == 0))
					Facing = (Facing)moveAxis.X;
				return (int)PlayerStates.Dodging;
			}

			// JUMPING

			if (onHotCoals)
				HotCoalsBounce();
			else if (input.JumpPressed || jumpBufferCounter)
			{
				// Ledge Grab Jump:
				if (jumpGraceCounter)
				{
					// After letting go of a ledge, graceLedgeDir points away from the wall. The
					// ledge jump keeps that push only while the same direction is held; for
					// example, releasing a right-facing ledge and holding left jumps left at
					// MAX_RUN.
					int ledgeDir = graceLedgeDir;
					// but don't jump-up if you're pressing a direction away from the ledge. 
					if (input.MoveX != ledgeDir)
						ledgeDir = 0;

					// canSuper is true here, so a jump from a pad gets the pad launch.
					Jump(true, true, false, ledgeDir, false);
				}
				// Wall Jump:
				else if (CanWallJump(Facing.Left))
					WallJump(1);
				else if (CanWallJump(Facing.Right))
					WallJump(-1);
				// Double Jump!
				else if (canDoubleJump)
				{
					// Mid-air jumps are tried in order: grace jump, wall jump, double jump, then a
					// wing flap (blocked during a ceiling bounce).
					canDoubleJump = false;
					Jump(true, false, false, 0, true);
				}
				else if (HasWings)
					if (!flapBounceCounter)
						WingsJump();
			}

			// SHOOTING

			// Stop shooting for victory dance
			if (!ShootLock)
			{
				// While trigger arrows are out, alt-shoot detonates and shoot aims, then fires on
				// release. A normal aim fires once both shoot buttons are released. After a
				// detonation, alt must be released before another detonation, but shoot may start
				// aiming.
				if (triggerArrows.Count > 0)
				{
					if (input.AltShootPressed) DetonateTriggerArrows();
					if (Aiming && !input.ShootCheck) ShootArrow(); else if (!Aiming && input.ShootPressed) Aiming = true;
				}
				else if (Aiming)
				{
					if (!input.AltShootCheck && !input.ShootCheck) ShootArrow();
				}
				else if (didDetonate)
				{
					if (!input.AltShootCheck) didDetonate = false;
					if (input.ShootPressed) Aiming = true;
				}
				else if (input.AltShootPressed || input.ShootPressed) Aiming = true;
			}

			// Jump-through popping
			float popUpBoost = 0;
			// While rising between 1 and 3.2 with jump held inside a jump-thru, the player gets 2
			// extra pixels of lift this frame to get through.
			Entity popThrough = null;
			bool popping = Speed.Y < -1 && Speed.Y > JUMP && input.JumpCheck
				&& (popThrough = CollideFirst(GameTags.JumpThru)) != null;

			if (popping)
			{
				popUpBoost = -2f;
				(popThrough as JumpThru).OnPlayerPop(X);
				if (!didPopThroughJumpThru)
					Sounds.env_gplatPlayerJump.Play(X, 1);
			}
			didPopThroughJumpThru = popping;

			//Finally, MOVE!
			if (!(moveAxis.X == 0))
				Facing = (Facing)moveAxis.X;

			// Facing follows input just before moving. The horizontal callback zeroes X speed, and
			// the vertical callback handles landings and ceilings.
			MoveH(Speed.X * Engine.TimeMult, onCollideH);
			MoveV((Speed.Y + popUpBoost) * Engine.TimeMult, onCollideV);

			// LEDGE GRABBING

			if (Prism == null && !OnGround && !Aiming
				&& Speed.Y >= 0f && moveAxis.X != 0 && moveAxis.Y <= 0 &&
				CollideCheck(GameTags.Solid, Position
				+ Vector2.UnitX * moveAxis.X * 2f))
			{
				// Scans up to 10 rows up from the current Y for a ledge edge. Ledges are only
				// grabbed while falling, pushing into a wall, not aiming, not holding down, and
				// not in a prism.
				int direction = Math.Sign(moveAxis.X);
				for (int i = 0; i < LEDGE_CHECK_Y; i++)
					if (CanGrabLedge((int)Y - i, direction))
						return GrabLedge((int)Y - i, direction);
			}

			// DIDN'T CHANGE STATE

			return (int)PlayerStates.Normal;
		}

		/// <summary>
		/// Picks the right or left dash sound from the horizontal direction. For near-vertical
		/// dodges, upward uses the right sound and downward the left.
		/// </summary>
		public static void PlayDodgeSound(float x, Vector2 speed)
		{
			if (Math.Abs(speed.X) <= 0.1f)
			{
				if (speed.Y < 0)
					Sounds.char_dashR.Play(x);
				else
					Sounds.char_dashL.Play(x);
			}
			else if (speed.X > 0)
				Sounds.char_dashR.Play(x);
			else
				Sounds.char_dashL.Play(x);
		}

		/// <summary>
		/// A dodge that starts from Dying (a grace-window catch) counts as already satisfying the
		/// curse. A grounded dodge aimed down becomes a slide. Aim (1,-1) gives an eight-way normal
		/// times 5.5, about (3.89, -3.89); SuperDodging makes the speed 9.9 and a slide makes it
		/// 7.7, and mud then multiplies by 0.4.
		/// </summary>
		private void DodgeBegin()
		{
			lastCaught = null;
			dodgeCurseSatisfied = (state.PreviousState == (int)PlayerStates.Dying);

			if (!DodgeSliding && OnGround && input.AimAxis.Y > 0 && inMud == null)
			{
				// DODGE SLIDE!
				DodgeSliding = true;
				UseDuckingHitbox();
			}

			dodgeEndCounter.Set(DODGE_TIME);
			dodgeStallCounter.Set(DODGE_STALL_TIME);

			// Squash & Stretch
			bodySprite.Scale.X = 1.4f;
			// Starts the dodge squashed flat; DodgingUpdate eases the scale back to 1.
			bodySprite.Scale.Y = LAND_H_MULT;

			// Grace
			if (OnGround)
				jumpGraceCounter.Set(DODGE_JUMP_COUNTER);

			// Start direction
			if (input.AimAxis == Vector2.Zero || state.PreviousState == (int)PlayerStates.Ducking)
				Speed = Vector2.UnitX * (int)Facing * DODGE_SPEED;
			else
				Speed = Calc.EightWayNormal(input.AimAxis) * DODGE_SPEED;

			// Multipliers
			if (Level.Session.MatchSettings.Variants.SuperDodging[PlayerIndex])
				Speed *= DODGE_SUPER_SPEED_MULT;
			else if (DodgeSliding)
				Speed *= DODGE_SLIDE_SPEED_MULT;
			if (inMud != null) Speed *= DODGE_MUD_MULT;

			// Variant Skill Drop
			if (this.Arrows.HasArrows && Level.Session.MatchSettings.Variants.ClumsyArchers[PlayerIndex])
			{
				DropArrow();
				Sounds.sfx_arrowDrop.Play(X);
			}

			//Sounds!
			PlayDodgeSound(this.X, this.Speed);

			// Prepare Counters
			canVarJump = false;
			dodgeCooldown = true;
			dodgeSpeed = Speed;

			if (Prism != null)
				Prism.CaptiveForceShatter();
			if (Aiming)
			{
				ArcherData.SFX.AimCancel.Play(X);
				Aiming = false;
			}

			Level.Session.MatchStats[PlayerIndex].Dodges++;
			SaveData.Instance.Stats.Dodges++;
		}

		/// <summary>
		/// Leaving the dodge keeps the ducking box if there is no room to stand. The cooldown is
		/// scheduled from this moment. A cursed dodge that caught nothing throws the player back
		/// along the reversed dodge speed and kills them.
		/// </summary>
		private void DodgeEnd()
		{
			// If transitioning to a state we aren't allowed to dodge slide in, stop sliding!
			if (DodgeSliding && CanUnduck())
				UseNormalHitbox();

			DodgeSliding = false;
			dodgeCatchCounter.Set(0);
			dodgeEndCounter.Set(0);

			scheduler.ScheduleAction(DodgeCooldown, DODGE_COOLDOWN);

			if (!dodgeCurseSatisfied && Level.Session.MatchSettings.Variants.CursedDodges[PlayerIndex])
			{
				Speed = -dodgeSpeed;
				Sounds.sfx_cursedDeath.Play(X);
				Die(DeathCause.Curse, -1);
			}
		}

		/// <summary>
		/// Pops up through jump-thrus, emits particles, handles hot coals, and moves (unless a
		/// catch pause is running). Speed then decays, the catch box is checked for arrows, dodge
		/// jumps and wall jumps are tried, and finally the state decides whether to keep dodging,
		/// stall, or exit.
		/// </summary>
		private int DodgingUpdate()
		{
			InvisOpacity = 1f;
			wings.Normal();

			Entity jumpThru;

			// Pop up through jump-thrus while dodging upwards
			if (Speed.Y < -0.5f && (jumpThru = CollideFirst(GameTags.JumpThru)) != null)
			{
				// Dodging upward through a jump-thru adds 2 pixels of lift. A flat dodge stuck in
				// a jump-thru's lip is nudged up 1 pixel when space opens 5 above.
				MoveV(-2 * Engine.TimeMult, null);
				(jumpThru as JumpThru).OnPlayerPop(X);
			}
			else if (Speed.Y == 0 && CollideCheck(GameTags.JumpThru) && !CollideCheck(GameTags.JumpThru, Position - new Vector2(0, 5)))
				MoveV(-1 * Engine.TimeMult, null);

			// Particles
			if (Level.OnInterval(1))
			{
				Level.Particles.Emit(DashParticleType, 2, Position, Vector2.One * 4);
				if (OnGround && DodgeSliding && inMud == null)
					Level.Particles.Emit(DustParticleType, 2, Position + new Vector2(0, 8), new Vector2(4, 1));
			}

			if (triggerArrows.Count > 0 && input.ShootPressed) DetonateTriggerArrows();

			// Hot coals end any dodge that can stand up with a bounce.
			if (onHotCoals && (!DodgeSliding || CanUnduck()))
			{
				HotCoalsBounce();
				return (int)PlayerStates.Normal;
			}
			else
			{
				if (DodgeSliding)
					DoHatPickupCheck();

				// While an arrow catch is in progress, movement pauses
				if (dodgeCatchCounter)
					dodgeCatchCounter.Update();
				else
				{
					// Hit Walls
					bodySprite.Scale.X = Calc.Approach(bodySprite.Scale.X, 1f, 0.02f * Engine.TimeMult);
					bodySprite.Scale.Y = Calc.Approach(bodySprite.Scale.Y, 1f, 0.02f * Engine.TimeMult);
					if (Speed.X != 0)
					{
						// A wall one pixel ahead calls the dodge collision handler directly with a
						// null platform; only then may it nudge the player around corners.
						if (Math.Abs(Speed.X) > 0.02f && CollideCheck(GameTags.Solid, Position + Vector2.UnitX * (float)Math.Sign(Speed.X)))
							OnCollideHDodging(null);
						MoveH(Speed.X * Engine.TimeMult, onDodgeCollideH);
					}
					// Ground and jump-thru contact below is checked the same way before moving
					// down, and solid contact above before moving up.
					if (Speed.Y > 0)
					{
						if (Speed.Y > 0.02f)
							if (CollideCheck(GameTags.Solid, Position + Vector2.UnitY) || CollideCheckOutside(GameTags.JumpThru, Position + Vector2.UnitY))
								OnCollideVDodging(null);
						MoveV(Speed.Y * Engine.TimeMult, onDodgeCollideV);
					}
					else if (Speed.Y < 0)
					{
						if (Speed.Y < -0.02f && CollideCheck(GameTags.Solid, Position - Vector2.UnitY))
							OnCollideVDodging(null);
						MoveV(Speed.Y * Engine.TimeMult, onDodgeCollideV);
					}
				}

				// Speed shrinks by 15% per frame. After the full 20 frames a 5.5 dodge is down to
				// about 5.5 × 0.85^20 ≈ 0.21.
				Speed *= (float)Math.Pow(DODGE_MULT, Engine.TimeMult);

				Collider colTemp = Collider;
				// The catch box is 12 by 16. With a shield, dangerous arrows are left for the hurt
				// logic to absorb.
				Collider = dodgeCatchHitbox;
				Arrow arrow = CollideFirst(GameTags.Arrow) as Arrow;
				if (arrow != null && (!HasShield || !arrow.Dangerous))
					CatchArrow(arrow);
				Collider = colTemp;

				// Jumps from a dodge need headroom when sliding. A wall 2 pixels away takes
				// priority over the ground grace jump.
				if ((input.JumpPressed || jumpBufferCounter) && (!DodgeSliding || CanUnduck()))
				{
					if (CanDodgeWallJump(Facing.Left))
					{
						if (!DodgeWallJump(1))
							return (int)PlayerStates.Normal;
					}
					else if (CanDodgeWallJump(Facing.Right))
					{
						if (!DodgeWallJump(-1))
							return (int)PlayerStates.Normal;
					}
					else if (jumpGraceCounter)
					{
						if (DodgeSliding)
						{
							UseNormalHitbox();
							DodgeSliding = false;

							// Dodge slide jump:
							autoMove = Math.Sign(Speed.X); // Keep moving for a moment after jumping out of a dodge slide.
							// A slide jump keeps moving in the slide's direction for 16 frames,
							// and a fast slide (1.75 or more) is raised to 2.8.
							scheduler.ScheduleAction(FinishAutoMove, DODGE_SLIDE_JUMP_AUTOMOVE_TIME);

							// High Jump:
							if (Math.Abs(Speed.X) >= DODGE_SLIDE_JUMP_SPEED_MIN)
								Speed.X = Math.Sign(Speed.X) * DODGE_SLIDE_JUMP_SPEED_SET;

							Jump(true, true, false, 0, false);
							return (int)PlayerStates.Normal;
						}
						else
						{
							// A plain dodge jump limits horizontal speed to 1.8 each way so the
							// dodge speed does not carry into the jump.
							Speed.X = MathHelper.Clamp(Speed.X, -DODGE_JUMP_SPEED_MAX, DODGE_JUMP_SPEED_MAX);
							Jump(true, true, false, 0, false);
							return (int)PlayerStates.Normal;
						}
					}
				}

				// A slide stops once the ground grace is gone and there is headroom.
				if (DodgeSliding && !jumpGraceCounter && CanUnduck())
				{
					UseNormalHitbox();
					DodgeSliding = false;
				}

				// Surpassed Dodge
				if (input.DodgePressed)
				{
					// extinguish prism.
					if (Prism != null)
						Prism.CaptiveForceShatter();
					// Cancelling a dodge into another press arms canHyper, which IsHyper needs
					// along with enough speed in Normal state.
					canHyper = true;

					// Catching during a cancelled high-speed dodge plays a sound fixed at X 160.
					if (dodgeCatchCounter && Speed.LengthSquared() >= HYPER_THRESHOLD)
						Sounds.char_miracleGrab.Play(160);

					return GetDodgeExitState();
				}
				else if (dodgeEndCounter)
				{
					// During the 20-frame main phase the player stays in the dodge.
					dodgeEndCounter.Update();
					return (int)PlayerStates.Dodging;
				}
				else if (dodgeStallCounter && input.DodgeCheck)
				{
					// After the main phase, holding dodge extends it by up to 5 more frames.
					dodgeStallCounter.Update();
					return (int)PlayerStates.Dodging;
				}
				else
					return GetDodgeExitState();
			}
		}

		/// <summary>
		/// A slide ends in Ducking when down is held or there is no headroom; all other cases
		/// return to Normal.
		/// </summary>
		private int GetDodgeExitState()
		{
			if (DodgeSliding)
			{
				if (InputDucking || !CanUnduck())
				{
					DodgeSliding = false;
					// This captures whether the duck state was entered from a dodge slide or animation.
					wasDodgeSliding = true;
					return (int)PlayerStates.Ducking;
				}
			}

			return (int)PlayerStates.Normal;
		}

		/// <summary>
		/// Returns false when it falls back to a normal WallJump, so the caller leaves the dodge.
		/// Otherwise the player launches at 5.5 along -HalfPI + QuarterPI × dir (for dir 1, about
		/// (3.89, -3.89)), and the 20-frame dodge timer refills so the dodge goes on.
		/// </summary>
		private bool DodgeWallJump(int dir)
		{
			// Late in the dodge, fall back to a regular wall jump
			if ((int)dodgeEndCounter < DODGE_WALLJUMP_LIMIT)
			{
				WallJump(dir);
				return false;
			}

			autoBounce = false;
			jumpBufferCounter.Set(0);
			jumpGraceCounter.Set(0);
			ArcherData.SFX.Jump.Play(X);
			Speed = Calc.AngleToVector(-Calc.HalfPI + Calc.QuarterPI * dir, DODGE_SPEED);
			dodgeEndCounter.Set(DODGE_TIME);
			wallStickMax = WALLSTICK_START;
			flapGravity = 1f;
			Facing = (Facing)dir;
			canVarJump = true;
			bodySprite.Scale.X = 0.7f;
			bodySprite.Scale.Y = 1.3f;

			Level.Particles.Emit(
				DustParticleType,
				5,
				Position + new Vector2(4 * -dir, 4),
				new Vector2(2, 5),
				Calc.Angle(new Vector2(dir, -0.5f)));

			Level.Session.MatchStats[PlayerIndex].Jumps++;
			SaveData.Instance.Stats.Jumps++;
			return true;
		}

		/// <summary>
		/// A grounded standing dodge hitting a wall turns into a slide if the ducking box fits one
		/// pixel further on; this adds 40% speed. Otherwise it slips 2 pixels up or down around a
		/// corner when open space is 5 pixels away. Failing that, all speed turns vertical; for
		/// example (3,-4) becomes (0,-5).
		/// </summary>
		private void OnCollideHDodging(Platform platform)
		{
			if (OnGround && !DodgeSliding)
			{
				UseDuckingHitbox();
				if (!CollideCheck(GameTags.Solid, new Vector2(X + Math.Sign(Speed.X), Y)))
				{
					X += Math.Sign(Speed.X);
					Speed *= DODGE_SLIDE_SPEED_MULT;
					DodgeSliding = true;
					return;
				}
				UseNormalHitbox();
			}
			if (!CollideCheck(GameTags.Solid, new Vector2(X + Math.Sign(Speed.X), Y - 5)))
			{
				if (platform == null)
					MoveV(-2 * Engine.TimeMult, null);
			}
			else if (!CollideCheck(GameTags.Solid, new Vector2(X + Math.Sign(Speed.X), Y + 5)))
			{
				if (platform == null)
					MoveV(2 * Engine.TimeMult, null);
			}
			else if (Math.Abs(Speed.Y) > 0.02f)
			{
				Speed.Y = Speed.Length() * Math.Sign(Speed.Y);
				Speed.X = 0;
			}
		}

		/// <summary>
		/// A near-vertical dodge that hits a floor or ceiling slips 2 pixels sideways if either of
		/// the points 3 or 5 pixels to that side is open. Left is tried first. Floors also check
		/// jump-thrus. A dodge with real horizontal speed turns all of its speed horizontal
		/// instead.
		/// </summary>
		private void OnCollideVDodging(Platform platform)
		{
			if (Math.Abs(Speed.X) < 0.02f)
			{
				if (platform == null)
				{
					if (Speed.Y > 0)
					{
						if ((!CollideCheck(GameTags.Solid, new Vector2(X - 5, Y + 1)) || !CollideCheck(GameTags.Solid, new Vector2(X - 3, Y + 1))) && (!CollideCheckOutside(GameTags.JumpThru, new Vector2(X - 5, Y + 1)) || !CollideCheckOutside(GameTags.JumpThru, new Vector2(X - 3, Y + 1))))
							MoveH(-2 * Engine.TimeMult, null);
						else if ((!CollideCheck(GameTags.Solid, new Vector2(X + 5, Y + 1)) || !CollideCheck(GameTags.Solid, new Vector2(X + 3, Y + 1))) && (!CollideCheckOutside(GameTags.JumpThru, new Vector2(X + 5, Y + 1)) || !CollideCheckOutside(GameTags.JumpThru, new Vector2(X + 3, Y + 1))))
							MoveH(2 * Engine.TimeMult, null);
					}
					else
					{
						if (!CollideCheck(GameTags.Solid, new Vector2(X - 5, Y - 1)) || !CollideCheck(GameTags.Solid, new Vector2(X - 3, Y - 1)))
							MoveH(-2 * Engine.TimeMult, null);
						else if (!CollideCheck(GameTags.Solid, new Vector2(X + 5, Y - 1)) || !CollideCheck(GameTags.Solid, new Vector2(X + 3, Y - 1)))
							MoveH(2 * Engine.TimeMult, null);
					}
				}
			}
			else
			{
				Speed.X = Speed.Length() * Math.Sign(Speed.X);
				Speed.Y = 0;
			}
		}

		/// <summary>
		/// Scheduled by DodgeEnd to allow the next dodge.
		/// </summary>
		private void DodgeCooldown()
		{
			dodgeCooldown = false;
		}

		/// <summary>
		/// Ducking means grounded, no horizontal input, and down held (MoveY equal to
		/// Facing.Right's integer value).
		/// </summary>
		private bool InputDucking
		{
			get { return OnGround && moveAxis.X == 0 && moveAxis.Y == (int)Facing.Right; }
		}

		/// <summary>
		/// Sets the slip delay and the ducking box, and cancels any aim. A duck that follows a
		/// slide skips the squash and sound; the flag is consumed here. Hats touched while ducking
		/// are picked up.
		/// </summary>
		private void DuckBegin()
		{
			duckSlipCounter = DUCK_SLIP_DELAY;
			UseDuckingHitbox();

			if (Aiming)
			{
				ArcherData.SFX.AimCancel.Play(X);
				Aiming = false;
			}

			// Duck-down animation
			if (!wasDodgeSliding)
			{
				bodySprite.Scale.X = 1.2f;
				bodySprite.Scale.Y = 0.8f;
				ArcherData.SFX.Duck.Play(X);
			}
			else
				wasDodgeSliding = false;

			// DING DONG
			DoHatPickupCheck();

			if (Level.Ending)
				Level.Session.MatchStats[PlayerIndex].DuckDances++;
		}

		/// <summary>
		/// Keeps the ducking box when leaving into a dodge slide; otherwise it restores the normal
		/// box. Also stops any snore.
		/// </summary>
		private void DuckEnd()
		{
			if (!DodgeSliding)
				UseNormalHitbox();

			// Un-duck-down animation
			bodySprite.Scale.X = 0.8f;
			bodySprite.Scale.Y = 1.2f;

			// Stop sleeping sound
			if (this.ArcherData.SleepHeadFrame != -1)
				this.ArcherData.SFX.Sleep.Stop();

			ArcherData.SFX.Duck.Play(X);
		}

		/// <summary>
		/// Handles snoring, then in order: slide-dodge, drop through a jump-thru, leaving the duck,
		/// and aiming. After that come the forced slide under a low ceiling, movement, turning and
		/// edge slip. It returns the next state.
		/// </summary>
		private int DuckingUpdate()
		{
			//Is the Player asleep?
			if (headSprite.CurrentFrame == ArcherData.SleepHeadFrame)
			{
				// Snore particles appear every 60 frames while the head shows the sleep frame. The
				// sound and achievement only come when snoreIndex wraps to 0, which is every
				// fourth time.
				if (Scene.OnInterval(BURN_TIME))
				{
					if (snoreIndex == 0)
					{
						UnlockData.UnlockAchievement("SLEEPY_MASTER");
                        ArcherData.SFX.Sleep.Play(X);
					}
					snoreIndex = (snoreIndex + 1) % 4;

					Level.ParticlesFG.Emit(Particles.YellowSleeping, Position + new Vector2(3, -3));
				}
			}
			else
			{
				if (snoreIndex > 0)
				{
					snoreIndex = 0;
					ArcherData.SFX.Sleep.Stop();
				}
			}
			Level.Session.MatchStats[PlayerIndex].DuckFrames += Engine.TimeMult;
			wings.Normal();

			// Headroom is checked once and reused. A duck dodge always becomes a slide.
			bool canUnduck = CanUnduck();
			// DODGE
			if (canUnduck && !dodgeCooldown && input.DodgePressed && !Level.Session.MatchSettings.Variants.NoDodging[PlayerIndex])
			{
				DodgeSliding = true;
				return (int)PlayerStates.Dodging;
			}

			// JUMP THROUGH

			if (input.JumpPressed && CollideCheck(GameTags.JumpThru, Position + Vector2.UnitY) && !CollideCheck(GameTags.Solid, Position + Vector2.UnitY * 3))
			{
				// Drops through when a jump-thru is 1 pixel below and no solid is 3 below. The
				// player moves 3 pixels down with the buffers cleared, so the same press does not
				// jump.
				jumpBufferCounter.Set(0);
				jumpGraceCounter.Set(0);
				Y += 3;
				Sounds.env_gplatPlayerDrop.Play(X);
				return (int)PlayerStates.Normal;
			}

			// With headroom, hot coals bounce, a grace jump leaves the duck, and losing the ground
			// or releasing down stands the player up.
			if (canUnduck)
			{
				if (onHotCoals)
				{
					HotCoalsBounce();
					return (int)PlayerStates.Normal;
				}
				if (input.JumpPressed && jumpGraceCounter)
				{
					Jump(true, true, false, 0, false);
					return (int)PlayerStates.Normal;
				}
				else if (!OnGround || moveAxis.Y != 1)
					return (int)PlayerStates.Normal;
			}

			if (!ShootLock)
			{
				if (input.AltShootPressed)
				{
					// Alt-shoot detonates if trigger arrows are out; otherwise it starts aiming
					// like shoot. Both need headroom and set startAimingDown.
					if (triggerArrows.Count > 0) DetonateTriggerArrows(); else if (CanUnduck())
					{
						Aiming = true;
						startAimingDown = true;
						return (int)PlayerStates.Normal;
					}
				}
				else if(input.ShootPressed && CanUnduck())
				{
					Aiming = true;
					startAimingDown = true;
					return (int)PlayerStates.Normal;
				}
			}

			// BUMP

			float targetSpeedX = canUnduck ? 0 : (DUCK_SLIDE_SPEED * input.MoveX);
			// Under a low ceiling the target speed is 0.8 in the held direction, which lets the
			// player crawl out; with headroom the target is 0.
			Speed.X = Calc.Approach(Speed.X, targetSpeedX, DUCK_FRICTION * Engine.TimeMult);
			if (!OnGround)
				Speed.Y = Calc.Approach(Speed.Y, MAX_FALL, GRAVITY * Engine.TimeMult);

			// Move
			MoveH(Speed.X * Engine.TimeMult, onCollideH);
			MoveV(Speed.Y * Engine.TimeMult, onCollideV);

			// FLIP HER
			if (Math.Sign(moveAxis.X) == -(int)Facing)
			{
				// Turning while ducking gives a small squash.
				Facing = (Facing)(-(int)Facing);
				bodySprite.Scale = new Vector2(1.2f, 0.8f);
			}

			// SLIP
			if (duckSlipCounter > 0)
				duckSlipCounter -= Engine.TimeMult;
			else if (OnGround)
			{
				// After the slip delay, when CheckBelow finds nothing at the -3 offset the player
				// steps 1 pixel left, and likewise to the right at +3. The player drops a pixel
				// once nothing is directly below, so ducking at an edge slides off it.
				if (!CheckBelow(-DUCK_SLIP_DIST))
				{
					MoveH(-1 * Engine.TimeMult, null);
					if (!CheckBelow())
						MoveV(1, null);
				}
				else if (!CheckBelow(DUCK_SLIP_DIST))
				{
					MoveH(1 * Engine.TimeMult, null);
					if (!CheckBelow())
						MoveV(1, null);
				}
			}

			return (int)PlayerStates.Ducking;
		}

		/// <summary>
		/// Swapping the box also moves the seek point and explosion corners, so these three always
		/// match.
		/// </summary>
		private void UseNormalHitbox()
		{
			if (Collider != normalHitbox)
			{
				Collider = normalHitbox;
				SeekOffset = NormalSeekOffset;
				ExplosionCheckOffsets = normalExplosionChecks;
			}
		}

		private void UseDuckingHitbox()
		{
			if (Collider != duckingHitbox)
			{
				Collider = duckingHitbox;
				SeekOffset = DuckSeekOffset;
				ExplosionCheckOffsets = duckingExplosionChecks;
			}
		}

		/// <summary>
		/// Can a player change from the ducking hitbox to the normal one in this space?
		/// </summary>
		/// <returns></returns>
		private bool CanUnduck()
		{
			// Leaves the ducking box set whatever the result; each call in this class is made
			// while ducking or sliding.
			Collider = normalHitbox;
			bool result = !CollideCheck(GameTags.Solid);
			Collider = duckingHitbox;
			return result;
		}

		/// <summary>
		/// Picks up a crown/hat if being touched.
		/// </summary>
		private void DoHatPickupCheck()
		{
			// CROWN
			Hat hat = CollideFirst(GameTags.Hat) as Hat;
			// Picks up any different hat the archer is allowed to wear. A crown taken from someone
			// else counts as picked up, and an ownerless crown in HeadHunters unlocks an
			// achievement. The current hat is dropped as a pickup before switching.
			if (hat != null && this.HatState != hat.HatState && hat.CanPickUp(ArcherData))
			{
				if (hat is Crown)
				{
					Crown crown = hat as Crown;
					if (crown.OwnerIndex != PlayerIndex)
						Level.Session.MatchStats[PlayerIndex].CrownsPickedUp++;
					if (Level.Session.MatchSettings.Mode == Modes.HeadHunters && crown.OwnerIndex == -1)
						UnlockData.UnlockAchievement("HIGH_TREASON");
                }
				else if (HatState == HatStates.NoHat)
					Level.Session.MatchStats[PlayerIndex].HatsPickedUp++;

				if (HatState != HatStates.NoHat)
					LoseHat(null, false);

				HatState = hat.HatState;
				InitHead();
				Level.Remove(hat);

				Sounds.pu_hat.Play(X, 1);
			}
		}

		/// <summary>
		/// Grabbing stops motion, cancels aim, resets flap gravity, and clears lastPlatform.
		/// </summary>
		private void LedgeBegin()
		{
			Aiming = false;
			Speed = Vector2.Zero;
			flapGravity = 1f;
			lastPlatform = null;

			ArcherData.SFX.WallSlide.Stop();
			ArcherData.SFX.Grab.Play(X);
		}

		private void LedgeEnd()
		{
		}

		/// <summary>
		/// Dodge, shoot and alt-shoot all leave the ledge. Holding down or away releases it with a
		/// grace jump. Jumping either pushes away or goes straight up. Losing the ledge geometry
		/// drops the player.
		/// </summary>
		private int LedgeGrabUpdate()
		{
			Level.Session.MatchStats[PlayerIndex].LedgeFrames += Engine.TimeMult;
			wings.Normal();

			// DODGE
			if (!dodgeCooldown && input.DodgePressed && !Level.Session.MatchSettings.Variants.NoDodging[PlayerIndex])
				return (int)PlayerStates.Dodging;
			else if (input.ShootPressed)
			{
				Aiming = true;
				return (int)PlayerStates.Normal;
			}

			if (input.AltShootPressed)
			{
				if (triggerArrows.Count > 0) DetonateTriggerArrows();
				else
				{
					Aiming = true;
					return (int)PlayerStates.Normal;
				}
			}

			// RELEASE / JUMP
			if (moveAxis.Y >= 0.5f || Math.Sign(moveAxis.X) != (int)Facing)
			{
				// The 12-frame grace allows a ledge jump away from the wall just after letting go.
				graceLedgeDir = -(int)Facing;
				jumpGraceCounter.Set(LEDGE_RELEASE_GRACE);
				return (int)PlayerStates.Normal;
			}
			else if (input.JumpPressed)
			{
				// Jumping while holding away gives a ledge jump with an outward push and no pad
				// launch; otherwise it is a straight jump with no particles.
				if (moveAxis.X == -(int)Facing)
					Jump(true, false, false, -(int)Facing, false);
				else if (moveAxis != Vector2.UnitY)
					Jump(false, false, false, 0, false);
				return (int)PlayerStates.Normal;
			}
			else if (!CanGrabLedge((int)Y - LEDGE_OFFSET, (int)Facing))
				return (int)PlayerStates.Normal;

			// Reached only while the ledge is still grabbable and no input used it.
			return (int)PlayerStates.LedgeGrab;
		}

		/// <summary>
		/// Three frames of non-collision form the window in which a dodge can still catch the death
		/// arrow.
		/// </summary>
		private void DyingBegin()
		{
			dyingCounter.Set(DYING_FRAMES);
			Collidable = false;
		}

		private void DyingEnd()
		{
			Collidable = true;
		}

		/// <summary>
		/// Dodging in the window catches the death arrow and enters the dodge. Because DodgeBegin
		/// sees Dying as the previous state, a cursed dodge is already satisfied. Otherwise the
		/// arrow is unfrozen and kills the player when the window ends.
		/// </summary>
		private int DyingUpdate()
		{
			if (triggerArrows.Count > 0 && input.ShootPressed)
				DetonateTriggerArrows();

			if (input.DodgePressed && !dodgeCooldown && !Level.Session.MatchSettings.Variants.NoDodging[PlayerIndex])
			{
				Level.Session.MatchStats[PlayerIndex].GracePeriodCatches++;
				CatchArrow(deathArrow);
				deathArrow = null;
				return (int)PlayerStates.Dodging;
			}
			else
			{
				if (dyingCounter)
				{
					dyingCounter.Update();
					if (!dyingCounter)
					{
						deathArrow.Unfreeze();
						Die(deathArrow);
					}
				}
				return (int)PlayerStates.Dying;
			}
		}

		private void FrozenStart()
		{
		}

		private void FrozenEnd()
		{
		}

		/// <summary>
		/// The shield component's visibility is the state. While shielded, TargetCollider is the
		/// larger 16 by 18 box used for PlayerCollider checks and player-to-player collisions.
		/// Losing it flashes the player and rumbles.
		/// </summary>
		public bool HasShield
		{
			get { return shield.Visible; }
			set
			{
				if (shield.Visible != value)
				{
					if (value)
					{
						TargetCollider = shieldHitbox;
						shield.Gain();
					}
					else
					{
						TargetCollider = null;
						shield.Lose();
						Flash(LOSE_SHIELD_FLASH_TIME);
						TFGame.PlayerInputs[PlayerIndex].Rumble(0.5f, DODGE_TIME);
					}
				}
			}
		}

		/// <summary>
		/// Visibility of the wings component is the state. The setter calls Gain or Lose only on a
		/// change.
		/// </summary>
		public bool HasWings
		{
			get { return wings.Visible; }
			set
			{
				if (wings.Visible != value)
				{
					if (value)
						wings.Gain();
					else
						wings.Lose();
				}
			}
		}

		/// <summary>
		/// A flap sets upward speed and zeroes flapGravity, so gravity then returns slowly; see
		/// GRAVITY_RETURN.
		/// </summary>
		public void WingsJump()
		{
			autoBounce = false;
			jumpBufferCounter.Set(0);
			jumpGraceCounter.Set(0);
			Speed.Y = WINGS_JUMP;
			canVarJump = true;
			flapGravity = 0;
			wings.Flap();
			Sounds.pu_wingFly.Play(X);

			bodySprite.Scale.X = 1.2f;
			bodySprite.Scale.Y = 0.8f;
		}

		/// <summary>
		/// Squishes player.
		/// </summary>
		public override void OnSquishRight(Platform platform) { DoSquish(platform as Solid, Vector2.UnitX); }
		/// <summary>
		/// Squishes player.
		/// </summary>
		public override void OnSquishLeft(Platform platform) { DoSquish(platform as Solid, -Vector2.UnitX); }
		/// <summary>
		/// Squishes player.
		/// </summary>
		public override void OnSquishDown(Platform platform) { DoSquish(platform as Solid, Vector2.UnitY); }
		/// <summary>
		/// Squishes player.
		/// </summary>
		public override void OnSquishUp(Platform platform) { DoSquish(platform as Solid, -Vector2.UnitY); }
		/// <summary>
		/// Tries escape offsets of 0, 3 or 6 pixels on each axis in both signs, skipping no offset,
		/// and takes the first spot free of solids. A vertical squish then tries the ducking box,
		/// placed under the mover when pushed from above. If nothing works the player dies,
		/// credited to the mover's SquisherIndex. The mover is collidable only during these checks.
		/// </summary>
		private void DoSquish(Solid solid, Vector2 direction)
		{
			if (Dead)
				return;

			// The moving solid is made collidable while checking for room to wiggle out.
			Solid.Mover.Collidable = true;

			for (int r = 0; r <= SQUISH_WIGGLE_CHECKS; r++)
			{
				for (int l = 0; l <= SQUISH_WIGGLE_CHECKS; l++)
				{
					if (r != 0 || l != 0)
					{
						for (int s = -1; s <= 1; s += 2)
						{
							for (int j = -1; j <= 1; j += 2)
							{
								int stepEWResult = r * SQUISH_WIGGLE_STEP * s;
								int stepNSResult = l * SQUISH_WIGGLE_STEP * j;
								if (!CollideCheck(GameTags.Solid, new Vector2(X + stepEWResult, Y + stepNSResult)))
								{
									X += stepEWResult;
									Y += stepNSResult;
									if (stepEWResult != 0)
										MoveExactH(-stepEWResult);
									if (stepNSResult != 0)
										MoveExactV(-stepNSResult);
									Solid.Mover.Collidable = false;
									return;
								}
							}
						}
					}
				}
            }

            // Try being ducking...
            if (direction.Y != 0f && State != PlayerStates.Ducking)
            {
                // Squished from above, the ducked body is set so its bottom meets the mover's top
                // before the fit check.
                UseDuckingHitbox();
                if(direction.Y == -1f) // top
                    Bottom = Solid.Mover.Top;
                // Can we duck, then?
                if (!CollideCheck(GameTags.Solid))
                {
                    State = PlayerStates.Ducking;
                    Solid.Mover.Collidable = false;
                    return;
                }
            }

            // Moves the corpse position away from the mover before death.
            if (direction == -Vector2.UnitY)
            {
                if (State == PlayerStates.Ducking)
                    Y -= 6;
                else
                    Y += 8;
            }

            int killedBy = -1;
            if (Solid.Mover != null)
                killedBy = Solid.Mover.SquisherIndex;
            Die(DeathCause.Squish, killedBy, false, false).DieBySquish(direction, direction == -Vector2.UnitY && State == PlayerStates.Ducking);
            Sounds.env_deathSquish.Play(X);

            Solid.Mover.Collidable = false;
        }

        /// <summary>
        /// Enables the player-only solids and the solids that belong to this player.
        /// </summary>
        public override void EnableSolids()
        {
            // Special solids
            foreach (Entity entity in Level[GameTags.PlayerOnlySolid])
                entity.Collidable = true;

            // This Player's solids.
            foreach(Solid solid in Level[GameTags.SolidOnly])
                if (this.PlayerIndex == solid.OnlyPlayerIndex && solid.OnlyCollidableSwitch)
                    solid.Collidable = true;
        }
        /// <summary>
		/// Disables the player-only solids and the per-player solids.
		/// </summary>
        public override void DisableSolids()
        {
            // Special solids
            foreach (Entity entity in Level[GameTags.PlayerOnlySolid])
                entity.Collidable = false;

            // Per-player solids.
            foreach (Solid solid in Level[GameTags.SolidOnly])
                solid.Collidable = false;
        }

        /// <summary>
        /// A death from this explosion counts as a kill unless the owner is friendly to this
        /// player.
        /// </summary>
        public override void OnExplode(Explosion explosion, Vector2 normal)
		{
			Hurt(explosion, normal);

			if (Dead)
			{
				if(!Level.Session.MatchSettings.IsFriendly(explosion.PlayerIndex, PlayerIndex))
					explosion.Kills++;
			}
		}

		/// <summary>
		/// Surviving a blast resets to Normal, throws the player at 5 along the normal, and sets
		/// them on fire.
		/// </summary>
		public override void OnExplodePush(Explosion explosion, Vector2 normal)
		{
			State = PlayerStates.Normal;
			canHyper = false;
			Speed = normal * 5;
			Fire.Start();

			Sounds.sfx_bombMiss.Play(X);

			TFGame.PlayerInputs[PlayerIndex].Rumble(0.25f, DODGE_TIME);

			Level.Session.MatchStats[PlayerIndex].ExplosionsSurvived++;
		}

		public override void OnSqueakyBounce(Arrow arrow, Vector2 normal)
		{
			State = PlayerStates.Normal;
			Speed = normal * 5;
		}

		/// <summary>
		/// Spawns the hat as a pickup (crown or hat, as Hat.CreateHat decides) above the head. Hair
		/// shows and is pushed back by the arrow. Living players switch to the bare head unless
		/// updateHead is false.
		/// </summary>
		private void LoseHat(Arrow arrow = null, bool updateHead = true)
		{
			Hat hat = Hat.CreateHat(ArcherData, TeamColor, HatState, Position + Vector2.UnitY * -7, arrow, Facing == Facing.Left, PlayerIndex);
			if (hat != null)
				Level.Add(hat);

			if (ArcherData.Hair)
			{
				Hair.Visible = true;
				if (arrow)
					Hair.AddSpeed(-arrow.Speed + new Vector2(0, -1.2f));
			}

			if (!Dead && updateHead)
			{
				HatState = HatStates.NoHat;
				InitHead();
			}
		}

		private void OnCollideH(Platform platform)
		{
			Speed.X = 0;
		}

		/// <summary>
		/// A landing plays a sound, squashes the body and removes horizontal speed in proportion to
		/// impact: at Speed.Y 2.8 the scale is (1.5, 0.5) and 60% of X speed is lost. A ceiling hit
		/// during flap recovery bounces down at 1.5 instead of stopping.
		/// </summary>
		private void OnCollideV(Platform platform)
		{
			if (Speed.Y > 0)
			{
				ArcherData.SFX.Land.Play(X);

				bodySprite.Scale.X = 1f + (Speed.Y / MAX_FALL) * 0.5f;
				bodySprite.Scale.Y = 1f - (Speed.Y / MAX_FALL) * 0.5f;
				Speed.X = MathHelper.Lerp(Speed.X, 0, LAND_H_MULT * (Speed.Y / MAX_FALL));
				if (Speed.Y > MAX_FALL)
				{
					Level.Particles.Emit(DustParticleType, 5, Position + new Vector2(-4, 8), Vector2.One * 3);
					Level.Particles.Emit(DustParticleType, 5, Position + new Vector2(4, 8), Vector2.One * 3);
				}
				if (Speed.Y >= 1)
					ColdBreath();
			}
			else if (flapGravity < 1 && Speed.Y < 0)
			{
				Speed.Y = WINGS_ROOF_BOUNCE;
				flapBounceCounter.Set(WINGS_BOUNCE_TIME);
				return;
			}
			Speed.Y = 0;
		}

		/// <summary>
		/// Frozen players ride nothing. Wall clinging and ledge grabs also count as riding that
		/// solid, so moving walls carry the player.
		/// </summary>
		public override bool IsRiding(Solid solid)
		{
			if (State == Player.PlayerStates.Frozen)
				return false;
			return base.IsRiding(solid) || (State == Player.PlayerStates.Normal && Cling != 0 && CollideCheck(solid, X + Cling, Y)) || (State == Player.PlayerStates.LedgeGrab && CollideCheck(solid, X + (int)Facing, Y));
		}

		/// <summary>
		/// Only a player who is not rising rides a jump-thru, so jumping up through one is not
		/// carried.
		/// </summary>
		public override bool IsRiding(JumpThru jumpThru)
		{
			if (State == Player.PlayerStates.Frozen)
				return false;
			return Speed.Y >= 0 && base.IsRiding(jumpThru);
		}

		/// <summary>
		/// Sliding needs the wall-jump conditions plus no aiming and no down input.
		/// </summary>
		private bool CanWallSlide(Facing dir)
		{
			return !Aiming && input.MoveY != (int)Facing.Right && CanWallJump(dir);
		}

		/// <summary>
		/// Wall jumps need no wings, no solid within 5 pixels below, and a solid 2 pixels to that
		/// side. The side check wraps across screen edges.
		/// </summary>
		private bool CanWallJump(Facing dir)
		{
			if (HasWings || CollideCheck(GameTags.Solid, Position + Vector2.UnitY * 5))
				return false;

			return CollideCheck(GameTags.Solid, WrapMath.Vec(X + WALLJUMP_CHECK * (int)dir, Y));
		}

		/// <summary>
		/// Dodge wall jumps are more lax, and cannot be executed off jump-thrus.
		/// </summary>
		private bool CanDodgeWallJump(Facing dir)
		{
			// The dodge version drops the wing and ground checks.
			return CollideCheck(GameTags.Solid, WrapMath.Vec(X + WALLJUMP_CHECK * (int)dir, Y));
		}

		/// <summary>
		/// A ledge at targetY needs free space for the body at targetY + 2 and no floor 5 below the
		/// player. At 6 pixels to the side it also needs open air at targetY - 1 with solid at
		/// targetY, which is the corner.
		/// </summary>
		private bool CanGrabLedge(int targetY, int direction)
		{
			return
				!CollideCheck(GameTags.Solid, new Vector2(X, targetY + LEDGE_OFFSET))
				&& !CollideCheck(GameTags.Solid, new Vector2(X, Y + 5))
				&& !Scene.CollideCheck(WrapMath.Vec(X + 6 * direction, targetY - 1), GameTags.Solid)
				&& Scene.CollideCheck(WrapMath.Vec(X + 6 * direction, targetY), GameTags.Solid);
		}

		/// <summary>
		/// Snaps the player 2 pixels below the edge and steps sideways one pixel at a time until
		/// touching the wall.
		/// </summary>
		private int GrabLedge(int targetY, int direction)
		{
			Facing = (Facing)direction;
			Y = targetY + LEDGE_OFFSET;
			Speed.Y = 0;

			while (!CollideCheck(GameTags.Solid, Position + Vector2.UnitX * direction))
				X += direction;

			bodySprite.Scale.X = 1.3f;
			bodySprite.Scale.Y = 0.7f;

			return (int)PlayerStates.LedgeGrab;
		}

		/// <summary>
		/// canSuper lets a jump pad launch from lastPlatform or from contact below; forceSuper
		/// always launches. A non-zero ledgeDir pushes sideways at MAX_RUN with autoMove.
		/// doubleJump swaps the horizontal boost rule.
		/// </summary>
		public void Jump(bool particles, bool canSuper, bool forceSuper, int ledgeDir, bool doubleJump)
		{
			autoBounce = false;
			jumpBufferCounter.Set(0);
			jumpGraceCounter.Set(0);

			// Starstruck Starting:
			if (IsHyper && Speed.X != 0)
			{
				// Starting a jump while hyper records where the flight began, for the distance
				// check in Update.
				hyperDir = Math.Sign(Speed.X);
				hyperStartX = X;
			}

			// Clear Mud

			if (inMud != null)
			{
				inMud.SplashUp(X);
                Sounds.env_mudPlayerJump.Play(X);
            }

			// Jump pads
			if (forceSuper)
				Speed.Y = JUMP_ONPAD;
			else
			{
				// lastPlatform is checked first; contact one pixel below is the fallback.
				JumpPad jumpPad = null;
				if (canSuper)
				{
					if (lastPlatform is JumpPad)
						jumpPad = lastPlatform as JumpPad;
					else
						jumpPad = CollideFirst(GameTags.JumpPad, Position + Vector2.UnitY) as JumpPad;
				}

				if (jumpPad)
				{
					Speed.Y = JUMP_ONPAD;
					canPadParticles = true;
					jumpPad.Launch(X);
				}
				else
					Speed.Y = JUMP;
			}
			ArcherData.SFX.Jump.Play(X);

			bodySprite.Scale.X = 0.7f;
			bodySprite.Scale.Y = 1.3f;

			if (ledgeDir != 0)
			{
				Facing = (Facing)ledgeDir;
				Speed.X = ledgeDir * MAX_RUN;
				autoMove = ledgeDir;
				scheduler.ScheduleAction(FinishAutoMove, JUMP_GRACE);
			}

			// A normal jump adds 0.5 toward the held direction and a double jump adds 1. A double
			// jump must also end with at least 2 that way: X speed -1.5 holding right becomes
			// -0.5, which points the wrong way, so it is set to 2.
			if (moveAxis.X != 0 && !Aiming)
				Speed.X += (doubleJump ? DJUMP_HBOOST : JUMP_HBOOST) * moveAxis.X;
			if (moveAxis.X != 0 && doubleJump && (Math.Sign(Speed.X) != (int)moveAxis.X || Math.Abs(Speed.X) < DJUMP_HMIN))
				Speed.X = DJUMP_HMIN * moveAxis.X;

			canVarJump = true;
			if (Prism != null)
				Prism.CaptiveForceShatter();
			if (particles)
			{
				if (ledgeDir == 0)
					Level.Particles.Emit(DustParticleType, 5, Position + new Vector2(0, 6), Vector2.One * 5);
				else
					Level.Particles.Emit(DustParticleType, 5, Position + new Vector2(4 * -ledgeDir, 4), new Vector2(2, 5), Calc.Angle(new Vector2(ledgeDir, -0.5f)));
			}
			Level.Session.MatchStats[PlayerIndex].Jumps++;
			SaveData.Instance.Stats.Jumps++;
		}

		/// <summary>
		/// dir points away from the wall: a wall on the left gives WallJump(1). The jump goes up at
		/// 3.2 and out at 2, and input is locked outward for 12 frames.
		/// </summary>
		public void WallJump(int dir)
		{
			autoBounce = false;
			jumpBufferCounter.Set(0);
			jumpGraceCounter.Set(0);
			ArcherData.SFX.Jump.Play(X);
			Speed.Y = WALLJUMP;
			Speed.X = dir * 2f;
			canVarJump = true;
			bodySprite.Scale.X = 0.7f;
			bodySprite.Scale.Y = 1.3f;
			wallStickMax = WALLSTICK_START;
			flapGravity = 1f;
			Facing = (Facing)dir;

			autoMove = dir;
			scheduler.ScheduleAction(FinishAutoMove, WALLJUMP_TIME);

			Level.Particles.Emit(
				DustParticleType,
				5,
				Position + new Vector2(4 * -dir, 4),
				new Vector2(2, 5),
				Calc.Angle(new Vector2(dir, -0.5f)));

			this.Level.Session.MatchStats[PlayerIndex].Jumps++;
			SaveData.Instance.Stats.Jumps++;
		}

		/// <summary>
		/// Bounces only when not rising. Holding jump gives 2.88 of lift instead of 2.24,
		/// horizontal input adds 0.3, and X is limited to ±3. The bounce sets fire, autoBounce and
		/// varjump, and clears grace so no extra jump follows.
		/// </summary>
		public void HotCoalsBounce()
		{
			if (Speed.Y >= 0)
			{
				Sounds.sfx_coalBurn.Play(X);
				if (input.JumpCheck)
					Speed.Y = -2.8799999f;
				else
					Speed.Y = -2.24f;

				if (input.MoveX != 0)
					Speed.X += input.MoveX * COALS_ACCEL;
				Speed.X = MathHelper.Clamp(Speed.X, -COALS_MAX_RUN, COALS_MAX_RUN);

				autoBounce = true;
				canVarJump = true;
				jumpGraceCounter.Set(0);
				Fire.Start();

				// Squash & Stretch
				bodySprite.Scale.X = 0.8f;
				bodySprite.Scale.Y = 1.2f;
			}
		}

		/// <summary>
		/// Bouncing off of an enemy on top of the head or a jump pad.
		/// </summary>
		public void Bounce(float top, bool forceSuper = false)
		{
			autoBounce = true;
			// Places the player's bottom on top of the bounced entity, moving at most 4 pixels.
			// Bottom - Y is the origin-to-feet distance, 8 for the normal box.
			MoveTowardsY(top - (Bottom - Y), 4, null);
			Jump(false, false, forceSuper, 0, false);
			if (Level.Session.MatchSettings.Variants.DoubleJumping[PlayerIndex]) canDoubleJump = true;
		}

		private void FinishAutoMove()
		{
			autoMove = 0;
		}

		/// <summary>
		/// Returns whether the entity is an enemy to this player.
		/// </summary>
		public bool IsEnemy(LevelEntity entity)
		{
			// A neutral player treats every entity as an enemy, including other neutral ones.
			return
				Allegiance == Allegiance.Neutral ||
				entity.Allegiance != Allegiance;
		}

		/// <summary>
		/// Evens out the two quivers and plays the sound only when EvenCounts reports a change.
		/// </summary>
		public void TradeArrow(Player other)
		{
			if (Arrows.EvenCounts(other.Arrows))
			{
				ArcherData.SFX.ArrowSteal.Play(X);
			}
		}

		public void StealArrow(Player victim)
		{
			Level.Session.MatchStats[PlayerIndex].ArrowsStolen++;
			Arrows.AddArrows(victim.Arrows.UseArrow());
			ArcherData.SFX.ArrowSteal.Play(X);
		}

		public void StealArrow(Enemy victim)
		{
			Level.Session.MatchStats[PlayerIndex].ArrowsStolen++;
			Arrows.AddArrows(victim.Arrows.UseArrow());
			ArcherData.SFX.ArrowSteal.Play(X);
		}

		/// <summary>
		/// A dodging player without a shield catches the arrow; otherwise the hit goes through
		/// HurtDelayed. It returns true in both cases.
		/// </summary>
		public override bool OnArrowHit(Arrow arrow)
		{
			if (State == PlayerStates.Dodging && !HasShield)
				CatchArrow(arrow);
			else
				HurtDelayed(arrow);
			return true;
		}

		private void DropArrow()
		{
			if (Arrows.HasArrows)
			{
				Arrow arrow = Arrow.Create(Arrows.UseArrow(), this, Position, Calc.Range(Calc.Random, -3 * Calc.QuarterPI, Calc.HalfPI));
				arrow.Drop(-(int)Facing);
				Level.Add(arrow);
			}
		}

		/// <summary>
		/// Releasing the aim fires the next arrow from ArrowOffset at the auto-lock angle and
		/// registers trigger arrows. An empty quiver signals failure instead, and with CursedBows
		/// the player is thrown backward against the aim and dies.
		/// </summary>
		private void ShootArrow()
		{
			Aiming = false;
			if (Arrows.HasArrows)
			{
				if (spamShotCounter)
					Level.Session.MatchStats[PlayerIndex].SpamShots++;
				spamShotCounter.Set(SPAM_SHOT_FRAMES);

				ArrowHUD.OnShoot();
				ArcherData.SFX.FireArrow.Play(X);
				Arrow arrow = Arrow.Create(Arrows.UseArrow(), this, Position + ArrowOffset, FindAutoLockAngle());
				Level.Add(arrow);
				if (arrow is TriggerArrow) RegisterTriggerArrow(arrow as TriggerArrow);

				Level.Session.MatchStats[PlayerIndex].ArrowsShot++;
				SaveData.Instance.Stats.ArrowsShot++;
			}
			else
			{
				ArrowHUD.OnShootFail();
				ArcherData.SFX.NoFire.Play(X);
				TFGame.PlayerInputs[PlayerIndex].Rumble(ENCUMBER_SUBTRACT, 5);
				Level.Session.MatchStats[PlayerIndex].FailedShots++;

				if (Level.Session.MatchSettings.Variants.CursedBows[PlayerIndex])
				{
					Speed = Calc.AngleToVector(AimDirection, -DODGE_SPEED);
					Sounds.sfx_cursedDeath.Play(X);
					Die(DeathCause.Curse, PlayerIndex);
				}
			}
		}

		/// <summary>
		/// Scans targets with positive SeekPriority that are enemies. A target of higher priority
		/// than the current pick replaces it only within 36 pixels. A target of equal or lower
		/// priority replaces it only if strictly closer. Either way it must lie within about 65
		/// degrees of the aim with no solid in the line. With no target found, the raw aim is
		/// returned.
		/// </summary>
		private float FindAutoLockAngle()
		{
			LevelEntity autoLockTarget = null;
			float lastDistanceSq = 0;
			float angle = AimDirection;
			foreach (LevelEntity entity in Level[GameTags.Target])
			{
				if (entity == this || entity.SeekPriority <= 0 || !IsEnemy(entity))
					continue;

				Vector2 at = Position + ArrowOffset;
				float distanceSq = Vector2.DistanceSquared(at, entity.Position);

				if (autoLockTarget == null || entity.SeekPriority > autoLockTarget.SeekPriority)
				{
					if (distanceSq > AUTO_LOCK_DIST_SQ)
						continue;
				}
				else if (distanceSq >= lastDistanceSq)
					continue;

				float targetAngle = Calc.Angle(entity.Position - at);
				if (Math.Abs(Calc.AngleDiff(AimDirection, targetAngle)) <= AUTO_LOCK_MAX_ANGLE && !Level.CollideCheck(at, entity.Position, GameTags.Solid))
				{
					autoLockTarget = entity;
					lastDistanceSq = distanceSq;
					angle = targetAngle;
				}
			}
			return angle;
		}

		/// <summary>
		/// Adds all arrows or none. The single-arrow sound is skipped for bundles, and stats count
		/// every arrow.
		/// </summary>
		public bool CollectArrows(params ArrowTypes[] arrows)
		{
			if (Arrows.CanAddArrows(arrows))
			{
				if (arrows.Length == 1)
					ArcherData.SFX.ArrowRecover.Play(X);
				Arrows.AddArrows(arrows);
				ArrowHUD.OnCollectArrow();
				Level.Session.MatchStats[PlayerIndex].ArrowsCollected += (uint)arrows.Length;

				SaveData.Instance.Stats.ArrowsCollected += arrows.Length;
				return true;
			}
			else
			{
				ArrowHUD.OnCollectArrowFail();
				return false;
			}
		}

		/// <summary>
		/// A catchable arrow that is not collectible, not the player's own blocked arrow, not the
		/// last failed catch, and not dangerous while shielded is caught. This pauses dodge
		/// movement, satisfies the dodge curse, spreads fire, and then forms a prism, is stored, or
		/// is dropped. Any other arrow is made active and collidable again.
		/// </summary>
		private void CatchArrow(Arrow arrow)
		{
			if (arrow.CanCatch(this) && !arrow.IsCollectible && arrow.CannotHit != this && !(HasShield && arrow.Dangerous) && arrow != lastCaught)
			{
				Color color = ArcherData.GetColorB(PlayerIndex, TeamColor);

				arrow.OnPlayerCatch(this);
				dodgeCatchCounter.Set(DODGE_CATCH_DELAY);
				Level.Add(Cache.Create<CatchShine>().Init(color, arrow.Position));

				// SFX
				ArcherData.SFX.ArrowGrab.Play(X);
				if (!dodgeEndCounter && State == PlayerStates.Dodging)
					Sounds.char_dodgeStallGrab.Play(X);

				// Rumble
				TFGame.PlayerInputs[PlayerIndex].Rumble(0.8f, 12);

				// Stats!
				Level.Session.MatchStats[PlayerIndex].ArrowsCaught++;

				if (arrow.PlayerIndex == PlayerIndex)
					Level.Session.MatchStats[PlayerIndex].OwnArrowsCaught++;
				// Team stats
				if (arrow.PlayerIndex != PlayerIndex && Allegiance != Allegiance.Neutral && arrow.Allegiance == Allegiance)
					Level.Session.MatchStats[PlayerIndex].TeamArrowCatches++;

				SaveData.Instance.Stats.ArrowsCaught++;

				// Catching satisfies the dodge curse; burning arrows set the catcher on fire.
				dodgeCurseSatisfied = true;
				if (arrow.Fire.OnFire)
					Fire.Start();

				if (arrow.PrismCheck())
				{
					arrow.Collidable = false;
					StartPrism(arrow.PlayerIndex);
					arrow.RemoveSelf();
				}
				else if (Arrows.CanAddArrow(arrow.ArrowType))
				{
					arrow.OnPlayerCollect(this, true);
                }
				else
				{
					// A full quiver drops the caught arrow forward and remembers it, so the same
					// dodge does not catch it again.
					lastCaught = arrow;
					arrow.Drop((int)Facing);
				}
			}
			else
				arrow.Active = arrow.Collidable = true;
		}

		/// <summary>
		/// A second prism catch resnares the existing one. A new prism draws the player at depth
		/// -98 instead of -100 until ReleasePrism.
		/// </summary>
		public void StartPrism(int ownerIndex)
		{
			if (Prism != null)
			{
				Prism.CaptiveResnared();
				Sounds.sfx_prismRestart.Play(X);
			}
			else
			{
				Prism = Cache.Create<Prism>();
				Prism.Init(Position, ownerIndex, this);
				Level.Add(Prism);
				Depth = -98;
				Sounds.sfx_prismForm.Play(X);
			}
		}

		public void ReleasePrism()
		{
			if (Prism != null)
			{
				Prism = null;
				Depth = -100;
			}
		}

		/// <summary>
		/// Each new trigger arrow restarts the detonation delay.
		/// </summary>
		public void RegisterTriggerArrow(TriggerArrow arrow)
		{
			triggerArrows.Add(arrow);
			arrow.SetDetonator(this);
			canDetonateCounter.Set(DETONATE_COOLDOWN);
		}

		public void RemoveTriggerArrow(TriggerArrow arrow)
		{
			if (triggerArrows.Contains(arrow))
			{
				triggerArrows.Remove(arrow);
				arrow.RemoveDetonator();
			}
		}

		/// <summary>
		/// Loses every trigger arrow, counting a loss stat only for two or more. It iterates a
		/// copy, so changes to triggerArrows during RemoveDetonator cannot break the loop.
		/// </summary>
		public void RemoveAllTriggerArrows()
		{
			if (triggerArrows.Count >= 2)
				Level.Session.MatchStats[PlayerIndex].TriggerBombsLost += (uint)triggerArrows.Count;
			foreach (TriggerArrow arrow in new List<TriggerArrow>(triggerArrows))
				arrow.RemoveDetonator();
			triggerArrows.Clear();
		}

		/// <summary>
		/// Only detonates if no trigger arrow has just been shot.
		/// </summary>
		public void DetonateTriggerArrows()
		{
			// Does nothing during the delay after a shot. Otherwise it detonates every arrow,
			// clears the list, and sets didDetonate for the shooting logic.
			if (!canDetonateCounter)
			{
				foreach (TriggerArrow arrow in triggerArrows)
					arrow.Detonate();
				triggerArrows.Clear();
				didDetonate = true;
			}
		}

		/// <summary>
		/// Gets the amount of trigger arrows that this player has that are still on their body. 
		/// </summary>
		public int AmountOfTriggerArrowsActive { get { return triggerArrows.Count; } }

		#endregion

		#region Misc

		/// <summary>
		/// Flashing starts hidden and toggles DrawSelf on each flash tick.
		/// </summary>
		protected override void OnFlashBegin()
		{
			DrawSelf = false;
		}

		protected override void OnFlash()
		{
			DrawSelf = !DrawSelf;
		}

		protected override void OnFlashFinish()
		{
			DrawSelf = true;
		}

		/// <summary>
		/// Should the player be targeted in this state?
		/// </summary>
		public bool CanTarget { get { return !Dead && State < PlayerStates.Frozen; } }
		/// <summary>
		/// Hurt only in Normal, LedgeGrab or Ducking, or in any state while shielded; dodging
		/// without a shield cannot be hurt.
		/// </summary>
		public bool CanHurt { get { return !Dead && !Flashing && (State < PlayerStates.Dodging || HasShield); } }
		public bool CanHurtIgnoreDodge { get { return !Dead && !Flashing && State < PlayerStates.Frozen; } }

		#endregion

		#region Damaging, Killing, etc.

		/// <summary>
		/// Credits the shooter's shot stats by arrow kind. A shield absorbs the hit: it breaks, the
		/// player takes the arrow's velocity, and the arrow falls. Without a shield the arrow
		/// freezes in the player and Dying begins, which is the catch window.
		/// </summary>
		public void HurtDelayed(Arrow arrow)
		{
			if (CanHurt)
			{
				if (arrow.PlayerIndex != -1 && arrow.PlayerIndex != PlayerIndex)
				{
					//Bolt Arrows have their own variable for turns.
					if (arrow is BoltArrow)
						Level.Session.MatchStats[arrow.PlayerIndex].RegisterBoltShot((arrow as BoltArrow).Turns);
					else
						if (arrow is LaserArrow)
						Level.Session.MatchStats[arrow.PlayerIndex].RegisterLaserShot((arrow as LaserArrow).Bounced);
					else
						Level.Session.MatchStats[arrow.PlayerIndex].RegisterShot(arrow.TravelFrames);


					if (arrow.HasDrilled)
						Level.Session.MatchStats[arrow.PlayerIndex].DrillHits++;
				}

				if (HasShield)
				{
					HasShield = false;
					Speed.X = arrow.Speed.X;
					Speed.Y = arrow.Speed.Y;
					arrow.EnterFallMode(true, false, true);
					if (arrow.PlayerIndex != -1)
						Level.Session.MatchStats[arrow.PlayerIndex].ShieldsBroken++;

					if (State == PlayerStates.LedgeGrab || State == PlayerStates.Dodging)
						State = PlayerStates.Normal;
				}
				else
				{
					deathArrow = arrow;
					arrow.Freeze(this);
					State = PlayerStates.Dying;
				}
			}
		}

		/// <summary>
		/// Lava bounces the player along its push direction in every case. A shield absorbs the
		/// hit; without one the player dies, with the lava's owner as killer.
		/// </summary>
		public void Hurt(Lava lava)
		{
			if (CanHurt)
			{
				if (HasShield)
				{
					HasShield = false;
					Speed = HURT_BOUNCE * lava.PushDirection;
					autoBounce = true;

					if (State == PlayerStates.LedgeGrab || State == PlayerStates.Dodging)
						State = PlayerStates.Normal;
				}
				else
				{
					Sounds.sfx_lavaBurn.Play(X);
					Speed = HURT_BOUNCE * lava.PushDirection;
					Die(DeathCause.Lava, lava.OwnerIndex).LavaCollide(false);
				}
			}
			else
			{
				Speed = HURT_BOUNCE * lava.PushDirection;
				autoBounce = true;

				if (State == PlayerStates.LedgeGrab)
					State = PlayerStates.Normal;
			}
		}

		/// <summary>
		/// Explosions ignore dodge protection. Without a shield they count kill stats for the
		/// bomb's owner and kill with directional corpse motion.
		/// </summary>
		public void Hurt(Explosion explosion, Vector2 normal)
		{
			if (CanHurtIgnoreDodge)
			{
				if (HasShield)
				{
					HasShield = false;
					if (explosion.PlayerIndex != -1)
						Level.Session.MatchStats[explosion.PlayerIndex].ShieldsBroken++;

					if (State == PlayerStates.LedgeGrab || State == PlayerStates.Dodging)
						State = PlayerStates.Normal;
				}
				else
				{
					// Decrements the survival count; OnExplodePush is the method that increments
					// it.
					Level.Session.MatchStats[PlayerIndex].ExplosionsSurvived--;
					if (explosion.PlayerIndex != -1 && explosion.PlayerIndex != PlayerIndex)
					{
						if (explosion.TriggerBomb)
							Level.Session.MatchStats[explosion.PlayerIndex].TriggerBombKills++;
						if (explosion.BombTrap)
							Level.Session.MatchStats[explosion.PlayerIndex].BombTrapKills++;
					}
					Die(DeathCause.Explosion, explosion.PlayerIndex).DieByExplosion(explosion, normal);
				}
			}
		}

		/// <summary>
		/// Bounce speed is 3.2 directed away from bounceFrom. SafeNormalize with a length argument
		/// supplies the 3.2 length.
		/// </summary>
		public void Hurt(DeathCause cause, Vector2 bounceFrom, int attacker = -1, SFX sfx = null)
		{

			if (CanHurt)
			{
				if (HasShield)
				{
					HasShield = false;
					Speed = Position - bounceFrom;
					Speed = Calc.SafeNormalize(Speed, HURT_BOUNCE);
					autoBounce = true;
					if (attacker != -1)
						Level.Session.MatchStats[attacker].ShieldsBroken++;

					if (State == PlayerStates.LedgeGrab || State == PlayerStates.Dodging)
						State = PlayerStates.Normal;
				}
				else
				{
					Speed = Position - bounceFrom;
					Speed = Calc.SafeNormalize(Speed, HURT_BOUNCE);
					if (sfx != null)
						sfx.Play(X);
					Die(cause, attacker);
				}
			}
			else
			{
				Speed = Position - bounceFrom;
				Speed = Calc.SafeNormalize(Speed, HURT_BOUNCE);
				autoBounce = true;

				if (State == PlayerStates.LedgeGrab)
					State = PlayerStates.Normal;
			}
		}

		/// <summary>
		/// A stomp also ignores dodge protection. A shield only breaks; otherwise the player dies,
		/// credited to the bouncer.
		/// </summary>
		public void HurtBouncedOn(int bouncerIndex)
		{
			if (CanHurtIgnoreDodge)
			{
				if (HasShield)
				{
					HasShield = false;
					if (bouncerIndex != -1)
						Level.Session.MatchStats[bouncerIndex].ShieldsBroken++;

					if (State == PlayerStates.LedgeGrab || State == PlayerStates.Dodging)
						State = PlayerStates.Normal;
				}
				else
					Die(DeathCause.JumpedOn, bouncerIndex).DieByJumpedOn();
			}
		}

		/// <summary>
		/// The corpse is thrown along Facing only when the player was on a ledge and the arrow
		/// travels within about 37 degrees of that direction (dot above 0.8); otherwise deathDir is
		/// 0.
		/// </summary>
		public void Die(Arrow arrow)
		{
			int deathDir;
			Vector2 arrowDir = Calc.SafeNormalize(arrow.Speed);
			if (state.PreviousState == (int)PlayerStates.LedgeGrab && Vector2.Dot(Vector2.UnitX * (int)Facing, arrowDir) > 0.8f)
				deathDir = (int)Facing;
			else
				deathDir = 0;

			int deathIndex = arrow.PlayerIndex;
			if (deathIndex == PlayerIndex && arrow is LaserArrow)
				Level.Session.MatchStats[PlayerIndex].SelfLaserKills++;

			if (arrow.State == Arrow.ArrowStates.Falling && arrow.PlayerIndex != -1 && arrow.PlayerIndex != PlayerIndex)
				Level.Session.MatchStats[arrow.PlayerIndex].DroppedArrowKills++;

			if (arrow.FromHyper)
			{
				if (deathIndex == PlayerIndex)
					Level.Session.MatchStats[PlayerIndex].HyperSelfKills++;
				else
					Level.Session.MatchStats[arrow.PlayerIndex].HyperArrowKills++;
			}

			Die(DeathCause.Arrow, deathIndex, arrow is BrambleArrow, arrow is LaserArrow).DieByArrow(arrow, deathDir);
		}

		/// <summary>
		/// Dead makes this safe to call twice: later calls return the first corpse. It clears
		/// trigger arrows and handles the prism and kill stats. It drops a drawn arrow, spawns the
		/// corpse, sound, shake, light fade and skull, sends the death to the session, and removes
		/// the player.
		/// </summary>
		public PlayerCorpse Die(DeathCause deathCause, int killerIndex, bool brambled = false, bool laser = false)
		{
			if (Dead)
				return corpse;
			Dead = true;
			RemoveAllTriggerArrows();

			//Prism and other
			if (Prism != null)
			{
				// Squish or miasma deaths inside a prism are credited to the prism's owner.
				if (deathCause == DeathCause.Squish || deathCause == DeathCause.Miasma)
					killerIndex = Prism.OwnerIndex;

				if (Prism.OwnerIndex != killerIndex && Prism.OwnerIndex != -1 && killerIndex != -1 && Level.Session.MatchSettings.TeamMode &&
					Level.Session.MatchSettings.Teams[killerIndex] == Level.Session.MatchSettings.Teams[Prism.OwnerIndex])
					Level.Session.MatchStats[killerIndex].EnemyInTeamPrismKills++;

				if (killerIndex != -1)
					Level.Session.MatchStats[killerIndex].EnemyInPrismKills++;

				Prism.CaptiveDie(Calc.SafeNormalize(Speed, Vector2.UnitY));
			}

			if (killerIndex != -1)
			{
				Player killer = Level.GetPlayer(killerIndex);
				if (killer != null && killer.Prism != null)
					Level.Session.MatchStats[killerIndex].SelfInPrismKills++;

				if (deathCause == DeathCause.Squish)
					Level.Session.MatchStats[killerIndex].CrushOthersKills++;

				var miasmaPlayer = Level.Layers[0].GetFirst<Miasma>();
				if (miasmaPlayer != null)
					if(miasmaPlayer.NervesOfSteelCheck)
						Level.Session.MatchStats[killerIndex].KillsDuringMiasma++;
			}

			//Arrow dropping:
			if (Aiming && Arrows.Count > 0)
			{
				// A drawn arrow falls out at the aim angle instead of vanishing.
				Arrow arrow = Arrow.Create(Arrows.UseArrow(), this, Position + ArrowOffset, AimDirection);
				arrow.Drop(-(int)Facing);
				Scene.Add(arrow);
				Sounds.sfx_dropDrawn.Play(X);
			}

			corpse = new PlayerCorpse(this, killerIndex);
			Level.Add(corpse);

			// SFX and Rumble, Level flash, Remove components
			SFX deathSFX = ArcherData.SFX.GetDeath(deathCause, laser);
			deathSFX.Play(X);

			if (TFGame.PlayerInputs[PlayerIndex] != null)
				TFGame.PlayerInputs[PlayerIndex].Rumble(1, 40);
			Level.ScreenShake(10);
			Level.Add(Cache.Create<LightFade>().Init(this, corpse));

			// A squished player's hat is not dropped.
			if (deathCause != DeathCause.Squish)
				LoseHat();

			if (HasWings)
				wings.Lose();

			if (ArcherData.SleepHeadFrame != -1)
				ArcherData.SFX.Sleep.Stop();

			// Skull/Death Message
			DeathSkull.Types skullType = DeathSkull.Types.Normal;
			if (deathCause == DeathCause.Curse)
				skullType = DeathSkull.Types.Cursed;
			else if (killerIndex == PlayerIndex || killerIndex == -1)
				skullType = DeathSkull.Types.Suicide;
			Level.Add(new DeathSkull(Position, skullType));

			if (dodgeCooldown)
				Level.Session.MatchStats[PlayerIndex].DeathsDuringDodgeCooldown++;

			// Starstruck Stats:
			if (IsHyper)
			{
				if (killerIndex == PlayerIndex)
					Level.Session.MatchStats[PlayerIndex].HyperSelfKills++;
				else
					Level.Session.MatchStats[PlayerIndex].HyperDeaths++;
			}

			// A player killed from the Dying window still counts as ledge-grabbed if the previous
			// state was LedgeGrab.
			bool isLedgeGrabbed = State == PlayerStates.LedgeGrab
				|| (State == PlayerStates.Dying && state.PreviousState == (int)PlayerStates.LedgeGrab);
			if (isLedgeGrabbed && killerIndex != -1 && killerIndex != PlayerIndex)
				Level.Session.MatchStats[killerIndex].LedgeGrabbedKills++;

			Level.Session.OnPlayerDeath(this, corpse, PlayerIndex, deathCause, Position, killerIndex);

			// RemoveSelf runs last, after the session has been told about the death.
			RemoveSelf();
			return corpse;
		}

		/// <summary>
		/// Wrap fix: players 280 or more apart are treated as neighbours across the 320 edge, so X
		/// 10 and X 310 become 10 and -10. The push direction comes from previous-frame positions,
		/// and the push is skipped when a solid is one pixel that way.
		/// </summary>
		private void SideBouncePlayer(Player other)
		{
			// X-Wrap fix!
			float thisX = X, otherX = other.X;
			if (Math.Abs(thisX - otherX) >= 280)
			{
				if (thisX > otherX) thisX -= 320;
				else otherX -= 320;
			}

			int dirMod = Math.Sign((thisX - Speed.X) - (otherX - other.Speed.X));
			if (!CollideCheck(GameTags.Solid, X + dirMod, Y))
			{
				if (other.State == PlayerStates.Dodging)
				{
					if (Level.Session.MatchSettings.Variants.SuperDodging[other.PlayerIndex])
						Speed.X = SUPER_PUSH_SPEED * dirMod;
					else if (other.DodgeSliding)
						Speed.X = SLIDE_PUSH_SPEED * dirMod;
					else if (other.State == PlayerStates.Dodging)
						Speed.X = DODGE_PUSH_SPEED * dirMod;
				}
				else
					Speed.X = PUSH_SPEED * dirMod;
			}

			// Squash & Stretch
			bodySprite.Scale.X = 1.4f;

			TFGame.PlayerInputs[PlayerIndex].Rumble(ENCUMBER_SUBTRACT, 12);
		}

		public void BouncedOn(Player bouncer)
		{
			// Squash & Stretch
			bodySprite.Scale.X = 1.3f;
			bodySprite.Scale.Y = 0.7f;

			// Fling away
			Speed.Y = MAX_FALL;

			// Mean stuff
			if (IsEnemy(bouncer))
				HurtBouncedOn(bouncer.PlayerIndex);
		}

		/// <summary>
		/// Shared by all players; it limits the side-collision sound to once every 5 frames.
		/// </summary>
		private static float collideCounter;

		/// <summary>
		/// Swaps each shielded player's collider for its shield box, tests every pair once, and
		/// restores the saved colliders afterwards. A player moving faster than its width per frame
		/// is also tested half a frame back, so fast players cannot skip past each other.
		/// </summary>
		public static void ResolvePlayerCollisions(Level level)
		{
			if (collideCounter > 0)
				collideCounter -= Engine.TimeMult;

			// Add invis colliders
			Player player;
			foreach (Entity p in level[GameTags.Player])
			{
				player = p as Player;
				if (player.TargetCollider != null)
				{
					wasColliders[player.PlayerIndex] = player.Collider;
					player.Collider = player.TargetCollider;
				}
			}

			for (int i = 0; i < level.Players.Count - 1; i++)
			{
				Player p = level.Players[i] as Player;
				if (!p.Dead && p.State != PlayerStates.Frozen)
				{
					for (int j = i + 1; j < level.Players.Count; j++)
					{
						Player o = level.Players[j] as Player;
						if (!o.Dead && o.State != PlayerStates.Frozen && p.CollideCheck(o))
							PlayerOnPlayer(p, o);
					}

					if (Math.Abs(p.Speed.X) > p.Width)
					{
						Vector2 positionSwept = p.Position - Vector2.UnitX * p.Speed.X * 0.5f;
						for (int j = i + 1; j < level.Players.Count; j++)
						{
							Player o = level.Players[j] as Player;
							if (!o.Dead && p.CollideCheck(o, positionSwept))
								PlayerOnPlayer(p, o);
						}
					}
				}
			}

			foreach (Entity p in level[GameTags.Player])
			{
				player = p as Player;
				if (wasColliders[player.PlayerIndex] != null)
					player.Collider = wasColliders[player.PlayerIndex];
			}

			for (int index = 0; index < wasColliders.Length; index++)
				wasColliders[index] = null;
		}

		/// <summary>
		/// Indexed by PlayerIndex with 4 slots, and cleared at the end of each collision pass.
		/// </summary>
		private static Collider[] wasColliders = new Collider[4];

		/// <summary>
		/// Uses previous-frame tops, with a 240-tall vertical wrap fix for gaps over 200. Tops 10
		/// or more apart mean a stomp by the higher player, as long as the lower one is not being
		/// landed on while rising. Closer tops mean a side bounce for both players.
		/// </summary>
		private static void PlayerOnPlayer(Player a, Player b)
		{
			a.InvisOpacity = b.InvisOpacity = 1f;

			// Y-Wrap fix!
			float aTop = a.Top - a.Speed.Y, bTop = b.Top - b.Speed.Y;
			if (Math.Abs(aTop - bTop) > 200)
			{
				if (aTop > bTop) aTop -= 240;
				else bTop -= 240;
			}

			if (Math.Abs(aTop - bTop) >= 10)
			{
				Player jump, bounced;
				if (aTop < bTop)
				{
					jump = a;
					bounced = b;
				}
				else
				{
					jump = b;
					bounced = a;
				}

				if (jump.Speed.Y >= 0 || bounced.Speed.Y < 0)
				{
					bounced.BouncedOn(jump);

					// Stomping a ducking ally launches like a jump pad.
					jump.Bounce(bounced.Top,
						bounced.State == PlayerStates.Ducking && !jump.IsEnemy(bounced));

					// Trading Arrows
					if (a.Allegiance == b.Allegiance && a.Allegiance != Allegiance.Neutral)
						a.TradeArrow(b);

					// Rumble
					TFGame.PlayerInputs[jump.PlayerIndex].Rumble(0.4f, 15);

					if (jump.State == PlayerStates.Dodging)
					{
						jump.dodgeCurseSatisfied = true;
						jump.Level.Session.MatchStats[jump.PlayerIndex].DodgeStomps++;
					}
					else if (jump.IsHyper)
						jump.Level.Session.MatchStats[jump.PlayerIndex].HyperStomps++;
				}
			}
			else
			{
				// Same level bounce
				if (collideCounter <= 0)
				{
					// The side-collision sound is throttled by collideCounter.
					Sounds.sfx_collide.Play(a.X);
					collideCounter = 5;
				}

				a.SideBouncePlayer(b);
				b.SideBouncePlayer(a);

				// Allies even out arrows. Otherwise a player with no arrows who pushes toward an
				// armed opponent steals one arrow.
				if (a.Allegiance == b.Allegiance && a.Allegiance != Allegiance.Neutral)
					a.TradeArrow(b);
				else if (a.Arrows.Count == 0 && b.Arrows.Count > 0 && a.input.MoveX == Math.Sign(WrapMath.DiffX(a.X, b.X)))
					a.StealArrow(b);
				else if (a.Arrows.Count > 0 && b.Arrows.Count == 0 && b.input.MoveX == Math.Sign(WrapMath.DiffX(b.X, a.X)))
					b.StealArrow(a);
			}
		}

		public void StopSlideSound()
		{
			ArcherData.SFX.WallSlide.Stop(false);
		}

		/// <summary>
		/// Neutral players use per-character particles and team players use team colours.
		/// </summary>
		private ParticleType DustParticleType
		{
			get
			{
				return TeamColor == Allegiance.Neutral ? Particles.PlayerDust[CharacterIndex] : Particles.TeamDust[(int)TeamColor];
			}
		}

		private ParticleType DashParticleType
		{
			get
			{
				return TeamColor == Allegiance.Neutral ? Particles.Dash[CharacterIndex] : Particles.TeamDash[(int)TeamColor];
			}
		}

		private ParticleType HyperJumpParticleType
		{
			get
			{
				return TeamColor == Allegiance.Neutral ? Particles.HyperJump[CharacterIndex] : Particles.TeamHyperJump[(int)TeamColor];
			}
		}

		/// <summary>
		/// Hyper needs canHyper from a dodge cancel, Normal state, and a speed of about 1.9 or
		/// more.
		/// </summary>
		public bool IsHyper { get { return canHyper && State == PlayerStates.Normal && Speed.LengthSquared() >= HYPER_THRESHOLD; } }

		/// <summary>
		/// Returns true if this player is visible from the given point of view.
		/// </summary>
		public bool Detectable(Vector2 from)
		{
			// Hidden only while flashing or dead, or when invisible, unshielded, at 0.6 opacity or
			// less, and more than 30 pixels (900 squared) away.
			return !Flashing && !Dead && (!(Invisible && !HasShield && !(InvisOpacity > 0.6f)) || Vector2.DistanceSquared(Position, from) <= 900f);
		}

		#endregion

		#region Debug

		/// <summary>
		/// Draws the hat, catch and pickup boxes by temporarily setting Collider to each one, then
		/// restores it, and marks the seek point.
		/// </summary>
		public override void DebugRender()
		{
			base.DebugRender();

			// Render current collider
			Collider colTemp = Collider;

			if (HatState != HatStates.NoHat)
			{
				Collider = hatHitbox;
				hatHitbox.Render(Color.Yellow);
			}

			if (State == PlayerStates.Dodging)
			{
				Collider = dodgeCatchHitbox;
				dodgeCatchHitbox.Render(Color.Aqua);
			}

			Collider = arrowPickupHitbox;
			arrowPickupHitbox.Render(Color.Lime);
			Collider = colTemp;

			// Render seeking
			Draw.Rect(X + SeekOffset.X, Y + SeekOffset.Y, 1, 1, Color.Cyan);
		}

		#endregion
	}
}
