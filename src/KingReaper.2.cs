/*
 * Runs a multi-phase boss with a five-state machine: it appears, loops through attack sequences
 * while hovering near the point (160, 120), reacts to hits, and then either disappears or plays a
 * full death. The three nested entities are the boss's projectiles: bombs that slow down and then
 * explode, crystals that orbit the boss and fire arrows, and beams that charge and then hurt
 * players along a line. Crystals and beams read the boss's Position on every update, so they stay
 * attached to it wherever it moves. A hit in the Attack state breaks every crystal and quickly
 * fades every beam on the main layer. Shield time comes from difficulty and remaining Health, and
 * it only counts down in the Attack state while at least one player exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall;

public class KingReaper : Enemy
{
	/// <summary>
	/// A thrown bomb: it flies straight, bounces off solids at half speed, slows to a stop, swells
	/// for 20 tween steps and then explodes. Touching a player makes it explode at once.
	/// </summary>
	public class ReaperBomb : Actor
	{
		public Vector2 Speed;

		private Action<Solid> onCollideH;

		private Action<Solid> onCollideV;

		private bool canStartCountdown;

		private Sprite<int> sprite;

		public ReaperBomb(Vector2 position, Vector2 target)
			: base(position)
		{
			Depth = -305;
			// Initial speed is 3 toward the target. It loses 0.032 per update at TimeMult 1, so it
			// stops after about 3 / 0.032 ≈ 94 updates unless a bounce or an arrow changes it.
			Speed = Calc.SafeNormalize(target - position, 3f);
			Collider = new WrapHitbox(8f, 8f, -4f, -4f);
			Tag(new GameTags[] { GameTags.PlayerCollider, GameTags.LightSource });
			EnableTarget(false, 0, Allegiance.Neutral);
			ScreenWrap = true;
			sprite = TFGame.SpriteData.GetSpriteInt("KingBullet");
			sprite.Play(0);
			Add(sprite);
			// Each bounce reverses and halves the speed on that axis, so a bounce also shortens
			// how long the bomb travels before its countdown.
			onCollideH = delegate
			{
				Speed.X = Speed.X * -0.5f;
			};
			onCollideV = delegate
			{
				Speed.Y = Speed.Y * -0.5f;
			};
			canStartCountdown = true;
		}

		/// <summary>
		/// Speed stays exactly zero once Approach reaches it, so the stopped branch runs on every
		/// later update. The canStartCountdown flag lets the swell-then-explode tween be added only
		/// on the first of them.
		/// </summary>
		public override void Update()
		{
			base.Update();
			if (Speed == Vector2.Zero)
			{
				if (!canStartCountdown)
				{
					return;
				}
				canStartCountdown = false;
				Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
				tween.OnUpdate = delegate(Tween t)
				{
					sprite.Scale = Vector2.One * MathHelper.Lerp(1f, 2f, t.Eased);
				};
				tween.OnComplete = delegate
				{
					Explode();
				};
				Add(tween);
			}
			else
			{
				// Approach moves the whole vector toward zero by at most the given amount, then
				// Move applies it with the bounce handlers.
				Speed = Calc.Approach(Speed, Vector2.Zero, 0.032f * Engine.TimeMult);
				Move(Speed, onCollideH, onCollideV);
			}
		}

		public override bool OnArrowHit(Arrow arrow)
		{
			// An arrow knocks the bomb along the arrow's direction at speed 1. If the countdown
			// has already begun, the existing tween still finishes and explodes the bomb wherever
			// it has drifted to.
			Speed = Calc.SafeNormalize(arrow.Speed, 1f);
			arrow.EnterFallMode(true, false, true);
			return true;
		}

		public override void OnPlayerCollide(Player player)
		{
			Explode();
		}

		private void Explode()
		{
			Sounds.pu_bombArrowExplode.Play(base.X, 1f);
			Explosion.Spawn(base.Level, base.Position, -1, false);
			RemoveSelf();
		}
	}

	/// <summary>
	/// A crystal that follows the boss at an offset (stick), spreads out, circles, and then fires a
	/// laser or bolt arrow along its current angle. It hurts players on contact and breaks when hit
	/// by an arrow.
	/// </summary>
	public class ReaperCrystal : LevelEntity
	{
		public float StartAngle { get; private set; }

		public float CurrentAngle { get; private set; }

		private bool bolt;

		private KingReaper reaper;

		private Vector2 stick;

		private Sprite<int> sprite;

		private bool breaking;

		public ReaperCrystal(KingReaper reaper, bool bolt, float startAngle)
			: base(reaper.Position)
		{
			Depth = -295;
			this.reaper = reaper;
			this.bolt = bolt;
			// StartAngle fixes the crystal's slot in the ring. CurrentAngle changes only during
			// TweenAround and sets the direction of the shot in Attack.
			CurrentAngle = (StartAngle = startAngle);
			Collider = new WrapHitbox(10f, 10f, -5f, -5f);
			TargetCollider = new WrapHitbox(14f, 14f, -7f, -7f);
			Tag(new GameTags[] { GameTags.PlayerCollider, GameTags.LightSource });
			EnableTarget(false, 0, Allegiance.Neutral);
			if (bolt)
			{
				sprite = TFGame.SpriteData.GetSpriteInt("KingBoltCrystal");
			}
			else
			{
				sprite = TFGame.SpriteData.GetSpriteInt("KingCrystal");
			}
			sprite.Play(0);
			// Animation 1 is the break animation started by Break, so the crystal removes itself
			// only after the break has played.
			sprite.OnAnimationComplete = delegate(Sprite<int> s)
			{
				if (s.CurrentAnimID == 1)
				{
					RemoveSelf();
				}
			};
			Add(sprite);
			stick = Vector2.Zero;
		}

		/// <summary>
		/// Leaves a fading light behind whenever the crystal leaves the scene, whether it fired,
		/// broke, or was cleared.
		/// </summary>
		public override void Removed()
		{
			LightFade lightFade = Cache.Create<LightFade>();
			lightFade.Init(this, null);
			base.Level.Add<LightFade>(lightFade);
			base.Removed();
		}

		public override void Update()
		{
			base.Update();
			// Position is rebuilt from the boss every update, so crystals move with the boss and
			// never drift on their own.
			base.Position = reaper.Position + stick;
		}

		/// <summary>
		/// Slides the offset from the boss center out to 32 along StartAngle over 25 steps while
		/// spinning the sprite one full turn.
		/// </summary>
		public void TweenOut()
		{
			Vector2 startAdd = Calc.AngleToVector(StartAngle, 32f);
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 25, true);
			tween.OnUpdate = delegate(Tween t)
			{
				stick = Vector2.Lerp(Vector2.Zero, startAdd, t.Eased);
				sprite.Rotation = MathHelper.Lerp(0f, (float)Math.PI * 2f, t.Eased);
			};
			Add(tween);
		}

		/// <summary>
		/// Orbits the crystal from StartAngle by addAngle at radius 32 over 55 steps, spinning the
		/// sprite two turns the other way. This assumes TweenOut has already left it at StartAngle,
		/// otherwise the offset would jump.
		/// </summary>
		public void TweenAround(float addAngle)
		{
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeInOut, 55, true);
			tween.OnUpdate = delegate(Tween t)
			{
				CurrentAngle = MathHelper.Lerp(StartAngle, StartAngle + addAngle, t.Eased);
				stick = Calc.AngleToVector(CurrentAngle, 32f);
				sprite.Rotation = MathHelper.Lerp(0f, (float)(-Math.PI * 4.0), t.Eased);
			};
			Add(tween);
		}

		/// <summary>
		/// Returns false when the crystal is no longer in a scene or is breaking, so the caller can
		/// tell whether any shot was fired. A successful attack removes the crystal.
		/// </summary>
		public bool Attack()
		{
			if (base.Scene != null && !breaking)
			{
				if (bolt)
				{
					base.Level.Add<Arrow>(Arrow.Create(ArrowTypes.Bolt, reaper, base.Position, CurrentAngle));
				}
				else
				{
					base.Level.Add<Arrow>(Arrow.Create(ArrowTypes.Laser, reaper, base.Position, CurrentAngle));
				}
				RemoveSelf();
				return true;
			}
			return false;
		}

		public override void OnPlayerCollide(Player player)
		{
			player.Hurt(DeathCause.Enemy, base.Position, -1);
		}

		public override bool OnArrowHit(Arrow arrow)
		{
			arrow.EnterFallMode(true, false, false);
			Break();
			return true;
		}

		/// <summary>
		/// Guarded by the breaking flag, so repeated hits do not restart the break animation.
		/// Turning off Collidable and Seek stops further contact and targeting while it plays.
		/// </summary>
		public void Break()
		{
			if (!breaking)
			{
				sprite.Play(1);
				breaking = true;
				base.Collidable = false;
				base.Seek = false;
			}
		}
	}

	/// <summary>
	/// A line attack through the boss. It charges for 60 steps without hurting anyone, is harmful
	/// for 40 steps after Fire, and removes itself when the fire tween ends.
	/// </summary>
	public class ReaperBeam : LevelEntity
	{
		private KingReaper reaper;

		private Vector2 normal;

		private Vector2 add;

		private Vector2 side;

		private Sprite<int> spriteLeft;

		private Sprite<int> spriteRight;

		private bool fading;

		public ReaperBeam(KingReaper reaper, float angle)
			: base(reaper.Position)
		{
			Depth = -295;
			this.reaper = reaper;
			Tag(GameTags.LightSource);
			LightRadius = 30f;
			normal = Calc.AngleToVector(angle, 1f);
			side = Calc.Perpendicular(normal) * 6f;
			add = normal * 400f;
			base.Collidable = false;
			spriteRight = TFGame.SpriteData.GetSpriteInt("KingBeam");
			spriteRight.Play(0);
			Add(spriteRight);
			spriteLeft = TFGame.SpriteData.GetSpriteInt("KingBeam");
			spriteLeft.Scale.X = -1f;
			spriteLeft.FlipY = true;
			spriteLeft.Play(0);
			Add(spriteLeft);
			spriteRight.Rotation = spriteLeft.Rotation = angle;
			spriteLeft.Scale.Y = spriteRight.Scale.Y = 0f;
			// During the charge the beam grows to half height and the light reaches 4; only its
			// completion calls Fire.
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 60, true);
			tween.OnUpdate = delegate(Tween t)
			{
				spriteLeft.Scale.Y = spriteRight.Scale.Y = MathHelper.Lerp(0f, 0.5f, t.Eased);
				spriteLeft.Color = spriteRight.Color = Color.White * MathHelper.Lerp(0f, 2f, t.Eased);
				LightAlpha = MathHelper.Lerp(0f, 4f, t.Eased);
			};
			tween.OnComplete = delegate
			{
				Fire();
			};
			Add(tween);
		}

		/// <summary>
		/// The beam re-centers on the boss before testing, so it sweeps with the boss. A player
		/// counts as hit if the center line or either side line crosses their collider, and the
		/// player is hurt on every harmful update while touching.
		/// </summary>
		public override void Update()
		{
			base.Update();
			base.Position = reaper.Position;
			Vector2 from = base.Position - add;
			Vector2 to = base.Position + add;
			if (!base.Collidable)
			{
				return;
			}
			foreach (Player player in base.Scene[GameTags.Player])
			{
				if (player.Collider.Collide(from, to) || player.Collider.Collide(from + side, to + side) || player.Collider.Collide(from - side, to - side))
				{
					player.Hurt(DeathCause.Enemy, base.Position, -1);
				}
			}
		}

		/// <summary>
		/// Damage lasts 40 steps, set by the alarm, while the visual tween runs 60. That alarm also
		/// sets fading, which makes any later QuickFade do nothing.
		/// </summary>
		public void Fire()
		{
			base.Collidable = true;
			Alarm.Set(this, 40, delegate
			{
				base.Collidable = false;
				fading = true;
			}, Alarm.AlarmMode.Oneshot);
			LightAlpha = 0f;
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 60, true);
			tween.OnUpdate = delegate(Tween t)
			{
				spriteLeft.Scale.Y = spriteRight.Scale.Y = MathHelper.Lerp(2f, 1f, t.Eased);
				// Brightness and light follow CubeIn of the raw percent rather than the CubeOut
				// value, so they stay high early and drop late, while the height settles quickly
				// from 2 to 1.
				float eased = Ease.CubeIn.Invoke(t.Percent);
				spriteLeft.Color = spriteRight.Color = Color.White * MathHelper.Lerp(4f, 0f, eased);
				LightAlpha = MathHelper.Lerp(8f, 0f, eased);
			};
			tween.OnComplete = delegate
			{
				RemoveSelf();
			};
			Add(tween);
		}

		/// <summary>
		/// Called when the boss is hurt. It stops damage at once and shrinks whatever height and
		/// light the beam has to zero over 10 steps, then removes it.
		/// </summary>
		public void QuickFade()
		{
			if (!fading)
			{
				fading = true;
				base.Collidable = false;
				// The charge or fire tween must be removed first; otherwise it would keep writing
				// scale and light, and a pending charge would still call Fire.
				Remove<Tween>();
				float startScale = spriteLeft.Scale.Y;
				float startAlpha = LightAlpha;
				Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 10, true);
				tween.OnUpdate = delegate(Tween t)
				{
					spriteLeft.Scale.Y = spriteRight.Scale.Y = MathHelper.Lerp(startScale, 0f, t.Eased);
					spriteLeft.Color = spriteRight.Color = Color.White * MathHelper.Lerp(1f, 0f, Ease.CubeIn.Invoke(t.Percent));
					LightAlpha = MathHelper.Lerp(startAlpha, 0f, t.Eased);
				};
				tween.OnComplete = delegate
				{
					RemoveSelf();
				};
				Add(tween);
			}
		}

		/// <summary>
		/// Approximates a long light strip by drawing the normal light at 20, 40, ... 200 on both
		/// sides of the boss, 20 draws in total, then restores the real position.
		/// </summary>
		public override void DrawLight(LightingLayer layer)
		{
			Vector2 position = base.Position;
			for (int i = 20; i < 220; i += 20)
			{
				base.Position = position + normal * (float)i;
				base.DrawLight(layer);
				base.Position = position - normal * (float)i;
				base.DrawLight(layer);
			}
			base.Position = position;
		}
	}

	/// <summary>
	/// State numbers passed to DefineState. The methods below whose names start with these state
	/// names hold each state's steps, and each Update method returns the state to stay in.
	/// </summary>
	private const int ST_APPEAR = 0;

	private const int ST_ATTACK = 1;

	private const int ST_HURT = 2;

	private const int ST_DISAPPEAR = 3;

	private const int ST_DEAD = 4;

	private QuestControl control;

	private bool finalWave;

	private Sprite<string> sprite;

	private SpritePart<int> shieldSprite;

	private SineWave shieldSine;

	private bool fromIntro;

	private int difficulty;

	private Counter shieldCounter;

	private SineWave moveSine;

	private Wiggler shieldWiggler;

	private float sineMoveMult;

	private float sineMoveMultTarget;

	/// <summary>
	/// Light color at full "charging" level; colorLerp blends from black toward it.
	/// </summary>
	private static readonly Color RedColor = Calc.Invert(Calc.HexToColor("EB1717"));

	private float colorLerp;

	private float targetColorLerp;

	private Vector2 targetScale;

	private Wiggler scaleWiggler;

	private static readonly Vector2 AttackScale = Vector2.One * 1.4f;

	private static readonly Vector2 PointsOffset = new Vector2(0f, -20f);

	/// <summary>
	/// Player index from the last accepted hit; the points awarded in Hurt, Disappear and Dead go
	/// to this player.
	/// </summary>
	private int hitPlayerIndex;

	public KingReaper(QuestControl control, Vector2 position, bool fromIntro, bool finalWave, int difficulty)
		: base(position, Facing.Right, 5, 3, 0, new ArrowTypes[0])
	{
		this.control = control;
		this.fromIntro = fromIntro;
		this.finalWave = finalWave;
		this.difficulty = difficulty;
		Depth = -300;
		Collider = new WrapHitbox(20f, 20f, -10f, -10f);
		TargetCollider = new WrapHitbox(24f, 30f, -12f, -10f);
		Tag(GameTags.LightSource);
		LightRadius = 100f;
		ExplosionsPush = true;
		targetScale = Vector2.One;
		LaserBounceStart = 7;
		base.Collidable = (Seek = false);
		sprite = TFGame.SpriteData.GetSpriteString("KingReaper");
		sprite.OnAnimationComplete = OnAnimationComplete;
		if (fromIntro)
		{
			sprite.Play("transform");
		}
		else
		{
			sprite.Play("appear");
		}
		Add(sprite);
		shieldSprite = TFGame.SpriteData.GetSpritePartInt("KingShield");
		shieldSprite.Play(0);
		Add(shieldSprite);
		shieldSprite.DrawHeight = 0f;
		shieldCounter = new Counter();
		shieldSine = new SineWave(120);
		Add(shieldSine);
		shieldWiggler = Wiggler.Create(30, 4f);
		Add(shieldWiggler);
		scaleWiggler = Wiggler.Create(60, 4f);
		Add(scaleWiggler);
		// Hover period shortens with difficulty: 240 at 0, 160 at 4.
		moveSine = new SineWave(240 - 20 * difficulty);
		Add(moveSine);
		sineMoveMultTarget = (sineMoveMult = 1f);
		DefineState(0, "Appear");
		DefineState(1, "Attack");
		DefineState(2, "Hurt");
		DefineState(3, "Disappear");
		DefineState(4, "Dead");
	}

	/// <summary>
	/// Eases the light tint, sprite scale and shield visuals every frame, whatever the state.
	/// </summary>
	public override void Update()
	{
		base.Update();
		if (targetColorLerp != colorLerp)
		{
			// At 0.05 per step the tint takes 20 steps to go fully between black and the charge
			// color.
			colorLerp = Calc.Approach(colorLerp, targetColorLerp, 0.05f * Engine.TimeMult);
			LightColor = Color.Lerp(Color.Black, RedColor, colorLerp);
		}
		// Any scale set elsewhere (1.4 on attacks, 0.8 on hurt) relaxes back toward targetScale by
		// 0.02 per step; for example, 1.4 returns to 1 in 20 steps.
		sprite.Scale.X = Calc.Approach(sprite.Scale.X, targetScale.X, 0.02f * Engine.TimeMult);
		sprite.Scale.Y = Calc.Approach(sprite.Scale.Y, targetScale.Y, 0.02f * Engine.TimeMult);
		// Idle pulsing from the sine, plus a squash when the wiggler runs after a blocked hit.
		shieldSprite.Scale = new Vector2(1f + shieldSine.Value * 0.1f - shieldWiggler.Value * 0.3f, 1f + shieldSine.ValueOverTwo * 0.1f - shieldWiggler.Value * 0.3f);
		// The shield grows in over 20 steps and drops in 10. The form and leave sounds play only
		// when the height is exactly at the start of that transition.
		if ((bool)shieldCounter)
		{
			if (shieldSprite.DrawHeight == 0f)
			{
				Sounds.boss_shieldForm.Play(160f);
			}
			shieldSprite.DrawHeight = Calc.Approach(shieldSprite.DrawHeight, 1f, 0.05f * Engine.TimeMult);
		}
		else
		{
			if (shieldSprite.DrawHeight == 1f)
			{
				Sounds.boss_shieldLeave.Play(160f);
			}
			shieldSprite.DrawHeight = Calc.Approach(shieldSprite.DrawHeight, 0f, 0.1f * Engine.TimeMult);
		}
		// Opacity scales with height and can exceed 1 in the multiplier, so the shield looks fully
		// solid well before it is fully drawn.
		shieldSprite.Color = Color.White * shieldSprite.DrawHeight * 3f;
	}

	/// <summary>
	/// Empty override: explosions do nothing through this path, though ExplosionsPush is still set.
	/// </summary>
	public override void OnExplode(Explosion explosion, Vector2 normal)
	{
	}

	/// <summary>
	/// The laser animation is left on its last frame instead of going back to idle; BeamSequence
	/// plays idle itself when the beam ends.
	/// </summary>
	private void OnAnimationComplete(Sprite<string> sprite)
	{
		if (sprite.CurrentAnimID == "disappear")
		{
			RemoveSelf();
		}
		else if (sprite.CurrentAnimID == "death")
		{
			FinishDeath();
		}
		else if (!(sprite.CurrentAnimID == "laser"))
		{
			sprite.Play("idle");
		}
	}

	/// <summary>
	/// Arrows pass through (false) outside the Attack state, when Collidable is off.
	/// </summary>
	public override bool OnArrowHit(Arrow arrow)
	{
		if (!base.Collidable)
		{
			return false;
		}
		base.OnArrowHit(arrow);
		// The last flag follows the shield, so arrows that strike an active shield are handled
		// differently from ones that hit the bare boss.
		arrow.EnterFallMode(true, false, (bool)shieldCounter);
		return true;
	}

	/// <summary>
	/// With the shield up, touching the boss hurts the player and wiggles the shield; otherwise the
	/// base enemy contact rule applies.
	/// </summary>
	public override void OnPlayerCollide(Player player)
	{
		if ((bool)shieldCounter)
		{
			shieldWiggler.Start();
			player.Hurt(DeathCause.Enemy, base.Position, -1);
		}
		else
		{
			base.OnPlayerCollide(player);
		}
	}

	public override void Hurt(Vector2 force, int killerIndex, Arrow arrow = null, Explosion explosion = null)
	{
		// Damage is accepted only in the Attack state with no shield; any other hit just wiggles
		// the shield.
		if ((bool)shieldCounter || State != 1)
		{
			shieldWiggler.Start();
			return;
		}
		scaleWiggler.Start();
		// The index is stored before base.Hurt, so a death or state change caused by this hit
		// already sees the right player.
		hitPlayerIndex = killerIndex;
		base.Hurt(force, killerIndex, arrow, explosion);
		// A landed hit cancels the current attack: all crystals break and all beams fade quickly.
		foreach (ReaperCrystal item in base.Level.Layers[0].GetList<ReaperCrystal>())
		{
			item.Break();
		}
		foreach (ReaperBeam item2 in base.Level.Layers[0].GetList<ReaperBeam>())
		{
			item2.QuickFade();
		}
		// Only a surviving boss goes to Hurt; if the hit was fatal, Die has already picked
		// Disappear or Dead.
		if (Alive)
		{
			State = 2;
		}
	}

	public override void Die(int killerIndex, Arrow arrow = null, Explosion explosion = null)
	{
		base.Die(killerIndex, arrow, explosion);
		// Every other enemy in the level dies with the boss, credited to no player (-1).
		foreach (Enemy item in base.Level[GameTags.Enemy])
		{
			if (item != this)
			{
				item.Die(-1);
			}
		}
		control.ForceCancelPortals();
		// Only the final wave gets the full death with the crown; earlier waves just disappear.
		if (finalWave)
		{
			State = 4;
		}
		else
		{
			State = 3;
		}
	}

	/// <summary>
	/// Shield length in counter steps: for example, difficulty 2 with Health 3 gives 330 + 120 - 90
	/// = 360. Less health means a longer shield.
	/// </summary>
	private void ActivateShield()
	{
		shieldCounter.Set(330 + 60 * difficulty - 30 * Health);
	}

	/// <summary>
	/// The wiggle squash is applied only for drawing and then undone, so the scale easing in Update
	/// is not affected.
	/// </summary>
	public override void Render()
	{
		Vector2 scale = sprite.Scale;
		sprite.Scale *= 1f - scaleWiggler.Value * 0.2f;
		base.Render();
		sprite.Scale = scale;
	}

	/// <summary>
	/// The intro version glides to the arena center over 180 steps with spotlight, shake and rumble
	/// cues, raises the shield, and waits until the transform animation has finished. The other
	/// version is a short cue sequence. Both end by entering Attack.
	/// </summary>
	private IEnumerator AppearCoroutine()
	{
		if (fromIntro)
		{
			Vector2 start = base.Position;
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeInOut, 180, true);
			tween.OnUpdate = delegate(Tween t)
			{
				base.Position = Vector2.Lerp(start, new Vector2(160f, 120f), t.Eased);
			};
			Add(tween);
			yield return 120;
			base.Level.LightingLayer.CancelSpotlight();
			yield return 40;
			Sounds.boss_headTransform.Play(160f);
			base.Level.ScreenShake(20);
			MenuInput.RumblePlayers(1f, 20);
			yield return 20;
			scaleWiggler.Start();
			yield return 60;
			ActivateShield();
			// OnAnimationComplete switches transform to idle, which ends this wait.
			while (sprite.CurrentAnimID == "transform")
			{
				yield return 0;
			}
		}
		else
		{
			Sounds.boss_reappear.Play(160f);
			yield return 20;
			scaleWiggler.Start();
			base.Level.ScreenShake(20);
			MenuInput.RumblePlayers(1f, 20);
			yield return 20;
			ActivateShield();
			yield return 20;
		}
		State = 1;
	}

	private void AttackEnter()
	{
		moveSine.Restart();
		base.Collidable = (Seek = true);
	}

	private void AttackLeave()
	{
		base.Collidable = (Seek = false);
		targetColorLerp = 0f;
		sineMoveMultTarget = 1f;
	}

	/// <summary>
	/// Hovers around (160, 120) along a figure pattern 16 wide and 12 tall, scaled by sineMoveMult,
	/// which BeamSequence lowers to 0.2 to nearly hold still.
	/// </summary>
	private int AttackUpdate()
	{
		// The shield timer pauses while no player is in the level, so shield time cannot run out
		// with nobody there.
		if ((bool)shieldCounter && base.Level[GameTags.Player].Count > 0)
		{
			shieldCounter.Update();
		}
		sineMoveMult = Calc.Approach(sineMoveMult, sineMoveMultTarget, 0.04f * Engine.TimeMult);
		Vector2 move = new Vector2(160f, 120f) + new Vector2(16f * moveSine.Value, 12f * moveSine.TwoValue) * sineMoveMult - base.Position;
		// Beyond a distance of 2 (squared 4), the desired move is capped at speed 2, and Speed is
		// eased toward it instead of being set directly.
		if (move.LengthSquared() > 4f)
		{
			move = Calc.SafeNormalize(move, 2f);
		}
		Speed = Calc.Approach(Speed, move, 0.8f * Engine.TimeMult);
		return 1;
	}

	/// <summary>
	/// Cycles the four attacks forever with a gap of 90 - 20 × difficulty between them, for example
	/// 10 at difficulty 4. A state change away from Attack is what stops it.
	/// </summary>
	private IEnumerator AttackCoroutine()
	{
		int delay = 90 - 20 * difficulty;
		while (true)
		{
			yield return SpawnEnemiesSequence();
			yield return delay;
			yield return LaserCrystalsSequence();
			yield return delay;
			yield return ThrowBombSequence();
			yield return delay;
			yield return BeamSequence();
			yield return delay;
		}
	}

	private void SpawnEnemy(string enemy)
	{
		// In one level system (ID.X 11) two extra spawn spots are also used, and
		// SpawnEnemiesSequence picks the winged skeleton there.
		if (base.Level.Session.MatchSettings.LevelSystem.ID.X == 11)
		{
			control.SpawnEnemyAt(Calc.Choose<string>(Calc.Random, new string[6] { "BotLeft", "BotRight", "MidLeft", "MidRight", "BotMidLeft", "BotMidRight" }), enemy);
		}
		else
		{
			control.SpawnEnemyAt(Calc.Choose<string>(Calc.Random, new string[4] { "BotLeft", "BotRight", "MidLeft", "MidRight" }), enemy);
		}
	}

	private IEnumerator SpawnEnemiesSequence()
	{
		string skeleton = ((base.Level.Session.MatchSettings.LevelSystem.ID.X != 11) ? "BossSkeleton" : "BossWingSkeleton");
		// Spawns only while the enemy count is below a cap: difficulty 1 caps at 3 (one cultist),
		// 2 at 4, and 3 at 5 (two cultists unless only one slot is left), and 4 adds a skeleton
		// below 2. Difficulty 0 has no case and spawns nothing.
		switch (difficulty)
		{
		case 1:
			if (control.TotalEnemies < 3)
			{
				SpawnEnemy("BossCultist");
				yield return 20;
			}
			break;
		case 2:
			if (control.TotalEnemies < 4)
			{
				if (control.TotalEnemies >= 3)
				{
					SpawnEnemy("BossCultist");
					yield return 20;
				}
				else
				{
					SpawnEnemy("BossCultist");
					SpawnEnemy("BossCultist");
					yield return 20;
				}
			}
			break;
		case 3:
			if (control.TotalEnemies < 5)
			{
				if (control.TotalEnemies >= 4)
				{
					SpawnEnemy("BossCultist");
					yield return 20;
				}
				else
				{
					SpawnEnemy("BossCultist");
					SpawnEnemy("BossCultist");
					yield return 20;
				}
			}
			break;
		case 4:
			if (control.TotalEnemies < 2)
			{
				SpawnEnemy(skeleton);
				yield return 20;
			}
			break;
		}
	}

	/// <summary>
	/// Each throw is three steps: ThrowBombA plays the animation, ThrowBombB plays the sound,
	/// ThrowBombC releases the bomb. A and B return 15, which is yielded as the pause before the
	/// next step.
	/// </summary>
	private IEnumerator ThrowBombSequence()
	{
		switch (difficulty)
		{
		case 0:
			yield return ThrowBombA();
			yield return ThrowBombB();
			ThrowBombC();
			break;
		case 1:
			yield return ThrowBombA();
			yield return ThrowBombB();
			ThrowBombC();
			yield return 40;
			yield return ThrowBombA();
			yield return ThrowBombB();
			ThrowBombC();
			break;
		case 2:
			yield return ThrowBombA();
			yield return ThrowBombB();
			// A nonzero offset (25° here, 30° at difficulty 3) makes ThrowBombC throw a pair of
			// bombs split to both sides.
			ThrowBombC(0.43633232f);
			break;
		case 3:
			yield return ThrowBombA();
			yield return ThrowBombB();
			ThrowBombC();
			yield return 30;
			yield return ThrowBombA();
			yield return ThrowBombB();
			ThrowBombC(0.5235988f);
			break;
		case 4:
			yield return ThrowBombA();
			yield return ThrowBombB();
			ThrowBombC();
			yield return 10;
			yield return ThrowBombA();
			yield return ThrowBombB();
			ThrowBombC();
			yield return 10;
			yield return ThrowBombA();
			yield return ThrowBombB();
			ThrowBombC();
			break;
		}
		yield return 30;
	}

	private int ThrowBombA()
	{
		sprite.Play("bomb", true);
		return 15;
	}

	private int ThrowBombB()
	{
		Sounds.boss_bombThrow.Play(160f);
		return 15;
	}

	/// <summary>
	/// Aims from 16 below the boss center at the closest player. If none exists, it aims 60 away in
	/// a random direction, and the return value tells which case was used.
	/// </summary>
	private bool ThrowBombC(float doubleAngleOffset = 0f)
	{
		sprite.Scale = AttackScale;
		Player closestPlayer = GetClosestPlayer();
		if ((bool)closestPlayer)
		{
			ReaperBomb reaperBomb = new ReaperBomb(base.Position + new Vector2(0f, 16f), closestPlayer.Position);
			base.Level.Add<ReaperBomb>(reaperBomb);
			float angle = doubleAngleOffset;
			// Near either side edge (X below 30 or above 290) the random spread is replaced by a
			// fixed 5° turn that depends on which half the player is in, and the bomb is thrown
			// 20% faster.
			bool nearEdge = closestPlayer.X < 30f || closestPlayer.X > 290f;
			if (nearEdge)
			{
				if (closestPlayer.X < 160f)
				{
					angle += 0.08726647f;
				}
				else
				{
					angle -= 0.08726647f;
				}
			}
			else
			{
				angle += Calc.Range(Calc.Random, -0.17453294f, 0.34906587f);
			}
			reaperBomb.Speed = Calc.Rotate(reaperBomb.Speed, angle);
			if (nearEdge)
			{
				reaperBomb.Speed *= 1.2f;
			}
			// The second bomb of a pair uses the negative offset plus its own random spread, with
			// no edge adjustment or speed boost.
			if (doubleAngleOffset != 0f)
			{
				reaperBomb = new ReaperBomb(base.Position + new Vector2(0f, 16f), closestPlayer.Position);
				base.Level.Add<ReaperBomb>(reaperBomb);
				angle = -doubleAngleOffset + Calc.Range(Calc.Random, -0.17453294f, 0.34906587f);
				reaperBomb.Speed = Calc.Rotate(reaperBomb.Speed, angle);
			}
			return true;
		}
		Vector2 target = base.Position + Calc.AngleToVector(Calc.NextAngle(Calc.Random), 60f);
		ReaperBomb reaperBomb2 = new ReaperBomb(base.Position + new Vector2(0f, 16f), target);
		base.Level.Add<ReaperBomb>(reaperBomb2);
		if (doubleAngleOffset != 0f)
		{
			float angle2 = doubleAngleOffset + Calc.Range(Calc.Random, -0.17453294f, 0.34906587f);
			reaperBomb2.Speed = Calc.Rotate(reaperBomb2.Speed, angle2);
			reaperBomb2 = new ReaperBomb(base.Position + new Vector2(0f, 16f), target);
			base.Level.Add<ReaperBomb>(reaperBomb2);
			angle2 = (0f - doubleAngleOffset) + Calc.Range(Calc.Random, -0.17453294f, 0.34906587f);
			reaperBomb2.Speed = Calc.Rotate(reaperBomb2.Speed, angle2);
		}
		return false;
	}

	/// <summary>
	/// Crystal count and type by difficulty: 3 lasers at 0, 4, 5 or 6 lasers at 1 to 3, and 3 bolts
	/// at 4.
	/// </summary>
	private IEnumerator LaserCrystalsSequence()
	{
		yield return 10;
		sprite.Scale = AttackScale;
		int amount;
		bool bolt;
		switch (difficulty)
		{
		case 1:
			amount = 4;
			bolt = false;
			break;
		case 2:
			amount = 5;
			bolt = false;
			break;
		case 3:
			amount = 6;
			bolt = false;
			break;
		case 4:
			amount = 3;
			bolt = true;
			break;
		default:
			amount = 3;
			bolt = false;
			break;
		}
		float firstAngle = Calc.NextAngle(Calc.Random);
		// Crystals are spread evenly around a random first angle; for example, 5 crystals are 72°
		// apart.
		float angleStep = (float)Math.PI * 2f / (float)amount;
		List<ReaperCrystal> list = new List<ReaperCrystal>();
		float startAngle = firstAngle;
		for (int i = 0; i < amount; i++)
		{
			ReaperCrystal reaperCrystal = new ReaperCrystal(this, bolt, startAngle);
			list.Add(reaperCrystal);
			startAngle += angleStep;
			reaperCrystal.TweenOut();
			base.Level.Add<ReaperCrystal>(reaperCrystal);
		}
		Sounds.boss_crystalSpawn.Play(160f);
		yield return 30;
		// Two full turns in a random direction plus an extra 45°, 90° or 135° either way, so the
		// final aim differs from the starting layout.
		float addAngle = (float)Math.PI * 4f * Calc.Choose<int>(Calc.Random, 1, -1);
		addAngle += Calc.Choose<float>(Calc.Random, (float)Math.PI / 4f, (float)Math.PI / 2f, (float)Math.PI * 3f / 4f) * Calc.Choose<int>(Calc.Random, 1, -1);
		Sounds.boss_crystalSpin.Play(160f);
		foreach (ReaperCrystal item in list)
		{
			item.TweenAround(addAngle);
		}
		yield return 60;
		bool attacked = false;
		foreach (ReaperCrystal item2 in list)
		{
			// Attack is called before the || so every crystal fires; with the order swapped,
			// short-circuiting would skip all crystals after the first one that fired.
			attacked = item2.Attack() || attacked;
		}
		if (attacked)
		{
			Sounds.boss_crystalShoot.Play(160f);
		}
	}

	/// <summary>
	/// Slows the hover and tints the light red, then adds the beams after 30 steps. Its 60-step
	/// waits line up with the beams' 60-step charge and 60-step fire tweens.
	/// </summary>
	private IEnumerator BeamSequence()
	{
		Sounds.boss_beam.Play(160f);
		sprite.Play("laser");
		sineMoveMultTarget = 0.2f;
		targetColorLerp = 1f;
		yield return 30;
		List<ReaperBeam> list = new List<ReaperBeam>();
		// Each beam runs both ways through the boss, so -π/2 covers the vertical axis, 0 the
		// horizontal, and ±π/4 or -3π/4 the diagonals. Difficulty 4 uses all four lines.
		switch (difficulty)
		{
		case 0:
			list.Add(new ReaperBeam(this, -(float)Math.PI / 2f));
			break;
		case 1:
			list.Add(new ReaperBeam(this, 0f));
			break;
		case 2:
			if (Calc.Chance(Calc.Random, 0.5f))
			{
				list.Add(new ReaperBeam(this, -(float)Math.PI / 2f));
				list.Add(new ReaperBeam(this, 0f));
			}
			else
			{
				list.Add(new ReaperBeam(this, (float)Math.PI / -4f));
				list.Add(new ReaperBeam(this, (float)Math.PI / 4f));
			}
			break;
		case 3:
			list.Add(new ReaperBeam(this, -(float)Math.PI / 2f));
			list.Add(new ReaperBeam(this, 0f));
			list.Add(new ReaperBeam(this, Calc.Choose<float>(Calc.Random, (float)Math.PI / -4f, -(float)Math.PI * 3f / 4f)));
			break;
		case 4:
			list.Add(new ReaperBeam(this, -(float)Math.PI / 2f));
			list.Add(new ReaperBeam(this, 0f));
			list.Add(new ReaperBeam(this, (float)Math.PI / -4f));
			list.Add(new ReaperBeam(this, -(float)Math.PI * 3f / 4f));
			break;
		}
		base.Level.Add<ReaperBeam>(list);
		// Matches the beams' charge, so the scale pop and shake happen when Fire turns them
		// harmful.
		yield return 60;
		sprite.Scale = AttackScale;
		base.Level.ScreenShake(20);
		yield return 60;
		sprite.Play("idle");
		sineMoveMultTarget = 1f;
		targetColorLerp = 0f;
	}

	/// <summary>
	/// A surviving hit stops the beam sound, squashes the sprite and awards 800 points to the
	/// hitting player.
	/// </summary>
	private void HurtEnter()
	{
		Sounds.boss_beam.Stop(true);
		Sounds.boss_hit.Play(160f);
		sprite.Play("hurt", true);
		sprite.Scale = Vector2.One * 0.8f;
		base.Level.ScreenShake(20);
		(base.Level.Session.RoundLogic as QuestRoundLogic).AwardPoints(base.Position + PointsOffset, hitPlayerIndex, 800);
	}

	/// <summary>
	/// The boss slows to a stop, losing 0.3 per step; the shield and return to Attack come from
	/// HurtCoroutine after 60 steps.
	/// </summary>
	private int HurtUpdate()
	{
		Speed = Calc.Approach(Speed, Vector2.Zero, 0.3f * Engine.TimeMult);
		return 2;
	}

	private IEnumerator HurtCoroutine()
	{
		yield return 60;
		ActivateShield();
		State = 1;
	}

	/// <summary>
	/// Nonfinal defeat awards 1000 points; OnAnimationComplete removes the boss when the disappear
	/// animation ends.
	/// </summary>
	private void DisappearEnter()
	{
		Sounds.boss_beam.Stop(true);
		Sounds.boss_hit.Play(160f);
		sprite.Play("disappear");
		base.Level.ScreenShake(20);
		(base.Level.Session.RoundLogic as QuestRoundLogic).AwardPoints(base.Position + PointsOffset, hitPlayerIndex, 1000);
	}

	private int DisappearUpdate()
	{
		Speed = Calc.Approach(Speed, Vector2.Zero, 0.3f * Engine.TimeMult);
		return 3;
	}

	private IEnumerator DisappearCoroutine()
	{
		yield return 30;
		Sounds.boss_disappear.Play(160f);
	}

	/// <summary>
	/// The final defeat awards 1500 points and stops the music, ends darkness, flashes the screen
	/// and clears floor miasma.
	/// </summary>
	private void DeadEnter()
	{
		Sounds.boss_beam.Stop(true);
		Sounds.boss_death.Play(160f);
		sprite.Play("hurt", true);
		Music.Stop();
		base.Level.OrbLogic.EndDark();
		base.Level.Add<ScreenFlash>(new ScreenFlash(Color.White, 1f));
		foreach (FloorMiasma item in base.Level.Layers[0].GetList<FloorMiasma>())
		{
			item.DieOut();
		}
		(base.Level.Session.RoundLogic as QuestRoundLogic).AwardPoints(base.Position + PointsOffset, hitPlayerIndex, 1500);
	}

	/// <summary>
	/// Drifts to the arena center with the same speed cap of 2 as in AttackUpdate, but without the
	/// hover pattern.
	/// </summary>
	private int DeadUpdate()
	{
		Vector2 move = new Vector2(160f, 120f) - base.Position;
		if (move.LengthSquared() > 4f)
		{
			move = Calc.SafeNormalize(move, 2f);
		}
		Speed = Calc.Approach(Speed, move, 0.8f * Engine.TimeMult);
		return 4;
	}

	private IEnumerator DeadCoroutine()
	{
		yield return 60;
		sprite.Play("death", true);
		MenuInput.RumblePlayers(1f, 180);
		float lastAngle = 0f;
		// Until the death animation passes frame 62, an explosion goes off every 20 steps at 5 to
		// 25 from the boss. Each one turns a random 45° to 135° from the last so they circle
		// around it.
		while (sprite.CurrentFrame <= 62)
		{
			yield return 20;
			lastAngle += Calc.Range(Calc.Random, (float)Math.PI / 4f, (float)Math.PI * 3f / 4f);
			Vector2 at = base.Position + Calc.AngleToVector(lastAngle, Calc.Range(Calc.Random, 5, 25));
			Sounds.pu_bombArrowExplode.Play(at.X, 1f);
			Explosion.Spawn(base.Level, at, -1, false);
		}
		// The crown appears at frame 73, before FinishDeath runs at the end of the animation.
		while (sprite.CurrentFrame < 73)
		{
			yield return 0;
		}
		base.Level.Add<Crown>(new Crown(base.Position + new Vector2(0f, -12f), null));
	}

	/// <summary>
	/// Called when the death animation completes. It swaps the boss for a fading light and a head
	/// entity slightly above its position.
	/// </summary>
	private void FinishDeath()
	{
		LightFade lightFade = Cache.Create<LightFade>();
		lightFade.Init(this, null);
		base.Level.Add<LightFade>(lightFade);
		base.Level.Add<KingHead>(new KingHead(base.Position + new Vector2(0f, -10f)));
		RemoveSelf();
	}
}
