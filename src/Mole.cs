/*
 * A burrowing enemy run by a five-state machine. In idle it wanders and watches the nearest
 * player. From there it either hops and drills through solid ground toward a target, or rolls at a
 * player it can see. Each state number is registered with a name matching its
 * IdleEnter/IdleUpdate/…Coroutine-style methods, and each update method returns the state to stay
 * in or switch to. One 60-frame attack cooldown is set on entering drill or roll and only counts
 * down while idle. Arrow, touch and collision handling all branch on the current state.
 */
using System;
using System.Collections;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class Mole : Enemy
	{
		private const int ST_IDLE = 0;
		private const int ST_JUMPDOWN = 1;
		private const int ST_DRILL = 2;
		private const int ST_ROLL = 3;
		private const int ST_DEAD = 4;
		
		private Sprite<string> sprite;
		
		private Player target;
		private bool onGround;
		/// <summary>
		/// Tested as a bool: while it tests true IdleUpdate advances it, and only once it tests
		/// false can a new attack begin.
		/// </summary>
		private Counter attackCooldown;
		/// <summary>
		/// Set by the first drill or roll and never cleared; it only keeps the cooldown display
		/// hidden before any attack has happened.
		/// </summary>
		private bool hasAttacked;
		/// <summary>
		/// Heading in radians used while drilling; the sprite is drawn rotated 90 degrees from it.
		/// </summary>
		private float drillAngle;
		private float drillSpeed;
		
		public Mole(Vector2 position, Facing facing)
			: base(position, facing, 5, 1, 300, new ArrowTypes[0])
		{
			this.Collider = new WrapHitbox(16, 16, -8, -7);
			this.TargetCollider = new WrapHitbox(20, 20, -10, -10);
			this.Tag(GameTags.LightSource);
			
			this.sprite = TFGame.SpriteData.GetSpriteString("Mole");
			this.sprite.Play("idle", false);
			this.Add(this.sprite);
			
			// The midpoints of the four hitbox edges, used as explosion test points.
			this.ExplosionCheckOffsets = new Vector2[]
			{
				this.Collider.TopCenter,
				this.Collider.BottomCenter,
				this.Collider.CenterLeft,
				this.Collider.CenterRight
			};
			this.BouncesOnPlayer = true;
			
			this.attackCooldown = new Counter(60);
			
			this.DefineState(ST_IDLE, "Idle");
			this.DefineState(ST_JUMPDOWN, "JumpDown");
			this.DefineState(ST_DRILL, "Drill");
			this.DefineState(ST_ROLL, "Roll");
			this.DefineState(ST_DEAD, "Dead");
			// The indicator shows only while the cooldown runs, after at least one attack, and
			// only in idle.
			this.Add(new CooldownDisplay(
				new Vector2(0, -10),
				() => this.attackCooldown && this.hasAttacked && this.State == ST_IDLE
			));
		}
		
		public override bool OnArrowHit(Arrow arrow)
		{
			// A rolling mole deflects the arrow without calling the base hit handling, so the roll
			// takes no hit.
			if (this.State == ST_ROLL)
			{
				arrow.EnterFallMode(true, false, true);
				return true;
			}
			base.OnArrowHit(arrow);
			arrow.EnterFallMode(true, false, false);
			return true;
		}
		
		protected override void OnPlayerTouch(Player player)
		{
			// While rolling, touching the mole hurts the player instead of the usual bounce
			// behaviour.
			if (this.State == ST_ROLL)
				player.Hurt(DeathCause.Enemy, this.Position);
			else
				base.OnPlayerTouch(player);
		}
		
		public override void Die(int killerIndex, Arrow arrow = null, Explosion explosion = null, ShockCircle shock = null)
		{
			base.Die(killerIndex, arrow, explosion, shock);
			Sounds.en_moleDeath.Play(this.X);
			
			// No shell is spawned while embedded in solid ground, e.g. when killed mid-drill. With
			// an arrow, the shell is sent along the arrow's normalized speed.
			if (!this.CollideCheck(GameTags.Solid))
			{
				if (arrow != null)
					this.Level.Add(new MoleShell(this.Position, Calc.SafeNormalize(arrow.Speed)));
				else
					this.Level.Add(new MoleShell(this.Position));
			}
			
			this.Level.Add(
				Cache.Create<LightFade>().Init(this, this)
			);
			this.State = ST_DEAD;
		}
		
		public override void Update()
		{
			// While drilling, the mole is inside solids, so ground checks and facing are frozen.
			if (this.State != ST_DRILL)
			{
				this.onGround = this.CollideCheck(GameTags.Solid, this.Position + Vector2.UnitY);
				this.SetFacing(this.Speed.X);
			}
			
			// Scale eases back to 1 by 0.02 per frame, with X keeping the facing sign. Example:
			// JumpDown's 0.8/1.2 squash recovers in 10 frames.
			this.sprite.Scale.X = Calc.Approach(Math.Abs(this.sprite.Scale.X), 1f, 0.02f * Engine.TimeMult) * (int)this.Facing;
			this.sprite.Scale.Y = Calc.Approach(this.sprite.Scale.Y, 1f, 0.02f * Engine.TimeMult);
			base.Update();
		}
		
		protected override void OnCollideH(Platform platform)
		{
			switch (this.State)
			{
				case ST_IDLE:
					this.FlipFacing();
					this.Speed.X = 0f;
					break;
					
				case ST_JUMPDOWN:
					this.Speed.X = 0f;
					break;
					
				case ST_ROLL:
					Sounds.en_moleRollImpact.Play(this.X);
					this.FlipFacing();
					this.Speed.X *= -1;
					break;
			}
		}
		
		protected override void OnCollideV(Platform platform)
		{
			switch (this.State)
			{
				case ST_IDLE:
					this.Speed.Y = 0f;
					Sounds.en_moleLand.Play(this.X);
					break;
					
				// Only a downward landing digs in. Nudging Y down 1 puts the hitbox inside the
				// solid, so DrillUpdate's overlap check doesn't end the drill at once.
				case ST_JUMPDOWN:
					if (this.Speed.Y > 0f)
					{
						this.Y += 1f;
						Sounds.en_moleDigIn.Play(this.X);
						this.State = ST_DRILL;
					}
					break;
					
				case ST_ROLL:
					Sounds.en_moleRollImpact.Play(this.X);
					// A hard impact bounces back at 60% speed; slower impacts just stop.
					if (this.Speed.Y > MAX_FALL)
						this.Speed.Y *= -0.6f;
					else
						this.Speed.Y = 0f;
					break;
			}
		}
		
		private void IdleEnter()
		{
			this.onGround = false;
		}
		
		private int IdleUpdate()
		{
			this.sprite.Rotation = Calc.AngleApproach(this.sprite.Rotation, 0f, MathHelper.ToRadians(15) * Engine.TimeMult);
			
			if (this.onGround)
				this.sprite.Play("idle", false);
			else
			{
				this.sprite.Play("jump", false);
				this.Speed.Y = Calc.Approach(this.Speed.Y, MAX_FALL, GRAVITY * Engine.TimeMult);
				if (this.target)
					this.SetFacing(this.target.Position);
			}
			this.Speed.X = Calc.Approach(this.Speed.X, (int)this.Facing * 0.4f, 0.1f * Engine.TimeMult);
			
			this.target = this.GetClosestPlayer(14400f);
			if (this.attackCooldown)
				this.attackCooldown.Update();
			else if (this.onGround && this.target)
			{
				// Jump-down needs the target more than 20 off on Y (by DiffY), within 35
				// horizontally, and floor 5 px ahead and 1 px below to dig into.
				if (
					WrapMath.DiffY(this.Y, this.target.Y) > 20 &&
					WrapMath.AbsDiffX(this.X, this.target.X) < 35 &&
					this.CollideCheck(GameTags.Solid, this.Position + new Vector2((int)this.Facing * 5, 1))
				)
				{
					this.SetFacing(this.target.Position);
					return ST_JUMPDOWN;
				}
				// Rolling needs line of sight and the target inside a 40-degree cone around the
				// facing. It starts with a -2 upward hop.
				if (
					WrapMath.DiffY(this.Y, this.target.Y) > -20 &&
					this.CanSeePlayer(this.target) &&
					this.VisionCone(this.Facing, MathHelper.ToRadians(40), this.target.Position)
				)
				{
					this.SetFacing(this.target.Position);
					this.Speed.Y = -2f;
					return ST_ROLL;
				}
			}
			return ST_IDLE;
		}
		
		private IEnumerator IdleCoroutine()
		{
			while (true)
			{
				// Every 20 frames, a mole with no target has a 30% chance to turn around.
				yield return 20;
				if (!this.target && Calc.Chance(Calc.Random, 0.3f))
					this.FlipFacing();
			}
		}
		
		private int JumpDownUpdate()
		{
			this.Speed.X = Calc.Approach(this.Speed.X, 0f, 0.1f * Engine.TimeMult);
			// Gravity is halved while |Speed.Y| < 0.5, so the hop hangs at its apex; fall speed is
			// capped at 3.6.
			if (!this.onGround)
				this.Speed.Y = Math.Min(this.Speed.Y + GRAVITY * (Math.Abs(this.Speed.Y) < 0.5f ? 0.5f : 1f) * Engine.TimeMult, 3.6f);
			
			return ST_JUMPDOWN;
		}
		
		private IEnumerator JumpDownCoroutine()
		{
			Sounds.en_molePreDig.Play(this.X);
			this.sprite.Play("jump", false);
			this.sprite.Scale.Y = 1.2f;
			this.sprite.Scale.X = 0.8f;
			this.Speed.Y = -2.2f;
			yield return 10;
			
			// A 12-frame eased spin to 180 degrees turns the sprite upside down before it digs.
			var spin = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeInOut, 12, true);
			spin.OnUpdate = (t) =>
			{
				this.sprite.Rotation = MathHelper.ToRadians(180 * t.Eased);
			};
			this.Add(spin);
			
			yield return 6;
			this.sprite.Play("dig", false);
		}
		
		private void DrillEnter()
		{
			this.Drilling = true;
			this.hasAttacked = true;
			this.sprite.Play("dig", false);
			this.Speed = Vector2.Zero;
			
			// Coming from JumpDown the drill starts straight down (+Y is down); any other previous
			// state starts upward.
			if (this.PreviousState == ST_JUMPDOWN)
				this.drillAngle = MathHelper.ToRadians(90);
			else
				this.drillAngle = MathHelper.ToRadians(-90);
			
			this.drillSpeed = 0.5f;
			this.attackCooldown.Set(60);
			// A target nearly level on Y is dropped, so the drill keeps its initial heading.
			if (WrapMath.DiffY(this.Y, this.target.Y) < 10)
				this.target = null;
		}
		
		private void DrillLeave()
		{
			this.Drilling = false;
		}
		
		private int DrillUpdate()
		{
			if (this.target && this.target.Dead)
				this.target = null;
			
			// Speed climbs 0.05 per frame from 0.5 to the 2.2 cap, which takes about 34 frames.
			this.drillSpeed = Math.Min(this.drillSpeed + 0.05f * Engine.TimeMult, 2.2f);
			if (this.target)
				this.drillAngle = Calc.AngleApproach(this.drillAngle, WrapMath.WrapAngle(this.Position, this.target.Position), MathHelper.ToRadians(0.6f) * Engine.TimeMult);
			this.sprite.Rotation = this.drillAngle + MathHelper.ToRadians(90);
			
			this.MoveIgnoreSolids(
				Calc.AngleToVector(this.drillAngle, this.drillSpeed) * Engine.TimeMult
			);
			// Leaving all solids means it has surfaced, so it launches at speed 3 along its
			// heading.
			if (!this.CollideCheck(GameTags.Solid))
			{
				Sounds.en_moleDigOut.Play(this.X);
				this.Speed = Calc.AngleToVector(this.drillAngle, 3f);
				return ST_IDLE;
			}
			return ST_DRILL;
		}
		
		private void RollEnter()
		{
			Sounds.en_moleRoll.Play(this.X);
			this.hasAttacked = true;
			this.sprite.Play("roll", false);
			this.attackCooldown.Set(60);
		}
		
		private void RollLeave()
		{
			Sounds.en_moleRollEnd.Play(this.X);
		}
		
		private int RollUpdate()
		{
			this.sprite.Rotation += MathHelper.ToRadians(20) * Engine.TimeMult;
			// Accelerates by 0.1 per frame toward 2 in the facing direction.
			this.Speed.X = Calc.Approach(this.Speed.X, 2f * (int)this.Facing, 0.1f * Engine.TimeMult);
			if (!this.onGround)
				this.Speed.Y = Calc.Approach(this.Speed.Y, 2.7f, 0.3f * Engine.TimeMult);
			return ST_ROLL;
		}
		
		private IEnumerator RollCoroutine()
		{
			yield return 60;
			// A roll lasts 60 frames, and setting State here runs RollLeave's sound.
			this.State = ST_IDLE;
		}
		
		private void DeadEnter()
		{
			// The entity is removed when the explosion animation completes, not at death.
			this.UntagAll();
			this.sprite.Visible = false;
			var explosion = TFGame.SpriteData.GetSpriteInt("MoleExplosion");
			explosion.Play(0, false);
			explosion.OnAnimationComplete = (s) => this.RemoveSelf();
			this.Add(explosion);
			this.Speed *= 0.6f;
		}
		
		private int DeadUpdate()
		{
			// The remaining momentum, first cut to 60%, decays by 0.1 per frame.
			this.Speed = Calc.Approach(this.Speed, Vector2.Zero, 0.1f * Engine.TimeMult);
			return ST_DEAD;
		}
	}
}
