/*
 * Drives the level-wide orb effects from one Update call per frame: darkness, slow time, lava and
 * screen shifting. Darkness and slow time each use a start counter as a lead-in and an end counter
 * as the duration. Update checks the end counter before the start counter, so an effect already
 * running isn't started again. Engine.TimeRate, the wave screen effect and Screen.Offset are
 * shared with the rest of the game. At most one screen tween runs through spaceTween, and it takes
 * precedence over scroll velocity.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class OrbLogic
	{
		private const int SLOW_BASE = 300;
		/// <summary>
		/// Besides being the random add for slow time, this 60-tick value is reused for slow-motion
		/// kills, the delayed time orb, space lead-ins and the cancel tween.
		/// </summary>
		private const int SLOW_ADD = 60;
		private const float SPACE_SCROLL_SPEED = 0.7f;
		private const float SPACE_SCROLL_ACCEL = 0.02f;

		private Counter darknessStartCounter = new Counter();
		private Counter darknessEndCounter = new Counter();
		private bool darkened;
		/// <summary>
		/// Holds the lighting alpha from before darkness so EndDark can restore it.
		/// </summary>
		private float oldDarkAlpha;

		private Counter slowTimeStartCounter = new Counter();
		private Counter slowTimeEndCounter = new Counter();
		private float gameRateTarget = 1f;
		/// <summary>
		/// True while slow time is easing; during that time Update ties the wave amplitude to
		/// TimeRate, and EndSlow uses the flag to choose a gradual return over an instant one.
		/// </summary>
		private bool gameRateEase;

		private Counter spaceCounter = new Counter();
		private Vector2 targetSpaceSpeed;
		private Vector2 spaceSpeed;
		private Tween spaceTween;

		private LavaControl control;

		public OrbLogic(Level level)
		{
			Level = level;
		}

		public Level Level { get; private set; }

		public void Update()
		{
			// Orb of Darkness
			if (darknessEndCounter)
			{
				darknessEndCounter.Update();
				if (!darknessEndCounter)
				{
					EndDark();
				}
			}
			else if (darknessStartCounter)
			{
				darknessStartCounter.Update();
				if (!darknessStartCounter)
				{
					// With the AlwaysDark variant no end counter is set, so the darkness never
					// ends on its own.
					if (!Level.Session.MatchSettings.Variants.AlwaysDark)
					{
						darknessEndCounter.Set(Calc.Range(Calc.Random, 10 * 60, SLOW_BASE));
					}
					StartDark();
				}
			}

			// Orb of Time
			if (slowTimeEndCounter)
			{
				slowTimeEndCounter.Update();
				if (!slowTimeEndCounter)
				{
					EndSlow();
				}
			}
			else if (slowTimeStartCounter)
			{
				slowTimeStartCounter.Update();
				if (!slowTimeStartCounter)
				{
					// The SlowTime variant likewise leaves the end counter unset, so slow time
					// persists.
					if (!Level.Session.MatchSettings.Variants.SlowTime)
					{
						slowTimeEndCounter.Set(Calc.Range(Calc.Random, SLOW_BASE, SLOW_ADD));
					}
					StartSlow();
				}
			}

			// Game Rate
			Engine.TimeRate = Calc.Approach(Engine.TimeRate, gameRateTarget, 0.01f * Engine.TimeMult);
			Audio.SetPitchByGameRate(Engine.TimeRate);
			if (gameRateEase)
			{
				if (!SaveData.Instance.Options.RemoveSlowMotionWaveEffect)
				{
					// Amplitude maps TimeRate 1 to 0 and TimeRate 0.5 to 0.025; for example, a
					// TimeRate of 0.75 gives 0.0125.
					ScreenEffects.SineAmplitude = MathHelper.Lerp(0f, 0.025f, 1f - (Engine.TimeRate - 0.5f) / (1f - 0.5f));
				}
				if (Engine.TimeRate >= 1f)
				{
					gameRateEase = false;
				}
			}
			if (!SaveData.Instance.Options.RemoveSlowMotionWaveEffect) ScreenEffects.Update();

			// Orb of Space
			if (spaceCounter)
			{
				spaceCounter.Update();
				// Fires the space orb only when no scroll is active, because StartScroll also sets
				// spaceCounter while targetSpaceSpeed is nonzero.
				if (!spaceCounter && targetSpaceSpeed == Vector2.Zero) DoSpaceOrb();
			}
			if (spaceTween != null)
			{
				spaceTween.Update();
			}
			else if (targetSpaceSpeed != Vector2.Zero)
			{
				// Speed ramps by 0.02 per tick, so it reaches a scroll speed of 0.7 after 35 ticks
				// at TimeMult 1.
				spaceSpeed = Calc.Approach(spaceSpeed, targetSpaceSpeed, SPACE_SCROLL_ACCEL * Engine.TimeMult);
				Engine.Instance.Screen.Offset += spaceSpeed * Engine.TimeMult;
			}
		}

		public void CancelVariants()
		{
			// A value of 1 makes Update call EndSlow on its next pass.
			slowTimeEndCounter.Set(1);
			targetSpaceSpeed = Vector2.Zero;
			spaceCounter.Set(0);
			if (Engine.Instance.Screen.Offset != Vector2.Zero)
			{
				Vector2 start = Engine.Instance.Screen.Offset;
				Vector2 end = start;
				// Snaps the offset to multiples of the 320x240 screen before tweening back over 60
				// ticks.
				end.X = Calc.Snap(end.X, 320f);
				end.Y = Calc.Snap(end.Y, 240f);
				spaceTween = Tween.Create(Tween.TweenMode.Persist, Ease.CubeInOut, SLOW_ADD, true);
				spaceTween.OnUpdate = delegate(Tween t)
				{
					Engine.Instance.Screen.Offset = Vector2.Lerp(start, end, t.Eased);
				};
				spaceTween.OnComplete = delegate(Tween t)
				{
					spaceTween = null;
				};
				spaceTween.Start();
			}
		}

		public void DoDarkOrb()
		{
			if (Level.Ending) return;
			if (darknessEndCounter)
			{
				// If darkness is already running, the orb only adjusts the end counter through
				// SetMax instead of replaying the start sounds.
				darknessEndCounter.SetMax(Calc.Range(Calc.Random, 10 * 60, SLOW_BASE));
				return;
			}
			darknessStartCounter.Set(30);
		}
		public void StartDark()
		{
			// The guard keeps a repeated start from saving 1 as oldDarkAlpha and losing the
			// original value.
			if (!darkened)
			{
				darkened = true;
				oldDarkAlpha = Level.LightingLayer.TargetAlpha;
				Level.LightingLayer.TargetAlpha = 1f;
				Sounds.pu_shadowFalls.Play(160f, 1f);
				Sounds.pu_darkOrbCrickets.Play(160f, 1f);
			}
		}
		public void EndDark()
		{
			if (darkened)
			{
				darkened = false;
				Level.LightingLayer.TargetAlpha = oldDarkAlpha;
				Sounds.pu_shadowRecedes.Play(160f, 1f);
				Sounds.pu_darkOrbCrickets.Stop();
			}
		}

		public void DoSlowMoKill()
		{
			// The drop to half speed is immediate, and gameRateEase is false, so EndSlow snaps
			// TimeRate back to 1 after 60 ticks. Clearing the start counter drops any pending time
			// orb.
			Engine.TimeRate = 0.5f;
			gameRateEase = false;
			slowTimeEndCounter.Set(SLOW_ADD);
			slowTimeStartCounter.Set(0);
			Audio.SetPitchByGameRate(Engine.TimeRate);
		}
		public void DoTimeOrb(bool delay)
		{
			if (Level.Ending) return;
			if (slowTimeEndCounter)
			{
				slowTimeEndCounter.SetMax(Calc.Range(Calc.Random, SLOW_BASE, SLOW_ADD));
				return;
			}
			// A delayed orb waits 60 ticks before slowing; an immediate one waits 10.
			slowTimeStartCounter.Set(delay ? SLOW_ADD : 10);
		}
		public void StartSlow()
		{
			Sounds.pu_timeReturn.Stop();
			Sounds.pu_timeOrb.Play(160f, 1f);
			gameRateTarget = 0.5f;
			gameRateEase = true;
			if (!SaveData.Instance.Options.RemoveSlowMotionWaveEffect)
			{
				ScreenEffects.SineSpeed = 0.01f;
				ScreenEffects.SineFrequency = 6f;
				ScreenEffects.SineAmplitude = MathHelper.Lerp(0f, 0.025f, 1f - (Engine.TimeRate - 0.5f) / (1f - 0.5f));
			}
		}
		public void EndSlow()
		{
			// After orb slowdown, only the target changes and Update eases TimeRate back up; after
			// a slow-motion kill, the rate jumps straight to 1.
			if (gameRateEase)
			{
				Sounds.pu_timeReturn.Play(160f, 1f);
			}
			else
			{
				Engine.TimeRate = 1f;
			}
			gameRateTarget = 1f;
		}
		public void CancelSlowMo()
		{
			Engine.TimeRate = 1f;
			gameRateTarget = 1f;
			slowTimeStartCounter.Set(0);
			slowTimeEndCounter.Set(0);
			Audio.SetPitchByGameRate(Engine.TimeRate);
		}

		public void DoLavaOrb(int ownerIndex)
		{
			if (Level.Ending) return;
			// Only one pickup-mode LavaControl is tracked. Later orbs extend it until OnLavaFinish
			// clears the reference.
			if (control == null)
			{
				Level.Add(control = new LavaControl(LavaControl.LavaMode.Pickup, ownerIndex));
				return;
			}
			control.Extend(ownerIndex);
		}
		public void DoLavaVariant()
		{
			// Variant lava isn't stored in control, so it never receives Extend calls.
			Level.Add(new LavaControl(LavaControl.LavaMode.Variant, -1));
		}
		public void OnLavaFinish()
		{
			control = null;
		}

		public void DoSpaceOrb()
		{
			if (Level.Ending) return;

			Vector2 start = Engine.Instance.Screen.Offset;
			Vector2 end = start;
			// With OffsetWorld, the grid is shifted by half a screen. One full screen in a random
			// axis direction is then added, and the tween runs 360 ticks.
			end.X = Calc.Snap(end.X, 320f, Level.Session.MatchSettings.Variants.OffsetWorld ? (320f / 2) : 0);
			end.Y = Calc.Snap(end.Y, 240f, Level.Session.MatchSettings.Variants.OffsetWorld ? (240f / 2) : 0);
			end += Calc.Choose(Calc.Random,
				new Vector2(-320, 0), new Vector2(320, 0), new Vector2(0, -240), new Vector2(0, 240));
			spaceTween = Tween.Create(Tween.TweenMode.Persist, Ease.CubeInOut, 6 * SLOW_ADD, true);
			spaceTween.OnUpdate = delegate(Tween t)
			{
				Engine.Instance.Screen.Offset = Vector2.Lerp(start, end, t.Eased);
			};
			spaceTween.OnComplete = delegate(Tween t)
			{
				spaceTween = null;
			};
			spaceTween.Start();
		}
		public void DoSpaceOrbDelayed()
		{
			spaceCounter.Set(SLOW_ADD);
		}
		public void DoOffsetWorldVariant()
		{
			Vector2 start = Engine.Instance.Screen.Offset;
			// The target is an absolute half-screen diagonal, not an offset from start.
			Vector2 end = Calc.Choose(Calc.Random, 
				new Vector2(160f, 120f), new Vector2(-160f, 120f), new Vector2(160f, -120f), new Vector2(-160f, -120f));
			spaceTween = Tween.Create(Tween.TweenMode.Persist, Ease.CubeInOut, 90, true);
			spaceTween.OnUpdate = delegate(Tween t)
			{
				Engine.Instance.Screen.Offset = Vector2.Lerp(start, end, t.Eased);
			};
			spaceTween.OnComplete = delegate(Tween t)
			{
				spaceTween = null;
			};
			spaceTween.Start();
		}
		public void StartScroll()
		{
			StartScroll(Calc.Choose(Calc.Random, ScrollDirections.Right, 
				ScrollDirections.Left, ScrollDirections.Up, ScrollDirections.Down));
		}
		public void StartScroll(ScrollDirections direction)
		{
			switch (direction)
			{
				case ScrollDirections.Right:
					targetSpaceSpeed = Vector2.UnitX * SPACE_SCROLL_SPEED;
					break;
				case ScrollDirections.Left:
					targetSpaceSpeed = -Vector2.UnitX * SPACE_SCROLL_SPEED;
					break;
				case ScrollDirections.Up:
					targetSpaceSpeed = -Vector2.UnitY * SPACE_SCROLL_SPEED;
					break;
				case ScrollDirections.Down:
					targetSpaceSpeed = Vector2.UnitY * SPACE_SCROLL_SPEED;
					break;
			}
			// Update doesn't call DoSpaceOrb for this counter while targetSpaceSpeed is nonzero.
			spaceCounter.Set(SLOW_ADD);
		}
		public void EndScroll()
		{
			// Clears velocity and the pending counter, then eases back onto the grid over 90 ticks
			// with CubeOut.
			targetSpaceSpeed = Vector2.Zero;
			spaceSpeed = Vector2.Zero;
			spaceCounter.Set(0);
			Vector2 start = Engine.Instance.Screen.Offset;
			Vector2 end = start;
			end.X = Calc.Snap(end.X, 320f, Level.Session.MatchSettings.Variants.OffsetWorld ? (320f / 2) : 0);
			end.Y = Calc.Snap(end.Y, 240f, Level.Session.MatchSettings.Variants.OffsetWorld ? (240f / 2) : 0);
			spaceTween = Tween.Create(Tween.TweenMode.Persist, Ease.CubeOut, 90, true);
			spaceTween.OnUpdate = delegate(Tween t)
			{
				Engine.Instance.Screen.Offset = Vector2.Lerp(start, end, t.Eased);
			};
			spaceTween.OnComplete = delegate(Tween t)
			{
				spaceTween = null;
			};
			spaceTween.Start();
		}

		public enum ScrollDirections
		{
			Right, Left, Up, Down
		}
	}
}
