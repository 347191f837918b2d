/*
 * Runs a final boss fight as a state machine with three stages. First an intro takes away the
 * players' arrows and cracks a frozen shell. Then the eye alternates between a shielded stage
 * guarded by orbs and an open stage where it can be hurt. Once its health is gone, an exploding
 * stage fires scripted bullet, missile and enemy waves, followed by a heart that must be shot
 * down. Each state is served by methods named after it (for example IdleSafeEnter, IdleSafeUpdate
 * and IdleSafeCoroutine); the Update methods return their own state number to stay or another to
 * switch, and the coroutines pace attacks in frames through yield. Fields such as open, heart,
 * moveTo, moveMult, targetPlayer and bulletDestroyer carry decisions between the coroutines, the
 * per-frame Update and the collision overrides, and each crossed health threshold raises
 * difficultyAdd, which with Difficulty picks harder attack patterns.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections;
using System.Collections.Generic;

namespace TowerFall
{
	public class CataclysmEye : DarkWorldBoss
	{
		/// <summary>
		/// The five state numbers match the names handed to DefineState in the constructor; the
		/// code below writes them as literals such as State = 3.
		/// </summary>
		private const int ST_INTRO = 0;
		private const int ST_IDLE_SAFE = 1;
		private const int ST_IDLE_FREAKOUT = 2;
		private const int ST_EXPLODING = 3;
		private const int ST_DEAD = 4;
		/// <summary>
		/// Horizontal distances in pixels that match the literal 8 and 3 used by OnPlayerBounce to
		/// decide how hard a bouncing player is pushed sideways.
		/// </summary>
		private const int BOUNCE_PUSH_THRESH_A = 8;
		private const int BOUNCE_PUSH_THRESH_B = 3;
		private Sprite<string> body;
		private Image eyeball;
		private Sprite<string> pupil;
		private Image eyeballFlash;
		private Sprite<string> frozenBody;
		private Sprite<int> heartFlash;
		private Sprite<int> heartSymbols;
		private Sprite<string> heartFade;
		private Wiggler bodyWiggler;
		private Wiggler bodyRotateWiggler;
		private Wiggler pupilWiggler;
		private Tween chargeTween;
		private float flashCounter;
		private float flashInterval;
		private float shakeCounter;
		private Vector2 shakeOffset;
		private Tween heartSymbolTween;
		/// <summary>
		/// Remembers the previous pick so UpdateTarget tries other players before it.
		/// </summary>
		private Player lastTarget = null;
		private List<Player> targetCheckList = new List<Player>();
		private Player targetPlayer;
		private Vector2 look;
		private Vector2 targetLook;
		private Tween slamTween;
		private Bezier slamBezier;
		private bool attacking;
		private bool waitingToClose;
		/// <summary>
		/// True while the eye is exposed; Close and Open flip it together with the colliders, Seek
		/// and CanHurt, and the arrow, touch and damage overrides all branch on it.
		/// </summary>
		private bool open = true;
		/// <summary>
		/// Set in DeadCoroutine to switch hits, flashes and rendering over to the heart;
		/// heartHealth counts the hits that stage still needs.
		/// </summary>
		private bool heart;
		private int heartHealth;
		private ArrowCushion arrows;
		private SineWave moveSine;
		private Vector2 moveTo;
		/// <summary>
		/// Scales the steering speed in Update; SlowDown drops it to 0.3 for each volley and the
		/// attack loops put it back to 1.
		/// </summary>
		private float moveMult = 1f;
		private List<CataclysmShieldOrb> orbs;
		/// <summary>
		/// Set only after the orbs have spawned, so IdleSafeUpdate does not read an empty list as
		/// all orbs destroyed.
		/// </summary>
		private bool waitingForOrbs;
		private CataclysmBulletDestroyer bulletDestroyer;
		private List<QuestSpawnPortal> portals;
		/// <summary>
		/// When Health falls to or below this in the open state, the boss goes back to the shielded
		/// state; see InitHealthThreshold and FindNextHealthThreshold.
		/// </summary>
		private int nextHealthThreshold;
		/// <summary>
		/// Counts crossed thresholds; added to Difficulty it selects the pattern case in both idle
		/// coroutines.
		/// </summary>
		private int difficultyAdd;
		/// <summary>
		/// The SuperSeekingArrows variant as it stood in Added, written back in SceneEnd after the
		/// heart stage forces it on.
		/// </summary>
		private bool wasSuperSeeking;
		private float idleOpenCounter;
		/// <summary>
		/// Lets ExplodingUpdate jitter the gaze only once the scripted finale patterns have begun.
		/// </summary>
		private bool explodePatternsRunning;
		private Hitbox normalCollider;
		private Hitbox normalTargetCollider;
		private Hitbox shieldCollider;
		/// <summary>
		/// Example: difficulty 0 gives 12 health, 1 gives 15 and 2 gives 18.
		/// </summary>
		public static int GetMaxHealth(int difficulty)
		{
			return 12 + difficulty * 3;
		}

		public CataclysmEye(int difficulty)
			: base(new Vector2(160f, 120f), Facing.Right, 5, CataclysmEye.GetMaxHealth(difficulty), difficulty)
		{
			Depth = -10;
			// Starting moveTo at the spawn point makes the steering in Update hold the eye still
			// until a coroutine moves it.
			moveTo = Position;
			// Eight offsets about 15 pixels out on the axes and diagonals; 11 on both axes is
			// about 15.6 pixels from the centre.
			ExplosionCheckOffsets = new Vector2[]
			{
				new Vector2(-15f, 0f),
				new Vector2(15f, 0f),
				new Vector2(0f, -15f),
				new Vector2(0f, 15f),
				new Vector2(-11f, -11f),
				new Vector2(-11f, 11f),
				new Vector2(11f, 11f),
				new Vector2(11f, -11f)
			};
			// Open-eye hit box and target box; Close swaps both for the square shieldCollider, and
			// Open puts these two back.
			normalCollider = (new Hitbox(56f, 46f, -28f, -21f));
			Collider = this.normalCollider;
			normalTargetCollider = (new Hitbox(40f, 40f, -20f, -20f));
			TargetCollider = this.normalTargetCollider;
			shieldCollider = (new Hitbox(52f, 52f, -26f, -26f));
			StompDamage = 2;
			// Untargetable and untouchable through the intro; IdleSafeEnter switches both on.
			Seek = (Collidable = false);
			Tag(GameTags.LightSource);
			LightRadius = 120f;
			LaserBounceStart = 7;
			Pushable = false;
			NaiveMove = true;
			AutoSpawnMidwayTreasure = false;
			// Holds arrows that stick in the eye; the end of the body's "close" animation removes
			// them.
			arrows = new ArrowCushion(false, false);
			Add(arrows);
			DefineState(0, "Intro");
			DefineState(1, "IdleSafe");
			DefineState(2, "IdleFreakout");
			DefineState(3, "Exploding");
			DefineState(4, "Dead");
			eyeball = new Image(TFGame.BossAtlas["cataclysm/eyeball"], null);
			eyeball.CenterOrigin();
			Add(eyeball);
			pupil = TFGame.BossSpriteData.GetSpriteString("CataclysmPupil");
			// Frame 7 is the whole shell; IntroCoroutine steps it four times, up to frame 11, as
			// it cracks.
			pupil.CurrentFrame = 2;
			Add(this.pupil);
			eyeballFlash = new Image(TFGame.BossAtlas["cataclysm/eyeballFlash"], null);
			eyeballFlash.CenterOrigin();
			eyeballFlash.Visible = false;
			Add(eyeballFlash);
			heartSymbols = TFGame.BossSpriteData.GetSpriteInt("CataclysmSymbols");
			heartSymbols.Visible = false;
			Add(heartSymbols);
			heartFade = TFGame.BossSpriteData.GetSpriteString("CataclysmBody");
			heartFade.CurrentFrame = 23;
			heartFade.Visible = false;
			Add(heartFade);
			body = TFGame.BossSpriteData.GetSpriteString("CataclysmBody");
			body.Visible = false;
			body.Play("idle");
			// When a body animation finishes, a completed "close" drops the stuck arrows and a
			// completed "heart" plays the heartbeat.
			body.OnAnimationComplete = delegate (Sprite<string> s)
			{
				if (s.CurrentAnimID == "close")
				{
					arrows.RemoveArrows();
				}
				else if (s.CurrentAnimID == "heart")
				{
					Sounds.en_finalbossHeartBeat.Play(160f, 1f);
				}
			};
			Add(body);
			frozenBody = TFGame.BossSpriteData.GetSpriteString("CataclysmBody");
			frozenBody.CenterOrigin();
			frozenBody.CurrentFrame = 7;
			Add(frozenBody);
			heartFlash = new Sprite<int>(TFGame.BossAtlas["cataclysm/heartFlash"], 85, 85, 0);
			heartFlash.CenterOrigin();
			heartFlash.Visible = false;
			Add(heartFlash);
			bodyWiggler = Wiggler.Create(30, 4f, null, null, false, false);
			Add(bodyWiggler);
			bodyRotateWiggler = Wiggler.Create(30, 4f, null, delegate (float v)
			{
				// The wiggle value times 15 degrees, converted to radians by 0.017453292 (pi/180),
				// rocks the body.
				body.Rotation = v * 15f * 0.017453292f;
			}, false, false);
			Add(bodyRotateWiggler);
			pupilWiggler = Wiggler.Create(30, 4f, null, delegate (float v)
			{
				// Scales the pupil by 20 percent per unit of wiggle; ResetCharge starts it when a
				// charge had shrunk the pupil.
				pupil.Scale = Vector2.One * (1f + 0.2f * v);
			}, false, false);
			Add(pupilWiggler);
			// A 20-frame tween that shows a random symbol over the heart each time the heart is
			// hurt.
			heartSymbolTween = Tween.Create(Tween.TweenMode.Persist, null, 20, false);
			heartSymbolTween.OnStart = delegate (Tween t)
			{
				heartSymbols.Visible = true;
				heartSymbols.RandomizeFrame();
				heartSymbols.Color = Color.Transparent;
			};
			heartSymbolTween.OnUpdate = delegate (Tween t)
			{
				// For the first 40 percent the symbol grows in vertically and fades up to 0.8
				// alpha; for the rest it shrinks sideways and fades out. Example: Percent 0.7
				// gives fade 0.5, so alpha 0.4, Scale.X 0.5 and Scale.Y 1.1.
				if (t.Percent < 0.4f)
				{
					float ease = Ease.CubeOut(t.Percent / 0.4f);
					heartSymbols.Color = Color.White * MathHelper.Lerp(0f, 0.8f, ease);
					heartSymbols.Scale.X = MathHelper.Lerp(1.2f, 1f, ease);
					heartSymbols.Scale.Y = MathHelper.Lerp(0f, 1f, ease);
					return;
				}
				float fade = (t.Percent - 0.4f) / 0.6f;
				heartSymbols.Color = Color.White * MathHelper.Lerp(0.8f, 0f, fade);
				heartSymbols.Scale.X = MathHelper.Lerp(1f, 0f, fade);
				heartSymbols.Scale.Y = MathHelper.Lerp(1f, 1.2f, fade);
			};
			heartSymbolTween.OnComplete = delegate (Tween t)
			{
				heartSymbols.Visible = false;
			};
			Add(heartSymbolTween);
			Color end = Calc.HexToColor("FFADB0");
			// A 60-frame wind-up before laser shots: the pupil animates up to twice as fast,
			// shrinks to 0.7 scale and the eyeball tints toward the charge colour. ResetCharge
			// undoes all three.
			chargeTween = Tween.Create(Tween.TweenMode.Persist, null, 60, false);
			chargeTween.OnUpdate = delegate (Tween t)
			{
				pupil.Rate = MathHelper.Lerp(1f, 2f, t.Eased);
				pupil.Scale = Vector2.Lerp(Vector2.One, Vector2.One * 0.7f, Ease.CubeIn(t.Percent));
				eyeball.Color = Color.Lerp(Color.White, end, t.Eased);
			};
			Add(chargeTween);
			// The slam curve starts at the position set in DoSlam and ends at (160, 41), near the
			// top of the arena.
			slamBezier = new Bezier(Vector2.Zero, new Vector2(160f, 41f), Vector2.Zero);
			// CubeIn easing makes the slam start slowly and speed up, and the body stretches tall
			// and thin along the way.
			slamTween = Tween.Create(Tween.TweenMode.Persist, Ease.CubeIn, 60, false);
			slamTween.OnUpdate = delegate (Tween t)
			{
				Position = slamBezier.GetPoint(t.Eased);
				body.Scale.X = MathHelper.Lerp(1f, 0.8f, t.Eased);
				body.Scale.Y = MathHelper.Lerp(1f, 1.2f, t.Eased);
			};
			// On landing the body squashes, and Speed is set downward at 4.5 for Update's damping
			// to bleed off.
			slamTween.OnComplete = delegate (Tween t)
			{
				body.Scale = new Vector2(1.2f, 0.8f);
				Speed = Vector2.UnitY * 4.5f;
				shakeCounter = 60f;
				DarkWorldBoss.ShakeLevel(60);
				bodyWiggler.Start();
				bodyRotateWiggler.Start();
			};
			Add(slamTween);
			// Update adds this wave's Value and TwoValue to moveTo, so the eye drifts around its
			// resting point.
			Add(moveSine = new SineWave(240));
			orbs = new List<CataclysmShieldOrb>();
			// The first threshold has to exist before any damage can land.
			InitHealthThreshold();
			CataclysmBullet.AltSound = false;
			// Every 60 frames while in the open state (2), this turns targetLook by a random angle
			// in a random direction, so the gaze wanders when no player is targeted.
			Alarm.Set(this, 60, delegate
			{
				if (State == 2)
				{
					targetLook = Calc.Rotate(targetLook, Calc.Range(Calc.Random, 0.69813174f, 2.443461f) * (float)Calc.Choose<int>(Calc.Random, new int[]
					{
						-1,
						1
					}));
				}
			}, Alarm.AlarmMode.Looping);
		}
		public override void Added()
		{
			base.Added();
			// The test flag jumps straight to the exploding state, skipping the intro and idle
			// states.
			if (Level.Session.DarkWorldState.FinalBossTestEnd)
			{
				State = 3;
			}
			Level.Add(new CataclysmBulletOutlineRenderer());
			// Saved here, before DeadCoroutine overrides the variant, so SceneEnd can restore it.
			wasSuperSeeking = Level.Session.MatchSettings.Variants.SuperSeekingArrows.Value;
		}
		public override void SceneEnd()
		{
			// Undoes the two variant changes made in the heart stage of DeadCoroutine.
			Level.Session.MatchSettings.Variants.NoFriendlyFire.Value = false;
			Level.Session.MatchSettings.Variants.SuperSeekingArrows.Value = wasSuperSeeking;
			base.SceneEnd();
		}

		private IEnumerator IntroCoroutine()
		{
			// Players cannot shoot during the intro; the lock is lifted once every arrow has been
			// taken.
			Player.ShootLock = true;
			yield return DarkWorldBoss.DoStandardIntro();
			yield return 20;
			bool hit;
			// Each pass takes one arrow from every player who has any, 30 frames apart, and stops
			// after a pass finds none. Example: players holding 3 and 1 arrows lose arrows on
			// three passes, and the fourth pass finds nothing.
			do
			{
				hit = false;
				foreach (Player player in Level.Players)
				{
					if (player.Arrows.Count > 0)
					{
						player.Arrows.UseArrow();
						hit = true;
					}
				}
				if (hit)
				{
					Sounds.en_finalbossArrowTaken.Play(160f, 1f);
				}
				yield return 30;
			}
			while (hit);
			Player.ShootLock = false;
			Sounds.en_finalbossIntroBreaks.Play(160f, 1f);
			// Four cracks follow. Each one advances the shell frame, sprays particles along a
			// diagonal and knocks the eye the other way, and the gaps between them shrink from 60
			// to 30 frames.
			shakeCounter = 60f;
			yield return 60;
			frozenBody.CurrentFrame++;
			IntroAngleParticles(-2.3561945f);
			shakeCounter = 60f;
			DarkWorldBoss.ShakeLevel(15);
			yield return 60;
			frozenBody.CurrentFrame++;
			IntroAngleParticles(0.7853982f);
			shakeCounter = 60f;
			DarkWorldBoss.ShakeLevel(15);
			yield return 60;
			frozenBody.CurrentFrame++;
			IntroAngleParticles(-0.7853982f);
			shakeCounter = 30f;
			DarkWorldBoss.ShakeLevel(15);
			yield return 30;
			frozenBody.CurrentFrame++;
			IntroAngleParticles(2.3561945f);
			shakeCounter = 30f;
			DarkWorldBoss.ShakeLevel(15);
			yield return 30;
			// The final shatter throws 60 particles in a cross shape around the centre, each
			// outward along the angle of its own offset.
			for (int i = 0; i < 60; i++)
			{
				Vector2 offset = Calc.Chance(Calc.Random, 0.5f) ? Calc.Range(Calc.Random, new Vector2(-15f, -5f), new Vector2(30f, 10f)) : Calc.Range(Calc.Random, new Vector2(-5f, -15f), new Vector2(10f, 30f));
				Level.Particles.Emit(Particles.EnCataBLockShatter, Position + offset, Calc.Angle(offset));
			}
			shakeCounter = 60f;
			bodyWiggler.Start();
			DarkWorldBoss.ShakeLevel(60);
			frozenBody.Visible = false;
			body.Visible = true;
			pupil.Play("open");
			yield return 80;
			// The intro ends with the eye shut, handing over to the shielded state.
			Close(false);
			State = 1;
			yield break;
		}
		private void IntroAngleParticles(float angle)
		{
			for (int i = 0; i < 20; i++)
			{
				// Scatters the particles around the given angle at a random distance from the
				// centre.
				float dir = angle + Calc.Range(Calc.Random, -0.34906587f, 0.69813174f);
				float dist = (float)Calc.Range(Calc.Random, 15, 25);
				Vector2 pos = Position + Calc.AngleToVector(dir, dist);
				Level.Particles.Emit(Particles.EnCataBLockShatter, pos, dir + Calc.Range(Calc.Random, -0.06981317f, 0.13962634f));
			}
			// Recoil at speed 3.5 exactly opposite the crack direction (angle plus pi).
			Speed = Calc.AngleToVector(angle + 3.1415927f, 3.5f);
		}

		private void IdleSafeEnter()
		{
			// Clearing waitingForOrbs keeps IdleSafeUpdate from reading the list Open emptied as
			// all orbs destroyed before the new orbs spawn.
			Seek = (Collidable = true);
			waitingForOrbs = false;
		}
		private int IdleSafeUpdate()
		{
			if (waitingForOrbs)
			{
				// Drops orbs that have left the scene; the index steps back after RemoveAt so the
				// element that slides into that slot is still checked.
				for (int i = 0; i < orbs.Count; i++)
				{
					if (orbs[i].Scene == null)
					{
						orbs.RemoveAt(i);
						i--;
					}
				}
				// Once every orb is destroyed, this spawns a bullet destroyer and switches to the
				// open state, whose coroutine waits for the destroyer first.
				if (orbs.Count == 0)
				{
					Level.Add(bulletDestroyer = new CataclysmBulletDestroyer());
					return 2;
				}
			}
			return 1;
		}
		private IEnumerator IdleSafeCoroutine()
		{
			// difficultyAdd is 0 only on the first visit; later visits, which follow a crossed
			// threshold, slam first. Both paths wait for any pending bullet destroyer.
			if (difficultyAdd == 0)
			{
				moveTo = new Vector2(160f, 60f);
				yield return 120;
				yield return WaitForBulletDestroyer();
			}
			else
			{
				yield return 60;
				yield return WaitForBulletDestroyer();
				shakeCounter = 60f;
				Sounds.en_finalbossRoofSlam.Play(160f, 1f);
				yield return 20;
				DoSlam();
				while (slamTween.Active)
				{
					yield return null;
				}
				moveTo = new Vector2(160f, 60f);
				yield return 60;
			}
			Sounds.en_finalbossOrbsSpawn.Play(160f, 1f);
			// At combined difficulty 0, only markers whose Y is greater than 100 get an orb; at
			// higher difficulties every BossMarker does.
			bool onlyTopOrbs = Difficulty + difficultyAdd == 0;
			foreach (Vector2 vector in Level.GetXMLPositions("BossMarker"))
			{
				if (!onlyTopOrbs || vector.Y > 100f)
				{
					CataclysmShieldOrb cataclysmShieldOrb = new CataclysmShieldOrb(this, vector);
					Level.Add(cataclysmShieldOrb);
					orbs.Add(cataclysmShieldOrb);
				}
			}
			yield return 60;
			waitingForOrbs = true;
			int shootIndex = 0;
			// Each pass picks a target, hidden or not, and fires the pattern for Difficulty +
			// difficultyAdd; with no living player it checks again every 15 frames.
			for (; ; )
			{
				UpdateTarget(true);
				if (targetPlayer != null)
				{
					switch (Difficulty + difficultyAdd)
					{
						case 0:
							CataclysmBullet.Spawn(this, targetPlayer);
							yield return 60;
							break;
						// Every third shot (shootIndex 2) records the player's position, fires at
						// it, then 20 frames later adds two bullets offset by plus and minus 0.349
						// radians (20 degrees) toward the same recorded point.
						case 1:
							if (shootIndex != 2)
							{
								CataclysmBullet.Spawn(this, targetPlayer);
							}
							else
							{
								Vector2 vel = targetPlayer.Position;
								CataclysmBullet.Spawn(this, vel);
								yield return 20;
								CataclysmBullet.Spawn(this, vel, -0.34906587f);
								CataclysmBullet.Spawn(this, vel, 0.34906587f);
							}
							yield return 60;
							shootIndex = (shootIndex + 1) % 3;
							break;
						// Four shots 15 frames apart; between shots the aim turns at most 10
						// degrees (0.1745 rad) toward the player's current position, so a player
						// who moves fast enough can outpace it.
						case 2:
							{
								float dir = Calc.Angle(targetPlayer.Position - Position);
								for (int i = 0; i < 4; i++)
								{
									CataclysmBullet.Spawn(this, dir);
									yield return 15;
									if (i < 3)
									{
										float to = Calc.Angle(targetPlayer.Position - Position);
										dir = Calc.AngleApproach(dir, to, 0.17453294f);
									}
								}
								yield return 50;
								break;
							}
						// A five-bullet fan at a recorded point: the centre, then 20 degrees to
						// each side, then 30 degrees to each side.
						case 3:
							{
								Vector2 vel = targetPlayer.Position;
								CataclysmBullet.Spawn(this, vel);
								yield return 20;
								CataclysmBullet.Spawn(this, vel, -0.34906587f);
								CataclysmBullet.Spawn(this, vel, 0.34906587f);
								yield return 10;
								CataclysmBullet.Spawn(this, vel, -0.5235988f);
								CataclysmBullet.Spawn(this, vel, 0.5235988f);
								yield return 60;
								break;
							}
						// Six volleys of three bullets 50 degrees apart, turning toward the player
						// the same way as case 2.
						case 4:
							{
								float dir = Calc.Angle(targetPlayer.Position - Position);
								for (int i = 0; i < 6; i++)
								{
									CataclysmBullet.Spawn(this, dir);
									CataclysmBullet.Spawn(this, dir - 0.87266463f);
									CataclysmBullet.Spawn(this, dir + 0.87266463f);
									yield return 15;
									if (i < 5)
									{
										float to = Calc.Angle(targetPlayer.Position - Position);
										dir = Calc.AngleApproach(dir, to, 0.17453294f);
									}
								}
								yield return 60;
								break;
							}
					}
				}
				else
				{
					yield return 15;
				}
			}
		}
		private void IdleFreakoutEnter()
		{
			// Difficulty 2 adds one blade on its first two open stages and two blades after that;
			// lower difficulties add one blade from the second open stage on.
			if (Difficulty == 2)
			{
				if (difficultyAdd < 2)
				{
					Level.Add<CataclysmBlade>(new CataclysmBlade(Position, new Vector2(160f, 210f), Calc.Choose<int>(Calc.Random, new int[]
					{
						1,
						-1
					}), true));
				}
				else
				{
					Level.Add<CataclysmBlade>(new CataclysmBlade(Position, new Vector2(130f, 210f), -1, true));
					Level.Add<CataclysmBlade>(new CataclysmBlade(Position, new Vector2(190f, 210f), 1, false));
				}
			}
			else if (difficultyAdd >= 1)
			{
				Level.Add<CataclysmBlade>(new CataclysmBlade(Position, new Vector2(160f, 210f), Calc.Choose<int>(Calc.Random, new int[]
				{
					1,
					-1
				}), true));
			}
			// Recentres the eye and picks a random gaze, which the looping alarm keeps turning.
			moveTo = new Vector2(160f, 120f);
			targetLook = Calc.AngleToVector(Calc.NextAngle(Calc.Random), 1f);
			// Clears flags that an earlier visit may have left set.
			waitingToClose = false;
			attacking = false;
		}
		/// <summary>
		/// Leaving the open state cancels any charge and calls Die on every blade on layer 0.
		/// </summary>
		private void IdleFreakoutLeave()
		{
			ResetCharge();
			foreach (CataclysmBlade blade in Level.Layers[0].GetList<CataclysmBlade>())
			{
				blade.Die();
			}
		}
		private int IdleFreakoutUpdate()
		{
			// A player bounce sets waitingToClose; the eye shuts only when no attack is in
			// progress, then stays shut for 120 frames.
			if (waitingToClose && !attacking)
			{
				Close(false);
				waitingToClose = false;
				idleOpenCounter = 120f;
			}
			// Closed timer: crossing 30 frames left shakes the eye and plays the open cue, and
			// reaching 0 opens it. Example: with TimeMult 1, a counter at 31 drops to 30 and fires
			// the cue, and about 30 frames later Open runs.
			if (idleOpenCounter > 0f)
			{
				bool wasAbove = idleOpenCounter > 30f;
				idleOpenCounter -= Engine.TimeMult;
				if (wasAbove && idleOpenCounter <= 30f)
				{
					shakeCounter = 30f;
					Sounds.en_finalbossEyeOpen.Play(160f, 1f);
				}
				else if (idleOpenCounter <= 0f)
				{
					Open();
				}
			}
			// Crossing a threshold sends the boss back to the shielded state with a higher
			// difficultyAdd and a fresh bullet destroyer. Example at difficulty 1 (15 health):
			// thresholds at 10, then 5, then 0.
			if (Health <= nextHealthThreshold)
			{
				FindNextHealthThreshold();
				difficultyAdd++;
				Close(false);
				Level.Add(bulletDestroyer = new CataclysmBulletDestroyer());
				return 1;
			}
			return 2;
		}
		/// <summary>
		/// Returns true for every player, so each attack loop fires after its charge.
		/// </summary>
		private bool ChargeFinishCheck(Player targetPlayer)
		{
			return true;
		}
		/// <summary>
		/// Looks for a player in line of sight for up to 60 frames, and only while the eye is open.
		/// It stops early when it finds one and leaves targetPlayer as the last check set it.
		/// </summary>
		private IEnumerator SearchSequence()
		{
			for (float sequenceTimer = 60f; sequenceTimer > 0f; sequenceTimer -= Engine.TimeMult)
			{
				if (open)
				{
					UpdateTarget(false);
					if (targetPlayer != null)
					{
						break;
					}
				}
				yield return null;
			}
			yield break;
		}
		private IEnumerator IdleFreakoutCoroutine()
		{
			// Waits for the destroyer started by IdleSafeUpdate or by the threshold to finish
			// before the eye opens.
			yield return 30;
			yield return WaitForBulletDestroyer();
			Sounds.en_finalbossEyeOpen.Play(160f, 1f);
			shakeCounter = 30f;
			yield return 30;
			Open();
			yield return 60;
			// Each case loops on its own: a volley while slowed, movement restored, a target
			// search, then, if a target was found while open, a 60-frame charge and laser shots,
			// otherwise a 60-frame pause. The attacking flag covers the charge and shots so that a
			// close triggered by a bounce waits for them.
			switch (Difficulty + difficultyAdd)
			{
				// A diagonal cross, then 60 frames later an upright cross.
				case 0:
					for (; ; )
					{
						SlowDown();
						CataclysmBullet.Spawn(this, -0.7853982f);
						CataclysmBullet.Spawn(this, -2.3561945f);
						CataclysmBullet.Spawn(this, 0.7853982f);
						CataclysmBullet.Spawn(this, 2.3561945f);
						yield return 60;
						CataclysmBullet.Spawn(this, 0f);
						CataclysmBullet.Spawn(this, 3.1415927f);
						CataclysmBullet.Spawn(this, -1.5707964f);
						CataclysmBullet.Spawn(this, 1.5707964f);
						moveMult = 1f;
						yield return 60;
						yield return SearchSequence();
						if (open && targetPlayer != null)
						{
							attacking = true;
							DoChargeTween();
							yield return 60;
							ResetCharge();
							if (ChargeFinishCheck(targetPlayer))
							{
								Shoot(targetPlayer);
								yield return 5;
								Shoot(targetPlayer);
								yield return 10;
								attacking = false;
								yield return 20;
							}
							else
							{
								attacking = false;
							}
						}
						else
						{
							yield return 60;
						}
					}
				// Six-way bursts: the diagonals plus vertical, then the diagonals plus horizontal.
				case 1:
					for (; ; )
					{
						SlowDown();
						CataclysmBullet.Spawn(this, -0.7853982f);
						CataclysmBullet.Spawn(this, -2.3561945f);
						CataclysmBullet.Spawn(this, 0.7853982f);
						CataclysmBullet.Spawn(this, 2.3561945f);
						CataclysmBullet.Spawn(this, -1.5707964f);
						CataclysmBullet.Spawn(this, 1.5707964f);
						yield return 60;
						CataclysmBullet.Spawn(this, -0.7853982f);
						CataclysmBullet.Spawn(this, -2.3561945f);
						CataclysmBullet.Spawn(this, 0.7853982f);
						CataclysmBullet.Spawn(this, 2.3561945f);
						CataclysmBullet.Spawn(this, 3.1415927f);
						CataclysmBullet.Spawn(this, 0f);
						moveMult = 1f;
						yield return 60;
						yield return SearchSequence();
						if (open && targetPlayer != null)
						{
							attacking = true;
							DoChargeTween();
							yield return 60;
							ResetCharge();
							if (ChargeFinishCheck(targetPlayer))
							{
								Shoot(targetPlayer);
								yield return 5;
								ShootDoubleSpread(targetPlayer, 0.2617994f);
								yield return 10;
								attacking = false;
								yield return 50;
							}
							else
							{
								attacking = false;
							}
						}
						else
						{
							yield return 60;
						}
					}
				case 2:
					{
						// Four crosses 10 frames apart, each turned a further 18 degrees (pi/2
						// divided by 5); spinDir flips the turning direction every round, and
						// rotateStep adds 45 degrees every other round. Example: j = 2, spinDir 1,
						// rotateStep 1 turns the cross by -36 - 45 = -81 degrees.
						int rotateStep = 0;
						int spinDir = 1;
						for (; ; )
						{
							SlowDown();
							for (int j = 0; j < 4; j++)
							{
								CataclysmBullet.Spawn(this, -1.5707964f + (float)j * -1.5707964f / 5f * spinDir + (float)rotateStep * -0.7853982f);
								CataclysmBullet.Spawn(this, 0f + (float)j * -1.5707964f / 5f * spinDir + (float)rotateStep * -0.7853982f);
								CataclysmBullet.Spawn(this, 3.1415927f + (float)j * -1.5707964f / 5f * spinDir + (float)rotateStep * -0.7853982f);
								CataclysmBullet.Spawn(this, 1.5707964f + (float)j * -1.5707964f / 5f * spinDir + (float)rotateStep * -0.7853982f);
								yield return 10;
							}
							moveMult = 1f;
							yield return 30;
							yield return SearchSequence();
							if (open && targetPlayer != null)
							{
								attacking = true;
								DoChargeTween();
								yield return 60;
								ResetCharge();
								if (ChargeFinishCheck(targetPlayer))
								{
									Shoot(targetPlayer);
									yield return 5;
									ShootDoubleSpread(targetPlayer, 0.2617994f);
									yield return 10;
									attacking = false;
									yield return 50;
								}
								else
								{
									attacking = false;
								}
							}
							else
							{
								yield return 60;
							}
							rotateStep = (rotateStep + 1) % 2;
							spinDir *= -1;
						}
					}
				// Picks one of eight 45-degree directions, then fires 13 opposite pairs 5 frames
				// apart, stepping 30 degrees each time; that is a full turn, so the thirteenth
				// pair repeats the first.
				case 3:
					for (; ; )
					{
						SlowDown();
						float baseDir = Calc.Choose<float>(Calc.Random, new float[]
						{
							0f,
							-0.7853982f,
							-1.5707964f,
							-2.3561945f,
							3.1415927f,
							2.3561945f,
							1.5707964f,
							0.7853982f
						});
						for (int j = 0; j < 13; j++)
						{
							CataclysmBullet.Spawn(this, baseDir + (float)j * 0.5235988f);
							CataclysmBullet.Spawn(this, baseDir + 3.1415927f + (float)j * 0.5235988f);
							yield return 5;
						}
						moveMult = 1f;
						yield return 60;
						yield return SearchSequence();
						if (open && targetPlayer != null)
						{
							attacking = true;
							DoChargeTween();
							yield return 60;
							ResetCharge();
							if (ChargeFinishCheck(targetPlayer))
							{
								ShootSpread(targetPlayer, -0.34906587f);
								yield return 5;
								Shoot(targetPlayer);
								yield return 5;
								ShootSpread(targetPlayer, 0.34906587f);
								yield return 10;
								attacking = false;
								yield return 20;
							}
							else
							{
								attacking = false;
							}
						}
						else
						{
							yield return 60;
						}
					}
				// Swaps which of the two twelve-bullet patterns goes first each round.
				case 4:
					{
						bool patternBFirst = false;
						for (; ; )
						{
							SlowDown();
							if (patternBFirst)
							{
								ShootPatternB();
								yield return 60;
								ShootPatternA();
							}
							else
							{
								ShootPatternA();
								yield return 60;
								ShootPatternB();
							}
							patternBFirst = !patternBFirst;
							moveMult = 1f;
							yield return 30;
							yield return SearchSequence();
							if (open && targetPlayer != null)
							{
								attacking = true;
								DoChargeTween();
								yield return 60;
								ResetCharge();
								if (ChargeFinishCheck(targetPlayer))
								{
									Shoot(targetPlayer);
									yield return 30;
									Shoot(targetPlayer);
									yield return 10;
									attacking = false;
									yield return 20;
								}
								else
								{
									attacking = false;
								}
							}
							else
							{
								yield return 60;
							}
						}
					}
			}
		}
		/// <summary>
		/// A triplet of bullets 15 degrees apart around each of the four axis directions.
		/// </summary>
		private void ShootPatternA()
		{
			CataclysmBullet.Spawn(this, 0f);
			CataclysmBullet.Spawn(this, 0.2617994f);
			CataclysmBullet.Spawn(this, -0.2617994f);
			CataclysmBullet.Spawn(this, 3.1415927f);
			CataclysmBullet.Spawn(this, 3.403392f);
			CataclysmBullet.Spawn(this, 2.8797934f);
			CataclysmBullet.Spawn(this, -1.5707964f);
			CataclysmBullet.Spawn(this, -1.3089969f);
			CataclysmBullet.Spawn(this, -1.8325958f);
			CataclysmBullet.Spawn(this, 1.5707964f);
			CataclysmBullet.Spawn(this, 1.8325958f);
			CataclysmBullet.Spawn(this, 1.3089969f);
		}
		/// <summary>
		/// The same triplets around each diagonal, so together with ShootPatternA all eight
		/// directions are covered.
		/// </summary>
		private void ShootPatternB()
		{
			CataclysmBullet.Spawn(this, -2.3561945f);
			CataclysmBullet.Spawn(this, -2.0943952f);
			CataclysmBullet.Spawn(this, -2.6179938f);
			CataclysmBullet.Spawn(this, 0.7853982f);
			CataclysmBullet.Spawn(this, 1.0471976f);
			CataclysmBullet.Spawn(this, 0.5235988f);
			CataclysmBullet.Spawn(this, -0.7853982f);
			CataclysmBullet.Spawn(this, -0.5235988f);
			CataclysmBullet.Spawn(this, -1.0471976f);
			CataclysmBullet.Spawn(this, 2.3561945f);
			CataclysmBullet.Spawn(this, 2.6179938f);
			CataclysmBullet.Spawn(this, 2.0943952f);
		}
		/// <summary>
		/// Stops the eye, shuts it, switches bullets to their alternate sound, lifts the shoot lock
		/// and clears the bullets for the finale.
		/// </summary>
		private void ExplodingEnter()
		{
			Speed = Vector2.Zero;
			Close(false);
			CataclysmBullet.AltSound = true;
			Player.ShootLock = false;
			Level.Add(bulletDestroyer = new CataclysmBulletDestroyer());
		}
		private int ExplodingUpdate()
		{
			shakeCounter = 2f;
			// Once the patterns run, the gaze jumps to a new mostly upward vector every 6 frames
			// while the eye keeps shaking.
			if (explodePatternsRunning && Level.OnInterval(6))
			{
				targetLook = (look = Calc.AngleToVector(-1.5707964f + Calc.Range(Calc.Random, -0.2617994f, 0.5235988f), Calc.Range(Calc.Random, 2.3f, 0.4f)));
			}
			// Stays in this state; ExplodingCoroutine moves to state 4 itself.
			return 3;
		}
		private IEnumerator ExplodingCoroutine()
		{
			// Hides the boss HUD if there is one on layer 3.
			DarkWorldHUD hud = Level.Layers[3].GetFirst<DarkWorldHUD>();
			if (hud != null)
			{
				hud.TweenBossOut();
			}
			// Test entry: shows the open body, then waits for the round to start plus 60 frames.
			if (Level.Session.DarkWorldState.FinalBossTestEnd)
			{
				frozenBody.Visible = false;
				body.Visible = true;
				while (!(Engine.Instance.Scene as Level).Session.RoundLogic.RoundStarted)
				{
					yield return null;
				}
				yield return 60;
			}
			yield return 60;
			yield return WaitForBulletDestroyer();
			shakeCounter = 60f;
			Sounds.en_finalbossRoofSlam.Play(160f, 1f);
			yield return 20;
			DoSlam();
			yield return 30;
			// Depth drops from -10 to -250 for the finale; DeadCoroutine sets it back to -10 for
			// the heart.
			Depth = -250;
			while (slamTween.Active)
			{
				yield return null;
			}
			Sounds.en_finalbossRumble.Play(160f, 1f);
			moveTo = new Vector2(160f, 40f);
			yield return 60;
			// Collects the spawn portals that the Pattern methods shuffle and index at 0 and 1.
			portals = Level.Layers[0].GetList<QuestSpawnPortal>();
			List<CataclysmBlock> blocks = Level.Layers[0].GetList<CataclysmBlock>();
			// The blocks shake together, then break one at a time in random order, 10 to 30 frames
			// apart; 10 and 20 are twice as likely as 30.
			Calc.Shuffle<CataclysmBlock>(blocks);
			foreach (CataclysmBlock cataclysmBlock in blocks)
			{
				cataclysmBlock.Shake();
			}
			yield return 60;
			foreach (CataclysmBlock cataclysmBlock in blocks)
			{
				cataclysmBlock.Break();
				yield return Calc.Choose<int>(Calc.Random, new int[]
				{
					10,
					10,
					20,
					20,
					30
				});
			}
			yield return 90;
			shakeCounter = 30f;
			Sounds.en_finalbossRumble.Stop(true);
			Sounds.en_finalbossEyeOpen.Play(160f, 1f);
			yield return 30;
			targetLook = Vector2.UnitY;
			targetPlayer = null;
			Open();
			Level.Background.SpeedUpCataclysmBG();
			yield return 60;
			Sounds.en_finalbossEnrage.Play(160f, 1f);
			Sounds.en_finalbossRumble.Play(160f, 1f);
			pupil.Play("die");
			// look eases toward this length-2.5 upward vector, and pupil.Position scales it by 5
			// vertically, so the pupil settles about 12.5 pixels above centre.
			targetLook = Vector2.UnitY * -2.5f;
			Color end = Calc.HexToColor("FFADB0");
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, null, 60, true);
			tween.OnUpdate = delegate (Tween t)
			{
				eyeball.Color = Color.Lerp(Color.White, end, t.Eased);
			};
			Add(tween);
			yield return 60;
			// From here on ExplodingUpdate jitters the gaze.
			explodePatternsRunning = true;
			// Difficulty picks the finale: three patterns and an ending for 0 and 1, four patterns
			// and an ending for 2.
			switch (Difficulty)
			{
				case 0:
					yield return PatternNormalB();
					yield return PatternNormalA();
					yield return PatternNormalC();
					yield return PatternEndNormal();
					break;
				case 1:
					yield return PatternHardcoreB();
					yield return PatternHardcoreA();
					yield return PatternHardcoreC();
					yield return PatternEndHardcore();
					break;
				case 2:
					yield return PatternLegendaryB();
					yield return PatternLegendaryA();
					yield return PatternLegendaryC();
					yield return PatternLegendaryD();
					yield return PatternEndLegendary();
					break;
			}
			yield return 60;
			// Waits while Level.Ending is true, then moves to the dead state.
			while (Level.Ending)
			{
				yield return null;
			}
			State = 4;
			yield break;
		}
		private IEnumerator PatternNormalA()
		{
			// spread is the angle from straight down to the line toward (20, 160), so k = -4 aims
			// at that point and k = 4 at its mirror image. Example: from (160, 40) that line is
			// about 2.43 rad, giving a spread of about -0.86 and a step of about -0.22.
			float spread = 1.5707964f - Calc.Angle(new Vector2(20f, 160f) - Position);
			float step = spread / 4f;
			float halfStep = step * 0.5f;
			for (int i = 0; i < 3; i++)
			{
				for (int j = 0; j < 2; j++)
				{
					for (int k = -4; k <= 4; k++)
					{
						CataclysmBullet.Spawn(this, 1.5707964f + step * k, 0.8f);
					}
					yield return 10;
				}
				// Rows of 9 and then 10 bullets at speed 0.8; the second row is shifted half a
				// step to fill the gaps, each row fires twice 10 frames apart, and the whole cycle
				// runs three times.
				yield return 40;
				for (int j = 0; j < 2; j++)
				{
					for (int k = -4; k <= 5; k++)
					{
						CataclysmBullet.Spawn(this, 1.5707964f - halfStep + step * k, 0.8f);
					}
					yield return 10;
				}
				yield return 40;
			}
			yield return 150;
			yield break;
		}
		private IEnumerator PatternNormalB()
		{
			// Bursts go right and left, then the two lower diagonals, then straight down, then
			// directions 20 percent of the way from the diagonals toward down, then combinations,
			// with 60-frame gaps except one 30-frame gap.
			yield return BurstFireB(0f, 3.1415927f);
			yield return 60;
			yield return BurstFireB(0.7853982f, 2.3561945f);
			yield return 60;
			yield return BurstFireB(1.5707964f);
			yield return 60;
			yield return BurstFireB(MathHelper.Lerp(0.7853982f, 1.5707964f, 0.2f), MathHelper.Lerp(2.3561945f, 1.5707964f, 0.2f));
			yield return 60;
			yield return BurstFireB(0f, 3.1415927f, 1.5707964f);
			yield return 60;
			yield return BurstFireB(0.7853982f, 2.3561945f);
			yield return 30;
			yield return BurstFireB(0f, 3.1415927f, 1.5707964f);
			yield return 60;
			yield break;
		}
		private IEnumerator PatternNormalC()
		{
			yield return 30;
			Missile(0.7853982f, true);
			yield return 120;
			Missile(2.3561945f, true);
			yield return 30;
			// The checkerboard runs alongside as a separate coroutine while the missiles fire, and
			// is removed before the closing wait.
			Coroutine coroutine = new Coroutine(CheckerboardPattern());
			Add(coroutine);
			yield return 180;
			Missile(0.7853982f, true);
			yield return 120;
			Missile(2.3561945f, true);
			yield return 120;
			Missile(MathHelper.Lerp(0.7853982f, 1.5707964f, 0.5f), true);
			yield return 120;
			Missile(MathHelper.Lerp(2.3561945f, 1.5707964f, 0.5f), true);
			yield return 120;
			Missile(1.5707964f, true);
			Missile(3.1415927f, false);
			Missile(0f, false);
			Remove(coroutine);
			yield return 240;
			yield break;
		}
		private IEnumerator PatternEndNormal()
		{
			// A mirrored sweep from the lower-left diagonal to 70 percent of the way toward
			// straight down, one pair every 10 frames over 120 frames, followed by a missile
			// volley.
			BulletTweenMirror(2.3561945f, MathHelper.Lerp(2.3561945f, 1.5707964f, 0.7f), 2f, 120, Ease.CubeInOut, 10);
			yield return 90;
			Missile(3.1415927f, true);
			Missile(MathHelper.Lerp(0.7853982f, 0f, 0.5f), false);
			Missile(MathHelper.Lerp(2.3561945f, 3.1415927f, 0.5f), false);
			Missile(0f, false);
			yield return 30;
			yield break;
		}
		/// <summary>
		/// Two waves 5 frames apart at speed 3. The first has five bullets at 0, plus and minus 9
		/// and plus and minus 18 degrees around dir (subtracting a negative adds); the second has
		/// four at plus and minus 4.5 and 13.5 degrees, between them. Example: dir = pi/2 gives
		/// 108, 99, 90, 81 and 72 degrees, then 103.5, 94.5, 85.5 and 76.5.
		/// </summary>
		private IEnumerator BurstFireB(float dir)
		{
			CataclysmBullet.Spawn(this, dir - -0.31415927f, 3f);
			CataclysmBullet.Spawn(this, dir - -0.15707964f, 3f);
			CataclysmBullet.Spawn(this, dir, 3f);
			CataclysmBullet.Spawn(this, dir + -0.15707964f, 3f);
			CataclysmBullet.Spawn(this, dir + -0.31415927f, 3f);
			yield return 5;
			CataclysmBullet.Spawn(this, dir - -0.23561946f, 3f);
			CataclysmBullet.Spawn(this, dir - -0.07853982f, 3f);
			CataclysmBullet.Spawn(this, dir + -0.07853982f, 3f);
			CataclysmBullet.Spawn(this, dir + -0.23561946f, 3f);
			yield break;
		}
		/// <summary>
		/// The same two waves as the single-direction overload, fired around both directions at
		/// once.
		/// </summary>
		private IEnumerator BurstFireB(float dirA, float dirB)
		{
			CataclysmBullet.Spawn(this, dirA - -0.31415927f, 3f);
			CataclysmBullet.Spawn(this, dirA - -0.15707964f, 3f);
			CataclysmBullet.Spawn(this, dirA, 3f);
			CataclysmBullet.Spawn(this, dirA + -0.15707964f, 3f);
			CataclysmBullet.Spawn(this, dirA + -0.31415927f, 3f);
			CataclysmBullet.Spawn(this, dirB - -0.31415927f, 3f);
			CataclysmBullet.Spawn(this, dirB - -0.15707964f, 3f);
			CataclysmBullet.Spawn(this, dirB, 3f);
			CataclysmBullet.Spawn(this, dirB + -0.15707964f, 3f);
			CataclysmBullet.Spawn(this, dirB + -0.31415927f, 3f);
			yield return 5;
			CataclysmBullet.Spawn(this, dirA - -0.23561946f, 3f);
			CataclysmBullet.Spawn(this, dirA - -0.07853982f, 3f);
			CataclysmBullet.Spawn(this, dirA + -0.07853982f, 3f);
			CataclysmBullet.Spawn(this, dirA + -0.23561946f, 3f);
			CataclysmBullet.Spawn(this, dirB - -0.23561946f, 3f);
			CataclysmBullet.Spawn(this, dirB - -0.07853982f, 3f);
			CataclysmBullet.Spawn(this, dirB + -0.07853982f, 3f);
			CataclysmBullet.Spawn(this, dirB + -0.23561946f, 3f);
			yield break;
		}
		/// <summary>
		/// The same two waves, fired around three directions at once.
		/// </summary>
		private IEnumerator BurstFireB(float dirA, float dirB, float dirC)
		{
			CataclysmBullet.Spawn(this, dirA - -0.31415927f, 3f);
			CataclysmBullet.Spawn(this, dirA - -0.15707964f, 3f);
			CataclysmBullet.Spawn(this, dirA, 3f);
			CataclysmBullet.Spawn(this, dirA + -0.15707964f, 3f);
			CataclysmBullet.Spawn(this, dirA + -0.31415927f, 3f);
			CataclysmBullet.Spawn(this, dirB - -0.31415927f, 3f);
			CataclysmBullet.Spawn(this, dirB - -0.15707964f, 3f);
			CataclysmBullet.Spawn(this, dirB, 3f);
			CataclysmBullet.Spawn(this, dirB + -0.15707964f, 3f);
			CataclysmBullet.Spawn(this, dirB + -0.31415927f, 3f);
			CataclysmBullet.Spawn(this, dirC - -0.31415927f, 3f);
			CataclysmBullet.Spawn(this, dirC - -0.15707964f, 3f);
			CataclysmBullet.Spawn(this, dirC, 3f);
			CataclysmBullet.Spawn(this, dirC + -0.15707964f, 3f);
			CataclysmBullet.Spawn(this, dirC + -0.31415927f, 3f);
			yield return 5;
			CataclysmBullet.Spawn(this, dirA - -0.23561946f, 3f);
			CataclysmBullet.Spawn(this, dirA - -0.07853982f, 3f);
			CataclysmBullet.Spawn(this, dirA + -0.07853982f, 3f);
			CataclysmBullet.Spawn(this, dirA + -0.23561946f, 3f);
			CataclysmBullet.Spawn(this, dirB - -0.23561946f, 3f);
			CataclysmBullet.Spawn(this, dirB - -0.07853982f, 3f);
			CataclysmBullet.Spawn(this, dirB + -0.07853982f, 3f);
			CataclysmBullet.Spawn(this, dirB + -0.23561946f, 3f);
			CataclysmBullet.Spawn(this, dirC - -0.23561946f, 3f);
			CataclysmBullet.Spawn(this, dirC - -0.07853982f, 3f);
			CataclysmBullet.Spawn(this, dirC + -0.07853982f, 3f);
			CataclysmBullet.Spawn(this, dirC + -0.23561946f, 3f);
			yield break;
		}
		private IEnumerator PatternHardcoreA()
		{
			// Sweeps between the two lower diagonals over 180, 120 and then 60 frames with tighter
			// spacing, then mirrored sweeps, with missiles in between.
			BulletTween(2.3561945f, 0.7853982f, 3f, 180, Ease.CubeInOut, 10);
			yield return 120;
			Missile(2.3561945f, true);
			Missile(3.1415927f, false);
			yield return 60;
			BulletTween(0.7853982f, 2.3561945f, 3f, 120, Ease.CubeInOut, 7);
			yield return 60;
			Missile(0.7853982f, true);
			Missile(0f, false);
			yield return 60;
			BulletTween(2.3561945f, 0.7853982f, 3f, 60, Ease.CubeInOut, 6);
			yield return 60;
			BulletTweenMirror(0.7853982f, 2.3561945f, 3f, 180, Ease.CubeInOut, 10);
			yield return 120;
			yield return 60;
			BulletTweenMirror(2.3561945f, 0.7853982f, 3f, 120, Ease.CubeInOut, 10);
			yield return 90;
			Missile(3.1415927f, false);
			Missile(0f, false);
			yield return 30;
			BulletTweenMirror(0.7853982f, 2.3561945f, 3f, 60, Ease.CubeInOut, 6);
			yield return 60;
			yield return 60;
			yield break;
		}
		private IEnumerator PatternHardcoreB()
		{
			Coroutine coroutine = new Coroutine(CheckerboardPattern());
			Add(coroutine);
			yield return 180;
			// Shuffling makes the first two portals a random pair; indexing them needs at least
			// two portals on layer 0.
			Calc.Shuffle<QuestSpawnPortal>(portals);
			portals[0].AppearAndSpawn("PrismCrystal");
			yield return 360;
			portals[1].AppearAndSpawn("PrismCrystal");
			yield return 120;
			// Waits until at most one Enemy-tagged entity is left, then ends the checkerboard.
			while (Level[GameTags.Enemy].Count > 1)
			{
				yield return null;
			}
			yield return 60;
			Remove(coroutine);
			yield return 240;
			yield break;
		}
		private IEnumerator PatternHardcoreC()
		{
			Coroutine coroutine = new Coroutine(CheckerboardPattern());
			Add(coroutine);
			yield return 180;
			Calc.Shuffle<QuestSpawnPortal>(portals);
			portals[0].AppearAndSpawn("WingSkeleton");
			yield return 360;
			portals[1].AppearAndSpawn("WingSkeleton");
			yield return 360;
			portals[0].AppearAndSpawn("PrismSkeleton");
			yield return 360;
			portals[1].AppearAndSpawn("PrismSkeleton");
			yield return 120;
			while (Level[GameTags.Enemy].Count > 1)
			{
				yield return null;
			}
			yield return 60;
			Remove(coroutine);
			yield return 270;
			yield break;
		}
		private IEnumerator PatternEndHardcore()
		{
			BulletTweenMirror(2.3561945f, MathHelper.Lerp(2.3561945f, 1.5707964f, 0.7f), 3f, 120, Ease.CubeInOut, 8);
			yield return 90;
			Missile(3.1415927f, true);
			Missile(MathHelper.Lerp(0.7853982f, 0f, 0.5f), false);
			Missile(MathHelper.Lerp(2.3561945f, 3.1415927f, 0.5f), false);
			Missile(0f, false);
			yield return 60;
			Missile(1.5707964f, true);
			yield break;
		}
		/// <summary>
		/// Five directions from 135 toward 45 degrees at 0, 20, 40, 60 and 80 percent, each firing
		/// a three-bullet fan 7.5 degrees apart (step -0.1309). The 0, 40 and 80 percent set and
		/// the 20 and 60 percent set alternate every 120 frames, and fireDuration is passed as the
		/// bullet speed.
		/// </summary>
		private IEnumerator SpreadCheckerA()
		{
			float fireDuration = 0.6f;
			float leftDir = 2.3561945f;
			float near = MathHelper.Lerp(2.3561945f, 0.7853982f, 0.2f);
			float middle = MathHelper.Lerp(2.3561945f, 0.7853982f, 0.4f);
			float far = MathHelper.Lerp(2.3561945f, 0.7853982f, 0.6f);
			float stray = MathHelper.Lerp(2.3561945f, 0.7853982f, 0.8f);
			float step = -0.1308997f;
			for (; ; )
			{
				for (int i = 0; i < 3; i++)
				{
					Bullet(leftDir + step * i, fireDuration);
					Bullet(middle + step * i, fireDuration);
					Bullet(stray + step * i, fireDuration);
				}
				yield return 120;
				for (int i = 0; i < 3; i++)
				{
					Bullet(near + step * i, fireDuration);
					Bullet(far + step * i, fireDuration);
				}
				yield return 120;
			}
		}
		/// <summary>
		/// The same sweeps as PatternHardcoreA, with 5-frame spacing on the fastest ones and extra
		/// straight-down missiles.
		/// </summary>
		private IEnumerator PatternLegendaryA()
		{
			BulletTween(2.3561945f, 0.7853982f, 3f, 180, Ease.CubeInOut, 10);
			yield return 120;
			Missile(2.3561945f, true);
			Missile(3.1415927f, false);
			yield return 60;
			BulletTween(0.7853982f, 2.3561945f, 3f, 120, Ease.CubeInOut, 7);
			yield return 60;
			Missile(0.7853982f, true);
			Missile(0f, false);
			yield return 60;
			BulletTween(2.3561945f, 0.7853982f, 3f, 60, Ease.CubeInOut, 5);
			yield return 60;
			BulletTweenMirror(0.7853982f, 2.3561945f, 3f, 180, Ease.CubeInOut, 10);
			yield return 120;
			Missile(1.5707964f, true);
			yield return 60;
			BulletTweenMirror(2.3561945f, 0.7853982f, 3f, 120, Ease.CubeInOut, 7);
			yield return 90;
			Missile(1.5707964f, true);
			Missile(3.1415927f, false);
			Missile(0f, false);
			yield return 30;
			BulletTweenMirror(0.7853982f, 2.3561945f, 3f, 60, Ease.CubeInOut, 5);
			yield return 60;
			yield return 60;
			yield break;
		}
		/// <summary>
		/// Same frame as PatternHardcoreB, but with the fan checker, and each wave pairs an
		/// exploder with a crystal, the portals swapping roles on the second wave.
		/// </summary>
		private IEnumerator PatternLegendaryB()
		{
			Coroutine coroutine = new Coroutine(SpreadCheckerA());
			Add(coroutine);
			yield return 180;
			Calc.Shuffle<QuestSpawnPortal>(portals);
			portals[0].AppearAndSpawn("Exploder");
			portals[1].AppearAndSpawn("PrismCrystal");
			yield return 360;
			portals[0].AppearAndSpawn("PrismCrystal");
			portals[1].AppearAndSpawn("Exploder");
			yield return 120;
			while (Level[GameTags.Enemy].Count > 1)
			{
				yield return null;
			}
			yield return 60;
			Remove(coroutine);
			yield return 240;
			yield break;
		}
		private IEnumerator PatternLegendaryC()
		{
			Coroutine coroutine = new Coroutine(SpreadCheckerA());
			Add(coroutine);
			yield return 180;
			Calc.Shuffle<QuestSpawnPortal>(portals);
			portals[0].AppearAndSpawn("WingSkeleton");
			yield return 360;
			portals[1].AppearAndSpawn("WingSkeleton");
			yield return 360;
			portals[0].AppearAndSpawn("PrismSkeletonS");
			yield return 60;
			portals[1].AppearAndSpawn("PrismSkeletonS");
			yield return 120;
			while (Level[GameTags.Enemy].Count > 1)
			{
				yield return null;
			}
			yield return 60;
			Remove(coroutine);
			yield return 300;
			yield break;
		}
		/// <summary>
		/// Adds miasma, then lava 120 frames later, and ends both 420 frames after that.
		/// </summary>
		private IEnumerator PatternLegendaryD()
		{
			Level.Add(new Miasma(Miasma.Modes.CataclysmBoss));
			yield return 120;
			LavaControl lavaControl = new LavaControl(LavaControl.LavaMode.CataclysmBoss, -1);
			Level.Add(lavaControl);
			yield return 420;
			lavaControl.BossFinish();
			MiasmaDissipate();
			yield return 60;
			yield break;
		}
		private IEnumerator PatternEndLegendary()
		{
			BulletTweenMirror(2.3561945f, MathHelper.Lerp(2.3561945f, 1.5707964f, 0.7f), 3f, 120, Ease.CubeInOut, 8);
			yield return 60;
			Missile(3.1415927f, true);
			Missile(MathHelper.Lerp(0.7853982f, 0f, 0.5f), false);
			Missile(MathHelper.Lerp(2.3561945f, 3.1415927f, 0.5f), false);
			Missile(0f, false);
			yield return 60;
			Missile(1.5707964f, true);
			yield break;
		}
		private void DeadEnter()
		{
			// Makes the boss untargetable and untouchable, stops it, and clears any miasma left
			// from the finale.
			Seek = (Collidable = false);
			Speed = Vector2.Zero;
			MiasmaDissipate();
		}
		private int DeadUpdate()
		{
			// Until the heart shows, the dying eye keeps shaking and jittering its gaze.
			if (!heart)
			{
				shakeCounter = 2f;
				if (Level.OnInterval(6))
				{
					targetLook = (look = Calc.AngleToVector(-1.5707964f + Calc.Range(Calc.Random, -0.2617994f, 0.5235988f), Calc.Range(Calc.Random, 2.3f, 0.4f)));
				}
			}
			return 4;
		}
		private IEnumerator DeadCoroutine()
		{
			yield return 60;
			Player.ShootLock = true;
			Sounds.en_finalbossRumble.Stop(true);
			Sounds.en_finalbossDeathExplode.Play(160f, 1f);
			moveTo = new Vector2(160f, 100f);
			// Ten explosions at random offsets around the eye; the second five come twice as fast
			// as the first.
			for (int i = 0; i < 5; i++)
			{
				Explosion.Spawn(Level, Position + Calc.Range(Calc.Random, -30f * Vector2.One, 60f * Vector2.One), -1, false, false, false);
				yield return 30;
			}
			for (int i = 0; i < 5; i++)
			{
				Explosion.Spawn(Level, Position + Calc.Range(Calc.Random, -30f * Vector2.One, 60f * Vector2.One), -1, false, false, false);
				yield return 15;
			}
			yield return 30;
			// death = true skips the close sound, the pupil close and the charge reset; the pupil
			// is hidden 30 frames later.
			Close(true);
			yield return 30;
			pupil.Visible = (eyeball.Visible = false);
			body.Play("die");
			// Waits for the "die" animation to finish before the final blasts and the meat chunks.
			while (!body.Finished)
			{
				yield return null;
			}
			Explosion.Spawn(Level, Position, -1, false, false, false);
			Explosion.Spawn(Level, Position + new Vector2(20f, 20f), -1, false, false, false);
			Explosion.Spawn(Level, Position + new Vector2(-20f, 20f), -1, false, false, false);
			Explosion.Spawn(Level, Position + new Vector2(-20f, -20f), -1, false, false, false);
			Explosion.Spawn(Level, Position + new Vector2(20f, -20f), -1, false, false, false);
			Level.Add(new CataclysmMeat(Position + new Vector2(16f, 16f), Position));
			Level.Add(new CataclysmMeat(Position + new Vector2(16f, -16f), Position));
			Level.Add(new CataclysmMeat(Position + new Vector2(-16f, -16f), Position));
			Level.Add(new CataclysmMeat(Position + new Vector2(-16f, 16f), Position));
			Level.Add(new ScreenFlash(Color.White, 5f));
			Music.Stop();
			yield return 1;
			// Heart setup: a small new target box, friendly fire off and super-seeking arrows on
			// (both undone in SceneEnd), seekable but not collidable, and a slow drift.
			EasyCombo = true;
			Depth = -10;
			body.Play("heart");
			TargetCollider = new Hitbox(24f, 24f, -12f, -16f);
			Level.Session.MatchSettings.Variants.NoFriendlyFire.Value = true;
			Level.Session.MatchSettings.Variants.SuperSeekingArrows.Value = true;
			Collidable = false;
			Seek = true;
			heart = true;
			moveMult = 0.2f;
			Level.Background.SlowDownCataclysmBG();
			yield return 120;
			// Keeps the players stocked with laser arrows until the heart is destroyed.
			Coroutine coroutine = new Coroutine(ArrowAdder());
			Add(coroutine);
			yield return 60;
			Player.ShootLock = false;
			// The hits needed grow with player count. Example: 2 players need 10 + 8 = 18 hits,
			// each counted down in Hurt.
			heartHealth = 10 + 4 * TFGame.PlayerAmount;
			while (heartHealth > 0)
			{
				yield return null;
			}
			Remove(coroutine);
			coroutine = null;
			yield return 1;
			Sounds.en_finalbossHeartDeathSequence.Play(160f, 1f);
			Level.Add(new ScreenFlash(Color.White, 2f));
			body.Scale = Vector2.One;
			moveMult = 0f;
			// Clears every arrow, from the players, from the four saved inventories and from the
			// level.
			Player.ShootLock = true;
			foreach (Player player in Level.Players)
			{
				player.Arrows.Clear();
			}
			for (int j = 0; j < 4; j++)
			{
				Level.Session.DarkWorldState.LastKnownInventories[j].Arrows.Clear();
			}
			foreach (Entity entity in Level[GameTags.Arrow])
			{
				entity.RemoveSelf();
			}
			// Frame 20 makes Render put heartFlash on frame 0; the body then fades to transparent
			// over 180 frames.
			body.CurrentFrame = 20;
			heartFade.Visible = true;
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, null, 180, true);
			tween.OnUpdate = delegate (Tween t)
			{
				body.Color = Color.White * (1f - t.Eased);
			};
			Add(tween);
			yield return 180;
			Player.ShootLock = false;
			// Drifts back to the centre over 420 frames, while the light fades along ExpoIn of the
			// raw progress.
			Vector2 start = Position;
			Tween tween2 = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeInOut, 420, true);
			tween2.OnUpdate = delegate (Tween t)
			{
				Position = Vector2.Lerp(start, new Vector2(160f, 120f), t.Eased);
				LightAlpha = 1f - Ease.ExpoIn(t.Percent);
			};
			Add(tween2);
			DisableTarget();
			TurnToDustImage turnDust = new TurnToDustImage(TFGame.BossAtlas["cataclysm/heartFade"], new Vector2(14f, 36f), TurnToDustImage.DustModes.FallAndSweep);
			Add(turnDust);
			heartFade.Visible = false;
			yield return 120;
			Level.Background.ClearCataclysmBG();
			yield return 240;
			Level.Add(Cache.Create<LightFade>().Init(this, null));
			Untag(GameTags.LightSource);
			yield return 420;
			// A final shake; 360 frames later the round logic is told the boss is finished and the
			// boss tag is removed.
			DarkWorldBoss.ShakeLevel(150);
			yield return 360;
			((Level.Session.RoundLogic as DarkWorldRoundLogic)).BossFinished = true;
			Untag(GameTags.DarkWorldBoss);
			yield break;
		}
		/// <summary>
		/// Every 10 frames, each player gets one laser arrow if their inventory accepts it.
		/// </summary>
		private IEnumerator ArrowAdder()
		{
			for (; ; )
			{
				foreach (Player player in Level.Players)
				{
					if (player.Arrows.CanForceAddArrow(ArrowTypes.Laser))
					{
						player.Arrows.ForceAddArrow(ArrowTypes.Laser);
					}
				}
				yield return 10;
			}
		}


		/// <summary>
		/// The control point sits 20 pixels past the centre on the side opposite the eye, at Y 160,
		/// so the path dips down and across before rising to its end. Example: from X 100, the sign
		/// of 60 is 1, giving control (180, 160); at exactly X 160 it is (160, 160).
		/// </summary>
		private void DoSlam()
		{
			slamBezier.Begin = Position;
			slamBezier.Control = new Vector2((float)(160 + Math.Sign(160f - X) * 20), 160f);
			slamTween.Start();
		}
		/// <summary>
		/// Alternates five bullets from 135 to 45 degrees in 22.5-degree steps with four at the
		/// half-steps between them (2.159845 is 135 minus 11.25 degrees), every 120 frames at speed
		/// 0.6.
		/// </summary>
		private IEnumerator CheckerboardPattern()
		{
			int crossDirs = 4;
			float step = -0.3926991f;
			for (; ; )
			{
				for (int i = 0; i <= crossDirs; i++)
				{
					CataclysmBullet.Spawn(this, 2.3561945f + step * i, 0.6f);
				}
				yield return 120;
				for (int i = 0; i < crossDirs; i++)
				{
					CataclysmBullet.Spawn(this, 2.159845f + step * i, 0.6f);
				}
				yield return 120;
			}
		}
		/// <summary>
		/// A tween sweeps the aim from dirA to dirB with the given easing, firing one bullet every
		/// sep frames; the timer starts at 0, so the first bullet leaves on the first update.
		/// Example: 180 frames with sep 10 gives about 18 bullets.
		/// </summary>
		private void BulletTween(float dirA, float dirB, float speed, int time, Ease.Easer ease, int sep = 10)
		{
			float timer = 0f;
			Monocle.Tween tween = Tween.Create(Tween.TweenMode.Oneshot, ease, time, true);
			tween.OnUpdate = delegate (Monocle.Tween t)
			{
				timer -= Engine.TimeMult;
				if (timer <= 0f)
				{
					timer += (float)sep;
					Bullet(MathHelper.Lerp(dirA, dirB, t.Eased), speed);
				}
			};
			Add(tween);
		}
		private void BulletTweenMirror(float dirA, float dirB, float speed, int time, Ease.Easer ease, int sep = 10)
		{
			float timer = 0f;
			Monocle.Tween tween = Tween.Create(Tween.TweenMode.Oneshot, ease, time, true);
			tween.OnUpdate = delegate (Monocle.Tween t)
			{
				timer -= Engine.TimeMult;
				if (timer <= 0f)
				{
					timer += (float)sep;
					float dir = MathHelper.Lerp(dirA, dirB, t.Eased);
					// Within 3 degrees of straight down the pair would overlap, so only one bullet
					// fires; otherwise dir is reflected across straight down, so pi/4 pairs with
					// 3pi/4.
					if (Calc.AbsAngleDiff(dir, 1.5707964f) <= 0.05235988f)
					{
						Bullet(1.5707964f, speed);
						return;
					}
					Bullet(dir, speed);
					Bullet(1.5707964f - (dir - 1.5707964f), speed);
				}
			};
			Add(tween);
		}
		private void Bullet(float dir)
		{
			CataclysmBullet.Spawn(this, dir);
		}
		private void Bullet(float dir, float speed)
		{
			CataclysmBullet.Spawn(this, dir, speed);
		}
		private void Missile(float dir, bool sfx = true)
		{
			if (sfx)
			{
				Sounds.en_finalbossShootMissile.Play(160f, 1f);
			}
			// Missiles start at the eye's centre.
			Level.Add(new CataclysmMissile(Position, dir));
		}
		/// <summary>
		/// Called at the start of each volley; the attack loops restore moveMult to 1 afterward.
		/// </summary>
		private void SlowDown()
		{
			moveMult = 0.3f;
			Speed *= 0.5f;
		}
		/// <summary>
		/// Returns at once when no destroyer is pending; otherwise it waits for the destroyer and
		/// clears the field so later waits do not block.
		/// </summary>
		private IEnumerator WaitForBulletDestroyer()
		{
			if (bulletDestroyer != null)
			{
				while (!bulletDestroyer.Finished)
				{
					yield return null;
				}
				bulletDestroyer = null;
			}
			yield break;
		}
		/// <summary>
		/// Difficulty 0 has one threshold at half health; the others start at two thirds. Example:
		/// 15 max health gives 10.
		/// </summary>
		private void InitHealthThreshold()
		{
			if (Difficulty == 0)
			{
				nextHealthThreshold = MaxHealth / 2;
				return;
			}
			nextHealthThreshold = MaxHealth * 2 / 3;
		}
		/// <summary>
		/// Difficulty 0 goes straight to 0; the others step from two thirds to one third, then to
		/// 0. Example at 18 health: 12, then 12 &gt; 9 gives 6, then 6 &gt; 9 fails and gives 0.
		/// </summary>
		private void FindNextHealthThreshold()
		{
			if (Difficulty == 0)
			{
				nextHealthThreshold = 0;
				return;
			}
			if (nextHealthThreshold > MaxHealth / 2)
			{
				nextHealthThreshold = MaxHealth / 3;
				return;
			}
			nextHealthThreshold = 0;
		}
		private void DoChargeTween()
		{
			pupil.Play("charge");
			chargeTween.Start();
			Sounds.en_finalbossChargeUp.Play(160f, 1f);
		}
		/// <summary>
		/// Undoes DoChargeTween: the pupil rate and animation, the tint, the tween and the sound.
		/// The pupil wiggles only if the charge had shrunk it.
		/// </summary>
		private void ResetCharge()
		{
			pupil.Rate = 1f;
			pupil.Play("idle");
			eyeball.Color = Color.White;
			chargeTween.Active = false;
			Sounds.en_finalbossChargeUp.Stop(true);
			if (pupil.Scale != Vector2.One)
			{
				pupil.Scale = Vector2.One;
				pupilWiggler.Start();
			}
		}
		/// <summary>
		/// Shuts the eye; the shield box becomes both collider and target box, so arrows and
		/// players meet the shell.
		/// </summary>
		private void Close(bool death = false)
		{
			if (!death)
			{
				// The sound plays only when the eye was open, so closing an already closed eye
				// stays quiet.
				if (open)
				{
					Sounds.en_finalbossEyeClose.Play(160f, 1f);
				}
				pupil.Play("close");
				ResetCharge();
			}
			body.Play("close");
			Collider = (TargetCollider = shieldCollider);
			open = false;
			Seek = false;
			CanHurt = false;
			bodyWiggler.Start();
		}
		private void Open()
		{
			body.Play("open");
			pupil.Play("open");
			Collider = normalCollider;
			TargetCollider = normalTargetCollider;
			open = true;
			// Seek follows Alive, so a boss that is no longer alive stays unseekable.
			Seek = Alive;
			CanHurt = true;
			// Drops any orbs still tracked; IdleSafeCoroutine fills the list again.
			orbs.Clear();
			bodyWiggler.Start();
		}
		/// <summary>
		/// Picks targetPlayer from the living players in random order, with lastTarget moved to the
		/// end so someone else is tried first. In the open state with several players, anyone above
		/// Y 120 and between X 120 and 200 is taken; failing that, the first player in line of
		/// sight; failing that, the first in the list when takeHidden is set, otherwise null.
		/// </summary>
		private void UpdateTarget(bool takeHidden)
		{
			targetCheckList.Clear();
			Player player;
			foreach (Entity entity in Level.Players)
			{
				player = (Player)entity;
				if (!player.Dead)
				{
					targetCheckList.Add(player);
				}
			}
			if (targetCheckList.Count > 0)
			{
				Calc.Shuffle<Player>(targetCheckList);
				if (this.lastTarget != null && targetCheckList.Count > 1 && targetCheckList.Contains(this.lastTarget))
				{
					targetCheckList.Remove(this.lastTarget);
					targetCheckList.Add(this.lastTarget);
				}
				if (State == 2 && targetCheckList.Count > 1)
				{
					foreach (Player candidate in targetCheckList)
					{
						if (candidate.Y < 120f && candidate.X > 120f && candidate.X < 200f)
						{
							targetPlayer = candidate;
							this.lastTarget = candidate;
							return;
						}
					}
				}
				foreach (Player candidate in targetCheckList)
				{
					if (CanSeePlayer(candidate))
					{
						targetPlayer = candidate;
						this.lastTarget = candidate;
						return;
					}
				}
				if (takeHidden)
				{
					if (targetCheckList.Count > 0)
					{
						targetPlayer = targetCheckList[0];
						this.lastTarget = targetPlayer;
					}
					else
					{
						targetPlayer = null;
					}
				}
				else
				{
					targetPlayer = null;
				}
				return;
			}
			targetPlayer = null;
		}
		/// <summary>
		/// Fires only while the eye is open and the 8x8 box at its centre is free of solids. The
		/// eye recoils at speed 2 away from the player, and the laser leaves from the rounded
		/// position.
		/// </summary>
		private void Shoot(Player player)
		{
			if (open && !Level.CollideCheck(new Rectangle((int)X - 4, (int)Y - 4, 8, 8), GameTags.Solid))
			{
				Sounds.en_finalbossShootArrow.Play(160f, 1f);
				Vector2 position = Calc.Round(Position);
				shakeCounter = 10f;
				Vector2 position2 = player.Position;
				Speed = Calc.SafeNormalize(position - position2, 2f);
				Level.Add(Arrow.Create(ArrowTypes.Laser, this, position, Calc.Angle(position2 - position), null, null));
			}
		}
		private void ShootSpread(Player player, float rotate)
		{
			if (open && !Level.CollideCheck(new Rectangle((int)X - 4, (int)Y - 4, 8, 8), GameTags.Solid))
			{
				Sounds.en_finalbossShootArrow.Play(160f, 1f);
				Vector2 position = Calc.Round(Position);
				shakeCounter = 10f;
				Vector2 position2 = player.Position;
				Speed = Calc.SafeNormalize(position - position2, 2f);
				Level.Add(Arrow.Create(ArrowTypes.Laser, this, position, Calc.Angle(position2 - position) + rotate, null, null));
			}
		}
		/// <summary>
		/// Two lasers, rotated plus and minus rotate from the aim line.
		/// </summary>
		private void ShootDoubleSpread(Player player, float rotate)
		{
			if (open && !Level.CollideCheck(new Rectangle((int)X - 4, (int)Y - 4, 8, 8), GameTags.Solid))
			{
				Sounds.en_finalbossShootArrow.Play(160f, 1f);
				Vector2 position = Calc.Round(Position);
				shakeCounter = 10f;
				Vector2 position2 = player.Position;
				Speed = Calc.SafeNormalize(position - position2, 2f);
				Level.Add(Arrow.Create(ArrowTypes.Laser, this, position, Calc.Angle(position2 - position) + rotate, null, null));
				Level.Add(Arrow.Create(ArrowTypes.Laser, this, position, Calc.Angle(position2 - position) - rotate, null, null));
			}
		}

		public override void Update()
		{
			// Resets the shared bullet-sound flag each frame, ahead of base.Update.
			CataclysmBullet.SoundPlayed = false;
			base.Update();
			// During a slam the tween drives Position and scale, so both easing the scale back and
			// steering are skipped.
			if (!slamTween.Active)
			{
				body.Scale = Calc.Approach(body.Scale, Vector2.One, 0.05f * Engine.TimeMult);
			}
			if (!slamTween.Active)
			{
				Vector2 target;
				// The target is moveTo plus a sine drift, smaller while exploding (6 by 4) than in
				// the other states (16 by 8).
				if (State == 3)
				{
					target = moveTo + new Vector2(6f * moveSine.Value, 4f * moveSine.TwoValue);
				}
				else
				{
					target = moveTo + new Vector2(16f * moveSine.Value, 8f * moveSine.TwoValue);
				}
				// Knock-back of at least 0.5 speed (0.25 squared) is damped first. Below that, the
				// eye steers toward the target at 0.5 times moveMult until it is within 5 pixels
				// (25 squared), then eases to a stop.
				if (Speed.LengthSquared() >= 0.25f)
				{
					Speed = Calc.Approach(Speed, Vector2.Zero, 0.3f * Engine.TimeMult);
				}
				else if ((Position - target).LengthSquared() > 25f)
				{
					Speed = Calc.Approach(Speed, Calc.SafeNormalize(target - Position, 0.5f * moveMult), 0.05f * Engine.TimeMult);
				}
				else
				{
					Speed = Calc.Approach(Speed, Vector2.Zero, 0.05f * Engine.TimeMult);
				}
			}
			// While the counter runs the offset is random, and it is zeroed when the counter ends;
			// Render applies it.
			if (shakeCounter > 0f)
			{
				shakeCounter -= Engine.TimeMult;
				if (shakeCounter <= 0f)
				{
					shakeOffset = Vector2.Zero;
				}
				else
				{
					shakeOffset = Calc.Range(Calc.Random, -Vector2.One * 2f, Vector2.One * 4f);
				}
			}
			// Hurt sets a 30-frame flash; the eye or heart overlay toggles every 3 frames and is
			// hidden when the flash ends.
			if (flashCounter > 0f)
			{
				flashCounter -= Engine.TimeMult;
				if (flashCounter <= 0f)
				{
					flashInterval = 0f;
					heartFlash.Visible = false;
					eyeballFlash.Visible = false;
				}
				else
				{
					flashInterval -= Engine.TimeMult;
					if (flashInterval <= 0f)
					{
						flashInterval = 3f;
						if (heart)
						{
							heartFlash.Visible = !heartFlash.Visible;
						}
						else
						{
							eyeballFlash.Visible = !eyeballFlash.Visible;
						}
					}
				}
			}
			// Keeps the body inside 20 to 300 across and 20 to 220 down, reflecting speed at 60
			// percent on contact.
			if (Left < 20f)
			{
				Left = 20f;
				Speed.X = Speed.X * -0.6f;
			}
			else if (Right > 300f)
			{
				Right = 300f;
				Speed.X = Speed.X * -0.6f;
			}
			if (Top < 20f)
			{
				Top = 20f;
				Speed.Y = Speed.Y * -0.6f;
			}
			else if (Bottom > 220f)
			{
				Bottom = 220f;
				Speed.Y = Speed.Y * -0.6f;
			}
			// The gaze eases toward the target player if there is one, otherwise toward
			// targetLook, and the pupil offset stretches it 7.5 across by 5 down.
			Vector2 lookTarget;
			if (targetPlayer != null)
			{
				lookTarget = Calc.SafeNormalize(targetPlayer.Position - Position);
			}
			else
			{
				lookTarget = targetLook;
			}
			look = Calc.Approach(look, lookTarget, 0.1f * Engine.TimeMult);
			pupil.Position = look * new Vector2(7.5f, 5f);
		}
		/// <summary>
		/// The wiggle scale and shake offset are applied only while drawing, then restored, so
		/// movement and collisions use the real values.
		/// </summary>
		public override void Render()
		{
			Vector2 scale = body.Scale;
			body.Scale *= 1f + 0.1f * bodyWiggler.Value;
			if (heart)
			{
				heartFade.Scale = body.Scale;
				// Heart body frames from 20 upward set heartFlash frames from 0, keeping the flash
				// overlay on the matching frame.
				if (body.CurrentFrame >= 20)
				{
					heartFlash.CurrentFrame = body.CurrentFrame - 20;
				}
			}
			Position += shakeOffset;
			base.Render();
			Position -= shakeOffset;
			body.Scale = scale;
		}
		/// <summary>
		/// Returns false for both platform types, so the boss never counts as riding a JumpThru or
		/// a Solid.
		/// </summary>
		public override bool IsRiding(JumpThru jumpThru)
		{
			return false;
		}
		public override bool IsRiding(Solid solid)
		{
			return false;
		}
		public override bool OnArrowHit(Arrow arrow)
		{
			// When the eye is closed outside the heart stage, or in the exploding state, arrows
			// bounce off and the hit returns false.
			if ((!open && !heart) || State == 3)
			{
				Sounds.en_finalbossShieldedHit.Play(160f, 1f);
				arrow.EnterFallModeBounceFrom(Position, false);
				bodyWiggler.Start();
				return false;
			}
			base.OnArrowHit(arrow);
			if (heart)
			{
				// In the heart stage a hit pushes the heart sideways, perpendicular to the arrow,
				// in a random direction.
				Speed += Calc.Perpendicular(arrow.Speed) * (float)Calc.Choose<int>(Calc.Random, new int[]
				{
					-1,
					1
				});
			}
			Speed *= 0.5f;
			// From the exploding state on, non-laser arrows are removed instead of sticking; every
			// other arrow goes into the cushion.
			if (State >= 3 && arrow.ArrowType != ArrowTypes.Laser)
			{
				arrow.RemoveSelf();
			}
			else
			{
				arrows.AddArrow(arrow, 5f, false);
			}
			return true;
		}
		protected override void OnPlayerBounce(Player player)
		{
			// Pushes the player by how far off centre they landed: 8 or more pixels gives speed 3,
			// 3 to under 8 gives 2, and within 3 pixels their speed is left alone. Example: 5
			// pixels to the left sets -2.
			if (player.X <= X - 8f)
			{
				player.Speed.X = -3f;
			}
			else if (player.X <= X - 3f)
			{
				player.Speed.X = -2f;
			}
			else if (player.X >= X + 8f)
			{
				player.Speed.X = 3f;
			}
			else if (player.X >= X + 3f)
			{
				player.Speed.X = 2f;
			}
			base.OnPlayerBounce(player);
			// The eye is shoved the other way at speed 3, toward a random side when exactly
			// centred, and waitingToClose makes the open state shut it.
			Speed.X = (float)Math.Sign(X - player.X) * 3f;
			if (Speed.X == 0f)
			{
				Speed.X = Calc.Choose<float>(Calc.Random, new float[]
				{
					-3f,
					3f
				});
			}
			Speed.Y = 0.4f;
			waitingToClose = true;
		}
		/// <summary>
		/// Touching the boss hurts the player after the base handling, with the shielded-hit sound
		/// and a wiggle.
		/// </summary>
		protected override void OnPlayerTouch(Player player)
		{
			base.OnPlayerTouch(player);
			Sounds.en_finalbossShieldedHit.Play(160f, 1f);
			player.Hurt(DeathCause.Enemy, Position, -1, null);
			bodyWiggler.Start();
		}
		public override void OnPlayerCollide(Player player)
		{
			// While shielded, or from the exploding state on, contact hurts the player unless they
			// are above the centre and moving upward, in which case nothing happens here.
			if (!open || State >= 3)
			{
				if (player.Y > Y || player.Speed.Y >= 0f)
				{
					Sounds.en_finalbossShieldedHit.Play(160f, 1f);
					player.Hurt(DeathCause.Enemy, Position, -1, null);
					Speed = Calc.SafeNormalize(Position - player.Position, 1f);
					bodyWiggler.Start();
					return;
				}
			}
			else
			{
				base.OnPlayerCollide(player);
			}
		}
		public override void Hurt(Vector2 force, int damage, int killerIndex, Arrow arrow = null, Explosion explosion = null, ShockCircle shock = null)
		{
			// Damage counts only while the eye is open or in the heart stage; shielded hits just
			// push the eye with half the force.
			if (heart || open)
			{
				base.Hurt(force, damage, killerIndex, arrow, explosion, shock);
				shakeCounter = 30f;
				bodyWiggler.Start();
				flashCounter = 30f;
				if (heart)
				{
					Sounds.en_finalbossHeartHurt.Play(160f, 1f);
					heartSymbolTween.Start();
					// DeadCoroutine ends the heart stage when this reaches 0.
					heartHealth--;
					return;
				}
				Sounds.en_finalbossHurt.Play(160f, 1f);
				return;
			}
			else
			{
				Sounds.en_finalbossShieldedHit.Play(160f, 1f);
				bodyWiggler.Start();
				Speed = force * 0.5f;
			}
		}
		/// <summary>
		/// Rather than dying, the eye sets its health to 0, drops the midway treasure and enters
		/// the exploding state; the fight ends only after the heart stage.
		/// </summary>
		public override void Die(int killerIndex, Arrow arrow = null, Explosion explosion = null, ShockCircle shock = null)
		{
			Health = 0;
			SpawnMidwayTreasure();
			State = 3;
		}
	}
}
