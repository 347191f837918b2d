/*
 * Runs a quest boss as a state machine: it appears, circles the screen centre while attacking,
 * takes damage only when its shield is down, then reappears in a later wave or plays a long death
 * sequence on the final one. Frame-based coroutines drive the attack cycle, which spawns enemies,
 * fires orbiting crystals, throws bombs and sweeps beams, with the pattern picked by difficulty.
 * The nested ReaperBomb, ReaperCrystal and ReaperBeam entities are created by those sequences and
 * keep a reference to the boss or its position. Update handles the shared visual state each frame,
 * easing light colour, sprite scale and shield height toward targets that the states and sequences
 * set. Hurt and Die reach into the level to break crystals, fade beams and kill other enemies, so
 * these helpers must exist in Layers[0] for the cleanup to reach them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall {
	/// <summary>
	/// Boss enemy whose State selects among the five ST_ constants below; states hand off to each
	/// other by assigning State from coroutines and from Hurt and Die.
	/// </summary>
	public class KingReaper : Enemy {
		private const int ST_APPEAR = 0;
		private const int ST_ATTACK = 1;
		private const int ST_HURT = 2;
		private const int ST_DISAPPEAR = 3;
		private const int ST_DEAD = 4;

		private static readonly Color RedColor = Calc.Invert(Calc.HexToColor("EB1717"));
		/// <summary>
		/// Scale snapped onto the sprite at attack moments; Update eases it back toward targetScale
		/// by 0.02 per frame, so a 1.4 pulse settles in 20 frames.
		/// </summary>
		private static readonly Vector2 AttackScale = Vector2.One * 1.4f;
		private static readonly Vector2 PointsOffset = new Vector2(0f, -20f);

		private QuestControl control;
		private bool finalWave;
		private Sprite<string> sprite;
		private SpritePart<int> shieldSprite;
		private SineWave shieldSine;
		private bool fromIntro;
		private int difficulty;
		/// <summary>
		/// Shield time left; while it reads as true the boss takes no damage and hurts players on
		/// contact. Only AttackUpdate advances it.
		/// </summary>
		private Counter shieldCounter;
		private SineWave moveSine;
		private Wiggler shieldWiggler;
		/// <summary>
		/// Multiplier on the circling offset; BeamSequence drops the target to 0.2 so the boss
		/// nearly holds still while beams are out, and AttackUpdate eases the real value toward it.
		/// </summary>
		private float sineMoveMult, sineMoveMultTarget;
		/// <summary>
		/// Fraction from black to RedColor for the boss light; only the beam attack raises the
		/// target to 1.
		/// </summary>
		private float colorLerp, targetColorLerp;
		private Vector2 targetScale;
		private Wiggler scaleWiggler;
		private int hitPlayerIndex;

		/// <summary>
		/// The boss starts neither collidable nor seekable and stays so until AttackEnter;
		/// fromIntro chooses the longer transform entrance over the plain reappear animation.
		/// </summary>
		public KingReaper(QuestControl control, Vector2 position, bool fromIntro, bool finalWave, int difficulty)
			: base(position, Facing.Right, 5, 3, 0) {
			this.control = control;
			this.fromIntro = fromIntro;
			this.finalWave = finalWave;
			this.difficulty = difficulty;
			Depth = -300;
			Collider = new WrapHitbox(20, 20, -10, -10);
			TargetCollider = new WrapHitbox(24, 30, -12, -10);
			Tag(GameTags.LightSource);
			LightRadius = 100;
			ExplosionsPush = true;
			this.targetScale = Vector2.One;
			LaserBounceStart = 7;

			Collidable = Seek = false;
			sprite = TFGame.BossSpriteData.GetSpriteString("KingReaper");
			sprite.OnAnimationComplete = OnAnimationComplete;
			if (fromIntro) {
				sprite.Play("transform");
			}
			else {
				sprite.Play("appear");
			}
			Add(sprite);

			shieldSprite = TFGame.BossSpriteData.GetSpritePartInt("KingShield");
			shieldSprite.Play(0);
			Add(shieldSprite);
			shieldSprite.DrawHeight = 0f;
			shieldCounter = new Counter();
			Add(shieldSine = new SineWave(120));
			Add(shieldWiggler = Wiggler.Create(30, 4));
			Add(scaleWiggler = Wiggler.Create(60, 4));
			// Circling period shrinks with difficulty: 240 frames at difficulty 0, 160 at
			// difficulty 4.
			Add(moveSine = new SineWave(240 - 20 * difficulty));
			sineMoveMultTarget = sineMoveMult = 1f;

			// Each name matches the prefix of that state's Enter, Update, Leave or Coroutine
			// methods below, which nothing else in the class calls.
			DefineState(ST_APPEAR, "Appear");
			DefineState(ST_ATTACK, "Attack");
			DefineState(ST_HURT, "Hurt");
			DefineState(ST_DISAPPEAR, "Disappear");
			DefineState(ST_DEAD, "Dead");
		}

		public override void Update() {
			base.Update();

			// Light colour only changes while the two values differ; at 0.05 per frame a full
			// swing from black to red takes 20 frames.
			if (targetColorLerp != colorLerp) {
				colorLerp = Calc.Approach(colorLerp, targetColorLerp, 0.05f * Engine.TimeMult);
				LightColor = Color.Lerp(Color.Black, RedColor, colorLerp);
			}

			sprite.Scale.X = Calc.Approach(sprite.Scale.X, targetScale.X, 0.02f * Engine.TimeMult);
			sprite.Scale.Y = Calc.Approach(sprite.Scale.Y, targetScale.Y, 0.02f * Engine.TimeMult);

			// The shield breathes with its sine wave and shrinks briefly by up to 0.3 when
			// shieldWiggler starts, which Hurt and OnPlayerCollide do on blocked hits.
			shieldSprite.Scale = new Vector2(
				1f + shieldSine.Value * 0.1f - shieldWiggler.Value * 0.3f,
				1f + shieldSine.ValueOverTwo * 0.1f - shieldWiggler.Value * 0.3f
			);

			// The form and leave sounds fire only when DrawHeight sits exactly at 0 or 1, so each
			// plays once per transition: growth takes 20 frames, collapse 10.
			if (shieldCounter) {
				if (shieldSprite.DrawHeight == 0f) {
					Sounds.boss_shieldForm.Play(160);
				}
				shieldSprite.DrawHeight = Calc.Approach(shieldSprite.DrawHeight, 1f, 0.05f * Engine.TimeMult);
			}
			else {
				if (shieldSprite.DrawHeight == 1f) {
					Sounds.boss_shieldLeave.Play(160);
				}
				shieldSprite.DrawHeight = Calc.Approach(shieldSprite.DrawHeight, 0f, 0.1f * Engine.TimeMult);
			}
			// Alpha is three times the height, so the shield is fully opaque once it is about a
			// third grown.
			shieldSprite.Color = Color.White * shieldSprite.DrawHeight * 3;
		}

		/// <summary>
		/// Left empty so explosions do nothing through this hook.
		/// </summary>
		public override void OnExplode(Explosion explosion, Vector2 normal) { }

		/// <summary>
		/// Disappear ends the boss, death hands off to FinishDeath, laser is left on its last frame
		/// until BeamSequence plays idle, and every other animation falls back to idle.
		/// </summary>
		private void OnAnimationComplete(Sprite<string> sprite) {
			if (sprite.CurrentAnimID == "disappear")
				RemoveSelf();
			else if (sprite.CurrentAnimID == "death") 
				FinishDeath();
			else if (sprite.CurrentAnimID != "laser")
				sprite.Play("idle");
		}

		/// <summary>
		/// Returning false while not collidable lets arrows pass through during appear, hurt and
		/// disappear; otherwise the arrow bounces off, with the shield state passed along.
		/// </summary>
		public override bool OnArrowHit(Arrow arrow) {
			if (!Collidable)
				return false;
			base.OnArrowHit(arrow);
			arrow.EnterFallModeBounceFrom(Position, (bool)shieldCounter);
			return true;
		}

		/// <summary>
		/// With the shield up, contact hurts the player instead of running the base enemy contact
		/// handling.
		/// </summary>
		public override void OnPlayerCollide(Player player) {
			if (shieldCounter) {
				shieldWiggler.Start();
				player.Hurt(DeathCause.Enemy, Position);
			}
			else {
				base.OnPlayerCollide(player);
			}
		}

		/// <summary>
		/// Damage only lands while attacking with the shield down; every other hit just wiggles the
		/// shield. A landed hit cancels the current attack by breaking all crystals and fading all
		/// beams.
		/// </summary>
		public override void Hurt(Vector2 force, int damage, int killerIndex, Arrow arrow = null, Explosion explosion = null, ShockCircle shock = null) {
			if (shieldCounter || State != ST_ATTACK) {
				shieldWiggler.Start();
			}
			else {
				scaleWiggler.Start();
				hitPlayerIndex = killerIndex;
				base.Hurt(force, damage, killerIndex, arrow, explosion, shock);
				foreach (ReaperCrystal crystal in Level.Layers[0].GetList<ReaperCrystal>())
					crystal.Break();
				foreach (ReaperBeam beam in Level.Layers[0].GetList<ReaperBeam>())
					beam.QuickFade();
				// If base.Hurt killed the boss, Die has already chosen the dead or disappear
				// state, so Hurt must not override it.
				if (Alive)
					State = ST_HURT;
			}
		}

		/// <summary>
		/// Killing the boss kills every other enemy with killer index -1 and cancels pending
		/// portals before picking the exit state.
		/// </summary>
		public override void Die(int killerIndex, Arrow arrow = null, Explosion explosion = null, ShockCircle shock = null) {
			base.Die(killerIndex, arrow, explosion, shock);
			foreach (Enemy enemy in Level[GameTags.Enemy])
				if (enemy != this)
					enemy.Die(-1);
			control.ForceCancelPortals();
			if (finalWave)
				State = ST_DEAD;
			else
				State = ST_DISAPPEAR;
		}

		private void ActivateShield() {
			// Shield length grows with difficulty and shrinks as health drops; for example
			// difficulty 1 with 3 health gives 330 + 60 - 90 = 300 frames.
			shieldCounter.Set(330 + 60 * difficulty - 30 * Health);
		}

		/// <summary>
		/// The wiggle is applied only for drawing and then undone, so Update's scale easing keeps
		/// working on the untouched value.
		/// </summary>
		public override void Render() {
			Vector2 scale = sprite.Scale;
			sprite.Scale *= 1f - scaleWiggler.Value * 0.2f;
			base.Render();
			sprite.Scale = scale;
		}

		#region Appear

		/// <summary>
		/// The intro path glides to the screen centre (160, 120) over 180 frames and raises the
		/// shield after 240 frames of waits; the reappear path raises it after 40. Both end in the
		/// attack state.
		/// </summary>
		private IEnumerator AppearCoroutine() {
			if (fromIntro) {
				Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeInOut, 180, true);
				Vector2 start = Position;
				tween.OnUpdate = (t) => {
					Position = Vector2.Lerp(start, new Vector2(160, 120), t.Eased);
				};
				Add(tween);
				yield return 120;
				Level.LightingLayer.CancelSpotlight();
				yield return 40;

				Sounds.boss_headTransform.Play(160);
				Level.ScreenShake(20);
				MenuInput.RumblePlayers(1f, 30);
				yield return 20;
				scaleWiggler.Start();
				yield return 60;
				ActivateShield();
				// The transform animation ends by switching to idle in OnAnimationComplete, which
				// releases this loop.
				while (sprite.CurrentAnimID == "transform")
					yield return 0;
			}
			else {
				Sounds.boss_reappear.Play(160);
				yield return 20;
				scaleWiggler.Start();
				Level.ScreenShake(20);
				MenuInput.RumblePlayers(1f, 20);
				yield return 20;
				ActivateShield();
				yield return 20;
			}

			State = ST_ATTACK;
		}

		#endregion

		#region Attack

		/// <summary>
		/// Restarting the sine makes every attack phase begin its circling path from the same
		/// point.
		/// </summary>
		private void AttackEnter() {
			moveSine.Restart();
			Collidable = Seek = true;
		}

		/// <summary>
		/// Resetting the colour and sway targets here matters when Hurt interrupts BeamSequence
		/// before it restores them itself.
		/// </summary>
		private void AttackLeave() {
			Collidable = Seek = false;
			targetColorLerp = 0f;
			sineMoveMultTarget = 1f;
		}

		private int AttackUpdate() {
			// The shield only wears down while at least one player is in the level.
			if (shieldCounter && Level[GameTags.Player].Count > 0)
				shieldCounter.Update();

			sineMoveMult = Calc.Approach(sineMoveMult, sineMoveMultTarget, 0.04f * Engine.TimeMult);
			// Target is the screen centre plus the sine offset, up to 16 across and 12 down at
			// full sway, taken relative to the current position.
			Vector2 speedTarget = new Vector2(160, 120) + new Vector2(16 * moveSine.Value, 12 * moveSine.TwoValue) * sineMoveMult - Position;
			// Beyond 2 pixels the desired speed is capped at length 2; for example 30 pixels away
			// still yields speed 2, while inside 2 pixels the raw offset lets the boss settle
			// exactly on target.
			if (speedTarget.LengthSquared() > 4f)
				speedTarget = Calc.SafeNormalize(speedTarget, 2f);
			Speed = Calc.Approach(Speed, speedTarget, 0.8f * Engine.TimeMult);
			return ST_ATTACK;
		}

		private IEnumerator AttackCoroutine() {
			// Pause between attacks: 90 frames at difficulty 0, down to 10 at difficulty 4.
			int delay = 90 - 20 * difficulty;
			while (true) {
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

		#endregion

		#region Spawn Enemies

		/// <summary>
		/// Level system 11 adds two more spawn names to the random choice.
		/// </summary>
		private void SpawnEnemy(string enemy) {
			if (Level.Session.MatchSettings.LevelSystem.ID.X == 11)
				control.SpawnEnemyAt(Calc.Choose(Calc.Random, "BotLeft", "BotRight", "MidLeft", "MidRight", "BotMidLeft", "BotMidRight"), enemy);
			else control.SpawnEnemyAt(Calc.Choose(Calc.Random, "BotLeft", "BotRight", "MidLeft", "MidRight"), enemy);
		}

		/// <summary>
		/// Each difficulty tops enemies up against a cap on control.TotalEnemies; difficulty 0
		/// spawns nothing, and the 20-frame wait only follows an actual spawn.
		/// </summary>
		private IEnumerator SpawnEnemiesSequence() {
			string wingEnemy;
			if (Level.Session.MatchSettings.LevelSystem.ID.X == 11)
				wingEnemy = "BossWingSkeleton";
			else wingEnemy = "BossSkeleton";
			switch (difficulty) {
				case 0:
					break;
				case 1:
					if (control.TotalEnemies < 3) {
						SpawnEnemy("BossCultist");
						yield return 20;
					}
					break;
				case 2:
					// Two cultists when under 3 and one when exactly 3, so the count reaches at
					// most 4; difficulty 3 does the same against 4 and 5.
					if (control.TotalEnemies < 4) {
						if (control.TotalEnemies < 3) {
							SpawnEnemy("BossCultist");
							SpawnEnemy("BossCultist");
							yield return 20;
						}
						else {
							SpawnEnemy("BossCultist");
							yield return 20;
						}
					}
					break;
				case 3:
					if (control.TotalEnemies < 5) {
						if (control.TotalEnemies < 4) {
							SpawnEnemy("BossCultist");
							SpawnEnemy("BossCultist");
							yield return 20;
						}
						else {
							SpawnEnemy("BossCultist");
							yield return 20;
						}
					}
					break;
				case 4:
					// The hardest difficulty spawns one winged or plain skeleton and only while
					// fewer than 2 enemies exist.
					if (control.TotalEnemies < 2) {
						SpawnEnemy(wingEnemy);
						yield return 20;
					}
					break;
			}
		}

		#endregion

		#region Throw Bomb

		/// <summary>
		/// Each volley is A (animation, 15 frames), B (sound, 15 frames) and C (throw);
		/// difficulties give 1, 2, 1 doubled, 2 with the second doubled, and 3 volleys, then a
		/// final 30-frame pause.
		/// </summary>
		private IEnumerator ThrowBombSequence() {
			switch (difficulty) {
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

		private int ThrowBombA() {
			sprite.Play("bomb", true);
			return 15;
		}

		private int ThrowBombB() {
			Sounds.boss_bombThrow.Play(160);
			return 15;
		}

		/// <summary>
		/// Aims at the nearest player if any and returns whether one was found. A nonzero
		/// doubleAngleOffset adds a second bomb on the mirrored angle.
		/// </summary>
		private bool ThrowBombC(float doubleAngleOffset = 0f) {
			sprite.Scale = AttackScale;

			Player player = GetClosestPlayer();
			ReaperBomb bomb;
			float angle;

			if (player != null) {
				bomb = new ReaperBomb(Position + new Vector2(0f, 16f), player.Position);
				Level.Add(bomb);

				angle = doubleAngleOffset;
				// Near a side edge (X below 30 or above 290) the bomb gets a fixed small rotation
				// signed by screen half and 20% more speed instead of random jitter.
				bool edge = player.X < 30 || player.X > 290;
				if (edge) {
					if (player.X < 160)
						angle += 0.08726647f;
					else angle -= 0.08726647f;
				} else angle += Calc.Range(Calc.Random, -0.17453294f, 0.34906587f);
				bomb.Speed = Calc.Rotate(bomb.Speed, angle);
				if (edge)
					bomb.Speed *= 1.2f;

				// The mirrored second bomb uses -offset with jitter and gets no edge nudge or
				// speed boost.
				if (doubleAngleOffset != 0f) {
					bomb = new ReaperBomb(Position + new Vector2(0f, 16f), player.Position);
					Level.Add(bomb);
					angle = -doubleAngleOffset + Calc.Range(Calc.Random, -0.17453294f, 0.34906587f);
					bomb.Speed = Calc.Rotate(bomb.Speed, angle);
				}
				return true;
			}

			// With no player, the bomb aims at a random point 60 pixels from the boss and is left
			// unrotated unless a second bomb is requested.
			Vector2 target = Position + Calc.AngleToVector(Calc.NextAngle(Calc.Random), 60);
			bomb = new ReaperBomb(Position + new Vector2(0f, 16f), target);
			Level.Add(bomb);

			if (doubleAngleOffset != 0f) {
				angle = doubleAngleOffset + Calc.Range(Calc.Random, -0.17453294f, 0.34906587f);
				bomb.Speed = Calc.Rotate(bomb.Speed, angle);

				bomb = new ReaperBomb(Position + new Vector2(0f, 16f), target);
				Level.Add(bomb);
				angle = -doubleAngleOffset + Calc.Range(Calc.Random, -0.17453294f, 0.34906587f);
				bomb.Speed = Calc.Rotate(bomb.Speed, angle);
			}

			return false;
		}

		#endregion

		#region Crystals

		/// <summary>
		/// Crystals spread out evenly, orbit together, then each still-intact one fires a laser, or
		/// a bolt at difficulty 4, along its final angle.
		/// </summary>
		private IEnumerator LaserCrystalsSequence() {
			yield return 10;
			sprite.Scale = AttackScale;
			int spots;
			bool bolts;
			switch (difficulty) {
				case 1:
					spots = 4;
					bolts = false;
					break;
				case 2:
					spots = 5;
					bolts = false;
					break;
				case 3:
					spots = 6;
					bolts = false;
					break;
				case 4:
					spots = 3;
					bolts = true;
					break;
				default:
					spots = 3;
					bolts = false;
					break;
			}

			float startAngle = Calc.NextAngle(Calc.Random);
			// Even spacing around a full turn; for example 4 spots place crystals a quarter turn
			// apart from a random start.
			float angleDist = 6.2831855f / spots;
			List<ReaperCrystal> crystals = new List<ReaperCrystal>();
			float angle = startAngle;
			for (int i = 0; i < spots; i++) {
				ReaperCrystal crystal = new ReaperCrystal(this, bolts, angle);
				crystals.Add(crystal);
				angle += angleDist;
				crystal.TweenOut();
				Level.Add(crystal);
			}

			Sounds.boss_crystalSpawn.Play(160);
			yield return 30;

			// Spin is two full turns either way plus one, two or three eighths of a turn with its
			// own random sign, so the final firing angles differ from the start.
			angleDist = 12.566371f * Calc.Choose(Calc.Random, 1, -1);
			angleDist += Calc.Choose(Calc.Random, 0.7853982f, 1.5707964f, 2.3561945f) * Calc.Choose(Calc.Random, 1, -1);

			Sounds.boss_crystalSpin.Play(160);
			foreach (ReaperCrystal crystal in crystals)
				crystal.TweenAround(angleDist);
			yield return 60;
			// The shoot sound plays only if at least one crystal fired; broken or removed crystals
			// return false.
			bool isPlaying = false;
			foreach (ReaperCrystal crystal in crystals) {
				if (crystal.Attack()) {
					isPlaying = true;
				}
			}
			if (isPlaying)
				Sounds.boss_crystalShoot.Play(160);
		}

		#endregion

		#region Fire Beams

		/// <summary>
		/// The boss slows its sway and turns its light red, then after 30 frames adds the beams,
		/// which charge for 60 frames before they can hurt.
		/// </summary>
		private IEnumerator BeamSequence() {
			Sounds.boss_beam.Play(160);
			sprite.Play("laser");
			sineMoveMultTarget = 0.2f;
			targetColorLerp = 1f;
			yield return 30;

			List<ReaperBeam> beams = new List<ReaperBeam>();
			// Every beam is two-sided, so each angle covers a full line through the boss; higher
			// difficulties add lines, up to four at difficulty 4.
			switch (difficulty) {
				case 0:
					beams.Add(new ReaperBeam(this, -Calc.HalfPI, 0f, true, 0));
					break;
				case 1:
					beams.Add(new ReaperBeam(this, 0f, 0f, true, 0));
					break;
				case 2:
					if (Calc.Chance(Calc.Random, 0.5f)) {
						beams.Add(new ReaperBeam(this, -Calc.HalfPI, 0f, true, 0));
						beams.Add(new ReaperBeam(this, 0f, 0f, true, 0));
					}
					else {
						beams.Add(new ReaperBeam(this, -Calc.QuarterPI, 0f, true, 0));
						beams.Add(new ReaperBeam(this, Calc.QuarterPI, 0f, true, 0));
					}
					break;
				case 3:
					beams.Add(new ReaperBeam(this, -Calc.HalfPI, 0f, true, 0));
					beams.Add(new ReaperBeam(this, 0f, 0f, true, 0));
					beams.Add(new ReaperBeam(this, Calc.Choose(Calc.Random, -Calc.QuarterPI, -0.75f * Calc.PI), 0f, true, 0));
					break;
				case 4:
					beams.Add(new ReaperBeam(this, -Calc.HalfPI, 0f, true, 0));
					beams.Add(new ReaperBeam(this, 0f, 0f, true, 0));
					beams.Add(new ReaperBeam(this, -Calc.QuarterPI, 0f, true, 0));
					beams.Add(new ReaperBeam(this, -0.75f * Calc.PI, 0f, true, 0));
					break;
			}
			// The 60-frame wait lines up with the beams' 60-frame charge, so the scale pulse and
			// screen shake land as they fire.
			Level.Add(beams);
			yield return 60;
			sprite.Scale = AttackScale;
			Level.ScreenShake(20);
			yield return 60;

			sprite.Play("idle");
			sineMoveMultTarget = 1f;
			targetColorLerp = 0f;
		}

		#endregion

		#region Hurt

		/// <summary>
		/// Stops the beam sound in case the hit landed mid-beam, and squashes the sprite to 0.8 for
		/// Update to ease back.
		/// </summary>
		private void HurtEnter() {
			Sounds.boss_beam.Stop(true);
			Sounds.boss_hit.Play(160);
			sprite.Play("hurt", true);
			sprite.Scale = Vector2.One * 0.8f;
			Level.ScreenShake(20);
		}

		/// <summary>
		/// Brakes the boss at 0.3 per frame while stunned instead of steering it.
		/// </summary>
		private int HurtUpdate() {
			Speed = Calc.Approach(Speed, Vector2.Zero, 0.3f * Engine.TimeMult);
			return ST_HURT;
		}

		/// <summary>
		/// After 60 frames the shield comes back, scaled to the lower health, before attacking
		/// resumes.
		/// </summary>
		private IEnumerator HurtCoroutine() {
			yield return 60;
			ActivateShield();
			State = ST_ATTACK;
		}

		#endregion

		#region Disappear

		/// <summary>
		/// The disappear animation's completion removes the boss through OnAnimationComplete.
		/// </summary>
		private void DisappearEnter() {
			Sounds.boss_beam.Stop(true);
			Sounds.boss_hit.Play(160);
			sprite.Play("disappear");
			Level.ScreenShake(20);
		}

		private int DisappearUpdate() {
			Speed = Calc.Approach(Speed, Vector2.Zero, 0.3f * Engine.TimeMult);
			return ST_DISAPPEAR;
		}

		private IEnumerator DisappearCoroutine() {
			yield return 30;
			Sounds.boss_disappear.Play(160);
		}

		#endregion

		#region Dead

		/// <summary>
		/// Ends the fight's music, darkness and floor miasma and flashes the screen as the final
		/// death begins.
		/// </summary>
		private void DeadEnter() {
			Sounds.boss_beam.Stop(true);
			Sounds.boss_death.Play(160);
			sprite.Play("hurt", true);
			Music.Stop();
			Level.OrbLogic.EndDark();
			Level.Add(new ScreenFlash(Color.White));
			foreach (var miasma in Level.Layers[0].GetList<FloorMiasma>())
				miasma.DieOut();
		}

		/// <summary>
		/// Same centre-seeking as AttackUpdate without the sine offset, so the boss drifts to (160,
		/// 120) to die.
		/// </summary>
		private int DeadUpdate() {
			Vector2 speedTarget = new Vector2(160, 120) - Position;
			if (speedTarget.LengthSquared() > 4f)
				speedTarget = Calc.SafeNormalize(speedTarget, 2f);
			Speed = Calc.Approach(Speed, speedTarget, 0.8f * Engine.TimeMult);
			return ST_DEAD;
		}

		/// <summary>
		/// After 60 frames, explosions go off every 20 frames at random spots 5 to 25 pixels out,
		/// each turning further by a random angle, until the death animation passes frame 62.
		/// </summary>
		private IEnumerator DeadCoroutine() {
			yield return 60;
			sprite.Play("death", true);
			MenuInput.RumblePlayers(1f, 180);
			float angle = 0f;

			while (sprite.CurrentFrame <= 62) {
				yield return 20;
				angle += Calc.Range(Calc.Random, 0.7853982f, 2.3561945f);
				Vector2 at = Position + Calc.AngleToVector(angle, Calc.Range(Calc.Random, 5, 25));
				Sounds.pu_bombArrowExplode.Play(at.X);
				Explosion.Spawn(Level, at, -1, false, false);
			}
			// Waits until frame 73 before dropping the crown, a little above the boss.
			while (sprite.CurrentFrame < 73)
				yield return 0;

			Level.Add(new Crown(Position + new Vector2(0f, -12f), null, -1));
		}

		/// <summary>
		/// Runs when the death animation completes: the boss light fades out and a KingHead
		/// replaces the boss.
		/// </summary>
		private void FinishDeath() {
			LightFade lightFade = Cache.Create<LightFade>();
			lightFade.Init(this);
			Level.Add(lightFade);
			Level.Add(new KingHead(Position + new Vector2(0, -10)));
			RemoveSelf();
		}

		#endregion

		#region Reaper Bomb


		/// <summary>
		/// Slowing bomb that bounces off walls, wraps the screen, and explodes 20 frames after it
		/// stops or at once on player contact.
		/// </summary>
		public class ReaperBomb : Actor {
			public Vector2 Speed;
			private Action<Platform> onCollideH;
			private Action<Platform> onCollideV;
			private bool canStartCountdown;
			private Sprite<int> sprite;

			public ReaperBomb(Vector2 position, Vector2 target)
				: base(position) {
				Depth = -305;
				// Starts at speed 3 toward the target; losing 0.032 per frame, it stops after
				// about 94 frames if nothing hits it.
				Speed = Calc.SafeNormalize(target - position, 3f);
				Collider = new WrapHitbox(8, 8, -4, -4);
				Tag(GameTags.PlayerCollider, GameTags.LightSource);
				EnableTarget(false, 0, Allegiance.Neutral);
				ScreenWrap = true;
				// A wall hit reverses and halves the matching speed component.
				onCollideH = (Platform s) => Speed.X *= -0.5f;
				onCollideV = (Platform s) => Speed.Y *= -0.5f;
				sprite = TFGame.BossSpriteData.GetSpriteInt("KingBullet");
				sprite.Play(0);
				Add(sprite);
				canStartCountdown = true;
			}

			public override void Update() {
				base.Update();
				// canStartCountdown makes sure only one grow-and-explode tween is added, even if
				// an arrow later sets the bomb moving again.
				if (Speed == Vector2.Zero) {
					if (canStartCountdown) {
						canStartCountdown = false;
						Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
						tween.OnUpdate = (t) => {
							sprite.Scale = Vector2.One * MathHelper.Lerp(1, 2, t.Eased);
						};
						tween.OnComplete = (t) => {
							Explode();
						};
						Add(tween);
					}
				}
				else {
					Speed = Calc.Approach(Speed, Vector2.Zero, 0.032f * Engine.TimeMult);
					Move(Speed * Engine.TimeMult, onCollideH, onCollideV);
				}
			}

			/// <summary>
			/// An arrow knocks the bomb along the arrow's direction at speed 1 and drops the arrow.
			/// </summary>
			public override bool OnArrowHit(Arrow arrow) {
				Speed = Calc.SafeNormalize(arrow.Speed, 1f);
				arrow.EnterFallMode(true, false, true);
				return true;
			}

			public override void OnPlayerCollide(Player player) {
				Explode();
			}

			private void Explode() {
				Sounds.pu_bombArrowExplode.Play(X);
				Explosion.Spawn(Level, Position, -1);
				RemoveSelf();
			}
		}

		#endregion


		/// <summary>
		/// Crystal pinned to the boss at an offset, which tweens out, orbits and then fires an
		/// arrow along its angle.
		/// </summary>
		public class ReaperCrystal : LevelEntity {
			private bool bolt;
			private KingReaper reaper;
			/// <summary>
			/// Offset from the boss; Update adds it to the boss position each frame so the crystal
			/// follows the boss.
			/// </summary>
			private Vector2 stick;
			private Sprite<int> sprite;
			private bool breaking;
			public float StartAngle { get; private set; }
			public float CurrentAngle { get; private set; }

			public ReaperCrystal(KingReaper reaper, bool bolt, float startAngle)
				: base(reaper.Position) {
				Depth = -295;
				this.reaper = reaper;
				this.bolt = bolt;
				CurrentAngle = StartAngle = startAngle;
				Collider = new WrapHitbox(10, 10, -5, -5);
				TargetCollider = new WrapHitbox(14, 14, -7, -7);
				Tag(GameTags.PlayerCollider, GameTags.LightSource);
				EnableTarget(false, 0, Allegiance.Neutral);
				if (bolt)
					sprite = TFGame.BossSpriteData.GetSpriteInt("KingBoltCrystal");
				else sprite = TFGame.BossSpriteData.GetSpriteInt("KingCrystal");
				sprite.Play(0);
				// Animation 1 is the break animation started by Break; finishing it removes the
				// crystal.
				sprite.OnAnimationComplete = (s) => {
					if (s.CurrentAnimID == 1)
						RemoveSelf();
				};
				Add(sprite);
				stick = Vector2.Zero;
			}

			/// <summary>
			/// Every removal, by breaking or by firing, leaves a fading light behind.
			/// </summary>
			public override void Removed() {
				LightFade lightFade = Cache.Create<LightFade>();
				lightFade.Init(this);
				Level.Add(lightFade);
				base.Removed();
			}

			public override void Update() {
				base.Update();
				Position = reaper.Position + stick;
			}

			/// <summary>
			/// Pushes the crystal 32 pixels out along StartAngle over 25 frames with one full spin.
			/// </summary>
			public void TweenOut() {
				Vector2 startAdd = Calc.AngleToVector(StartAngle, 32);
				Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 25, true);
				tween.OnUpdate = t => {
					stick = Vector2.Lerp(Vector2.Zero, startAdd, t.Eased);
					sprite.Rotation = MathHelper.Lerp(0f, MathHelper.TwoPi, t.Eased);
				};
				Add(tween);
			}

			/// <summary>
			/// StartAngle is never changed, so the orbit starts where TweenOut ended and ends
			/// addAngle further, keeping radius 32.
			/// </summary>
			public void TweenAround(float addAngle) {
				Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeInOut, 55, true);
				tween.OnUpdate = t => {
					CurrentAngle = MathHelper.Lerp(StartAngle, StartAngle + addAngle, t.Eased);
					stick = Calc.AngleToVector(CurrentAngle, 32f);
					sprite.Rotation = MathHelper.Lerp(0f, -MathHelper.TwoPi * 2, t.Eased);
				};
				Add(tween);
			}

			/// <summary>
			/// Only a crystal still in the scene and not breaking fires; it removes itself and
			/// reports true so the caller knows to play the shoot sound.
			/// </summary>
			public bool Attack() {
				if (Scene != null && !breaking) {
					if (bolt)
						Level.Add<Arrow>(Arrow.Create(ArrowTypes.Bolt, reaper, Position, CurrentAngle));
					else Level.Add<Arrow>(Arrow.Create(ArrowTypes.Laser, reaper, Position, CurrentAngle));
					RemoveSelf();
					return true;
				}
				return false;
			}

			public override void OnPlayerCollide(Player player) {
				player.Hurt(DeathCause.Enemy, Position);
			}

			public override bool OnArrowHit(Arrow arrow) {
				arrow.EnterFallMode(true);
				Break();
				return true;
			}

			/// <summary>
			/// Guarded by breaking so repeat calls from Hurt or arrows don't replay the sound or
			/// animation.
			/// </summary>
			public void Break() {
				if (!breaking) {
					Sounds.boss_crystalBreak.Play(X);
					sprite.Play(1);
					breaking = true;
					Collidable = false;
					Seek = false;
				}
			}
		}


		/// <summary>
		/// Beam anchored to an enemy that charges visually, becomes deadly for a short window, then
		/// fades and removes itself.
		/// </summary>
		public class ReaperBeam : LevelEntity {
			private const float SIDE_DIST = 4f;

			private Enemy enemy;
			private Vector2 normal;
			private Vector2 add;
			private Vector2 side;
			private Sprite<int> spriteLeft, spriteRight;
			private bool fading;
			private bool bothSides;
			private int addTime;
			private float posAdd;
			public float AngleOffset;

			/// <summary>
			/// bothSides extends the beam behind the enemy too, with a mirrored sprite; addTime
			/// adds a hold before fading.
			/// </summary>
			public ReaperBeam(Enemy enemy, float angle, float posAdd, bool bothSides, int addTime)
				: base(enemy.Position) {
				Depth = -295;
				this.enemy = enemy;
				this.posAdd = posAdd;
				this.bothSides = bothSides;
				this.addTime = addTime;
				Tag(GameTags.LightSource);
				LightRadius = 30;
				Collidable = false;
				spriteRight = TFGame.BossSpriteData.GetSpriteInt("KingBeam");
				spriteRight.Play(0);
				Add(spriteRight);
				if (bothSides) {
					spriteLeft = TFGame.BossSpriteData.GetSpriteInt("KingBeam");
					spriteLeft.Scale.X = -1;
					spriteLeft.FlipY = true;
					spriteLeft.Play(0);
					Add(spriteLeft);
				}
				SetAngle(angle);

				// 60-frame charge to half height and double brightness; while charging the beam is
				// not collidable, and Fire runs at the end.
				Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 60, true);
				tween.OnUpdate = (t) => {
					spriteRight.Scale.Y = MathHelper.Lerp(0, 0.5f, t.Eased);
					spriteRight.Color = Color.White * MathHelper.Lerp(0, 2, t.Eased);
					LightAlpha = MathHelper.Lerp(0, 4, t.Eased);
					if (bothSides) {
						spriteLeft.Scale.Y = spriteRight.Scale.Y;
						spriteLeft.Color = spriteRight.Color;
					}
				};
				tween.OnComplete = (t) => Fire();
				Add(tween);
			}

			/// <summary>
			/// Any player touching a live beam is set on fire, and also hurt if it can be hurt.
			/// </summary>
			public override void Update() {
				base.Update();

				Position = enemy.Position;

				if (Collidable) {
					foreach (Player player in Scene[GameTags.Player]) {
						if (Collide(player)) {
							player.Fire.Start();
							if (player.CanHurt)
								player.Hurt(DeathCause.Enemy, Position);
						}
					}
				}
			}

			/// <summary>
			/// Builds the unit direction, a 4-pixel sideways offset for the width tests and a
			/// 400-pixel reach.
			/// </summary>
			public void SetAngle(float angle) {
				normal = Calc.AngleToVector(angle, 1f);
				side = Calc.Perpendicular(normal) * 4;
				add = normal * 400;
				spriteRight.Rotation = angle;
				spriteRight.Position = -posAdd * normal;
				if (bothSides) {
					spriteLeft.Rotation = spriteRight.Rotation;
					spriteLeft.Position = posAdd * normal;
				}
			}

			/// <summary>
			/// Tests three parallel segments 4 pixels apart, giving the beam about 8 pixels of
			/// width; one-sided beams run from the anchor, two-sided ones from -400 to +400.
			/// </summary>
			private bool Collide(LevelEntity entity) {
				Vector2 at;
				if (bothSides)
					at = Position - add;
				else at = Position;
				Vector2 to = Position + add;
				return entity.Collider.Collide(at, to) || entity.Collider.Collide(at + side, to + side) || entity.Collider.Collide(at - side, to - side);
			}

			/// <summary>
			/// Makes the beam deadly; an alarm turns that off 40 frames later while a 30-frame fade
			/// removes the beam.
			/// </summary>
			private void Fire() {
				Collidable = true;
				spriteRight.Color = Color.White;
				if (spriteLeft != null)
					spriteLeft.Color = Color.White;
				// With a hold time, the beam first settles from double to normal height over 10
				// frames and waits addTime frames before the same 40-frame alarm and 30-frame fade
				// start.
				if (addTime > 0) {
					Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 10, true);
					tween.OnUpdate = (t) => {
						spriteRight.Scale.Y = MathHelper.Lerp(2f, 1f, t.Eased);
						if (bothSides)
							spriteLeft.Scale.Y = spriteRight.Scale.Y;
					};
					tween.OnComplete = (t) => {
						Alarm.Set(this, addTime, () => {
							Alarm.Set(this, 40, () => {
								Collidable = false;
								fading = true;
							});
							Tween tweena = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
							tweena.OnUpdate = (tt) => {
								float ease = Ease.CubeIn(tt.Percent);
								spriteRight.Color = Color.White * MathHelper.Lerp(2, 0, ease);
								LightAlpha = MathHelper.Lerp(8, 0, ease);
								if (bothSides) spriteLeft.Color = spriteRight.Color;
							};
							tweena.OnComplete = (tt) => {
								RemoveSelf();
							};
							Add(tweena);
						});
					};
					Add(tween);
				}
				else {
					// Without a hold time the fade starts at once, combined with settling the
					// height.
					Alarm.Set(this, 40, () => {
						Collidable = false;
						fading = true;
					});
					Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
					tween.OnUpdate = (t) => {
						spriteRight.Scale.Y = MathHelper.Lerp(2f, 1f, t.Eased);
						float ease = Ease.CubeIn(t.Percent);
						spriteRight.Color = Color.White * MathHelper.Lerp(2, 0, ease);
						LightAlpha = MathHelper.Lerp(8, 0, ease);
						if (bothSides) {
							spriteLeft.Scale.Y = spriteRight.Scale.Y;
							spriteLeft.Color = spriteRight.Color;
						}
					};
					tween.OnComplete = (t) => {
						RemoveSelf();
					};
					Add(tween);
				}
			}

			/// <summary>
			/// Used when the boss is hit: drops the running tween and shrinks the beam from its
			/// current height and light over 10 frames. The fading flag makes a second call, or a
			/// call once fading has begun, do nothing.
			/// </summary>
			public void QuickFade() {
				if (!fading) {
					fading = true;
					Collidable = false;
					Remove<Tween>();
					float startScale = spriteRight.Scale.Y;
					float startAlpha = LightAlpha;
					Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 10, true);
					tween.OnUpdate = (t) => {
						spriteRight.Scale.Y = MathHelper.Lerp(startScale, 0, t.Eased);
						spriteRight.Color = Color.White * MathHelper.Lerp(1f, 0f, Ease.CubeIn(t.Percent));
						LightAlpha = MathHelper.Lerp(startAlpha, 0, t.Eased);
						if (bothSides) {
							spriteLeft.Scale.Y = spriteRight.Scale.Y;
							spriteLeft.Color = spriteRight.Color;
						}
					};
					tween.OnComplete = (t) => RemoveSelf();
					Add(tween);
				}
			}

			/// <summary>
			/// Draws the light at ten points, every 20 pixels from 20 to 200 along the beam, and
			/// mirrored when two-sided, moving Position temporarily and restoring it afterwards.
			/// </summary>
			public override void DrawLight(LightingLayer layer) {
				Vector2 at = Position;
				for (int i = 20; i < 220; i += 20) {
					Position = at + normal * i;
					base.DrawLight(layer);
					if (bothSides) {
						Position = at - normal * i;
						base.DrawLight(layer);
					}
				}
				Position = at;
			}
		}	
	}
}
