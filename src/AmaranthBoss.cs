/*
 * Runs a three-state boss (intro, normal, dead) whose rotating shield blocks arrows and hurts
 * players who come at it from the front, while its unshielded back can be damaged. Entering the
 * normal state starts four coroutines (movement, shots, beams, platform reversal) that run side by
 * side. They share fields with NormalUpdate: MoveSequence sets targetPosition and lookTarget, and
 * BeamSequence fills beams, which makes NormalUpdate reverse and speed up the shield and steer the
 * beams. Hits reset the shield's spin through Hurt and the shield helpers. Die switches to the
 * dead state, which removes those coroutines, plays the death animation, marks the boss finished
 * and removes the entity.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections;
using System.Collections.Generic;
namespace TowerFall
{
	public class AmaranthBoss : DarkWorldBoss
	{
		/// <summary>
		/// Health grows by 4 per difficulty step and 4 per player, e.g. difficulty 1 with 2 players
		/// gives 12 + 4 + 8 = 24.
		/// </summary>
		private static int GetMaxHealth(int difficulty)
		{
			return 12 + difficulty * 4 + TFGame.PlayerAmount * 4;
		}

		public AmaranthBoss(int difficulty) : base(new Vector2(160f, 120f), Facing.Right, 3, GetMaxHealth(difficulty), difficulty)
		{
			this.Collider = new Hitbox(40f, 28f, -20f, -12f);
			this.TargetCollider = new Hitbox(32f, 32f, -16f, -16f);
			this.Tag(GameTags.LightSource);
			this.LightRadius = 90f;
			// Eight points about 10 units from the centre: four on the axes and four diagonals at
			// (±7, ±7), which is roughly 9.9 units out.
			this.ExplosionCheckOffsets = new Vector2[]
			{
				new Vector2(-10f, 0f),
				new Vector2(10f, 0f),
				new Vector2(0f, -10f),
				new Vector2(0f, 10f),
				new Vector2(7f, -7f),
				new Vector2(-7f, -7f),
				new Vector2(-7f, 7f),
				new Vector2(7f, 7f)
			};
			// The Enter, Update and Coroutine methods below are not called anywhere in this file,
			// and their names start with these state names.
			base.DefineState(ST_INTRO, "Intro");
			base.DefineState(ST_NORMAL, "Normal");
			base.DefineState(ST_DEAD, "Dead");
			this.spriteBg = TFGame.BossSpriteData.GetSpriteString("AmaranthBg");
			this.spriteBg.Play("idle", false);
			base.Add(this.spriteBg);
			this.imageEyeBack = new Image(TFGame.BossAtlas["amaranth/eyeBack"], null);
			this.imageEyeBack.CenterOrigin();
			base.Add(this.imageEyeBack);
			this.spriteBody = TFGame.BossSpriteData.GetSpriteString("AmaranthBody");
			this.spriteBody.Play("idle", false);
			base.Add(this.spriteBody);
			this.spriteEye = TFGame.BossSpriteData.GetSpriteString("AmaranthEye");
			this.spriteEye.Play("idle", false);
			base.Add(this.spriteEye);
			this.spriteFlash = TFGame.BossSpriteData.GetSpriteString("AmaranthFlash");
			base.Add(this.spriteFlash);
			// Every visual part starts hidden. NormalEnter shows four of them, while spriteFlash
			// is only toggled by the flash timer in Update.
			this.spriteFlash.Visible = (this.spriteEye.Visible = (this.spriteBody.Visible = (this.imageEyeBack.Visible = (this.spriteBg.Visible = false))));
			this.shield = TFGame.BossSpriteData.GetSpriteInt("AmaranthShield");
			// Scale zero keeps the shield invisible until the intro tween grows it, and the tween
			// ends on this same −π/2 rotation.
			this.shield.Rotation = -1.57079637f;
			this.shield.Scale = Vector2.Zero;
			this.shield.Play(0, false);
			base.Add(this.shield);
			// Squashes the shield by up to 10% after a block or freeze, while bodyWiggler below
			// swells the body and eye by up to 10% on hits and shots.
			this.shieldWiggler = Wiggler.Create(30, 5f, null, delegate (float v)
			{
				this.shield.Scale = Vector2.One * (1f - 0.1f * v);
			}, false, false);
			base.Add(this.shieldWiggler);
			this.bodyWiggler = Wiggler.Create(30, 5f, null, delegate (float v)
			{
				this.spriteBody.Scale = (this.imageEyeBack.Scale = (this.spriteEye.Scale = Vector2.One * (1f + 0.1f * v)));
			}, false, false);
			base.Add(this.bodyWiggler);
			this.tentaclesSine = new SineWave(120);
			base.Add(this.tentaclesSine);
			// The resting spin is 0.4° per tick, and its sign is picked at random once here and
			// changed later only by Hurt.
			this.shieldRotateSpeedTarget = (this.shieldRotateSpeed = 0.0069813174f);
			this.shieldRotateDir = Calc.Choose<int>(Calc.Random, new int[]
			{
				1,
				-1
			});
			this.targetPosition = this.Position;
			this.coroutines = new List<Coroutine>();
			this.beams = new List<KingReaper.ReaperBeam>();
			// Only difficulty 2 and above arms the one-time miasma spawn in NormalUpdate.
			if (difficulty >= 2)
			{
				this.canCreateMiasma = true;
			}
			this.StompDamage = 2;
		}

		private void IntroEnter()
		{
			// Keeps the boss out of collisions and seeking while the intro plays.
			this.Seek = (this.Collidable = false);
		}

		private IEnumerator IntroCoroutine()
		{
			yield return DarkWorldBoss.DoStandardIntro();
			this.shield.Scale = Vector2.Zero;
			Sounds.en_tentacleBossAppear.Play(160f, 1f);
			// The rotation lerps from 29.84513 down to −π/2, a span of 10π, so the shield spins
			// five full turns while it grows to full size.
			Tween shieldGrowBounce = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 240, true);
			shieldGrowBounce.OnUpdate = delegate (Tween t)
			{
				this.shield.Scale = Vector2.One * t.Eased;
				this.shield.Rotation = MathHelper.Lerp(29.84513f, -1.57079637f, t.Eased);
			};
			this.Add(shieldGrowBounce);
			// The intro sprite appears 200 ticks into the 240-tick shield tween, so the two
			// overlap.
			yield return 200;
			this.spriteIntro = TFGame.BossSpriteData.GetSpriteInt("AmaranthIntro");
			this.spriteIntro.Play(0, false);
			this.Add(this.spriteIntro);
			this.Level.ScreenShake(30);
			MenuInput.RumblePlayers(1f, 60);
			// The wobble only starts once the intro animation reaches its fourth frame.
			while (this.spriteIntro.AnimationFrame < 3)
			{
				yield return null;
			}
			Wiggler spriteIntroWiggler = Wiggler.Create(20, 4f, null, delegate (float v)
			{
				this.spriteIntro.Scale = Vector2.One * (1f + 0.1f * v);
			}, true, true);
			this.Add(spriteIntroWiggler);
			while (!this.spriteIntro.Finished)
			{
				this.spriteIntro.Position = Calc.Range(Calc.Random, -Vector2.One * 2f, Vector2.One * 4f);
				yield return null;
			}
			// Clearing spriteIntro stops Render from outlining it, and setting the state runs
			// NormalEnter.
			this.Remove(this.spriteIntro);
			this.spriteIntro = null;
			this.State = ST_NORMAL;
			yield break;
		}

		private void NormalEnter()
		{
			this.Collidable = (this.Seek = true);
			this.spriteBg.Visible = (this.imageEyeBack.Visible = (this.spriteBody.Visible = (this.spriteEye.Visible = true)));
			// The coroutines are kept in a list so that DeadEnter can remove exactly these four.
			this.coroutines.Add(new Coroutine(this.MoveSequence()));
			this.coroutines.Add(new Coroutine(this.ShootSequence()));
			this.coroutines.Add(new Coroutine(this.BeamSequence()));
			this.coroutines.Add(new Coroutine(this.PlatformSequence()));
			foreach (Coroutine coroutine in this.coroutines)
			{
				base.Add(coroutine);
			}
		}

		private int NormalUpdate()
		{
			// While beams are active the eye looks along the beam direction, opposite the shield,
			// and this overrides whatever MoveSequence set.
			if (this.beams.Count > 0)
			{
				this.lookTarget = Calc.AngleToVector(this.shield.Rotation + 3.14159274f, 1f);
			}
			// look eases toward lookTarget by 0.2 per tick, and Render uses it to offset the
			// background and the eye.
			this.look = Calc.Approach(this.look, this.lookTarget, 0.2f * Engine.TimeMult);
			if (this.spriteShakeCounter > 0f)
			{
				this.spriteShakeCounter -= Engine.TimeMult;
				if (this.spriteShakeCounter > 0f)
				{
					this.spriteBody.Position = Calc.Range(Calc.Random, -Vector2.One * 1f, Vector2.One * 2f);
				}
				else
				{
					this.spriteBody.Position = Vector2.Zero;
				}
			}
			// 1296 is 36 squared, so players within 36 units and inside the shield's arc are hurt
			// each tick even without touching the hitbox.
			foreach (Player player in this.Level[GameTags.Player])
			{
				if ((player.Position - this.Position).LengthSquared() <= 1296f)
				{
					float angle = Calc.Angle(player.Position - this.Position);
					if (Calc.AbsAngleDiff(angle, this.shield.Rotation) < SHIELD_BLOCK_RANGE)
					{
						this.HurtPlayerWithShield(player);
					}
				}
			}
			// Only dangerous arrows are checked, and they are deflected before they reach the
			// boss's own arrow-hit handling.
			foreach (Arrow arrow in this.Level[GameTags.Arrow])
			{
				if (arrow.Dangerous && (arrow.Position - this.Position).LengthSquared() <= 1296f)
				{
					float angle = Calc.Angle(arrow.Position - this.Position);
					if (Calc.AbsAngleDiff(angle, this.shield.Rotation) < SHIELD_BLOCK_RANGE)
					{
						this.ArrowHitShield(arrow);
					}
				}
			}
			// The body turns opposite to the shield at the same speed.
			this.spriteBody.Rotation += -this.shieldRotateSpeed * this.shieldRotateDir * Engine.TimeMult;
			float rotateSpeedMult = 1f;
			// While beams fire, the negative multiplier reverses the shield's spin and scales it.
			// Difficulties above 2 fall into the default case and use −1.
			if (this.beams.Count > 0)
			{
				this.spriteShakeCounter = Math.Max(this.spriteShakeCounter, 10f);
				switch (this.Difficulty)
				{
				case 0:
				default:
					rotateSpeedMult = -1f;
					break;
				case 1:
					rotateSpeedMult = -1.5f;
					break;
				case 2:
					rotateSpeedMult = -2f;
					break;
				}
			}
			// For 10 ticks after a block or hit the spin speed stays where it was set. After that
			// it eases toward the target by 0.1° per tick. For example, going from 0.4° to −0.8°
			// per tick at difficulty 2 takes 12 ticks.
			if (this.shieldCannotChangeSpeedCounter > 0f)
			{
				this.shieldCannotChangeSpeedCounter -= Engine.TimeMult;
			}
			else
			{
				this.shieldRotateSpeed = Calc.Approach(this.shieldRotateSpeed, this.shieldRotateSpeedTarget * rotateSpeedMult, 0.00174532924f * Engine.TimeMult);
			}
			this.shield.Rotation += this.shieldRotateSpeed * this.shieldRotateDir * Engine.TimeMult;
			// Knockback of speed 0.5 or more decays by 0.2 per tick first. For example, the 2.5
			// beam recoil fades in 10 ticks. Only after that does the boss steer toward
			// targetPosition at up to 0.5 per tick, braking once it is within 10 units.
			if (this.Speed.LengthSquared() >= DECCEL_THRESH_SQ)
			{
				this.Speed = Calc.Approach(this.Speed, Vector2.Zero, DECCEL * Engine.TimeMult);
			}
			else if ((this.Position - this.targetPosition).LengthSquared() > MOVE_TARGET_RADIUS_SQ)
			{
				this.Speed = Calc.Approach(this.Speed, Calc.SafeNormalize(this.targetPosition - this.Position, MOVE_SPEED), MOVE_ACCEL * Engine.TimeMult);
			}
			else
			{
				this.Speed = Calc.Approach(this.Speed, Vector2.Zero, MOVE_ACCEL * Engine.TimeMult);
			}
			// Each beam stays fixed relative to the shield's back, so beams sweep as the shield
			// turns.
			foreach (KingReaper.ReaperBeam reaperBeam in this.beams)
			{
				reaperBeam.SetAngle(this.shield.Rotation + 3.14159274f + reaperBeam.AngleOffset);
			}
			// MaxHealth / 3 uses integer division, e.g. 24 gives 8. Clearing the flag makes this
			// spawn happen only once.
			if (this.canCreateMiasma && this.Health <= this.MaxHealth / 3)
			{
				this.canCreateMiasma = false;
				this.Level.Add<Miasma>(new Miasma(Miasma.Modes.TheAmaranthBoss));
			}
			return ST_NORMAL;
		}

		private IEnumerator NormalCoroutine()
		{
			yield return 30;
			this.spriteShakeCounter = 30f;
			yield break;
		}

		private void DeadEnter()
		{
			// Removing the stored coroutines stops movement, shooting, beams and platform flips.
			// Live shots and beams on layer 0 are then killed or faded.
			DarkWorldBoss.MiasmaDissipate();
			foreach (Coroutine coroutine in this.coroutines)
			{
				base.Remove(coroutine);
			}
			foreach (AmaranthShot amaranthShot in this.Level.Layers[0].GetList<AmaranthShot>())
			{
				amaranthShot.Die();
			}
			foreach (KingReaper.ReaperBeam reaperBeam in this.Level.Layers[0].GetList<KingReaper.ReaperBeam>())
			{
				reaperBeam.QuickFade();
			}
		}

		private IEnumerator DeadCoroutine()
		{
			this.flashCounter = 60f;
			this.spriteShakeCounter = 30f;
			this.Level.ScreenShake(60);
			this.Level.Add<ScreenFlash>(new ScreenFlash(Color.White, 2f));
			Music.Stop();
			// Reads the first RotatePlatform's speed as the start value, so the level needs at
			// least one. All platforms then ease to a stop over 120 ticks.
			List<RotatePlatform> rotatePlats = this.Level.Layers[0].GetList<RotatePlatform>();
			float rotatePlatStart = rotatePlats[0].SpeedMult;
			Tween rotatePlatTween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 120, true);
			rotatePlatTween.OnUpdate = delegate (Tween t)
			{
				foreach (RotatePlatform platform in rotatePlats)
				{
					platform.SpeedMult = MathHelper.Lerp(rotatePlatStart, 0f, t.Eased);
				}
			};
			this.Add(rotatePlatTween);
			yield return 30;
			Sounds.en_tentacleBossDeath.Play(160f, 1f);
			Vector2 startBg = this.spriteBg.Scale;
			// BackIn shrinks the background to nothing over 30 ticks, and Render leaves this scale
			// alone in the dead state.
			Tween darkTween = Tween.Create(Tween.TweenMode.Oneshot, Ease.BackIn, 30, true);
			darkTween.OnUpdate = delegate (Tween t)
			{
				this.spriteBg.Scale = Vector2.Lerp(startBg, Vector2.Zero, t.Eased);
			};
			this.Add(darkTween);
			yield return 30;
			this.spriteBody.Visible = (this.imageEyeBack.Visible = (this.spriteEye.Visible = false));
			this.spriteDead = TFGame.BossSpriteData.GetSpriteInt("AmaranthDead");
			this.spriteDead.Play(0, false);
			this.Add(this.spriteDead);
			Sprite<int> fade = TFGame.BossSpriteData.GetSpriteInt("AmaranthDeadFade");
			fade.Play(0, false);
			this.Add(fade);
			Wiggler spriteDeadWiggler = Wiggler.Create(30, 4f, null, delegate (float v)
			{
				this.spriteDead.Scale = Vector2.One * (1f + 0.1f * v);
			}, true, false);
			this.Add(spriteDeadWiggler);
			// The shield position is local to the boss, so toCenter moves it toward the screen
			// point (160, 90). It shrinks to zero and spins five turns (10π) on the way.
			float start = this.shield.Rotation;
			Tween returnToNormal = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 240, true);
			returnToNormal.OnUpdate = delegate (Tween t)
			{
				Vector2 toCenter = new Vector2(160f, 90f) - this.Position;
				this.shield.Position = Vector2.Lerp(Vector2.Zero, toCenter, t.Eased);
				this.shield.Scale = Vector2.One * (1f - t.Eased);
				this.shield.Rotation = MathHelper.Lerp(start, start + 31.4159279f, t.Eased);
			};
			this.Add(returnToNormal);
			yield return 60;
			returnToNormal = Tween.Create(Tween.TweenMode.Oneshot, null, 60, true);
			returnToNormal.OnUpdate = delegate (Tween t)
			{
				fade.Color = Color.White * (1f - t.Eased);
			};
			this.Add(returnToNormal);
			// The dead sprite and its fade overlay jitter together for 90 ticks while the overlay
			// fades out over 60 ticks.
			float counter = 90f;
			while (counter > 0f)
			{
				counter -= Engine.TimeMult;
				Vector2 shake = Calc.Range(Calc.Random, -Vector2.One * 2f, Vector2.One * 4f);
				this.spriteDead.Position = (fade.Position = shake);
				yield return null;
			}
			this.spriteDead.Position = (fade.Position = Vector2.Zero);
			this.spriteDead.Visible = (fade.Visible = false);
			this.Add(new TurnToDustImage(TFGame.BossAtlas["amaranth/dead2"], TFGame.BossAtlas["amaranth/dead2"].HalfSize, TurnToDustImage.DustModes.FallAndSweep));
			yield return 360;
			(this.Level.Session.RoundLogic as DarkWorldRoundLogic).BossFinished = true;
			this.Level.Add<LightFade>(Cache.Create<LightFade>().Init(this, null));
			this.RemoveSelf();
			yield break;
		}

		private int DeadUpdate()
		{
			// Brakes any leftover knockback at 0.3 per tick.
			this.Speed = Calc.Approach(this.Speed, Vector2.Zero, 0.3f * Engine.TimeMult);
			return ST_DEAD;
		}

		public override void Update()
		{
			base.Update();
			// While flashCounter runs, the flash sprite toggles every 3 ticks, so Hurt's 20 gives
			// about seven toggles and death's 60 about twenty. It is hidden when the counter ends.
			if (this.flashCounter > 0f)
			{
				this.flashCounter -= Engine.TimeMult;
				if (this.flashCounter <= 0f)
				{
					this.flashInterval = 0f;
					this.spriteFlash.Visible = false;
				}
				else
				{
					this.flashInterval -= Engine.TimeMult;
					if (this.flashInterval <= 0f)
					{
						this.flashInterval = 3f;
						this.spriteFlash.Visible = !this.spriteFlash.Visible;
					}
				}
			}
		}

		public override void Render()
		{
			// Outlines are drawn before base.Render, so they sit under the components.
			if (this.State == ST_INTRO)
			{
				if (this.spriteIntro != null)
				{
					this.spriteIntro.DrawOutline(1);
				}
				this.shield.DrawOutline(1);
			}
			else if (this.State == ST_NORMAL)
			{
				// The background shifts 2 units against look and the eye 5 units toward it, which
				// gives a parallax look. The background also pulses ±10% with the sine.
				this.spriteBg.Position = -this.look * 2f;
				this.spriteEye.Position = this.look * 5f;
				this.spriteBg.Scale = Vector2.One * (1f + 0.1f * tentaclesSine.Value);
				this.spriteBg.DrawOutline(1);
				this.shield.DrawOutline(1);
			}
			else if (this.State == ST_DEAD)
			{
				this.shield.DrawOutline(1);
				this.spriteBg.DrawOutline(1);
			}
			// The flash overlay copies the background's transform and frame so that it covers it
			// exactly.
			if (this.spriteFlash.Visible)
			{
				this.spriteFlash.Scale = this.spriteBg.Scale;
				this.spriteFlash.Position = this.spriteBg.Position;
				this.spriteFlash.CurrentFrame = this.spriteBg.CurrentFrame;
			}
			base.Render();
		}

		private IEnumerator PlatformSequence()
		{
			// Difficulty 0 never gets past this wait. Other difficulties start once health drops
			// to two thirds or less.
			while (this.Difficulty < 1 || this.Health > this.MaxHealth * 2 / 3)
			{
				yield return null;
			}
			List<RotatePlatform> plats = this.Level.Layers[0].GetList<RotatePlatform>();
			for (; ; )
			{
				// Each 600-tick wait includes the 120-tick tween that runs alongside it, so
				// platforms reverse direction every 600 ticks.
				yield return 600;
				Tween moveTween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeInOut, 120, true);
				moveTween.OnUpdate = delegate (Tween t)
				{
					foreach (RotatePlatform item in plats)
					{
						item.SpeedMult = MathHelper.Lerp(1f, -1f, t.Eased);
					}
				};
				this.Add(moveTween);
				yield return 600;
				moveTween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeInOut, 120, true);
				moveTween.OnUpdate = delegate (Tween t)
				{
					foreach (RotatePlatform item in plats)
					{
						item.SpeedMult = MathHelper.Lerp(-1f, 1f, t.Eased);
					}
				};
				this.Add(moveTween);
			}
		}

		private IEnumerator MoveSequence()
		{
			// These are five anchor points. The spawn point (160, 120) is the first, so the first
			// loop pass never picks it.
			List<Vector2> positions = new List<Vector2>();
			positions.Add(new Vector2(160f, 120f));
			positions.Add(new Vector2(130f, 120f));
			positions.Add(new Vector2(190f, 120f));
			positions.Add(new Vector2(160f, 90f));
			positions.Add(new Vector2(160f, 140f));
			yield return 60;
			this.lookTarget = Calc.AngleToVector(Calc.NextAngle(Calc.Random), 1f);
			yield return 60;
			this.lookTarget = Calc.Rotate(this.lookTarget, Calc.Range(Calc.Random, 0.6981317f, 2.443461f) * Calc.Choose<int>(Calc.Random, new int[] { -1, 1 }));
			yield return 60;
			this.lookTarget = Calc.Rotate(this.lookTarget, Calc.Range(Calc.Random, 0.6981317f, 2.443461f) * Calc.Choose<int>(Calc.Random, new int[] { -1, 1 }));
			yield return 60;
			for (; ; )
			{
				// Removes the current target so that the shuffle cannot pick it again, then puts
				// it back afterward. The loop breaks right after Remove because the list is being
				// enumerated. A zero vector means no match, which works because no anchor is at
				// the origin.
				Vector2 previousTarget = default(Vector2);
				foreach (Vector2 position in positions)
				{
					if (position == this.targetPosition)
					{
						previousTarget = position;
						positions.Remove(position);
						break;
					}
				}
				Calc.Shuffle<Vector2>(positions);
				this.targetPosition = positions[0];
				if (previousTarget != default(Vector2))
				{
					positions.Add(previousTarget);
				}
				this.lookTarget = Calc.SafeNormalize(this.targetPosition - this.Position);
				// A new target is only chosen after the boss comes within 10 units of the current
				// one.
				while ((this.Position - this.targetPosition).LengthSquared() > MOVE_TARGET_RADIUS_SQ)
				{
					yield return null;
				}
				// One of three random look-around patterns, each turning the gaze by 40°–140°
				// either way.
				switch (Calc.Choose<int>(Calc.Random, new int[]
				{
					0,
					1,
					2
				}))
				{
				case 0:
					yield return 60;
					this.lookTarget = Calc.Rotate(this.lookTarget, Calc.Range(Calc.Random, 0.6981317f, 2.443461f) * Calc.Choose<int>(Calc.Random, new int[] { -1, 1 }));
					yield return 60;
					this.lookTarget = Calc.Rotate(this.lookTarget, Calc.Range(Calc.Random, 0.6981317f, 2.443461f) * Calc.Choose<int>(Calc.Random, new int[] { -1, 1 }));
					break;
				case 1:
					yield return 30;
					this.lookTarget = Calc.Rotate(this.lookTarget, Calc.Range(Calc.Random, 0.6981317f, 2.443461f) * Calc.Choose<int>(Calc.Random, new int[] { -1, 1 }));
					yield return 30;
					this.lookTarget = Calc.Rotate(this.lookTarget, Calc.Range(Calc.Random, 0.6981317f, 2.443461f) * Calc.Choose<int>(Calc.Random, new int[] { -1, 1 }));
					yield return 60;
					this.lookTarget = Calc.Rotate(this.lookTarget, Calc.Range(Calc.Random, 0.6981317f, 2.443461f) * Calc.Choose<int>(Calc.Random, new int[] { -1, 1 }));
					break;
				case 2:
					yield return 60;
					this.lookTarget = Calc.Rotate(this.lookTarget, Calc.Range(Calc.Random, 0.6981317f, 2.443461f) * Calc.Choose<int>(Calc.Random, new int[] { -1, 1 }));
					yield return 30;
					this.lookTarget = Calc.Rotate(this.lookTarget, Calc.Range(Calc.Random, 0.6981317f, 2.443461f) * Calc.Choose<int>(Calc.Random, new int[] { -1, 1 }));
					yield return 30;
					this.lookTarget = Calc.Rotate(this.lookTarget, Calc.Range(Calc.Random, 0.6981317f, 2.443461f) * Calc.Choose<int>(Calc.Random, new int[] { -1, 1 }));
					break;
				}
				yield return 60;
			}
		}

		private IEnumerator ShootSequence()
		{
			yield return 120;
			for (; ; )
			{
				// shotMode rises at two thirds and at one third of health. For example, difficulty
				// 1 at half health fires 2 + 1 + 1 = 4 shots 40 ticks apart, then rests 120 −
				// 10·(2 + 1) = 90 ticks.
				int shotMode = 0;
				if (this.Health <= this.MaxHealth / 3)
				{
					shotMode = 2;
				}
				else if (this.Health <= this.MaxHealth * 2 / 3)
				{
					shotMode = 1;
				}
				// The spread sign starts from the shield direction and flips after each shot.
				int spreadSign = this.shieldRotateDir;
				Entity target = this.GetShotTarget();
				int i = 0;
				while (i < 2 + this.Difficulty + shotMode)
				{
					// The target is re-checked before every shot, because a player can die
					// mid-volley.
					target = this.UpdateShotTarget(target);
					float angle;
					if (target != null)
					{
						angle = Calc.Angle(target.Position - this.Position);
					}
					else
					{
						angle = Calc.NextAngle(Calc.Random);
					}
					AmaranthShot shot = Cache.Create<AmaranthShot>();
					// Each shot adds a random offset of up to 45° from the aim angle.
					shot.Init(this.Position, angle + Calc.Range(Calc.Random, -45 * spreadSign * 0.0174532924f, 45 * spreadSign * 0.0174532924f));
					this.Level.Add<AmaranthShot>(shot);
					this.bodyWiggler.Start();
					spreadSign *= -1;
					yield return 40;
					i++;
				}
				yield return 120 - 10 * (this.Difficulty * 2 + shotMode);
			}
		}

		private Entity GetShotTarget()
		{
			// Returns null when there are no players, and ShootSequence then fires at random
			// angles.
			if (this.Level.Players.Count > 0)
			{
				return this.Level.Players[Calc.Random.Next(this.Level.Players.Count)];
			}
			return null;
		}

		private Entity UpdateShotTarget(Entity currentTarget)
		{
			if (currentTarget == null)
			{
				return null;
			}
			// A target still in the scene is kept. A removed player is swapped for that player's
			// corpse if the level has one, and otherwise a new random player is chosen. Null stays
			// null.
			if (currentTarget.Scene != null)
			{
				return currentTarget;
			}
			if (currentTarget is Player)
			{
				int playerIndex = (currentTarget as Player).PlayerIndex;
				LevelEntity playerOrCorpse = this.Level.GetPlayerOrCorpse(playerIndex);
				if (playerOrCorpse != null)
				{
					return playerOrCorpse;
				}
			}
			return this.GetShotTarget();
		}

		private IEnumerator BeamSequence()
		{
			yield return 240;
			// Beams start after 240 ticks, and only once health is at one third or less on
			// difficulty 0, or two thirds or less otherwise.
			if (this.Difficulty == 0)
			{
				while (this.Health > this.MaxHealth / 3)
				{
					yield return null;
				}
			}
			else
			{
				while (this.Health > this.MaxHealth * 2 / 3)
				{
					yield return null;
				}
			}
			for (; ; )
			{
				Color start = Color.White;
				Color end = Color.Lerp(Color.Red, Color.White, 0.5f);
				Tween colorTween = Tween.Create(Tween.TweenMode.Oneshot, null, 30, true);
				colorTween.OnUpdate = delegate (Tween t)
				{
					this.spriteEye.Color = (this.imageEyeBack.Color = Color.Lerp(start, end, t.Eased));
				};
				this.Add(colorTween);
				Sounds.en_tentacleBossBeam.Play(this.X, 1f);
				// Difficulty 2 fires three beams, at the centre and ±40°. Difficulty 1 fires two
				// at ±25°, and any other difficulty fires one. AngleOffset lets NormalUpdate keep
				// each beam's offset from the shield's back.
				if (this.Difficulty == 2)
				{
					KingReaper.ReaperBeam reaperBeam = new KingReaper.ReaperBeam(this, this.shield.Rotation + 3.14159274f - 0.6981317f, 16f, false, 60);
					reaperBeam.AngleOffset = -0.6981317f;
					this.Level.Add<KingReaper.ReaperBeam>(reaperBeam);
					this.beams.Add(reaperBeam);
					reaperBeam = new KingReaper.ReaperBeam(this, this.shield.Rotation + 3.14159274f + 0.6981317f, 16f, false, 60);
					reaperBeam.AngleOffset = 0.6981317f;
					this.Level.Add<KingReaper.ReaperBeam>(reaperBeam);
					this.beams.Add(reaperBeam);
					reaperBeam = new KingReaper.ReaperBeam(this, this.shield.Rotation + 3.14159274f, 16f, false, 60);
					this.Level.Add<KingReaper.ReaperBeam>(reaperBeam);
					this.beams.Add(reaperBeam);
				}
				else if (this.Difficulty == 1)
				{
					KingReaper.ReaperBeam reaperBeam = new KingReaper.ReaperBeam(this, this.shield.Rotation + 3.14159274f - 0.43633232f, 16f, false, 60);
					reaperBeam.AngleOffset = -0.43633232f;
					this.Level.Add<KingReaper.ReaperBeam>(reaperBeam);
					this.beams.Add(reaperBeam);
					reaperBeam = new KingReaper.ReaperBeam(this, this.shield.Rotation + 3.14159274f + 0.43633232f, 16f, false, 60);
					reaperBeam.AngleOffset = 0.43633232f;
					this.Level.Add<KingReaper.ReaperBeam>(reaperBeam);
					this.beams.Add(reaperBeam);
				}
				else
				{
					KingReaper.ReaperBeam reaperBeam = new KingReaper.ReaperBeam(this, this.shield.Rotation + 3.14159274f, 16f, false, 60);
					this.Level.Add<KingReaper.ReaperBeam>(reaperBeam);
					this.beams.Add(reaperBeam);
				}
				yield return 60;
				// The recoil pushes the boss along the shield's facing, opposite the beams.
				this.Speed = Calc.AngleToVector(this.shield.Rotation, 2.5f);
				this.Level.ScreenShake(30);
				// Waits until the first beam leaves the scene. Clearing the list then ends the
				// reversed spin and beam look in NormalUpdate before the eye tint fades back.
				while (this.beams[0].Scene != null)
				{
					yield return null;
				}
				this.beams.Clear();
				colorTween = Tween.Create(Tween.TweenMode.Oneshot, null, 30, true);
				colorTween.OnUpdate = delegate (Tween t)
				{
					this.spriteEye.Color = (this.imageEyeBack.Color = Color.Lerp(end, start, t.Eased));
				};
				this.Add(colorTween);
				yield return 360;
			}
		}

		public override bool OnArrowHit(Arrow arrow)
		{
			// Arrows do nothing outside the normal state. hurtAngle is stored here because Hurt
			// reads it to choose the shield's new turn direction.
			if (this.State != ST_NORMAL)
			{
				return false;
			}
			this.hurtAngle = Calc.Angle(arrow.Position - this.Position);
			if (Calc.AbsAngleDiff(this.hurtAngle, this.shield.Rotation) < SHIELD_BLOCK_RANGE)
			{
				this.ArrowHitShield(arrow);
				return false;
			}
			// A damaging arrow bounces off into fall mode.
			if (base.OnArrowHit(arrow))
			{
				arrow.EnterFallModeBounceFrom(this.Position, false);
				return true;
			}
			return false;
		}

		protected override void OnPlayerBounce(Player player)
		{
			this.Speed = Enemy.BouncedOnForce;
			// Pushes the player sideways by horizontal offset: 8 or more units out gives ±3, 3 to
			// 8 units gives ±2, and within 3 units the speed is left alone. For example, player.X
			// = X − 5 gives −2.
			if (player.X <= this.X - BOUNCE_PUSH_THRESH_A)
			{
				player.Speed.X = -3f;
			}
			else if (player.X <= this.X - BOUNCE_PUSH_THRESH_B)
			{
				player.Speed.X = -2f;
			}
			else if (player.X >= this.X + BOUNCE_PUSH_THRESH_A)
			{
				player.Speed.X = 3f;
			}
			else if (player.X >= this.X + BOUNCE_PUSH_THRESH_B)
			{
				player.Speed.X = 2f;
			}
			this.hurtAngle = Calc.Angle(player.Position - this.Position);
			// A bounce from the shield side hurts the player, freezes the shield and halves the
			// boss's bounce speed. Returning early skips the base bounce handling.
			if (Calc.AbsAngleDiff(this.hurtAngle, this.shield.Rotation) < SHIELD_BLOCK_RANGE)
			{
				player.Hurt(DeathCause.Enemy, this.Position, -1, null);
				this.shieldRotateSpeed = 0f;
				this.shieldCannotChangeSpeedCounter = 10f;
				this.shieldWiggler.Start();
				this.Speed *= 0.5f;
				return;
			}
			base.OnPlayerBounce(player);
		}

		protected override void OnPlayerTouch(Player player)
		{
			// The boss is always shoved away from the player at speed 2. The base touch handling
			// runs only when the player is outside the shield arc.
			this.Speed = Calc.SafeNormalize(this.Position - player.Position, SHOVE_SPEED);
			float angle = Calc.Angle(player.Position - this.Position);
			if (Calc.AbsAngleDiff(angle, this.shield.Rotation) < SHIELD_BLOCK_RANGE)
			{
				this.HurtPlayerWithShield(player);
				return;
			}
			base.OnPlayerTouch(player);
		}

		public override void Hurt(Vector2 force, int damage, int killerIndex, Arrow arrow = null, Explosion explosion = null, ShockCircle shock = null)
		{
			Sounds.en_tentacleBossDamage.Play(this.X, 1f);
			base.Hurt(force, damage, killerIndex, arrow, explosion, shock);
			this.lookTarget = Calc.SafeNormalize(-force);
			this.spriteShakeCounter = 30f;
			// A hit spins the shield at 3° per tick for 10 ticks, then it eases back toward its
			// normal speed. Its direction follows the sign of the angle from the shield to
			// hurtAngle, and a zero difference keeps the old direction.
			this.shieldRotateSpeed = 0.05235988f;
			this.shieldCannotChangeSpeedCounter = 10f;
			int turnDir = Math.Sign(Calc.AngleDiff(this.shield.Rotation, this.hurtAngle));
			if (turnDir != 0)
			{
				this.shieldRotateDir = turnDir;
			}
			this.bodyWiggler.Start();
			this.Level.ScreenShake(20);
			this.flashCounter = 20f;
		}

		public override void Die(int killerIndex, Arrow arrow = null, Explosion explosion = null, ShockCircle shock = null)
		{
			base.Die(killerIndex, arrow, explosion, shock);
			this.State = ST_DEAD;
		}

		private void ArrowHitShield(Arrow arrow)
		{
			Sounds.en_tentacleBossShieldDeflect.Play(this.X, 1f);
			// The boss takes half the arrow's velocity, and the arrow drops into fall mode with a
			// speed of 1 pointing away from the centre.
			this.Speed = arrow.Speed * 0.5f;
			arrow.EnterFallMode(false, false, true);
			arrow.Speed = Calc.SafeNormalize(arrow.Position - this.Position, 1f);
			this.shieldRotateSpeed = 0f;
			this.shieldCannotChangeSpeedCounter = 10f;
			this.shieldWiggler.Start();
		}

		private void HurtPlayerWithShield(Player player)
		{
			// Shared by the proximity check in NormalUpdate and by OnPlayerTouch. It freezes the
			// shield's spin for 10 ticks and wobbles it.
			player.Hurt(DeathCause.Enemy, this.Position, -1, null);
			this.shieldRotateSpeed = 0f;
			this.shieldCannotChangeSpeedCounter = 10f;
			this.shieldWiggler.Start();
		}

		/// <summary>
		/// This is a half-width of about 86°, so the shield covers roughly 172° centred on its
		/// rotation.
		/// </summary>
		private const float SHIELD_BLOCK_RANGE = 1.5009832f;

		private const int BOUNCE_PUSH_THRESH_A = 8;

		private const int BOUNCE_PUSH_THRESH_B = 3;

		private Sprite<string> spriteBg;

		private Sprite<string> spriteBody;

		private Image imageEyeBack;

		private Sprite<string> spriteEye;

		private Sprite<int> shield;

		private Sprite<int> spriteIntro;

		private Sprite<string> spriteFlash;

		private Sprite<int> spriteDead;

		private List<KingReaper.ReaperBeam> beams;

		/// <summary>
		/// While this is positive the body jitters. It counts down by TimeMult each tick.
		/// </summary>
		private float spriteShakeCounter;

		private Wiggler shieldWiggler;

		private Wiggler bodyWiggler;

		private SineWave tentaclesSine;

		/// <summary>
		/// The point NormalUpdate steers toward, set by MoveSequence.
		/// </summary>
		private Vector2 targetPosition;

		private float shieldRotateSpeed;

		private float shieldRotateSpeedTarget;

		/// <summary>
		/// While this is positive, shieldRotateSpeed stays frozen at whatever a hit or block set.
		/// </summary>
		private float shieldCannotChangeSpeedCounter;

		private int shieldRotateDir;

		/// <summary>
		/// The angle from the boss to the last arrow or bouncing player, read by Hurt.
		/// </summary>
		private float hurtAngle;

		private const float SHOVE_SPEED = 2f;

		private const float MOVE_SPEED = 0.5f;

		private const float MOVE_ACCEL = 0.03f;

		/// <summary>
		/// 0.25 is 0.5 squared, so knockback counts as finished once speed falls below 0.5.
		/// </summary>
		private const float DECCEL_THRESH_SQ = 0.25f;

		private const float DECCEL = 0.2f;

		/// <summary>
		/// 10 units squared, used both as the arrival radius and as the braking zone.
		/// </summary>
		private const float MOVE_TARGET_RADIUS_SQ = 100f;

		private bool canCreateMiasma;

		/// <summary>
		/// look is the smoothed value used for drawing, and lookTarget is the direction it eases
		/// toward.
		/// </summary>
		private Vector2 look;

		private Vector2 lookTarget;

		private float flashCounter;

		private float flashInterval;

		private List<Coroutine> coroutines;

		/// <summary>
		/// These state IDs are passed to DefineState and compared against State in Render and
		/// OnArrowHit.
		/// </summary>
		private const int ST_INTRO = 0;

		private const int ST_NORMAL = 1;

		private const int ST_DEAD = 2;
	}
}
