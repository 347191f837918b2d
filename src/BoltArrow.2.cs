/*
 * Arrow that homes in on nearby targets while flying. When no target sits in its forward cone, it
 * makes sharp right-angle electric turns toward targets it can see along the new heading.
 * ShootUpdate drives both behaviours. TryTurn raises the turning flag, so that for a single search
 * the overridden seek radius, cone and sight check switch to their wider turn settings, which also
 * check for walls. A cooldown counter, set at launch and again after each turn, decides when turns
 * may be tried. Falling or being caught ends in shocks rather than a normal drop.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System;
using TowerFall;
namespace TowerFall {
	public class BoltArrow : Arrow {
		public int Turns {
			get;
			private set;
		}

		private const float SEEK_TURN = 0.017453292f;

		private const int TURN_START_COOLDOWN = 6;

		private const int TURN_COOLDOWN = 5;

		private bool turning;

		/// <summary>
		/// Counts down the shoot updates before a turn may be tried; it is set to 6 on launch and
		/// to 5 after each successful turn.
		/// </summary>
		private Counter canTurnCounter;

		/// <summary>
		/// A 6x6 box centred on the arrow, swapped in only while tracing a turn's path for walls.
		/// </summary>
		private WrapHitbox turnHitbox;

		private Sprite<int> normalSprite;

		private Sprite<int> buriedSprite;

		public BoltArrow()
			: base() {
			LightRadius = 30f;
			canTurnCounter = new Counter();
			turnHitbox = new WrapHitbox(6f, 6f, -3f, -3f);
		}

		protected override void Init(LevelEntity owner, Vector2 position, float direction) {
			base.Init(owner, position, direction);
			LightVisible = true;
			// Arms the turn cooldown, so for the first 6 shoot updates the arrow can only home and
			// cannot turn.
			canTurnCounter.Set(6);
			LightColor = Calc.Invert(BoltLightColor);
		}

		public override void ShootUpdate() {
			LevelEntity seekTarget = FindSeekTarget();
			if (seekTarget) {
				if (!Level.Session.MatchSettings.Variants.NoSeekingArrows[PlayerIndex]) {
					// Steering is capped at one degree per update, scaled by TimeMult, so a target
					// 40 degrees off the heading takes about 40 updates to line up with; speed is
					// then rebuilt from the new angle at StartSpeed.
					float turnClamp = 0.017453292f * Engine.TimeMult;
					Direction += MathHelper.Clamp(Calc.AngleDiff(Direction, Calc.Angle(Position, seekTarget.Position + seekTarget.SeekOffset)), -turnClamp, turnClamp);
					Speed = Calc.AngleToVector(Direction, StartSpeed);
				}
				// Called even when the no-seeking variant blocks the steering, so the target is
				// still told it is being sought.
				seekTarget.OnArrowSeeking(this);
			}
			else if (canTurnCounter) {
				canTurnCounter.Update();
			}
			else if (!TryTurn(1.5707964f)) {
				TryTurn(-1.5707964f);
			}
		}

		private bool TryTurn(float turnAngle) {
			float originalDir = Direction;
			Direction += turnAngle;
			// Raising turning only around this search makes the seek properties below return their
			// turn values: a radius of 160 instead of 80, a cone of 24 degrees instead of 30, and
			// a minimum distance of 10.
			turning = true;
			LevelEntity seekTarget = FindSeekTarget(1);
			turning = false;
			if (seekTarget) {
				SmallShock smallShock = Cache.Create<SmallShock>();
				smallShock.Init(Position);
				Level.Add(smallShock);
				Sounds.sfx_boltArrowTurn.Play(X);
				// Unlike homing, a successful turn snaps straight onto the wrap-aware angle to the
				// target.
				Direction = WrapMath.WrapAngle(Position, seekTarget.Position + seekTarget.SeekOffset);
				Speed = Calc.AngleToVector(Direction, StartSpeed);
				canTurnCounter.Set(5);
				Turns++;
				return true;
			}
			// Restores the heading, so a failed try leaves no trace.
			Direction = originalDir;
			return false;
		}

		/// <summary>
		/// Replaces falling entirely: the arrow shocks and vanishes, and the base fall mode never
		/// runs.
		/// </summary>
		public override void EnterFallMode(bool bounce = true, bool zeroX = false, bool sound = true) {
			SmallShock smallShock = Cache.Create<SmallShock>();
			smallShock.Init(Position);
			Level.Add(smallShock);
			Sounds.sfx_boltArrowTurn.Play(X);
			RemoveSelf();
		}

		protected override float SeekMinDistSq {
			get {
				if (turning) {
					return 100f;
				}
				return 0f;
			}
		}

		protected override float SeekRadiusSq {
			get {
				if (turning) {
					return 25600f;
				}
				return 6400f;
			}
		}

		protected override float SeekMaxAngle {
			get {
				if (turning) {
					return 0.41887903f;
				}
				return 0.5235988f;
			}
		}

		public override void OnPlayerCatch(Player player) {
			if (Dangerous) {
				ShockCircle shockCircle = Cache.Create<ShockCircle>();
				// A dangerous arrow caught by a player releases a shock circle at the player,
				// tagged with that player's index and entity; the enemy version passes -1 and null
				// instead.
				shockCircle.Init(player.Position, player.PlayerIndex, (Entity)player);
				player.Level.Add(shockCircle);
				Sounds.sfx_boltArrowExplode.Play(X);
			}
		}

		public void OnEnemyCatch(Enemy enemy) {
			if (Dangerous) {
				ShockCircle shockCircle = Cache.Create<ShockCircle>();
				shockCircle.Init(enemy.Position, -1, null);
				Level.Add(shockCircle);
				Sounds.sfx_boltArrowExplode.Play(X);
			}
		}

		protected override bool SightCheckTarget(Vector2 seekTo) {
			if (turning) {
				if (!base.SightCheckTarget(seekTo)) {
					return false;
				}
				Collider = turnHitbox;
				Vector2 dist = WrapMath.Shortest(Position, seekTo);
				dist.Normalize();
				dist *= 3f;
				// Samples every 3 units along the shortest wrapped path, skipping the first two
				// samples and the last. For a target 30 units away, iterations is 10, so offsets 6
				// to 24 are tested; below 9 units, nothing is tested.
				int iterations = (int)(WrapMath.WrapDistance(Position, seekTo) / 3f);
				for (int i = 2; i < iterations - 1; i++) {
					if (CollideCheck(GameTags.Solid, Position + dist * (float)i)) {
						// The collider must be put back on both exits, or later collisions would
						// use the small turn box.
						Collider = base.NormalHitbox;
						return false;
					}
				}
				Collider = base.NormalHitbox;
				return true;
			}
			return base.SightCheckTarget(seekTo);
		}

		/// <summary>
		/// A team colour wins; otherwise a CharacterIndex of -1 gives red, 4 gives white, and any
		/// other index reads Player.Colors.
		/// </summary>
		private Color BoltColor {
			get {
				if (TeamColor != Allegiance.Neutral) {
					return Player.TeamColors[(int)TeamColor];
				}
				if (CharacterIndex == -1) {
					return Color.Red;
				}
				if (CharacterIndex == 4) {
					return Color.White;
				}
				return Player.Colors[CharacterIndex];
			}
		}

		/// <summary>
		/// Same choice as BoltColor but reading Player.LightColors; Init inverts the result for
		/// LightColor.
		/// </summary>
		private Color BoltLightColor {
			get {
				if (TeamColor != Allegiance.Neutral) {
					return Player.TeamColors[(int)TeamColor];
				}
				if (CharacterIndex == -1) {
					return Color.Red;
				}
				if (CharacterIndex == 4) {
					return Color.White;
				}
				return Player.LightColors[CharacterIndex];
			}
		}

		protected override void CreateGraphics() {
			// Both sprites cut 13x6 frames and loop four frames, with the buried one slightly
			// slower.
			normalSprite = new Sprite<int>(TFGame.Atlas["arrows/boltArrow"], 13, 6);
			normalSprite.Add(0, 0.03f, 0, 1, 2, 3);
			normalSprite.Play(0, false);
			normalSprite.Origin = new Vector2(11f, 3f);
			buriedSprite = new Sprite<int>(TFGame.Atlas["arrows/boltArrowBuried"], 13, 6);
			buriedSprite.Add(0, 0.04f, 0, 1, 2, 3);
			buriedSprite.Play(0, false);
			buriedSprite.Origin = new Vector2(11f, 3f);
			base.Graphics = new Image[2] {
				normalSprite,
				buriedSprite
			};
			Add(base.Graphics);
		}

		protected override void InitGraphics() {
			normalSprite.Visible = true;
			buriedSprite.Visible = false;
			normalSprite.Color = (buriedSprite.Color = BoltColor);
		}

		protected override void SwapToBuriedGraphics() {
			normalSprite.Visible = false;
			buriedSprite.Visible = true;
		}

		protected override void SwapToUnburiedGraphics() {
			normalSprite.Visible = true;
			buriedSprite.Visible = false;
		}

		/// <summary>
		/// Left empty, so lava has no effect on this arrow.
		/// </summary>
		public override void HitLava() {
		}

		public override ArrowTypes ArrowType {
			get {
				return ArrowTypes.Bolt;
			}
		}

		public override bool CanCatchFire {
			get {
				return false;
			}
		}
	}
}
