/*
 * Runs one archer: each frame Update reads that player's input, refreshes the ground, ice and
 * hot-coal flags, then calls base.Update, which updates the added components, including a
 * StateMachine whose per-state update (Normal, Ducking, Dodging, LedgeGrab, Dying) returns the
 * next state. Movement keeps a per-frame Speed scaled by Engine.TimeMult and moves through
 * MoveH/MoveV with collision callbacks that land, bounce or redirect. After the state runs, Update
 * swaps the collider in turn for collectibles, arrow pickup and hat hits, restoring it each time.
 * Damage entry points either consume the shield or end in Die, which spawns a corpse and removes
 * the entity. The static ResolvePlayerCollisions resolves stomps, side pushes and arrow steals
 * between every pair of live players.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	/// <summary>
	/// Speeds are in pixels per frame and counters in frames, with Y growing downward, so negative
	/// Speed.Y means rising.
	/// </summary>
	public class Player : Actor
	{
		/// <summary>
		/// Added to Speed.Y each airborne frame through Calc.Approach toward the current fall cap,
		/// scaled by Engine.TimeMult and by flapGravity.
		/// </summary>
		public const float GRAVITY = 0.3f;
		public const float MAX_FALL = 2.8f;
		private const float FAST_FALL = 3.5f;
		/// <summary>
		/// Negative because up is negative Y; UpdateAnimation treats any Speed.Y below zero as the
		/// jump pose.
		/// </summary>
		private const float JUMP = -3.2f;
		/// <summary>
		/// Used when Jump finds a JumpPad under the player or is forced, and NormalUpdate emits
		/// pad-trail particles whenever Speed.Y is below JUMP.
		/// </summary>
		private const float JUMP_ONPAD = -4.3f;
		private const float JUMP_HBOOST = 0.5f;
		/// <summary>
		/// Gravity is halved while Speed.Y &lt;= 1, canVarJump is set and jump is held (or
		/// autoBounce is on), so holding jump gives a higher arc.
		/// </summary>
		private const float VARJUMP_MULT = 0.5f;
		/// <summary>
		/// jumpGraceCounter is refilled to this on every grounded frame, so a jump still counts for
		/// six frames after walking off an edge.
		/// </summary>
		private const int JUMP_GRACE = 6;

		/// <summary>
		/// Target horizontal speed for held input; above it in the same direction the speed falls
		/// only by RUN_DECCEL per frame instead of snapping back.
		/// </summary>
		private const float MAX_RUN = 1.5f;
		private const float RUN_ACCEL = 0.15f;
		private const float RUN_DECCEL = 0.03f;
		private const float AIR_RUN_ACCEL = 0.1f;
		private const float FRICTION = 0.2f;
		private const float AIR_FRICTION = 0.14f;
		private const float AIMING_MAX_RUN = 0;
		/// <summary>
		/// Scales how much horizontal speed a landing removes in OnCollideV, and is also the Y
		/// squash set when a dodge starts.
		/// </summary>
		private const float LAND_H_MULT = 0.6f;
		/// <summary>
		/// Crawl speed used only when the player is ducking under a ceiling and cannot stand.
		/// </summary>
		private const float DUCK_SLIDE_SPEED = 0.8f;
		private const float DUCK_FRICTION = 0.4f;
		private const int JUMP_BUFFER = 6; //Holy shit, buffering jumps

		/// <summary>
		/// Horizontal speeds given by SideBouncePlayer, chosen by whether the other player is
		/// walking, dodging, dodge-sliding or super dodging.
		/// </summary>
		private const float PUSH_SPEED = 1.8000001f;
		private const float DODGE_PUSH_SPEED = 2.6999998f;
		private const float SLIDE_PUSH_SPEED = 3.6000001f;
		private const float SUPER_PUSH_SPEED = 4.5f;

		/// <summary>
		/// Horizontal speed added per coal bounce in the held direction, with the result clamped to
		/// COALS_MAX_RUN.
		/// </summary>
		private const float COALS_ACCEL = 0.3f;
		private const float COALS_MAX_RUN = 3f;
		private const int COALS_LEDGE_TIME = 30;

		/// <summary>
		/// How many pixels past the hitbox side CanWallJump and CanDodgeWallJump probe for a wall.
		/// </summary>
		private const int WALLJUMP_CHECK = 2;
		private const int WALLJUMP_TIME = 12;
		private const float WALLJUMP = -3.2f;
		/// <summary>
		/// wallStickMax starts here and grows by WALLSTICK_ADD per frame of sliding up to
		/// WALLSTICK_MAX_FALL; for example after 50 frames at TimeMult 1 the slide cap is 0.5 + 0.5
		/// = 1.0.
		/// </summary>
		private const float WALLSTICK_START = 0.5f;
		private const float WALLSTICK_ADD = 0.01f;
		private const float WALLSTICK_MAX_FALL = 1.6f;

		/// <summary>
		/// Squared so FindAutoLockAngle can compare against Vector2.DistanceSquared without a
		/// square root; this is 36 pixels, 1296 squared.
		/// </summary>
		private const float AUTO_LOCK_DIST_SQ = 36 * 36;
		/// <summary>
		/// 65 degrees in radians, the widest gap between aim and target that auto-lock accepts.
		/// </summary>
		private const float AUTO_LOCK_MAX_ANGLE = (float)Math.PI / 180 * 65;

		/// <summary>
		/// Dodge speed is multiplied by 0.85^TimeMult each dodge frame; from 5.5 it is about 5.5 ×
		/// 0.039 ≈ 0.21 after 20 frames.
		/// </summary>
		private const float DODGE_MULT = 0.85f;
		private const float DODGE_SPEED = 5.5f;
		private const float DODGE_SLIDE_SPEED_MULT = 1.4f;
		private const float DODGE_SUPER_SPEED_MULT = 1.8f;
		private const int DODGE_TIME = 20;
		/// <summary>
		/// Frames after leaving a dodge before dodgeCooldown clears and another dodge is allowed.
		/// </summary>
		private const int DODGE_COOLDOWN = 25;
		/// <summary>
		/// While dodgeCooldown is true, run acceleration in NormalUpdate is multiplied by this.
		/// </summary>
		private const float DODGE_COOLDOWN_MULT = 0.8f;
		/// <summary>
		/// Grace frames granted when a dodge starts on the ground, so a jump can cancel it into a
		/// normal jump.
		/// </summary>
		private const int DODGE_JUMP_COUNTER = 12;
		private const int DODGE_NOWALL_UP_TIME = 25;
		private const int DODGE_NOWALL_SIDE_TIME = 16;
		private const int DODGE_CATCH_DELAY = 10;
		/// <summary>
		/// Compared with the remaining dodgeEndCounter in DodgeWallJump to choose between a dodge
		/// wall jump and a plain wall jump.
		/// </summary>
		private const int DODGE_WALLJUMP_LIMIT = 12;
		private const float DODGE_JUMP_SPEED_MAX = 1.8f;
		/// <summary>
		/// A slide jump from at least this horizontal speed is set to DODGE_SLIDE_JUMP_SPEED_SET in
		/// the slide direction.
		/// </summary>
		private const float DODGE_SLIDE_JUMP_SPEED_MIN = 1.75f;
		private const float DODGE_SLIDE_JUMP_SPEED_SET = 2.8f;
		private const int DODGE_SLIDE_JUMP_AUTOMOVE_TIME = 16;

		/// <summary>
		/// Added to slipperyControl each airborne frame without TimeMult, so control returns from 0
		/// to full in 10 frames.
		/// </summary>
		private const float SLIPPERY_RETURN_RATE = 0.1f;
		/// <summary>
		/// Acceleration and friction factor at zero slipperyControl; NormalUpdate lerps from this
		/// to 1 as control returns.
		/// </summary>
		private const float SLIPPERY_ACCEL_MULT = 0.35f;

		/// <summary>
		/// Magnitude of the knockback vector set when a hit is blocked by a shield or ignored.
		/// </summary>
		public const float HURT_BOUNCE = 3.2f;

		/// <summary>
		/// Vertical offset between the probed ledge height and where GrabLedge places Y.
		/// </summary>
		private const int LEDGE_OFFSET = 2;
		private const int LEDGE_CHECK_X = 2;
		private const int LEDGE_CHECK_Y = 10;
		private const float LEDGE_HOP = -2.2f;
		private const int LEDGE_RELEASE_GRACE = 12;

		/// <summary>
		/// DoSquish tries the eight neighbours this many pixels away when crushed, and an upward
		/// crush lifts the corpse by the same amount.
		/// </summary>
		private const int SQUISH_WIGGLE = 6;
		private const int LOSE_SHIELD_FLASH_TIME = 30;
		private const float WINGS_JUMP = -1.4f;
		private const float WINGS_MAX_FALL = 0.8f;
		/// <summary>
		/// Downward speed given when a wing-flapping player hits a ceiling, with WINGS_BOUNCE_TIME
		/// frames before another wing jump is allowed.
		/// </summary>
		private const float WINGS_ROOF_BOUNCE = 1.5f;
		private const int WINGS_BOUNCE_TIME = 4;
		/// <summary>
		/// Rate flapGravity climbs back toward 1 while below 0.5; above that it climbs by 0.048 per
		/// frame.
		/// </summary>
		private const float GRAVITY_RETURN = 0.012f;
		private const int ARROWS_MAX = 6;
		private const int SPAWN_TIME = 30;
		private const int SPAWN_FLASH = 120;
		/// <summary>
		/// Burn duration for FireControl; the same value is also the invisibility delay and the
		/// snore interval.
		/// </summary>
		public const int BURN_TIME = 60;
		/// <summary>
		/// Frames of burning after which a winged player loses the wings.
		/// </summary>
		private const int WINGS_BURN_TIME = 30;

		/// <summary>
		/// Arrow spawn point and aimer position relative to Position.
		/// </summary>
		public static readonly Vector2 ArrowOffset = new Vector2(0, -1);
		public static readonly Vector2 NormalSeekOffset = Vector2.Zero;
		/// <summary>
		/// Seek offset used while the low ducking hitbox is active.
		/// </summary>
		public static readonly Vector2 DuckSeekOffset = new Vector2(0, 5);

		public static readonly Color[] Colors = new Color[]
		{
			Calc.HexToColor("00B800"),
			Calc.HexToColor("3C9FFC"),
			Calc.HexToColor("F878F8"),
			Calc.HexToColor("EF8C21"),
			Calc.HexToColor("E5E5E5"),
			Calc.HexToColor("F2FF00"),
			Calc.HexToColor("00FFF6"),
			Calc.HexToColor("7A42FF")
		};
		/// <summary>
		/// Indexed by CharacterIndex for the catch shine of a player not on a team.
		/// </summary>
		public static readonly Color[] LightColors = new Color[]
		{
			Calc.HexToColor("45E045"),
			Calc.HexToColor("90C7F9"),
			Calc.HexToColor("F8B8F8"),
			Calc.HexToColor("FFB15E"),
			Calc.HexToColor("FFFFFF"),
			Calc.HexToColor("FFFF66"),
			Calc.HexToColor("6DFFF6"),
			Calc.HexToColor("A77FFF")
		};
		/// <summary>
		/// Indexed by (int)TeamColor for the catch shine of a team player.
		/// </summary>
		public static readonly Color[] TeamColors = new Color[]
		{
            Calc.HexToColor("A4E4FC"),
            Calc.HexToColor("FF6338"),
		};
		public static readonly Color[] TeamDarkColors = new Color[]
		{
            Calc.HexToColor("3CBCFC"),
            Calc.HexToColor("AD4126"),
		};
		public static readonly Color[] LightBarColors = new Color[]
		{
			Color.Green,
			Color.Blue,
			Color.DeepPink,
			Color.OrangeRed,
			Color.White,
			Color.Yellow,
			Color.Cyan,
			new Color(0.5f, 0, 0.7f)
		};

		/// <summary>
		/// Indexed by CharacterIndex; ColdBreath multiplies X by Facing so the breath appears in
		/// front of the face.
		/// </summary>
		private static readonly Vector2[] BreathOffsets = new Vector2[8]
		{
			new Vector2(10, -6),
			new Vector2(10, -4),
			new Vector2(10, -5),
			new Vector2(10, -6),
			new Vector2(10, -6),
			new Vector2(10, -3),
			new Vector2(10, -6),
			new Vector2(10, -6)
		};
		/// <summary>
		/// Breath offsets used while ducking or dodge-sliding, where the head is lower.
		/// </summary>
		private static readonly Vector2[] DuckingBreathOffsets = new Vector2[8]
		{
			new Vector2(10, 0),
			new Vector2(10, 1),
			new Vector2(10, 0),
			new Vector2(10, 2),
			new Vector2(10, 0),
			new Vector2(10, 2),
			new Vector2(10, 0),
			new Vector2(10, 0)
		};
		/// <summary>
		/// Base breath interval per character; Added only creates the breath alarm when the entry
		/// is above zero, so the -1 entry disables breath.
		/// </summary>
		private static readonly int[] BreathTimes = new int[8]
		{
			120, 150, 90, 180, 120, 200, 100, -1
		};

		/// <summary>
		/// Its value name is part of the head sprite key built in InitHead, so the names must match
		/// sprite data entries.
		/// </summary>
		public enum HatState
		{
			NoHat,
			Normal,
			Crown
		}

		/// <summary>
		/// Order matters: CanTarget, CanHurt and CanHurtIgnoreDodge compare with &lt; Frozen and
		/// &lt; Dodging, so reordering changes who can be hit.
		/// </summary>
		public enum PlayerStates
		{
			Normal,
			LedgeGrab,
			Ducking,
			Dodging,
			Dying,
			Frozen,
		}

		public int PlayerIndex { get; private set; }
		public Facing Facing { get; private set; }

		public bool OnGround { get; private set; }

		public ArrowHUD ArrowHUD { get; private set; }
		public PlayerIndicator Indicator { get; private set; }

		public ArrowList Arrows { get; private set; }
		public bool Dead { get; private set; }
		public Allegiance TeamColor { get; private set; }

		private StateMachine state;
		/// <summary>
		/// Snapshot replaced each Update only when this player's input source is non-null;
		/// otherwise the previous snapshot is reused.
		/// </summary>
		private InputState input;
		private Scheduler scheduler;

		/// <summary>
		/// Copy of the move input whose X is overridden by autoMove during forced moves after wall
		/// and ledge jumps.
		/// </summary>
		private Vector2 moveAxis;
		/// <summary>
		/// Set by every kind of jump and cleared by a dodge; gates the half gravity of a held jump.
		/// </summary>
		private bool canVarJump;
		/// <summary>
		/// Toggled by the flash callbacks; while false DoWrapRender hides every sprite so the
		/// player blinks.
		/// </summary>
		private bool drawSelf;

		public PlayerHair Hair { get; private set; }
		private Player.HatState hatState;
		public float AimDirection { get; private set; }
		private bool aiming;
		private Arrow deathArrow;
		private bool onHotCoals;

		/// <summary>
		/// -1, 0 or +1 for the wall side being slid on, set in NormalUpdate and read by IsRiding
		/// and UpdateAnimation.
		/// </summary>
		public int Cling { get; private set; }

		/// <summary>
		/// Frame counters tested as conditions and counted down by explicit Update calls in the
		/// code that owns each one.
		/// </summary>
		private Counter jumpGraceCounter;
		private Counter jumpBufferCounter;
		private Counter dodgeCatchCounter;
		private Counter flapBounceCounter;
		private Counter dodgeEndCounter;
		private Counter wingsFireCounter;
		private Counter dyingCounter;

		public FireControl Fire { get; private set; }

		/// <summary>
		/// Head origin Y for each body frame, read from the body sprite data; Added lowers every
		/// entry by 5 under the big heads variant.
		/// </summary>
		private int[] headYOrigins;
		private Sprite<string> bodySprite;
		private Sprite<string> headSprite;
		private Sprite<string> bowSprite;
		private PlayerShield shield;
		private PlayerWings wings;
		private Sprite<int> aimer;
		private DeathCountdown deathCountdown;
		private float baseHeadScale = 1;
		/// <summary>
		/// Bow Y positions for normal aim and for aiming straight down.
		/// </summary>
		private int bowY;
		private int bowDownY;
		private bool gliding;
		private bool slideHead;

		/// <summary>
		/// Current wall-slide fall cap, reset on the ground and by wall jumps, grown while sliding.
		/// </summary>
		private float wallStickMax = WALLSTICK_START;
		/// <summary>
		/// Gravity multiplier: a wing flap sets it to 0 and NormalUpdate lets it climb back to 1.
		/// </summary>
		private float flapGravity = 1f;

		/// <summary>
		/// Several hitboxes are kept and swapped into Collider; normalHitbox is 8 wide and 14 tall.
		/// </summary>
		private WrapHitbox normalHitbox;
		private WrapHitbox duckingHitbox;
		private WrapHitbox arrowPickupHitbox;
		private WrapHitbox dodgeCatchHitbox;
		private WrapHitbox hatHitbox;
		private WrapHitbox shieldHitbox;

		/// <summary>
		/// The four corner pixels of each hitbox, with right and bottom corners pulled in by one so
		/// they stay inside; swapped with the hitbox.
		/// </summary>
		private Vector2[] normalExplosionChecks;
		private Vector2[] duckingExplosionChecks;

		public Vector2 Speed;
		/// <summary>
		/// Last solid stood on, checked by Jump for a JumpPad and cleared on ledge grab.
		/// </summary>
		private Solid lastPlatform;
		/// <summary>
		/// Nonzero forces moveAxis.X to this value until a scheduled FinishAutoMove sets it back to
		/// 0.
		/// </summary>
		private int autoMove;
		/// <summary>
		/// True from EnterDodge until the DodgeCooldown action scheduled by LeaveDodge runs.
		/// </summary>
		private bool dodgeCooldown;
		/// <summary>
		/// Acts like a held jump for variable gravity, and is dropped once the player starts
		/// falling.
		/// </summary>
		private bool autoBounce;
		/// <summary>
		/// Direction a release from a ledge pushes toward; a grace jump uses it only while input
		/// still holds that way.
		/// </summary>
		private int graceLedgeDir;
		/// <summary>
		/// Lets EnterDucking skip its squash and sound when the duck follows a dodge slide.
		/// </summary>
		private bool wasDodgeSliding;

		private Alarm breathAlarm;

		/// <summary>
		/// -1 marks a fresh aim so the first aiming frame does not play the aim-change sound.
		/// </summary>
		private float lastAimDirection = -1;
		/// <summary>
		/// Set when aiming starts from a duck so NormalUpdate does not drop straight back into
		/// Ducking while down is still held.
		/// </summary>
		private bool startAimingDown;
		/// <summary>
		/// 0 on ice or slippery floors, 1 for full control; NormalUpdate turns it into the slip
		/// factor.
		/// </summary>
		private float slipperyControl = 1;

		/// <summary>
		/// Set by catching an arrow or stomping during a dodge; with the cursed dodges variant,
		/// leaving a dodge without it kills the player.
		/// </summary>
		private bool dodgeCurseSatisfied;
		/// <summary>
		/// Launch velocity of the current dodge, reversed as the death push of a cursed dodge.
		/// </summary>
		private Vector2 dodgeSpeed;
		/// <summary>
		/// Arrow caught but dropped for lack of room, so the same dodge cannot catch it again
		/// straight away.
		/// </summary>
		private Arrow lastCaught;

		/// <summary>
		/// Cycles 0..3 while sleeping; the loop sound and unlock run each time it is 0.
		/// </summary>
		private int snoreIndex;
		public bool DodgeSliding { get; private set; }

		public bool Invisible;
		/// <summary>
		/// Current draw alpha, faded in Update toward TargetInvisibleOpacity while invisible and
		/// back to 1 otherwise.
		/// </summary>
		public float InvisOpacity = 1;
		public static float[] InvisibleOpacities;
		public const float INVIS_BASE_OPACITY = 0.2f;
		public const float INVIS_CHANGE_OPACITY = 0.1f;

		/// <summary>
		/// Frames spent in Dying, during which a dodge press catches the killing arrow.
		/// </summary>
		public const int DYING_FRAMES = 3;

		/// <summary>
		/// Stored once so every MoveH/MoveV call passes the same delegate instead of creating one
		/// from the method group each call.
		/// </summary>
		private Action<Solid> onCollideH;
		private Action<Solid> onCollideV;
		private Action<Solid> onDodgeCollideH;
		private Action<Solid> onDodgeCollideV;


		/// <summary>
		/// With frozen left true the player starts in Frozen and does not move until OnRoundStart
		/// switches to Normal.
		/// </summary>
		public Player(int playerIndex, Vector2 position, Allegiance allegiance, Allegiance teamColor, PlayerInventory inventory, HatState hatState, bool frozen = true)
			: base(position)
		{
			PlayerIndex = playerIndex;
			Tag(GameTags.Player, GameTags.ExplosionCollider, GameTags.LightSource);
			LightRadius = 50;

			EnableTarget(true, 100, allegiance);
			Depth = -100;
			ScreenWrap = true;
			drawSelf = true;
			TeamColor = teamColor;

			// The quiver starts from the inventory arrows.
			Arrows = new ArrowList(inventory.Arrows);

			Add(scheduler = new Scheduler());
			Fire = new FireControl(true, Vector2.UnitY * 4, new Vector2(4, 6), BURN_TIME);
			// Burning starts the wing burn counter; Update counts it down only while on fire and
			// removes the wings at zero.
			Fire.OnStart = () =>
			{
				if (HasWings)
					wingsFireCounter.Set(WINGS_BURN_TIME);
			};
			Add(Fire);

			// The normal hitbox starts as Collider; the others are swapped in only for the
			// duration of a check.
			Collider = normalHitbox = new WrapHitbox(8, 14, -4, -6);
			shieldHitbox = new WrapHitbox(16, 18, -8, -10);
			duckingHitbox = new WrapHitbox(8, 6, -4, 2);
			arrowPickupHitbox = new WrapHitbox(22, 30, -11, -16);
			dodgeCatchHitbox = new WrapHitbox(12, 16, -6, -8);
			hatHitbox = new WrapHitbox(8, 7, -4, -2);
			SeekOffset = NormalSeekOffset;
			normalExplosionChecks = ExplosionCheckOffsets = new Vector2[]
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

			// Frozen has no update or enter callback; leaving it only stops the spawn flashing
			// begun in Added.
			state = new StateMachine(frozen ? (int)PlayerStates.Frozen : (int)PlayerStates.Normal);
			state.SetCallbacks((int)PlayerStates.Normal, NormalUpdate, null, null);
			state.SetCallbacks((int)PlayerStates.Dodging, DodgingUpdate, EnterDodge, LeaveDodge);
			state.SetCallbacks((int)PlayerStates.Ducking, DuckingUpdate, EnterDucking, LeaveDucking);
			state.SetCallbacks((int)PlayerStates.LedgeGrab, LedgeGrabUpdate, EnterLedgeGrab, LeaveLedgeGrab);
			state.SetCallbacks((int)PlayerStates.Dying, DyingUpdate, EnterDying, LeaveDying);
			state.SetCallbacks((int)PlayerStates.Frozen, null, null, StopFlashing);
			Add(state);

			jumpGraceCounter = new Counter();
			jumpBufferCounter = new Counter();
			dodgeCatchCounter = new Counter();
			flapBounceCounter = new Counter();
			dodgeEndCounter = new Counter();
			wingsFireCounter = new Counter();
			dyingCounter = new Counter();

			// Sprite data is keyed by character index, and these XML nodes supply head origins,
			// bow Y and team textures.
			XmlElement bodyXML = TFGame.SpriteData.GetXML("PlayerBody" + CharacterIndex);
			XmlElement bowXML = TFGame.SpriteData.GetXML("PlayerBow" + CharacterIndex);

			// The StartNoHat setting only replaces a normal hat; a crown is kept.
			if (TFGame.StartNoHat[PlayerIndex] && hatState == HatState.Normal)
				this.hatState = HatState.NoHat;
			else
				this.hatState = hatState;
			
			aimer = TFGame.SpriteData.GetSpriteInt("PlayerAimers");
			aimer.Visible = false;
			aimer.Position = ArrowOffset;
			Add(aimer);

			Add(wings = new PlayerWings(this));

			Add(bodySprite = TFGame.SpriteData.GetSpriteString("PlayerBody" + CharacterIndex));
			bodySprite.Play("stand");
			headYOrigins = Calc.ReadCSVInt(bodyXML["HeadYOrigins"].InnerText);
			InitHead();

			Add(bowSprite = TFGame.SpriteData.GetSpriteString("PlayerBow" + CharacterIndex));
			SetBowRotation();
			// Read after SetBowRotation so bowY holds the sprite's configured Y, used again in
			// UpdateAnimation.
			bowY = (int)bowSprite.Y;
			bowDownY = Calc.ChildInt(bowXML, "DownY");

			Add(shield = new PlayerShield(this));

			// Team games swap in the team-coloured body and bow textures; the head gets its own in
			// InitHead.
			if (teamColor == Allegiance.Blue)
			{
				bodySprite.SwapSubtexture(TFGame.Atlas[Calc.ChildText(bodyXML, "BlueTexture")]);
				bowSprite.SwapSubtexture(TFGame.Atlas[Calc.ChildText(bowXML, "BlueTexture")]);
			}
			else if (TeamColor == Allegiance.Red)
			{
				bodySprite.SwapSubtexture(TFGame.Atlas[Calc.ChildText(bodyXML, "RedTexture")]);
				bowSprite.SwapSubtexture(TFGame.Atlas[Calc.ChildText(bowXML, "RedTexture")]);
			}

			slideHead = Calc.ChildBool(bodyXML, "SlideHead", true);
			
			// Every collected or collided entity is cast to LevelEntity and told about this
			// player.
			playerColliderDo = (e) =>
			{
				(e as LevelEntity).OnPlayerCollide(this);
			};
			onCollideH = OnCollideH;
			onCollideV = OnCollideV;
			onDodgeCollideH = OnCollideHDodging;
			onDodgeCollideV = OnCollideVDodging;

			// Gains are staggered by player index; for example player 2 gets the shield after 20 +
			// 20 = 40 frames and wings after 60.
			if (inventory.Shield)
				scheduler.ScheduleAction(() => { HasShield = true; }, DODGE_TIME + 10 * PlayerIndex);
			
			if (inventory.Wings)
				scheduler.ScheduleAction(wings.Gain, 40 + 10 * PlayerIndex);
			
			if (inventory.Invisible)
				scheduler.ScheduleAction(() => { Invisible = true; }, BURN_TIME);

			Add(ArrowHUD = new ArrowHUD());

			Add(Indicator = new PlayerIndicator(Vector2.Zero, PlayerIndex, hatState == HatState.Crown));

			// Each screen wrap adds to the match stats.
			OnWrap = () =>
			{
				Level.Session.MatchStats[PlayerIndex].ScreenWraps++;
			};
		}

		private Action<Entity> playerColliderDo;

		/// <summary>
		/// Maps the player slot to the chosen character, which picks sprites, sounds, particles and
		/// colours.
		/// </summary>
		public int CharacterIndex { get { return TFGame.Characters[PlayerIndex]; } }

		/// <summary>
		/// Aim at or beyond ±90° counts as left: the bow is mirrored and turned by π so it still
		/// points along the aim; aiming left at π gives rotation 2π, drawn like 0 but mirrored.
		/// </summary>
		private void SetBowRotation()
		{
			if (AimDirection >= (float)(Math.PI / 2) || AimDirection < -(float)(Math.PI / 2)) // left
			{
				bowSprite.Scale.X = -1;
				bowSprite.Rotation = AimDirection + (float)Math.PI;
			}
			else
			{
				bowSprite.Scale.X = 1;
				bowSprite.Rotation = AimDirection;
			}
		}

		/// <summary>
		/// The head sprite key depends on hatState, so a hat change rebuilds the sprite and carries
		/// over the current animation and frame.
		/// </summary>
		private void InitHead()
		{
			var anim = "idle";
			var animFrame = 0;
			if (headSprite != null)
			{
				anim = headSprite.CurrentAnimID;
				animFrame = headSprite.AnimationFrame;
				Remove(headSprite);
			}
			Add(headSprite = TFGame.SpriteData.GetSpriteString("PlayerHead" + hatState + CharacterIndex));
			headSprite.Play(anim, animFrame);
			if (hatState == HatState.Normal)
			{
				if (TeamColor == Allegiance.Blue)
				{
					Subtexture subtext = TFGame.Atlas[Calc.ChildText(TFGame.SpriteData.GetXML("PlayerHead" + hatState + CharacterIndex), "BlueTexture")];
					headSprite.SwapSubtexture(subtext);
				}
				else if (TeamColor == Allegiance.Red)
				{
					Subtexture subtext = TFGame.Atlas[Calc.ChildText(TFGame.SpriteData.GetXML("PlayerHead" + hatState + CharacterIndex), "RedTexture")];
					headSprite.SwapSubtexture(subtext);
				}
			}
		}

		/// <summary>
		/// Picks body and bow animations from state first, then from cling, glide, ground and
		/// vertical speed, in that priority.
		/// </summary>
		private void UpdateAnimation()
		{
			aimer.Rotation = AimDirection;
			SetBowRotation();
			aimer.Visible = Aiming;

			if (State == PlayerStates.Dodging)
			{
				if (DodgeSliding)
				{
					switch (hatState)
					{
						case HatState.Normal:
							bodySprite.Play("slide_normal");
							break;
						case HatState.NoHat:
							bodySprite.Play("slide_nohat");
							break;
						case HatState.Crown:
							bodySprite.Play("slide_crown");
							break;
					}
				}
				else
					bodySprite.Play("dodge");
				bowSprite.Visible = false;
			}
			else if (State == PlayerStates.Ducking)
			{
				bodySprite.Play("duck");
				bowSprite.Visible = false;
			}
			else if (State == PlayerStates.LedgeGrab)
			{
				bodySprite.Play("ledge");
				bowSprite.Visible = false;
			}
			else
			{
				bowSprite.Visible = true;

				// Only an aim of exactly π/2 (straight down) moves the bow to its lower position.
				if (AimDirection == (float)(Math.PI / 2))
					bowSprite.Y = bowDownY;
				else
					bowSprite.Y = bowY;

				// Clinging while not rising shows the ledge pose with the bow hidden.
				if (Cling != 0 && Speed.Y >= 0)
				{
					bowSprite.Visible = false;
					bodySprite.Play("ledge");
				}
				else if (gliding)
				{
					bodySprite.Play("glide");
				}
				else if (OnGround)
				{
					// Below 0.315 px/frame counts as standing, so slow drift does not play the run
					// cycle.
					if (Math.Abs(Speed.X) <= 0.315f)
						bodySprite.Play("stand");
					else
						bodySprite.Play("run");
				}
				else if (Speed.Y < 0)
				{
					bodySprite.Play("jump");
				}
				else
				{
					bodySprite.Play("fall");
				}

				if (Aiming)
				{
					if (Arrows.Count > 0)
					{
						bowSprite.Play("drawn");
					}
					else
					{
						bowSprite.Play("drawnEmpty");
					}
				}
				else
				{
					bowSprite.Play("idle");
				}
			}
		}

		/// <summary>
		/// Called from DoWrapRender after body scale has been multiplied by Facing, so head and
		/// hair follow the flipped body.
		/// </summary>
		private void UpdateHead()
		{
			if (Hair)
			{
				// Hair sits 3 px behind the face and at the current frame's head height, scaled
				// with the body squash.
				Hair.Position.X = -(int)Facing * 3;
				Hair.Position.Y = 12 - headYOrigins[bodySprite.CurrentFrame] * bodySprite.Scale.Y;
				// Big heads move the hair a further 2 px back and 6 px up.
				if (baseHeadScale == 2)
				{
					Hair.Position.X -= (int)Facing * 2;
					Hair.Position.Y -= 6;
				}
			}

			// Head origin follows the body frame so the head bobs with the body animation.
			headSprite.Origin.Y = headYOrigins[bodySprite.CurrentFrame];
			if (State == PlayerStates.Ducking)
			{
				headSprite.Play("duck");
			}
			else if (OnGround || State == PlayerStates.LedgeGrab || Math.Abs(Speed.Y) < 1)
			{
				// Within each set, aiming against the facing looks back first, then aim Y at or
				// past ±0.5 looks up or down.
				if (Math.Sign(input.AimAxis.X) == -(int)Facing)
				{
					headSprite.Play("lookBack");
				}
				else if (input.AimAxis.Y <= -0.5f)
				{
					headSprite.Play("lookUp");
				}
				else if (input.AimAxis.Y >= 0.5f)
				{
					headSprite.Play("lookDown");
				}
				else
				{
					headSprite.Play("idle");
				}
			}
			else if (Speed.Y < 0)
			{
				if (Math.Sign(input.AimAxis.X) == -(int)Facing)
				{
					headSprite.Play("lookBackJump");
				}
				else if (input.AimAxis.Y <= -0.5f)
				{
					headSprite.Play("lookUpJump");
				}
				else if (input.AimAxis.Y >= 0.5f)
				{
					headSprite.Play("lookDownJump");
				}
				else
				{
					headSprite.Play("idleJump");
				}
			}
			else
			{
				if (Math.Sign(input.AimAxis.X) == -(int)Facing)
				{
					headSprite.Play("lookBackFall");
				}
				else if (input.AimAxis.Y <= -0.5f)
				{
					headSprite.Play("lookUpFall");
				}
				else if (input.AimAxis.Y >= 0.5f)
				{
					headSprite.Play("lookDownFall");
				}
				else
				{
					headSprite.Play("idleFall");
				}
			}
		}

		public PlayerStates State
		{
			get { return (PlayerStates)state.State; }
			set { state.State = (int)value; }
		}

		/// <summary>
		/// A player added after the level began gets SceneBegin here, since it missed the scene's
		/// own call.
		/// </summary>
		public override void Added()
		{
			base.Added();
			if (Level.HasBegun)
				SceneBegin();
			if (State == PlayerStates.Frozen)
				Flash();
			if (Level.Session.MatchSettings.Variants.StealthArchers[PlayerIndex])
				Untag(GameTags.LightSource);
			// Big heads double head scale and raise every head origin by 5 px in this player's
			// array.
			if (Level.Session.MatchSettings.Variants.BigHeads[PlayerIndex])
			{
				baseHeadScale = 2;
				for (int i = 0; i < headYOrigins.Length; i++)
					headYOrigins[i] -= 5;
			}
			if (CharacterIndex == (int)PlayerCharacters.Ninja)
			{
				Hair = new PlayerHair(this, new Vector2(0, -6), baseHeadScale);
				if (hatState == HatState.Normal)
					Hair.Visible = false;
			}

			if (hatState == HatState.Crown)
				Level.Session.MatchStats[PlayerIndex].CrownSpawns++;

			// Breath delay is index × 10 + base + 0..9 frames; for example player 1 with a base of
			// 150 first breathes after 160–169 frames.
			if (Level.Session.MatchSettings.LevelSystem.Theme.Cold && BreathTimes[CharacterIndex] > 0)
			{
				breathAlarm = Alarm.Create(Alarm.AlarmMode.Persist, ColdBreath, PlayerIndex * 10 + BreathTimes[CharacterIndex] + Calc.Random.Next(10), true);
				Add(breathAlarm);
			}

			if (Level.Session.MatchSettings.Variants.ShowDodgeCooldown[PlayerIndex])
			{
				Add(new CooldownDisplay(new Vector2(0, -10), () =>
				{
					return dodgeCooldown;
				}));
			}

			if (Level.Session.RoundLogic is QuestRoundLogic)
				(Level.Session.RoundLogic as QuestRoundLogic).Respawning[PlayerIndex] = false;
		}

		/// <summary>
		/// Runs when the alarm fires and on hard landings; the FramesLeft test skips calls while
		/// the alarm was restarted less than about DODGE_TIME frames ago.
		/// </summary>
		private void ColdBreath()
		{
			if (breathAlarm == null || Aiming || breathAlarm.FramesLeft >= BreathTimes[CharacterIndex] - DODGE_TIME)
				return;

			Vector2 offset;
			if (State == PlayerStates.Ducking ||
				(State == PlayerStates.Dodging && DodgeSliding))
			{
				offset = DuckingBreathOffsets[CharacterIndex];
			}
			else
			{
				offset = BreathOffsets[CharacterIndex];
			}
			offset.X *= (int)Facing;
			var breath = Cache.Create<PlayerBreath>();
			breath.Init(Position + offset, this, (int)Facing);
			Level.Add(breath);

			// Next interval is base plus 0..9 frames, doubled while ducking.
			var offseting = BreathTimes[CharacterIndex] + Calc.Random.Next(10);
			if (State == PlayerStates.Ducking)
				offseting *= 2;
			breathAlarm.Start(offseting);
		}

		/// <summary>
		/// Stops the wall-slide loop and releases a frozen death arrow so neither outlives the
		/// player.
		/// </summary>
		public override void Removed()
		{
			base.Removed();
			Sounds.char_wallslide[CharacterIndex].Stop();
			if (deathArrow != null)
				deathArrow.Unfreeze();
		}

		/// <summary>
		/// Faces the centre of a 320-wide screen, then turns around if a solid is 12 px ahead and
		/// none is 12 px behind.
		/// </summary>
		public override void SceneBegin()
		{
			// Face whatever direction is most open
			Facing = X > 320 / 2 ? Facing.Left : Facing.Right;
			if (CollideCheck(GameTags.Solid, X + (int)Facing * 12, Y) && !CollideCheck(GameTags.Solid, X + (int)Facing * -12, Y))
				Facing = (Facing)(-(int)Facing);
			AimDirection = (Facing == Facing.Left ? (float)Math.PI : 0);

			// A frozen player still needs the ground flag and pose for the first drawn frame.
			if (State == PlayerStates.Frozen)
			{
				OnGround = CollideCheck(GameTags.Solid, Position + Vector2.UnitY);
				UpdateAnimation();
			}
		}

		public void OnRoundStart()
		{
			if (State == PlayerStates.Frozen)
				State = PlayerStates.Normal;
		}

		/// <summary>
		/// With Indicator null HUDRender draws the arrow HUD instead.
		/// </summary>
		public void RemoveIndicator()
		{
			Remove(Indicator);
			Indicator = null;
			ArrowHUD.ShowAtStart();
		}

		/// <summary>
		/// Opacity an invisible player fades down to: 0.5 in last man standing, else a
		/// per-character entry or a fixed entry for blue or the other team.
		/// </summary>
		private float TargetInvisibleOpacity
		{
			get
			{
				if (Level.Session.MatchSettings.Mode == MatchSettings.GameModes.LastManStanding)
					return 0.5f;
				if (TeamColor == Allegiance.Neutral)
					return InvisibleOpacities[CharacterIndex];
				else if (TeamColor == Allegiance.Blue)
					return InvisibleOpacities[1];
				return InvisibleOpacities[8];
			}
		}

		/// <summary>
		/// Player-only solids are enabled at the start and disabled before every return, so they
		/// block only during this player's update.
		/// </summary>
		public override void Update()
		{
			ref MatchStats match = ref Level.Session.MatchStats[PlayerIndex];
			match.FramesAlive += Engine.TimeMult;

			EnableSolids();

			// Aiming shows an invisible player at once; otherwise opacity drops 0.02 per frame,
			// for example from 1 to 0.2 in 40 frames.
			if (Invisible)
			{
				if (Aiming)
					InvisOpacity = 1;
				else
					InvisOpacity = Math.Max(InvisOpacity - 0.02f * Engine.TimeMult, TargetInvisibleOpacity);
			}
			else
			{
				InvisOpacity = Math.Min(InvisOpacity + INVIS_CHANGE_OPACITY / 2 * Engine.TimeMult, 1);
			}

			// Falling or rising faster than MAX_FALL stretches the body toward 0.8 × 1.2, easing
			// back to 1 otherwise; dodges manage their own scale.
			if (State != PlayerStates.Dodging)
			{
				if (Math.Abs(Speed.Y) > MAX_FALL)
				{
					bodySprite.Scale.X = Calc.Approach(bodySprite.Scale.X, 0.8f, 0.04f * Engine.TimeMult);
					bodySprite.Scale.Y = Calc.Approach(bodySprite.Scale.Y, 1.2f, 0.04f * Engine.TimeMult);
				}
				else
				{
					bodySprite.Scale.X = Calc.Approach(bodySprite.Scale.X, 1, 0.04f * Engine.TimeMult);
					bodySprite.Scale.Y = Calc.Approach(bodySprite.Scale.Y, 1, 0.04f * Engine.TimeMult);
				}
			}

			// Ducking dims the player's light, except in solo mode.
			if (State == PlayerStates.Ducking && !Level.Session.MatchSettings.SoloMode)
				LightAlpha = Calc.Approach(LightAlpha, 0, 0.05f * Engine.TimeMult);
			else
				LightAlpha = Calc.Approach(LightAlpha, 1, 0.05f * Engine.TimeMult);

			// Probes one pixel below the feet for ground.
			Entity platform = CollideFirst(GameTags.Solid, Position + Vector2.UnitY);
			OnGround = platform != null;
			if (OnGround)
			{
				// SlipperyFloors makes any floor slippery; NoSlipping only cancels ice.
				slipperyControl = (
						Level.Session.MatchSettings.Variants.SlipperyFloors[PlayerIndex] ||
						(
							!Level.Session.MatchSettings.Variants.NoSlipping[PlayerIndex] &&
							CollideCheck(GameTags.Ice, Position + Vector2.UnitY)
						)
					) ? 0 : 1;
				lastPlatform = platform as Solid;
			}
			else
			{
				slipperyControl = Math.Min(slipperyControl + SLIPPERY_RETURN_RATE, 1);
			}

			if (OnGround)
				onHotCoals = CollideCheck(GameTags.HotCoals, Position + Vector2.UnitY);
			else
				onHotCoals = false;

			if (TFGame.PlayerInputs[PlayerIndex] != null)
				input = TFGame.PlayerInputs[PlayerIndex].GetState();
			moveAxis = new Vector2(input.MoveX, input.MoveY);
			// A null aim falls back to the facing direction; the flag passed is the inverse of the
			// FreeAiming variant.
			AimDirection = PlayerInput.GetAimDirection(input.AimAxis, !Level.Session.MatchSettings.Variants.FreeAiming[PlayerIndex]) ?? (Facing == Facing.Right ? 0f : (float)Math.PI);

			// Frozen still updates components, facing and pose, but skips the counters, collisions
			// and state logic below.
			if (State == PlayerStates.Frozen)
			{
				base.Update();

				if (moveAxis.X != 0)
					Facing = (Facing)Math.Sign(moveAxis.X);
				UpdateAnimation();
				DisableSolids();
				return;
			}

			// Counting down before the set keeps a fresh press at the full buffer length.
			jumpBufferCounter.Update();
			if (input.JumpPressed)
				jumpBufferCounter.Set(JUMP_BUFFER);

			if (Aiming)
			{
				// Plays a tick when the aim direction changes, not on the frame aiming began.
				if (lastAimDirection != -1 && lastAimDirection != AimDirection)
					Sounds.char_aimDir[CharacterIndex].Play(X);
				lastAimDirection = AimDirection;
			}

			if (autoMove != 0)
				moveAxis.X = autoMove;

			// Being grounded refills jump grace and resets wall-slide and flap state.
			if (OnGround)
			{
				jumpGraceCounter.SetMax(JUMP_GRACE);
				wallStickMax = WALLSTICK_START;
				flapGravity = 1f;
				graceLedgeDir = 0;
			}
			else
			{
				jumpGraceCounter.Update();
			}

			// The roof-bounce counter is cancelled once the player is no longer moving downward.
			if (flapBounceCounter)
			{
				if (Speed.Y <= 0)
					flapBounceCounter.Set(0);
				else
					flapBounceCounter.Update();
			}

			// Cleared every frame; NormalUpdate sets it while gliding.
			gliding = false;

			if (input.ArrowsPressed)
			{
				if (Arrows.ToggleSort())
					Sounds.sfx_arrowToggle.Play(X);
			}

			// The state machine runs inside this call, so the state update sees the flags and
			// input gathered above.
			base.Update();

			// Collectibles test against the current body; PlayerCollider entities test against the
			// shield hitbox when there is one.
			var c = Collider;
			CollideDo(GameTags.PlayerCollectible, playerColliderDo);
			if (TargetCollider != null)
				Collider = TargetCollider;
			CollideDo(GameTags.PlayerCollider, playerColliderDo);
			Collider = c;

			// The 22 × 30 pickup box collects only the first arrow it finds each frame.
			Collider = arrowPickupHitbox;
			Entity arrow = CollideFirst(GameTags.Arrow);
			if (arrow != null)
				(arrow as Arrow).OnPlayerCollect(this, false);
			Collider = c;

			// An unshielded, living player with a hat loses it to the first dangerous arrow
			// hitting the box above the head, unless that arrow cannot hit them or is falling at
			// Speed.Y 2 or more.
			if (!Dead && hatState != HatState.NoHat && !HasShield)
			{
				hatHitbox.Bottom = Collider.Top;
				Collider = hatHitbox;
				foreach (Arrow a in Level[GameTags.Arrow])
				{
					if (a.CannotHit != this && a.Dangerous && a.Speed.Y < 2 && CollideCheck(a))
					{
						if (a.PlayerIndex != -1)
							Level.Session.MatchStats[a.PlayerIndex].HatsShotOff++;
						LoseHat(a);
						break;
					}
				}
				Collider = c;
			}

			// The wing burn counter advances only while on fire; at zero the wings burn off.
			if (Fire.OnFire && wingsFireCounter)
			{
				wingsFireCounter.Update();
				if (!wingsFireCounter)
				{
					Sounds.sfx_burn.Play(X);
					HasWings = false;
				}
			}

			UpdateAnimation();
			DisableSolids();

			if (Hair)
				Hair.Update();
		}

		public void BlackRender()
		{
			if (Hair && Hair.Visible)
				Hair.RenderOutline();

			// Outlines only; the normal draw happens in DoWrapRender.
			if (HasWings)
				wings.DrawOutline();

			bodySprite.DrawOutline();
			headSprite.DrawOutline();
		}

		/// <summary>
		/// Wings are offset by the body's vertical stretch, by a smaller factor while ducking.
		/// </summary>
		public override void DoWrapRender()
		{
			if (HasWings)
			{
				if (State == PlayerStates.Ducking)
					wings.PlayerUpdate(6 - 2 * bodySprite.Scale.Y);
				else
					wings.PlayerUpdate(6 - 6 * bodySprite.Scale.Y);
			}

			// Aimer frames: the character index, -2 and -3 for teams, -1 when the quiver is empty.
			if (aimer.Visible)
			{
				if (Arrows.HasArrows)
				{
					if (TeamColor == Allegiance.Blue)
						aimer.Play(-2); //Blue aimer
					else if (TeamColor == Allegiance.Red)
						aimer.Play(-3); //Red aimer
					else
						aimer.Play(CharacterIndex);
				}
				else
				{
					aimer.Play(-1); // Empty aimer
				}
			}

			// Body scale is mirrored by Facing for drawing and multiplied again at the end; with
			// Facing -1 a scale of 1 becomes -1 and then 1.
			bodySprite.Scale.X *= (int)Facing;
			// Head scale comes from the already mirrored body scale, so the head flips and
			// squashes with it.
			headSprite.Scale = bodySprite.Scale * baseHeadScale;

			// While blinking off, every sprite is hidden, base.DoWrapRender draws the other
			// components, and each visibility is put back.
			if (!drawSelf)
			{
				bool aimerVisible = aimer.Visible;
				bool shieldVisible = shield.Visible;
				bool wingsVisible = wings.Visible;
				bool bodyVisible = bodySprite.Visible;
				bool headVisible = headSprite.Visible;
				bool bowVisible = bowSprite.Visible;
				aimer.Visible = shield.Visible = wings.Visible = bodySprite.Visible = headSprite.Visible = bowSprite.Visible = false;

				base.DoWrapRender();

				aimer.Visible = aimerVisible;
				shield.Visible = shieldVisible;
				wings.Visible = wingsVisible;
				bodySprite.Visible = bodyVisible;
				headSprite.Visible = headVisible;
				bowSprite.Visible = bowVisible;
			}
			else
			{
				var hv = headSprite.Visible;
				// Characters whose data turns off SlideHead hide the head during a dodge slide;
				// the saved flag is restored after drawing.
				if (!slideHead && State == PlayerStates.Dodging && DodgeSliding)
					headSprite.Visible = false;
				UpdateHead();

				// Outlines are drawn only when the player is at least 80% opaque, so a faded
				// invisible player shows no outline.
				if (InvisOpacity >= 0.8f)
				{
					if (Hair && Hair.Visible)
						Hair.RenderOutline();

					if (HasWings)
						wings.DrawOutline();

					if (aimer.Visible)
						aimer.DrawOutline();

					bodySprite.DrawOutline();
					if (headSprite.Visible)
						headSprite.DrawOutline();

					if (bowSprite.Visible)
						bowSprite.DrawOutline();
				}

				// All sprites share one white tint with alpha set to InvisOpacity.
				aimer.Color = bowSprite.Color = bodySprite.Color = headSprite.Color =  Color.White * InvisOpacity;
				if (Hair && Hair.Visible)
				{
					Hair.Alpha = InvisOpacity;
					Hair.Render();
				}

				base.DoWrapRender();

				headSprite.Visible = hv;
			}

			bodySprite.Scale.X *= (int)Facing;
		}

		/// <summary>
		/// An active death countdown replaces all other HUD; the spawn indicator is drawn only on
		/// the unwrapped pass.
		/// </summary>
		public void HUDRender(bool wrapped)
		{
			if (deathCountdown && deathCountdown.HUDVisible)
			{
				deathCountdown.Render();
				return;
			}

			if (Indicator)
			{
				if (!wrapped)
					Indicator.Render();
			}
			else
			{
				ArrowHUD.Render();
			}
		}

		/// <summary>
		/// The setter acts only on a change: starting clears lastAimDirection and plays the aim
		/// sound, stopping clears startAimingDown.
		/// </summary>
		public bool Aiming
		{
			get
			{
				return aiming;
			}
			set
			{
				if (value != aiming)
				{
					aiming = value;
					if (aiming)
					{
						lastAimDirection = -1;
						Sounds.char_aim[CharacterIndex].Play(X);
					}
					else
					{
						startAimingDown = false;
					}
				}
			}
		}

		// === Normal ===

		private int NormalUpdate()
		{
			// Ducking is refused on hot coals, and after aiming from a duck it waits until down is
			// released.
			if (!onHotCoals && InputDucking)
			{
				if (!startAimingDown)
					return (int)PlayerStates.Ducking;
			}
			else if (startAimingDown)
			{
				startAimingDown = false;
			}
			// slip runs from 0.35 at slipperyControl 0 to 1 at full control.
			float slip = MathHelper.Lerp(SLIPPERY_ACCEL_MULT, 1, slipperyControl);
			// Friction applies when aiming on the ground, or with full control when the held
			// direction differs from the sign of Speed.X, including no input.
			if (Aiming && OnGround ||
				(!Aiming && slipperyControl == 1 && moveAxis.X != Math.Sign(Speed.X)))
			{
				float toZero;
				// With wings, speed above MAX_RUN decays by air friction and speed below by ground
				// friction.
				if (HasWings)
					toZero = (Math.Abs(Speed.X) > MAX_RUN ? AIR_FRICTION : FRICTION) * slip * Engine.TimeMult;
				else
					toZero = ((OnGround || HasWings) ? FRICTION : AIR_FRICTION) * slip * Engine.TimeMult;
				Speed.X = Calc.Approach(Speed.X, 0, toZero);
			}

			// For example ground acceleration 0.15 becomes 0.12 during dodge cooldown, and 0.0525
			// on ice.
			float accel = OnGround ? RUN_ACCEL : AIR_RUN_ACCEL;
			accel *= slip;
			if (dodgeCooldown)
				accel *= DODGE_COOLDOWN_MULT;
			accel *= Engine.TimeMult;
			if (!Aiming && moveAxis.X != 0)
			{

				// Reversing on solid ground kicks up dust behind the feet.
				if (OnGround && slip == 1 && Math.Sign(moveAxis.X) == -Math.Sign(Speed.X))
					Level.Particles.Emit(DustParticleType, 2, Position + new Vector2(-4 * Math.Sign(moveAxis.X), 6), Vector2.One * 2);
				// Overspeed in the held direction decays slowly: 3.0 falls to 1.5 in 50 frames at
				// 0.03 each.
				if (Math.Abs(Speed.X) > MAX_RUN && Math.Sign(Speed.X) == moveAxis.X)
					Speed.X = Calc.Approach(Speed.X, MAX_RUN * moveAxis.X, RUN_DECCEL * Engine.TimeMult);
				else
					Speed.X = Calc.Approach(Speed.X, MAX_RUN * moveAxis.X, accel);
			}

			if (Speed.Y < JUMP)
				Level.Particles.Emit(Particles.JumpPadTrail, Calc.Range(Calc.Random, Position, Vector2.One * 4));

			// Cling is recomputed each frame and stays nonzero only while wall sliding.
			Cling = 0;
			if (OnGround)
			{
				wings.Normal();
			}
			else
			{
				// After a wing flap flapGravity climbs from 0 by 0.012 per frame to 0.5 (about 42
				// frames), then by 0.048.
				flapGravity = Calc.Approach(flapGravity, 1, (flapGravity < 0.5f ? GRAVITY_RETURN : 0.048f) * Engine.TimeMult);

				// We're boucing and falling, we have no control anymore
				if (autoBounce && Speed.Y > 0)
					autoBounce = false;

				float grav = (Speed.Y <= 1 && (input.JumpCheck || autoBounce) && canVarJump) ? GRAVITY * VARJUMP_MULT : GRAVITY;
				grav *= flapGravity;

				float max = MAX_FALL;

				// Holding toward a wall that allows a wall jump caps the fall at wallStickMax,
				// which grows each frame of sliding.
				if (moveAxis.X != 0f && CanWallSlide((Facing)(int)moveAxis.X))
				{
					wings.Normal();

					max = wallStickMax;
					wallStickMax = Calc.Approach(wallStickMax, WALLSTICK_MAX_FALL, WALLSTICK_ADD * Engine.TimeMult);
					Cling = (int)moveAxis.X;
					if (Speed.Y > 0)
					{
						Sounds.char_wallslide[CharacterIndex].Play(X);
					}
					if (Level.OnInterval(3))
					{
						Level.Particles.Emit(DustParticleType, 1, Position + new Vector2(3 * Cling, 0), new Vector2(1, 3));
					}
				}
				else if (input.MoveY == 1 && Speed.Y > 0)
				{
					wings.FallFast();

					// Holding down while falling raises the cap to FAST_FALL and counts fast-fall
					// frames.
					max = FAST_FALL;
					Level.Session.MatchStats[PlayerIndex].FastFallFrames += Engine.TimeMult;
				}
				else if (input.JumpCheck && HasWings && Speed.Y >= -1)
				{
					wings.Glide();

					gliding = true;
					// Holding jump with wings while not rising faster than 1 glides with a low
					// fall cap.
					max = WINGS_MAX_FALL;
				}
				else
				{
					wings.Normal();
				}

				if (Cling == 0 || Speed.Y <= 0f)
					Sounds.char_wallslide[CharacterIndex].Stop();

				// Speed approaches the cap by gravity rather than snapping, so entering a slide at
				// 2.8 slows gradually.
				Speed.Y = Calc.Approach(Speed.Y, max, grav * Engine.TimeMult);
			}

			// Dodge
			if (!dodgeCooldown && input.DodgePressed && !Level.Session.MatchSettings.Variants.NoDodging[PlayerIndex])
			{
				if (moveAxis.X != 0)
					Facing = (Facing)(int)moveAxis.X;
				return (int)PlayerStates.Dodging;
			}
			// Jump
			else if (onHotCoals)
			{
				HotCoalsBounce();
			}
			else if (input.JumpPressed || jumpBufferCounter)
			{
				if (jumpGraceCounter)
				{
					// A grace jump after leaving a ledge keeps the push-off only if input still
					// holds the ledge direction.
					int ledgeDir = graceLedgeDir;
					if (input.MoveX != ledgeDir)
						ledgeDir = 0;
					Jump(true, true, false, ledgeDir);
				}
				else if (CanWallJump(Facing.Left))
				{
					WallJump(1);
				}
				else if (CanWallJump(Facing.Right))
				{
					WallJump(-1);
				}
				else if (HasWings && !flapBounceCounter)
				{
					WingsJump();
				}
			}

			if (Aiming)
			{
				// Arrows fire on release: holding shoot keeps aiming and letting go shoots.
				if (!input.ShootCheck)
					ShootArrow();
			}
			else if (input.ShootPressed)
			{
				Aiming = true;
			}

			if (moveAxis.X != 0)
				Facing = (Facing)(int)moveAxis.X;

			// Horizontal then vertical movement, each with its own collision callback.
			MoveH(Speed.X * Engine.TimeMult, onCollideH);
			MoveV(Speed.Y * Engine.TimeMult, onCollideV);

			// Ledge snapping on not-ground
			if (!OnGround && !Aiming && Speed.Y >= 0 && moveAxis.X != 0 && moveAxis.Y <= 0
				&& CollideCheck(GameTags.Solid, Position + Vector2.UnitX * moveAxis.X * 2))
			{
				int walldir = Math.Sign(moveAxis.X);
				for (int i = 0; i < LEDGE_CHECK_Y; i++)
					if (CanGrabLedge((int)Y - i, walldir))
						return GrabLedge((int)Y - i, walldir);
			}

			return (int)PlayerStates.Normal;
		}

		// === Dodging ===

		public static void PlayDodgeSound(float x, Vector2 speed)
		{
			// Nearly vertical dodges pick the sound by vertical direction, others by horizontal.
			if (Math.Abs(speed.X) <= 0.1f)
			{
				if (speed.Y < 0)
					Sounds.char_dashR.Play(x);
				else
					Sounds.char_dashL.Play(x);
			}
			else
			{
				if (speed.X > 0)
					Sounds.char_dashR.Play(x);
				else
					Sounds.char_dashL.Play(x);
			}
		}

		private void EnterDodge()
		{
			lastCaught = null;
			dodgeCurseSatisfied = false;
			// A grounded dodge aimed downward becomes a slide with the low hitbox.
			if (!DodgeSliding &&
				OnGround &&
				input.AimAxis.Y > 0)
			{
				DodgeSliding = true;
				UseDuckingHitbox();
			}
			dodgeEndCounter.Set(DODGE_TIME);

			bodySprite.Scale.X = 1.4f;
			bodySprite.Scale.Y = LAND_H_MULT;
			// A ground dodge grants 12 grace frames so a jump can cancel it.
			if (OnGround)
				jumpGraceCounter.Set(DODGE_JUMP_COUNTER);
			
			// With no aim, or when the dodge starts from a duck, it goes along the facing;
			// otherwise along the aim snapped to eight directions.
			if (input.AimAxis == Vector2.Zero || state.PreviousState == (int)PlayerStates.Ducking)
				Speed = Vector2.UnitX * (int)Facing * DODGE_SPEED;
			else
				Speed = Calc.EightWayNormal(input.AimAxis) * DODGE_SPEED;

			// Super dodging multiplies 5.5 to 9.9; a slide multiplies it to 7.7.
			if (Level.Session.MatchSettings.Variants.SuperDodging[PlayerIndex])
				Speed *= DODGE_SUPER_SPEED_MULT;
			else if (DodgeSliding)
				Speed *= DODGE_SLIDE_SPEED_MULT;
			PlayDodgeSound(X, Speed);
			canVarJump = false;

			dodgeCooldown = true;
			dodgeSpeed = Speed;

			if (Aiming)
			{
				Sounds.char_aimCancel[CharacterIndex].Play(X);
				Aiming = false;
			}
			
			Level.Session.MatchStats[PlayerIndex].Dodges++;
			SaveData.Instance.Stats.Dodges++;
		}

		private void LeaveDodge()
		{
			// A slide keeps the low hitbox if there is no room to stand.
			if (DodgeSliding && CanUnduck())
				UseNormalHitbox();
			DodgeSliding = false;

			dodgeCatchCounter.Set(0);
			dodgeEndCounter.Set(0);

			// Cooldown lasts DODGE_COOLDOWN frames from the end of the dodge, not from its start.
			scheduler.ScheduleAction(DodgeCooldown, DODGE_COOLDOWN);
			// Cursed dodges kill a player who neither caught an arrow nor stomped, pushing them
			// opposite the dodge.
			if (!dodgeCurseSatisfied && Level.Session.MatchSettings.Variants.CursedDodges[PlayerIndex])
			{
				Speed = -dodgeSpeed;
				Sounds.sfx_cursedDeath.Play(X);
				Die(DeathCause.Curse, -1);
			}
		}

		private int DodgingUpdate()
		{
			InvisOpacity = 1;

			wings.Normal();
			Level.Particles.Emit(DashParticleType, 2, Position, Vector2.One * 4);

			if (OnGround && DodgeSliding)
				Level.Particles.Emit(DustParticleType, 2, Position + new Vector2(0, 8), new Vector2(4, 1));

			// Hot coals end the dodge with a bounce once there is room to stand.
			if (onHotCoals)
			{
				if (!DodgeSliding || CanUnduck())
				{
					HotCoalsBounce();
					return (int)PlayerStates.Normal;
				}
			}

			// After a catch, dodgeCatchCounter freezes movement for DODGE_CATCH_DELAY frames,
			// while the speed decay below still applies.
			if (!dodgeCatchCounter)
			{
				bodySprite.Scale.X = Calc.Approach(bodySprite.Scale.X, 1, 0.02f * Engine.TimeMult);
				bodySprite.Scale.Y = Calc.Approach(bodySprite.Scale.Y, 1, 0.02f * Engine.TimeMult);

				Move(Speed * Engine.TimeMult, onDodgeCollideH, onDodgeCollideV);
			}
			else
			{
				dodgeCatchCounter.Update();
			}
			Speed *= (float)Math.Pow(DODGE_MULT, Engine.TimeMult);

			// Catch an arrow!
			var c = Collider;
			Collider = dodgeCatchHitbox;
			Arrow arrow = CollideFirst(GameTags.Arrow) as Arrow;
			if (arrow != null)
			{
				if (!HasShield || !arrow.Dangerous)
					CatchArrow(arrow);
			}
			Collider = c;

			if (input.JumpPressed || jumpBufferCounter)
			{
				if (!DodgeSliding || CanUnduck())
				{
					// A wall within reach gives a dodge wall jump, which may instead fall back to
					// a plain wall jump and leave the dodge.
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
						// Jumping out of a slide restores the normal hitbox and forces movement
						// along the slide for 16 frames, at 2.8 px/frame when the slide was at
						// least 1.75.
						if (DodgeSliding)
						{
							// Break through
							UseNormalHitbox();
							DodgeSliding = false;

							autoMove = Math.Sign(Speed.X);
							scheduler.ScheduleAction(FinishAutoMove, DODGE_SLIDE_JUMP_AUTOMOVE_TIME);

							if (Math.Abs(Speed.X) >= DODGE_SLIDE_JUMP_SPEED_MIN)
								Speed.X = Math.Sign(Speed.X) * DODGE_SLIDE_JUMP_SPEED_SET;
							
							Jump(true, true, false, 0);
							return (int)PlayerStates.Normal;
						}
						// A normal dodge jump keeps at most 1.8 px/frame horizontally.
						Speed.X = MathHelper.Clamp(Speed.X, -DODGE_JUMP_SPEED_MAX, DODGE_JUMP_SPEED_MAX);
						Jump(true, true, false, 0);
						return (int)PlayerStates.Normal;
					}
				}
			}

			// Once grace runs out, a slide stands up as soon as there is headroom.
			if (DodgeSliding && !jumpGraceCounter && CanUnduck())
			{
				UseNormalHitbox();
				DodgeSliding = false;
			}

			// Pressing dodge again ends the dodge early.
			if (input.DodgePressed)
				return GetDodgeExitState();

			if (dodgeEndCounter)
			{
				dodgeEndCounter.Update();
				return (int)PlayerStates.Dodging;
			}
			else
			{
				return GetDodgeExitState();
			}
		}

		/// <summary>
		/// A slide ends in Ducking when down is held or there is no room to stand; wasDodgeSliding
		/// skips the duck squash.
		/// </summary>
		private int GetDodgeExitState()
		{
			if (DodgeSliding && (InputDucking || !CanUnduck()))
			{
				DodgeSliding = false;
				wasDodgeSliding = true;
				return (int)PlayerStates.Ducking;
			}
			return (int)PlayerStates.Normal;
		}

		/// <summary>
		/// Returns false after a plain wall jump so the caller leaves the dodge; returns true after
		/// relaunching the dodge.
		/// </summary>
		private bool DodgeWallJump(int dir)
		{
			if (dodgeEndCounter < DODGE_WALLJUMP_LIMIT) //Only possible if it's right at the end.
			{
				WallJump(dir);
				return false;
			}

			autoBounce = false;
			jumpBufferCounter.Set(0);
			jumpGraceCounter.Set(0);
			Sounds.char_jump[CharacterIndex].Play(X);

			// Angle -π/2 + π/4·dir is 45° up and away; dir 1 gives about (3.89, -3.89), and the
			// dodge timer restarts.
			Speed = Calc.AngleToVector(-(float)Math.PI / 2 + ((float)Math.PI / 4) * dir, DODGE_SPEED);
			dodgeEndCounter.Set(DODGE_TIME);
			wallStickMax = WALLSTICK_START;
			flapGravity = 1f;
			Facing = (Facing)dir;
			canVarJump = true;
			bodySprite.Scale.X = 0.7f;
			bodySprite.Scale.Y = 1.3f;

			Level.Particles.Emit(DustParticleType, 5, Position + new Vector2(4 * -dir, 4), new Vector2(2, 5), Calc.Angle(new Vector2(dir, -0.5f)));

			Level.Session.MatchStats[PlayerIndex].Jumps++;
			SaveData.Instance.Stats.Jumps++;

			return true;
		}

		//Try to get away
		private void OnCollideHDodging(Solid solid)
		{
			//We can dodge slide now!
			if (OnGround && !DodgeSliding)
			{
				UseDuckingHitbox();
				if (!CollideCheck(GameTags.Solid, X + Math.Sign(Speed.X), Y))
				{
					X += Math.Sign(Speed.X);
					Speed *= DODGE_SLIDE_SPEED_MULT;
					DodgeSliding = true;
					return;
				}
				UseNormalHitbox();
			}

			// Otherwise it slips around the corner, 2 px up if 5 px up is free, else 2 px down,
			// else horizontal speed turns into vertical with the same length.
			if (!CollideCheck(GameTags.Solid, X + Math.Sign(Speed.X), Y - 5))
			{
				MoveV(-2 * Engine.TimeMult);
			}
			else if (!CollideCheck(GameTags.Solid, X + Math.Sign(Speed.X), Y + 5))
			{
				MoveV(2 * Engine.TimeMult);
			}
			else if (Math.Abs(Speed.Y) > 0.02f)
			{
				// Example: speed (3, -4) has length 5 and becomes (0, -5).
				Speed.Y = Speed.Length() * Math.Sign(Speed.Y);
				Speed.X = 0;
			}
		}

		private void OnCollideVDodging(Solid solid)
		{
			// A near-vertical dodge into a floor or ceiling edge slides 2 px sideways when a spot
			// 3 or 5 px to that side is open; otherwise vertical speed turns into horizontal.
			if (Math.Abs(Speed.X) < 0.02f)
			{
				if (!CollideCheck(GameTags.Solid, X - 5, Y + Math.Sign(Speed.Y))
						|| !CollideCheck(GameTags.Solid, X - 3, Y + Math.Sign(Speed.Y)))
				{
					MoveH(-2 * Engine.TimeMult);
				}
				else if (!CollideCheck(GameTags.Solid, X + 5, Y + Math.Sign(Speed.Y))
						|| !CollideCheck(GameTags.Solid, X + 3, Y + Math.Sign(Speed.Y)))
				{
					MoveH(2 * Engine.TimeMult);
				}
			}
			else
			{
				Speed.X = Speed.Length() * Math.Sign(Speed.X);
				Speed.Y = 0;
			}
		}

		private void DodgeCooldown()
		{
			dodgeCooldown = false;
		}

		// === Ducking ===

		private bool InputDucking
		{
			// Requires ground, no horizontal input and down exactly at 1.
			get
			{
				return OnGround && moveAxis.X == 0 && moveAxis.Y == 1;
			}
		}

		private void EnterDucking()
		{
			UseDuckingHitbox();

			if (Aiming)
			{
				Sounds.char_aimCancel[CharacterIndex].Play(X);
				Aiming = false;
			}

			if (!wasDodgeSliding)
			{
				bodySprite.Scale.X = 1.2f;
				bodySprite.Scale.Y = 0.8f;
				if (CharacterIndex == (int)PlayerCharacters.Chun)
					Sounds.char_cyanDuck.Play(X);
				else
					Sounds.char_duck[CharacterIndex].Play(X);
			}
			else
			{
				wasDodgeSliding = false;
			}

			// Ducking onto a different hat this character may wear picks it up: the current hat
			// drops without a head refresh, then the new head is built.
			Hat hatInWay = CollideFirst(GameTags.Hat) as Hat;
			if (hatInWay != null && hatState != hatInWay.HatState && hatInWay.CanPickUp(CharacterIndex))
			{
				if (hatInWay is Crown)
				{
					Level.Session.MatchStats[PlayerIndex].CrownsPickedUp++;
					// Picking up a crown in last man standing unlocks an achievement.
					if (Level.Session.MatchSettings.Mode == MatchSettings.GameModes.LastManStanding)
						UnlockData.UnlockAchievement("HIGH_TREASON");
				}
				else
					Level.Session.MatchStats[PlayerIndex].HatsPickedUp++;
				
				if (hatState != HatState.NoHat)
					LoseHat(null, false);
				hatState = hatInWay.HatState;
				InitHead();
				Level.Remove(hatInWay);

				Sounds.pu_hat.Play(X);
			}
		}

		private void LeaveDucking()
		{
			// Leaving a duck into a dodge slide keeps the low hitbox.
			if (!DodgeSliding)
				UseNormalHitbox();

			bodySprite.Scale.X = 0.8f;
			bodySprite.Scale.Y = 1.2f;
			if (CharacterIndex == (int)PlayerCharacters.Yellow)
				Sounds.char_eSleepLoop.Stop();

			if (CharacterIndex == (int)PlayerCharacters.Chun)
				Sounds.char_cyanDuck.Play(X);
			else
				Sounds.char_duck[CharacterIndex].Play(X);
		}

		private int DuckingUpdate()
		{
			// This character asleep on head frame 6 snores every BURN_TIME frames; each time
			// snoreIndex wraps to 0 the loop sound and unlock run again.
			if (CharacterIndex == (int)PlayerCharacters.Yellow && headSprite.CurrentFrame == 6)
			{
				if (Scene.OnInterval(BURN_TIME))
				{
					if (snoreIndex == 0)
					{
						UnlockData.UnlockAchievement("SLEEPY_MASTER");
						Sounds.char_eSleepLoop.Play(X);
					}
					snoreIndex = (snoreIndex + 1) % 4;
					Level.ParticlesFG.Emit(Particles.YellowSleeping, Position + new Vector2(3, -3));
				}
			}
			else if (snoreIndex > 0)
			{
				snoreIndex = 0;
				Sounds.char_eSleepLoop.Stop();
			}

			Level.Session.MatchStats[PlayerIndex].DuckFrames += Engine.TimeMult;
			wings.Normal();
			
			// Every way out of the duck needs headroom; without it the player stays ducked and can
			// only crawl.
			bool canUnduck = CanUnduck();
			if (canUnduck)
			{
				// Dodging from a duck always starts as a slide.
				if (!dodgeCooldown && input.DodgePressed && !Level.Session.MatchSettings.Variants.NoDodging[PlayerIndex])
				{
					DodgeSliding = true;
					return (int)PlayerStates.Dodging;
				}
				if (onHotCoals)
				{
					HotCoalsBounce();
					return (int)PlayerStates.Normal;
				}
				else if (input.JumpPressed && jumpGraceCounter)
				{
					Jump(true, true, false, 0);
					return (int)PlayerStates.Normal;
				}
				else if (!(OnGround && moveAxis.Y == 1))
				{
					return (int)PlayerStates.Normal;
				}
			}

			// Shooting from a duck starts aiming in Normal and sets startAimingDown so the player
			// does not drop back into a duck.
			if (input.ShootPressed && CanUnduck())
			{
				Aiming = true;
				startAimingDown = true;
				return (int)PlayerStates.Normal;
			}

			// Under a ceiling the player crawls at 0.8 px/frame in the input direction; otherwise
			// speed brakes to 0.
			float goalSpeedX = canUnduck ? 0 : (DUCK_SLIDE_SPEED * input.MoveX);
			Speed.X = Calc.Approach(Speed.X, goalSpeedX, DUCK_FRICTION * Engine.TimeMult);

			if (Speed.X != 0)
				Facing = (Facing)Math.Sign(Speed.X);
			if (!OnGround)
				Speed.Y = Calc.Approach(Speed.Y, MAX_FALL, GRAVITY * Engine.TimeMult);

			MoveH(Speed.X * Engine.TimeMult, onCollideH);
			MoveV(Speed.Y * Engine.TimeMult, onCollideV);

			return (int)PlayerStates.Ducking;
		}

		/// <summary>
		/// Hitbox, seek offset and explosion checks are switched together so they always describe
		/// the same shape.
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
		/// Tests the standing hitbox against solids, then sets the ducking hitbox; it is called
		/// only while ducking or sliding, when that hitbox is active.
		/// </summary>
		private bool CanUnduck()
		{
			Collider = normalHitbox;
			bool val = !CollideCheck(GameTags.Solid);
			Collider = duckingHitbox;
			return val;
		}

		// === Ledge Grab ===

		private void EnterLedgeGrab()
		{
			// Grabbing a ledge stops all motion and forgets the platform so a later jump does not
			// use a stale JumpPad.
			Aiming = false;
			Speed = Vector2.Zero;
			flapGravity = 1f;
			lastPlatform = null;

			Sounds.char_wallslide[CharacterIndex].Stop();
			Sounds.char_grab[CharacterIndex].Play(X);
		}

		private void LeaveLedgeGrab()
		{
		}

		private int LedgeGrabUpdate()
		{
			Level.Session.MatchStats[PlayerIndex].LedgeFrames += Engine.TimeMult;
			wings.Normal();

			// dodge
			if (!dodgeCooldown && input.DodgePressed && !Level.Session.MatchSettings.Variants.NoDodging[PlayerIndex])
			{
				return (int)PlayerStates.Dodging;
			}

			// Shooting from a ledge lets go and starts aiming.
			if (input.ShootPressed)
			{
				Aiming = true;
				return (int)PlayerStates.Normal;
			}

			// Holding down or not holding toward the wall releases the ledge, with 12 grace frames
			// to jump away from it.
			if (moveAxis.Y >= 0.5f || Math.Sign(moveAxis.X) != (int)Facing)
			{
				graceLedgeDir = -(int)Facing;
				jumpGraceCounter.Set(12);
				return (int)PlayerStates.Normal;
			}
			else if (input.JumpPressed)
			{
				// Jumping while holding away pushes off from the wall; a plain jump without super
				// uses no pad launch.
				if (moveAxis.X == -(int)Facing)
					Jump(true, false, false, -(int)Facing);
				else if (moveAxis != Vector2.UnitY) //Don't do a fucking normal jump if you're holding down
					Jump(false, false, false, 0);
				return (int)PlayerStates.Normal;
			}
			else if (CanGrabLedge((int)Y - LEDGE_CHECK_X, (int)Facing))
			{
				return (int)PlayerStates.LedgeGrab;
			}

			return (int)PlayerStates.Normal;
		}

		// === Dying ===

		private void EnterDying()
		{
			// Three non-collidable frames in which a dodge press can still save the player.
			dyingCounter.Set(DYING_FRAMES);
			Collidable = false;
		}

		private void LeaveDying() { Collidable = true; }
		
		private int DyingUpdate()
		{
			// A dodge here catches the killing arrow and turns into a dodge.
			if (input.DodgePressed && !dodgeCooldown)
			{
				Level.Session.MatchStats[PlayerIndex].GracePeriodCatches++;
				CatchArrow(deathArrow);
				deathArrow = null;
				return (int)PlayerStates.Dodging;
			}

			if (dyingCounter)
			{
				dyingCounter.Update();
				// When the grace frames end, the frozen arrow is released and the arrow death
				// proceeds.
				if (!dyingCounter)
				{
					deathArrow.Unfreeze();
					Die(deathArrow);
				}
			}

			return (int)PlayerStates.Dying;
		}

		// === Wings + Shield ===

		public bool HasShield
		{
			// The shield component's visibility is the shield flag.
			get
			{
				return shield.Visible;
			}
			set
			{
				if (shield.Visible != value)
				{
					if (value)
					{
						// A shield enlarges the target collider to 16 × 18; losing it flashes the
						// player for 30 frames and rumbles.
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

		public bool HasWings
		{
			get
			{
				// The wings component's visibility is the wings flag.
				return wings.Visible;
			}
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
		/// Sets a small upward speed and zero gravity, which NormalUpdate restores over the
		/// following frames.
		/// </summary>
		public void WingsJump()
		{
			autoBounce = false;
			jumpBufferCounter.Set(0);
			jumpGraceCounter.Set(0);
			Speed.Y = WINGS_JUMP;
			canVarJump = true;
			flapGravity = 0f;

			wings.Flap();

			Sounds.pu_wingFly.Play(X);
			bodySprite.Scale.X = 1.2f;
			bodySprite.Scale.Y = 0.8f;
		}

		// === Squish Stuff ===

		public override void OnSquishRight(Solid solid)
		{
			DoSquish(Vector2.UnitX);
		}

		public override void OnSquishLeft(Solid solid)
		{
			DoSquish(-Vector2.UnitX);
		}

		public override void OnSquishDown(Solid solid)
		{
			DoSquish(Vector2.UnitY);
		}

		public override void OnSquishUp(Solid solid)
		{
			DoSquish(-Vector2.UnitY);
		}

		/// <summary>
		/// Makes Solid.mover collidable for these checks and non-collidable again on every exit.
		/// </summary>
		private void DoSquish(Vector2 direction)
		{
			if (Dead)
				return;

			Solid.mover.Collidable = true;

			// Tries the eight neighbours 6 px away, starting up-left; the first free one is taken
			// and then stepped back toward the start until blocked.
			for (int a = -1; a <= 1; a++)
				for (int b = -1; b <= 1; b++)
					if (a != 0 || b != 0)
						if (!CollideCheck(GameTags.Solid, X + (a * SQUISH_WIGGLE), Y + (b * SQUISH_WIGGLE)))
						{
							X += (a * SQUISH_WIGGLE);
							Y += (b * SQUISH_WIGGLE);
							if (a != 0)
								MoveExactH(-SQUISH_WIGGLE * a);
							if (b != 0)
								MoveExactV(-SQUISH_WIGGLE * b);

							Solid.mover.Collidable = false;
							return;
						}

			// A vertical crush on a standing player tries ducking first.
			if (direction.Y != 0 && State != PlayerStates.Ducking)
			{
				UseDuckingHitbox();
				if (!CollideCheck(GameTags.Solid))
				{
					State = PlayerStates.Ducking;
					Solid.mover.Collidable = false;
					return;
				}
			}

			// A crush from below lifts the body 6 px before the corpse is made.
			if (direction == -Vector2.UnitY)
				Y -= SQUISH_WIGGLE;

			Die(DeathCause.Squish, -1).DieBySquish(direction, direction == -Vector2.UnitY && State == PlayerStates.Ducking);
			Sounds.env_deathSquish.Play(X);

			Solid.mover.Collidable = false;
		}

		// === Mechanics when not being squashed ===

		private void EnableSolids()
		{
			foreach (Entity solid in Level[GameTags.PlayerOnlySolid])
				solid.Collidable = true;
		}

		private void DisableSolids()
		{
			foreach (Entity solid in Level[GameTags.PlayerOnlySolid])
				solid.Collidable = false;
		}

		public override void OnExplode(Explosion explosion, Vector2 normal)
		{
			Hurt(explosion, normal);
			// A kill counts for the explosion only if the player died and the owner is not
			// friendly.
			if (Dead && !Level.Session.MatchSettings.IsFriendly(explosion.PlayerIndex, PlayerIndex))
				explosion.Kills++;
		}

		/// <summary>
		/// A survived blast throws the player at 5 px/frame along the normal and sets them on fire.
		/// </summary>
		public override void OnExplodePush(Explosion explosion, Vector2 normal)
		{
			State = PlayerStates.Normal;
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
		/// Normal hats become a DefaultHat entity, or show hidden hair on one character; crowns
		/// become a Crown; no hat returns at once.
		/// </summary>
		private void LoseHat(Arrow arrow = null, bool updateHead = true)
		{
			switch (hatState)
			{
				case HatState.Normal:
					if (arrow != null)
						Sounds.char_hatFall.Play(X);
					if (CharacterIndex == (int)PlayerCharacters.Ninja)
					{
						Hair.Visible = true;
						if (arrow != null)
							Hair.AddSpeed(-arrow.Speed + new Vector2(0f, -1.2f));
					}
					else
						Level.Add(new DefaultHat(CharacterIndex, TeamColor, Position + Vector2.UnitY * -7, Facing == Facing.Left, arrow));
					break;
				case HatState.Crown:
					if (arrow != null)
						Sounds.char_crownFall.Play(X);
					Level.Add(new Crown(Position + Vector2.UnitY * -7, arrow));
					break;
				default:
					return;
			}
			// After death hatState is left unchanged; updateHead false lets the caller set the new
			// hat itself.
			if (!Dead)
			{
				if (updateHead)
				{
					hatState = HatState.NoHat;
					InitHead();
				}
			}
		}

		private void OnCollideH(Solid solid)
		{
			Speed.X = 0;
		}

		private void OnCollideV(Solid solid)
		{
			if (Speed.Y > 0)
			{
				Sounds.char_land[CharacterIndex].Play(X);
				
				// Landing squash scales with speed: at MAX_FALL the body becomes 1.5 × 0.5, and
				// horizontal speed is lerped 60% toward zero.
				bodySprite.Scale.X = 1 + (Speed.Y / MAX_FALL * 0.5f);
				bodySprite.Scale.Y = 1 - (Speed.Y / MAX_FALL * 0.5f);

				Speed.X = MathHelper.Lerp(Speed.X, 0f, LAND_H_MULT * (Speed.Y / MAX_FALL));
				// Only landings faster than MAX_FALL, such as fast falls, raise dust.
				if (Speed.Y > MAX_FALL)
				{
					Level.Particles.Emit(DustParticleType, 5, Position + new Vector2(-4, 8), Vector2.One * 3);
					Level.Particles.Emit(DustParticleType, 5, Position + new Vector2(4, 8), Vector2.One * 3);
				}
				if (Speed.Y >= 1)
					ColdBreath();
			}
			else if (flapGravity < 1f && Speed.Y < 0)
			{
				Speed.Y = WINGS_ROOF_BOUNCE;
				flapBounceCounter.Set(WINGS_BOUNCE_TIME);
				return; //We hit a roof
			}

			// Any other vertical hit stops vertical motion.
			Speed.Y = 0;
		}

		public override bool IsRiding(Solid solid)
		{
			// Wall clinging and ledge grabbing also count as riding, so a moving solid carries the
			// player with it.
			if (base.IsRiding(solid))
				return true;
			else if (State == PlayerStates.Normal && Cling != 0 && CollideCheck(solid, X + Cling, Y)) // Hold position on ground
				return true;
			else if (State == PlayerStates.LedgeGrab && CollideCheck(solid, X + (int)Facing, Y))
				return true;
			return false;
		}

		private bool CanWallSlide(Facing dir)
		{
			return !Aiming && input.MoveY != 1 && CanWallJump(dir);
		}

		private bool CanWallJump(Facing dir)
		{
			// Wall jumps need no wings and no ground within 5 px below; the wall is probed at the
			// top corner 2 px past the side.
			if (!HasWings && !CollideCheck(GameTags.Solid, Position + Vector2.UnitY * 5))
			{
				if (dir == Facing.Right)
					return Scene.CollideCheck(WrapMath.Vec(Right - 1 + WALLJUMP_CHECK, Top), GameTags.Solid);
				return Scene.CollideCheck(WrapMath.Vec(Left - WALLJUMP_CHECK, Top), GameTags.Solid);
			}
			return false;
		}

		/// <summary>
		/// Same wall probe without the wings and ground conditions.
		/// </summary>
		private bool CanDodgeWallJump(Facing dir)
		{
			if (dir == Facing.Right)
				return Scene.CollideCheck(WrapMath.Vec(Right - 1 + WALLJUMP_CHECK, Top), GameTags.Solid);
			return Scene.CollideCheck(WrapMath.Vec(Left - WALLJUMP_CHECK, Top), GameTags.Solid);
		}

		private bool CanGrabLedge(int targetY, int direction)
		{
			// A ledge needs open space at the grab height and near the feet, an empty pixel 6 px
			// to the side just above targetY, and solid at targetY.
			return !CollideCheck(GameTags.Solid, X, targetY + LEDGE_OFFSET)
				&& !CollideCheck(GameTags.Solid, X, Y + 5)
				&& !Scene.CollideCheck(WrapMath.Vec(X + 6 * direction, targetY - 1), GameTags.Solid)
				&& Scene.CollideCheck(WrapMath.Vec(X + 6 * direction, targetY), GameTags.Solid);
		}

		/// <summary>
		/// Snaps to the ledge height, then steps sideways until touching the wall found by
		/// CanGrabLedge.
		/// </summary>
		private int GrabLedge(int targetY, int direction)
		{
			Facing = (Facing)direction;
			Y = targetY + LEDGE_OFFSET;
			Speed.Y = 0f;
			while (!CollideCheck(GameTags.Solid, Position + Vector2.UnitX * direction))
				X += direction;

			bodySprite.Scale.X = 1.3f;
			bodySprite.Scale.Y = 0.7f;
			return (int)PlayerStates.LedgeGrab;
		}

		public void Jump(bool particles, bool canSuper, bool forceSuper, int ledgeDir)
		{
			autoBounce = false;
			jumpBufferCounter.Set(0);
			jumpGraceCounter.Set(0);
			// forceSuper always uses pad height; otherwise canSuper checks the last platform or a
			// pad under the feet and launches it.
			if (forceSuper)
			{
				// Force JumpPad Speed
				Speed.Y = JUMP_ONPAD;
			}
			else
			{
				JumpPad lastJumpPad = null;
				if (canSuper)
				{
					if (lastPlatform is JumpPad)
						lastJumpPad = lastPlatform as JumpPad;
					else
						lastJumpPad = CollideFirst(GameTags.JumpPad, Position + Vector2.UnitY) as JumpPad;
				}
				if (lastJumpPad != null)
				{
					Speed.Y = JUMP_ONPAD;
					lastJumpPad.Launch(X);
				}
				else
				{
					Speed.Y = JUMP;
				}
			}
			Sounds.char_jump[CharacterIndex].Play(X);
			bodySprite.Scale.X = 0.7f;
			bodySprite.Scale.Y = 1.3f;

			// Ledge jumps push off at MAX_RUN and force that direction for 6 frames.
			if (ledgeDir != 0)
			{
				Facing = (Facing)ledgeDir;
				Speed.X = ledgeDir * MAX_RUN;
				autoMove = ledgeDir;
				scheduler.ScheduleAction(FinishAutoMove, 6);
			}
			// Held input adds 0.5, so running right at 1.5 jumps at 2.0.
			if (moveAxis.X != 0 && !Aiming)
				Speed.X += JUMP_HBOOST * moveAxis.X;
			canVarJump = true;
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

		public void WallJump(int dir)
		{
			autoBounce = false;
			jumpBufferCounter.Set(0);
			jumpGraceCounter.Set(0);
			Sounds.char_jump[CharacterIndex].Play(X);
			// Launches at (±2, -3.2) and forces movement away from the wall for WALLJUMP_TIME
			// frames.
			Speed.Y = WALLJUMP;
			Speed.X = dir * 2;
			canVarJump = true;
			bodySprite.Scale.X = 0.7f;
			bodySprite.Scale.Y = 1.3f;
			wallStickMax = WALLSTICK_START;
			flapGravity = 1f;
			Facing = (Facing)dir;
			autoMove = dir;
			scheduler.ScheduleAction(FinishAutoMove, WALLJUMP_TIME);

			Level.Particles.Emit(DustParticleType, 5, Position + new Vector2(4 * -dir, 4), new Vector2(2, 5), Calc.Angle(new Vector2(dir, -0.5f)));

			Level.Session.MatchStats[PlayerIndex].Jumps++;
			SaveData.Instance.Stats.Jumps++;
		}

		public void HotCoalsBounce()
		{
			// Bounces at -2.88 with jump held and -2.24 without; horizontal speed is nudged by
			// input and clamped to ±3; the player catches fire.
			if (input.JumpCheck)
				Speed.Y = JUMP * 0.9f;
			else
				Speed.Y = JUMP * 0.7f;
			if (input.MoveX != 0)
				Speed.X += input.MoveX * COALS_ACCEL;
			Speed.X = MathHelper.Clamp(Speed.X, -COALS_MAX_RUN, COALS_MAX_RUN);
			autoBounce = true;
			canVarJump = true;
			jumpGraceCounter.Set(0);
			Fire.Start();
			bodySprite.Scale.X = 0.8f;
			bodySprite.Scale.Y = 1.2f;
			Sounds.sfx_coalBurn.Play(X);
		}

		public void Bounce(float top, bool forceSuper = false)
		{
			autoBounce = true;
			// Moves up to 4 px toward the Y that puts the feet on top, then jumps without dust.
			MoveTowardsY(top - (Bottom - Y), 4f);
			Jump(false, false, forceSuper, 0);
		}

		private void FinishAutoMove()
		{
			autoMove = 0;
		}

		public bool IsEnemy(LevelEntity entity)
		{
			// A neutral player counts everyone as an enemy; otherwise only a different allegiance
			// does.
			return Allegiance == Allegiance.Neutral || entity.Allegiance != Allegiance;
		}

		public void StealArrow(Player victim)
		{
			Level.Session.MatchStats[PlayerIndex].ArrowsStolen++;
			// Takes one arrow from the victim's quiver.
			Arrows.AddArrows(victim.Arrows.UseArrow());
			Sounds.char_arrowSteal[CharacterIndex].Play(X);
		}

		public void StealArrow(Enemy victim)
		{
			Level.Session.MatchStats[PlayerIndex].ArrowsStolen++;
			Arrows.AddArrows(victim.Arrows.UseArrow());
			Sounds.char_arrowSteal[CharacterIndex].Play(X);
		}

		public override bool OnArrowHit(Arrow arrow)
		{
			// An unshielded dodging player catches the arrow; anyone else takes a delayed hit. The
			// arrow is always reported as hit.
			if (State == PlayerStates.Dodging && !HasShield)
				CatchArrow(arrow);
			else
				HurtDelayed(arrow);
			return true;
		}

		// === Shooting, Arrow Collection ===

		private void ShootArrow()
		{
			Aiming = false;
			// With arrows it fires along the auto-lock angle; with none it fails, and cursed bows
			// kill the shooter with a push opposite the aim.
			if (Arrows.HasArrows)
			{
				ArrowHUD.OnShoot();
				Sounds.char_fireArrow[CharacterIndex].Play(X);
				Level.Add(Arrow.Create(Arrows.UseArrow(), this, Position + ArrowOffset, FindAutoLockAngle()));
				Level.Session.MatchStats[PlayerIndex].ArrowsShot++;
				SaveData.Instance.Stats.ArrowsShot++;
			}
			else
			{
				ArrowHUD.OnShootFail();
				Sounds.char_noFire[CharacterIndex].Play(X);
				TFGame.PlayerInputs[PlayerIndex].Rumble(0.25f, 5);
				Level.Session.MatchStats[PlayerIndex].FailedShots++;

				if (Level.Session.MatchSettings.Variants.CursedBows[PlayerIndex])
				{
					Speed = Calc.AngleToVector(AimDirection, -DODGE_SPEED);
					Sounds.sfx_cursedDeath.Play(X);
					Die(DeathCause.Curse, PlayerIndex);
				}
			}
		}

		private float FindAutoLockAngle()
		{
			LevelEntity bestTarget = null;
			float bestDist = 0;
			float angle = AimDirection;

			// Candidates skip self, targets with priority 0 or less, and allies.
			foreach (LevelEntity e in Level[GameTags.Target])
			{
				if (e == this || e.SeekPriority <= 0 || !IsEnemy(e))
					continue;
				
				Vector2 origin = Position + ArrowOffset;
				float dist = Vector2.DistanceSquared(origin, e.Position);
				// A new or higher-priority candidate must be within 36 px; any other must be
				// closer than the current best.
				if (bestTarget == null || e.SeekPriority > bestTarget.SeekPriority)
				{
					if (dist > AUTO_LOCK_DIST_SQ)
						continue;
				}
				else if (dist >= bestDist)
					continue;

				float eAngle = Calc.Angle(e.Position - origin);
				// It must also be within 65° of the aim with no solid in between; for example aim
				// 0 and a target at (20, -20) is 800 squared away at -45°, so the arrow turns to
				// -π/4.
				if (Math.Abs(Calc.AngleDiff(AimDirection, eAngle)) <= AUTO_LOCK_MAX_ANGLE && !Level.CollideCheck(origin, e.Position, GameTags.Solid))
				{
					bestTarget = e;
					bestDist = dist;
					angle = eAngle;
				}
			}

			return angle;
		}

		public bool CollectArrows(params ArrowTypes[] arrows)
		{
			// All or nothing: if the whole set does not fit, nothing is added and the HUD shows a
			// failure.
			if (Arrows.CanAddArrows(arrows))
			{
				if (arrows.Length == 1)
					Sounds.char_arrowRecover[CharacterIndex].Play(X);
				Arrows.AddArrows(arrows);
				ArrowHUD.OnCollectArrow();
				Level.Session.MatchStats[PlayerIndex].ArrowsCollected += (uint)arrows.Length;
				SaveData.Instance.Stats.ArrowsCollected += arrows.Length;
				return true;
			}

			ArrowHUD.OnCollectArrowFail();
			return false;
		}

		private void CatchArrow(Arrow arrow)
		{
			// A catch needs a catchable, non-collectible arrow that may hit this player, no
			// shield, and not the arrow just dropped.
			if (arrow.CanCatch && !arrow.IsCollectible && arrow.CannotHit != this && !HasShield && arrow != lastCaught)
			{
				Color color;
				if (TeamColor != Allegiance.Neutral)
					color = TeamColors[(int)TeamColor];
				else
					color = LightColors[CharacterIndex];
				arrow.OnPlayerCatch(this);
				// A catch starts the movement freeze in DodgingUpdate and satisfies cursed dodges.
				dodgeCatchCounter.Set(DODGE_CATCH_DELAY);
				Level.Add(Cache.Create<CatchShine>().Init(color, arrow.Position));
				Sounds.char_arrowGrab[CharacterIndex].Play(X);
				TFGame.PlayerInputs[PlayerIndex].Rumble(0.5f, DODGE_CATCH_DELAY);
				Level.Session.MatchStats[PlayerIndex].ArrowsCaught++;
				if (arrow.PlayerIndex == PlayerIndex)
					Level.Session.MatchStats[PlayerIndex].OwnArrowsCaught++;
				if (arrow.PlayerIndex != PlayerIndex && Allegiance != Allegiance.Neutral && arrow.Allegiance == Allegiance)
					Level.Session.MatchStats[PlayerIndex].TeamArrowCatches++;

				SaveData.Instance.Stats.ArrowsCaught++;
				dodgeCurseSatisfied = true;

				// A full quiver drops the caught arrow in the facing direction and remembers it.
				if (Arrows.CanAddArrow(arrow.ArrowType))
				{
					arrow.OnPlayerCollect(this, true);
				}
				else
				{
					lastCaught = arrow;
					arrow.Drop((int)Facing);
				}
			}
			else
			{
				// A refused catch makes the arrow active and collidable again.
				arrow.Active = arrow.Collidable = true;
			}
		}

		// === Flashing ===

		protected override void OnFlashBegin()
		{
			// Flashing blinks by flipping drawSelf each flash tick and ends visible.
			drawSelf = false;
		}

		protected override void OnFlash()
		{
			drawSelf = !drawSelf;
		}

		protected override void OnFlashFinish()
		{
			drawSelf = true;
		}

		// === Hurting ===

		public bool CanTarget { get { return !Dead && State < PlayerStates.Frozen; } }
		/// <summary>
		/// Hurtable in Normal, LedgeGrab and Ducking, or in any state with a shield, unless dead or
		/// flashing.
		/// </summary>
		public bool CanHurt { get { return !Dead && !Flashing && (State < PlayerStates.Dodging || HasShield); } }
		/// <summary>
		/// Ignores dodging: only Frozen, flashing or death protect against explosions and stomps.
		/// </summary>
		public bool CanHurtIgnoreDodge { get { return !Dead && !Flashing && State < PlayerStates.Frozen; } }

		public void HurtDelayed(Arrow arrow)
		{
			if (CanHurt)
			{
				// Another player's hit is recorded by arrow kind, plus drill hits.
				if (arrow.PlayerIndex != -1 && arrow.PlayerIndex != PlayerIndex)
				{
					BoltArrow bolt = arrow as BoltArrow;
					LaserArrow laser = arrow as LaserArrow;
					if (bolt != null)
						Level.Session.MatchStats[arrow.PlayerIndex].RegisterBoltShot(bolt.Turns);
					else if (laser != null)
						Level.Session.MatchStats[arrow.PlayerIndex].RegisterLaserShot(laser.Bounced);
					else
						Level.Session.MatchStats[arrow.PlayerIndex].RegisterShot(arrow.TravelFrames);
					if (arrow.HasDrilled)
						Level.Session.MatchStats[arrow.PlayerIndex].DrillHits++;
				}

				// A shield takes the hit: the player inherits the arrow's speed, the arrow drops,
				// and ledge or dodge states end.
				if (HasShield)
				{
					HasShield = false;
					Speed = arrow.Speed;
					arrow.EnterFallMode(true, false, true);
					if (arrow.PlayerIndex != -1)
						Level.Session.MatchStats[arrow.PlayerIndex].ShieldsBroken++;
					if (State == PlayerStates.LedgeGrab || State == PlayerStates.Dodging)
						State = PlayerStates.Normal;
				}
				else
				{
					// Without a shield the arrow is frozen and the player enters Dying for the
					// grace frames.
					deathArrow = arrow;
					arrow.Freeze();
					State = PlayerStates.Dying;
				}
			}
		}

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
					// The survived-explosions count is lowered by one before the explosion death.
					Level.Session.MatchStats[PlayerIndex].ExplosionsSurvived--;
					Die(DeathCause.Explosion, explosion.PlayerIndex).DieByExplosion(explosion, normal);
				}
			}
		}

		public void Hurt(DeathCause cause, Vector2 bounceFrom, int attacker = -1, SFX sfx = null)
		{
			if (CanHurt)
			{
				if (HasShield)
				{
					HasShield = false;
					// Knockback points away from bounceFrom with length 3.2.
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

		// === Dying ===

		public void Die(Arrow arrow)
		{
			int sideDirection;
			Vector2 normal = Calc.SafeNormalize(arrow.Speed);
			// A player who was on a ledge and hit by an arrow travelling in the facing direction
			// (dot above 0.8) falls away to that side.
			if (state.PreviousState == (int)PlayerStates.LedgeGrab && Vector2.Dot(Vector2.UnitX * (int)Facing, normal) > 0.8f)
				sideDirection = (int)Facing;
			else
				sideDirection = 0;
			int attacker = -1;
			if (arrow.Owner is Player)
				attacker = (arrow.Owner as Player).PlayerIndex;
			if (attacker == PlayerIndex && arrow is LaserArrow)
				Level.Session.MatchStats[PlayerIndex].SelfLaserKills++;
			Die(DeathCause.Arrow, attacker, arrow is BrambleArrow, arrow is LaserArrow).DieByArrow(arrow, sideDirection);
		}

		public PlayerCorpse Die(DeathCause deathCause, int killerIndex, bool brambled = false, bool laser = false)
		{
			// Dead is set first so LoseHat and DoSquish treat the player as dead from here on.
			Dead = true;
			// An aimed arrow is dropped behind the player.
			if (Aiming && Arrows.Count > 0)
			{
				Arrow drawnArrow = Arrow.Create(Arrows.UseArrow(), this, Position + ArrowOffset, AimDirection);
				drawnArrow.Drop(-(int)Facing);
				Scene.Add(drawnArrow);
				Sounds.sfx_dropDrawn.Play(X);
			}
			PlayerCorpse corpse = new PlayerCorpse(this, killerIndex);
			Level.Add(corpse);
			if (Level.Session.MatchSettings.Variants.CorpsesDropArrows[PlayerIndex])
				corpse.DropArrows(Arrows);

			SFX deathSound = Sounds.GetDeathSound(deathCause, CharacterIndex, laser);
			deathSound.Play(X);
			if (TFGame.PlayerInputs[PlayerIndex] != null)
				TFGame.PlayerInputs[PlayerIndex].Rumble(1, 60);
			Level.ScreenShake(10);
			Level.Add(Cache.Create<LightFade>().Init(this, corpse));
			LoseHat(null, true);
			if (HasWings)
				wings.Lose();

			if (CharacterIndex == (int)PlayerCharacters.Yellow)
				Sounds.char_eSleepLoop.Stop();
			// Curse deaths get a cursed skull, self or environment kills a suicide skull, others a
			// normal one.
			Level.Add(new DeathSkull(Position, (deathCause == DeathCause.Curse) ? DeathSkull.Types.Cursed : ((killerIndex == PlayerIndex || killerIndex == -1) ? DeathSkull.Types.Suicide : DeathSkull.Types.Normal)));

			if (dodgeCooldown)
				Level.Session.MatchStats[PlayerIndex].DeathsDuringDodgeCooldown++;
			if (State == PlayerStates.LedgeGrab && killerIndex != -1 && killerIndex != PlayerIndex)
				Level.Session.MatchStats[killerIndex].LedgeGrabbedKills++;

			Level.Session.OnPlayerDeath(this, corpse, PlayerIndex, deathCause, Position, killerIndex);
			// The session is told about the death before the entity removes itself.
			RemoveSelf();
			return corpse;
		}

		public void SetDeathCountdown(int num)
		{
			// Created on first use; later calls only update the number.
			if (!deathCountdown)
				Add(deathCountdown = new DeathCountdown());
			deathCountdown.SetNumber(num);
		}

		public void CancelDeathCountdown()
		{
			if (deathCountdown)
			{
				Remove(deathCountdown);
				deathCountdown = null;
			}
		}

		public void FinishDeathCountdown()
		{
			if (!Dead)
				Die(DeathCause.Countdown, -1);
		}

		// === Player Collisions ===

		private void SideBouncePlayer(Player other)
		{
			// On the 320-wide screen, players 280 px apart or more are compared across the wrap.
			float sX = X, oX = other.X;
			if (Math.Abs(sX - oX) >= 280)
			{
				if (sX > oX)
					sX -= 320;
				else
					oX -= 320;
			}
			// Push direction comes from last frame's positions (X minus Speed.X), so the side they
			// approached from decides it.
			int bounceDir = Math.Sign((sX - Speed.X) - (oX - other.Speed.X));
			// A push is given only if one pixel that way is free; the X stretch is applied either
			// way.
			if (!CollideCheck(GameTags.Solid, X + bounceDir, Y))
			{
				if (other.State == PlayerStates.Dodging)
				{
					if (Level.Session.MatchSettings.Variants.SuperDodging[other.PlayerIndex])
						Speed.X = SUPER_PUSH_SPEED * bounceDir;
					else if (other.DodgeSliding)
						Speed.X = SLIDE_PUSH_SPEED * bounceDir;
					else if (other.State == PlayerStates.Dodging)
						Speed.X = DODGE_PUSH_SPEED * bounceDir;
				}
				else
				{
					Speed.X = PUSH_SPEED * bounceDir;
				}
			}
			bodySprite.Scale.X = 1.4f;
		}

		public void BouncedOn(Player bouncer)
		{
			bodySprite.Scale.X = 1.3f;
			bodySprite.Scale.Y = 0.7f;
			// A stomped player is slammed down at MAX_FALL and hurt only by an enemy.
			Speed.Y = MAX_FALL;
			if (IsEnemy(bouncer))
				HurtBouncedOn(bouncer.PlayerIndex);
		}

		/// <summary>
		/// Four slots indexed by PlayerIndex, holding colliders replaced by shield hitboxes during
		/// resolution.
		/// </summary>
		private static Collider[] wasColliders = new Collider[4];
		public static void ResolvePlayerCollisions(Level level)
		{
			// Shielded players collide with each other using their shield hitboxes for this pass.
			foreach (Player player in level[GameTags.Player])
			{
				if (player.TargetCollider != null)
				{
					wasColliders[player.PlayerIndex] = player.Collider;
					player.Collider = player.TargetCollider;
				}
			}

			// Each unordered pair of live players is tested once.
			for (int a = 0; a < level.Players.Count - 1; a++)
			{
				Player player = (Player)level.Players[a];
				if (player.Dead)
					continue;

				for (int b = a + 1; b < level.Players.Count; b++)
				{
					Player oPlayer = (Player)level.Players[b];

					if (oPlayer.Dead)
						continue;

					if (player.CollideCheck(oPlayer))
					{
						PlayerOnPlayer(player, oPlayer);
					}
				}

				// A player moving faster than its width is also tested half a step back, so a fast
				// pass-through is caught; at Speed.X 10, X - 5 is checked.
				if (Math.Abs(player.Speed.X) > player.Width)
				{
					Vector2 fakePos = player.Position + new Vector2(-player.Speed.X / 2, 0);
					for (int b = a + 1; b < level.Players.Count; b++)
					{
						Player oPlayer = (Player)level.Players[b];

						if (oPlayer.Dead)
							continue;

						if (player.CollideCheck(oPlayer, fakePos))
						{
							PlayerOnPlayer(player, oPlayer);
						}
					}
				}
			}

			// Restores the swapped colliders, then clears the slots for the next call.
			foreach (Player player in level[GameTags.Player])
			{
				if (wasColliders[player.PlayerIndex] != null)
					player.Collider = wasColliders[player.PlayerIndex];
			}

			for (int i = 0; i < 4; i++)
				wasColliders[i] = null;
		}

		private static void PlayerOnPlayer(Player a, Player b)
		{
			// Touching another player reveals an invisible one.
			a.InvisOpacity = b.InvisOpacity = 1;
			// Top edges from last frame, corrected across the 240-high vertical wrap.
			float topA = a.Top - a.Speed.Y, topB = b.Top - b.Speed.Y;
			if (Math.Abs(topA - topB) > 200)
			{
				if (topA > topB)
					topA -= 240;
				else
					topB -= 240;
			}
			// Tops 10 px or more apart make a stomp; closer is a side collision.
			if (Math.Abs(topA - topB) >= 10) // Vertical Collision
			{
				Player player, other;
				if (topA < topB)
				{
					player = a;
					other = b;
				}
				else
				{
					player = b;
					other = a;
				}

				// The upper player stomps if falling or if the lower one is rising; stomping an
				// allied duck gives a forced super jump.
				if (player.Speed.Y >= 0 || other.Speed.Y < 0)
				{
					other.BouncedOn(player);
					player.Bounce(other.Top, other.State == PlayerStates.Ducking && !player.IsEnemy(other));
					if (player.State == PlayerStates.Dodging)
					{
						player.dodgeCurseSatisfied = true;
						player.Level.Session.MatchStats[player.PlayerIndex].DodgeStomps++;
					}
				}
			}
			else //Horizontal
			{
				Sounds.sfx_collide.Play(a.X);
				a.SideBouncePlayer(b);
				b.SideBouncePlayer(a);

				// An empty-handed player holding toward one with arrows steals one, checked for a
				// first and then b.
				if (a.Arrows.Count == 0 && b.Arrows.Count > 0 && a.input.MoveX == Math.Sign(WrapMath.DiffX(a.X, b.X))) 
					a.StealArrow(b);
				else if (a.Arrows.Count > 0 && b.Arrows.Count == 0 && b.input.MoveX == Math.Sign(WrapMath.DiffX(b.X, a.X))) 
					b.StealArrow(a);
			}
		}

		private ParticleType DustParticleType
		{
			get
			{
				if (TeamColor != Allegiance.Neutral)
					return Particles.TeamDust[(int)TeamColor];
				return Particles.PlayerDust[CharacterIndex];
			}
		}
		private ParticleType DashParticleType
		{
			get
			{
				if (TeamColor != Allegiance.Neutral)
					return Particles.TeamDash[(int)TeamColor];
				return Particles.Dash[CharacterIndex];
			}
		}

		/// <summary>
		/// An invisible player is detectable when shielded, over 0.6 opacity, or within 35 px of
		/// the seeker.
		/// </summary>
		public bool Detectable(Vector2 from)
		{
			return !Flashing && !Dead && (!Invisible
					|| HasShield
					|| InvisOpacity > 0.6f
					|| Vector2.DistanceSquared(Position, from) <= 35 * 35);
		}

		/// <summary>
		/// Draws the hat, dodge-catch and pickup boxes by swapping each in as Collider, restores
		/// it, then marks the seek point.
		/// </summary>
		public override void DebugRender()
		{
			base.DebugRender();

			var c = Collider;

			if (hatState != HatState.NoHat)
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
			Collider = c;

			Draw.Rect(X + SeekOffset.X, Y + SeekOffset.Y, 1, 1, Color.Cyan);
		}
	}
}
