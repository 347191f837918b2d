namespace TowerFall
{
	public class Mole : Enemy
	{
		private Monocle.Sprite<string> sprite;
		/// <summary>
		/// Closest player within range, refreshed every idle frame; it steers the drill and, when
		/// airborne in idle, the facing.
		/// </summary>
		private Player target;
		private bool onGround;
		/// <summary>
		/// Ticks down only inside IdleUpdate, so the 60-tick wait after an attack always starts
		/// once the mole is back in idle.
		/// </summary>
		private Monocle.Counter attackCooldown;
		/// <summary>
		/// Set on the first drill or roll; it keeps the cooldown display hidden before any attack
		/// has happened.
		/// </summary>
		private bool hasAttacked;
		private float drillAngle;
		private float drillSpeed;

		public Mole(Microsoft.Xna.Framework.Vector2 position, Facing facing)
			: base(position, facing, 5, 1, 300, new ArrowTypes[0])
		{
			Collider = new WrapHitbox(16f, 16f, -8f, -7f);
			TargetCollider = new WrapHitbox(20f, 20f, -10f, -10f);
			Tag(Monocle.GameTags.LightSource);

			sprite = TFGame.SpriteData.GetSpriteString("Mole");
			sprite.Play("idle", false);
			Add(sprite);

			ExplosionCheckOffsets = new Microsoft.Xna.Framework.Vector2[] { Collider.TopCenter, Collider.BottomCenter, Collider.CenterLeft, Collider.CenterRight };
			BouncesOnPlayer = true;
			attackCooldown = new Monocle.Counter(60);

			DefineState(ST_IDLE, "Idle");
			DefineState(ST_JUMPDOWN, "JumpDown");
			DefineState(ST_DRILL, "Drill");
			DefineState(ST_ROLL, "Roll");
			DefineState(ST_DEAD, "Dead");

			// The display shows only while the cooldown is still running, an attack has happened,
			// and the mole is idle.
			Add(new CooldownDisplay(new Microsoft.Xna.Framework.Vector2(0f, -10f), () => attackCooldown && hasAttacked && State == ST_IDLE));
		}

		/// <summary>
		/// A rolling mole drops the arrow without calling the base hit handling, so rolling blocks
		/// arrows; in every state the arrow falls and the hit counts as handled.
		/// </summary>
		public override bool OnArrowHit(Arrow arrow)
		{
			if (State == ST_ROLL)
			{
				arrow.EnterFallMode(true, false, true);
				return true;
			}
			base.OnArrowHit(arrow);
			arrow.EnterFallMode(true, false, true);
			return true;
		}
    
		protected override void OnPlayerTouch(Player player)
		{
			// Rolling makes touch harmful to the player and skips the base touch response.
			if (State == ST_ROLL)
			{
				player.Hurt(DeathCause.Enemy, Position, -1, null);
				return;
			}
			base.OnPlayerTouch(player);
		}
    
		public override void Die(int killerIndex, Arrow arrow = null, Explosion explosion = null)
		{
			base.Die(killerIndex, arrow, explosion);
			Sounds.en_moleDeath.Play(X, 1f);
			// No shell is spawned while the body overlaps terrain, as when killed mid-drill; with
			// an arrow, the shell is sent along the arrow's normalized speed.
			if (!CollideCheck(Monocle.GameTags.Solid))
			{
				if (arrow != null)
					Level.Add(new MoleShell(Position, Monocle.Calc.SafeNormalize(arrow.Speed)));
				else
					Level.Add(new MoleShell(Position));
			}
			LightFade fade = Monocle.Cache.Create<LightFade>();
			fade.Init(this, this);
			Level.Add(fade);
			State = ST_DEAD;
		}
    
		public override void Update()
		{
			// While drilling the mole sits inside solids, so ground and facing are not recomputed
			// from that position.
			if (State != ST_DRILL)
			{
				onGround = CollideCheck(Monocle.GameTags.Solid, Position + Microsoft.Xna.Framework.Vector2.UnitY);
				SetFacing(Speed.X);
			}
			// Squash and stretch ease back to 1 by 0.02 per frame; for example the 0.8 X scale set
			// before digging returns to 1 in 10 frames, and the X sign follows facing.
			sprite.Scale.X = Monocle.Calc.Approach(System.Math.Abs(sprite.Scale.X), 1f, 0.02f * Monocle.Engine.TimeMult) * (int)Facing;
			sprite.Scale.Y = Monocle.Calc.Approach(sprite.Scale.Y, 1f, 0.02f * Monocle.Engine.TimeMult);
			base.Update();
		}
    
		protected override void OnCollideH(Solid solid)
		{
			switch (State)
			{
				case ST_IDLE:
					FlipFacing();
					Speed.X = 0f;
					break;
				case ST_JUMPDOWN:
					Speed.X = 0f;
					break;
				case ST_ROLL:
					Sounds.en_moleRollImpact.Play(X, 1f);
					FlipFacing();
					// Rolling bounces off walls by reversing speed instead of stopping.
					Speed.X *= -1f;
					break;
			}
		}
    
		protected override void OnCollideV(Solid solid)
		{
			switch (State)
			{
				case ST_IDLE:
					Speed.Y = 0f;
					Sounds.en_moleLand.Play(X, 1f);
					break;
				case ST_JUMPDOWN:
					// The mole only digs in when landing while falling, not when bumping a ceiling
					// on the way up.
					if (Speed.Y > 0f)
					{
						// Moving one pixel into the floor makes DrillUpdate's overlap check pass;
						// without it the drill would exit on its first frame.
						Y += 1f;
						Sounds.en_moleDigIn.Play(X, 1f);
						State = ST_DRILL;
					}
					break;
				case ST_ROLL:
					Sounds.en_moleRollImpact.Play(X, 1f);
					// Hard landings bounce with 60% of the speed reversed; softer ones stop.
					if (Speed.Y > MAX_FALL)
						Speed.Y *= -0.6f;
					else
						Speed.Y = 0f;
					break;
			}
		}
    
		private void IdleEnter()
		{
			onGround = false;
		}

		private int IdleUpdate()
		{
			sprite.Rotation = Monocle.Calc.AngleApproach(sprite.Rotation, 0f, 0.2617994f * Monocle.Engine.TimeMult);
			if (onGround)
				sprite.Play("idle", false);
			else
			{
				sprite.Play("jump", false);
				Speed.Y = Monocle.Calc.Approach(Speed.Y, MAX_FALL, GRAVITY * Monocle.Engine.TimeMult);
				if (target)
					SetFacing(target.Position);
			}
			// The mole keeps walking slowly toward its facing.
			Speed.X = Monocle.Calc.Approach(Speed.X, (int)Facing * 0.4f, 0.1f * Monocle.Engine.TimeMult);

			target = GetClosestPlayer(14400f);
			if (attackCooldown)
				attackCooldown.Update();
			else if (onGround && target)
			{
				// Dig down when the target is more than 20 pixels apart vertically, within 35
				// horizontally, and floor lies just ahead.
				if (WrapMath.DiffY(Y, target.Y) > 20f && WrapMath.AbsDiffX(X, target.X) < 35f
					&& CollideCheck(Monocle.GameTags.Solid, Position + new Microsoft.Xna.Framework.Vector2((int)Facing * 5, 1f)))
				{
					SetFacing(target.Position);
					return ST_JUMPDOWN;
				}
				if (WrapMath.DiffY(Y, target.Y) > -20f && CanSeePlayer(target) && VisionCone(Facing, 0.69813174f, target.Position))
				{
					SetFacing(target.Position);
					// Rolling starts with a small upward hop.
					Speed.Y = -2f;
					return ST_ROLL;
				}
			}
			return ST_IDLE;
		}
		
		private System.Collections.IEnumerator IdleCoroutine()
		{
			while (true)
			{
				yield return 20;
				// With no target, every 20 ticks there is a 30% chance to turn around.
				if (!target && Monocle.Calc.Chance(Monocle.Calc.Random, 0.3f))
					FlipFacing();
			}
		}

		private int JumpDownUpdate()
		{
			Speed.X = Monocle.Calc.Approach(Speed.X, 0f, 0.1f * Monocle.Engine.TimeMult);
			if (!onGround)
				Speed.Y = System.Math.Min(Speed.Y + GRAVITY * (System.Math.Abs(Speed.Y) < 0.5f ? 0.5f : 1f) * Monocle.Engine.TimeMult, 3.6f);
			return ST_JUMPDOWN;
		}
		
		private System.Collections.IEnumerator JumpDownCoroutine()
		{
			Sounds.en_molePreDig.Play(X, 1f);
			sprite.Play("jump", false);
			sprite.Scale.Y = 1.2f;
			sprite.Scale.X = 0.8f;
			Speed.Y = -2.2f;
			yield return 10;

			// After the hop, a 12-tick eased tween turns the sprite half a circle.
			Monocle.Tween tween = Monocle.Tween.Create(Monocle.Tween.TweenMode.Oneshot, Monocle.Ease.CubeInOut, 12, true);
			tween.OnUpdate = t => sprite.Rotation = 3.1415927f * t.Eased;
			Add(tween);
			yield return 6;

			sprite.Play("dig", false);
		}

		private void DrillEnter()
		{
			Drilling = true;
			hasAttacked = true;
			sprite.Play("dig", false);
			Speed = Microsoft.Xna.Framework.Vector2.Zero;
			// Entered from JumpDown the drill heads at +π/2; from any other state at −π/2.
			if (PreviousState == ST_JUMPDOWN)
				drillAngle = 1.5707964f;
			else
				drillAngle = -1.5707964f;
			drillSpeed = 0.5f;
			attackCooldown.Set(60);
			// A target within 10 pixels vertically is dropped, so the drill keeps its initial
			// heading.
			if (WrapMath.DiffY(Y, target.Y) < 10f)
				target = null;
		}
		
		private void DrillLeave()
		{
			Drilling = false;
		}
		
		private int DrillUpdate()
		{
			if (target && target.Dead)
				target = null;

			// Speed grows 0.05 per frame from 0.5 to 2.2, reaching the cap after 34 frames.
			drillSpeed = System.Math.Min(drillSpeed + 0.05f * Monocle.Engine.TimeMult, 2.2f);
			if (target)
				drillAngle = Monocle.Calc.AngleApproach(drillAngle, WrapMath.WrapAngle(Position, target.Position), 0.010471976f * Monocle.Engine.TimeMult);
			sprite.Rotation = drillAngle + 1.5707964f;
			MoveIgnoreSolids(Monocle.Calc.AngleToVector(drillAngle, drillSpeed));

			// Leaving terrain ends the drill, and the mole is launched at speed 3 along the drill
			// heading back into idle.
			if (!CollideCheck(Monocle.GameTags.Solid))
			{
				Sounds.en_moleDigOut.Play(X, 1f);
				Speed = Monocle.Calc.AngleToVector(drillAngle, 3f);
				return ST_IDLE;
			}
			return ST_DRILL;
		}

		private void RollEnter()
		{
			Sounds.en_moleRoll.Play(X, 1f);
			hasAttacked = true;
			sprite.Play("roll", false);
			attackCooldown.Set(60);
		}
		
		private void RollLeave()
		{
			Sounds.en_moleRollEnd.Play(X, 1f);
		}
		
		private int RollUpdate()
		{
			sprite.Rotation += 0.34906587f * Monocle.Engine.TimeMult;
			Speed.X = Monocle.Calc.Approach(Speed.X, 2f * (int)Facing, 0.1f * Monocle.Engine.TimeMult);
			if (!onGround)
				Speed.Y = Monocle.Calc.Approach(Speed.Y, 2.6999998f, 0.3f * Monocle.Engine.TimeMult);
			return ST_ROLL;
		}
		
		private System.Collections.IEnumerator RollCoroutine()
		{
			// A roll lasts 60 ticks unless another state change ends it first.
			yield return 60;
			State = ST_IDLE;
		}

		private void DeadEnter()
		{
			UntagAll();
			sprite.Visible = false;
			Monocle.Sprite<int> explosionSprite = TFGame.SpriteData.GetSpriteInt("MoleExplosion");
			explosionSprite.Play(0, false);
			// The entity removes itself once the explosion animation finishes.
			explosionSprite.OnAnimationComplete = s => RemoveSelf();
			Add(explosionSprite);
			Speed *= 0.6f;
		}
		
		private int DeadUpdate()
		{
			Speed = Monocle.Calc.Approach(Speed, Microsoft.Xna.Framework.Vector2.Zero, 0.1f * Monocle.Engine.TimeMult);
			return ST_DEAD;
		}
    
		private const int ST_IDLE = 0;
		private const int ST_JUMPDOWN = 1;
		private const int ST_DRILL = 2;
		private const int ST_ROLL = 3;
		private const int ST_DEAD = 4;
	}
}
