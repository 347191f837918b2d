/*
 * Breakable floating gem that reacts to arrows. While whole it drifts on a slow sine path, and
 * each hit adds a push along the arrow's velocity that fades out. The first hit cracks it; the
 * second plays a break animation whose end schedules an explosion 60 frames later. Explode hides
 * the gem and shows two halves, which Update then spreads, tilts and fades until their alpha
 * reaches zero.
 */
using System;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace TowerFall
{
	public class Gem : Actor
	{
		// Constants
		private const float WAVE = 0.12f;
		private const float ACCEL = 1f;
		private const float FRIC = 0.01f;

		// Members
		private int health = 2;
		private SineSprite<int> sprite;
		private Image leftImage;
		private Image rightImage;
		private SineWave sine;
		private Vector2 speed;
		private Vector2 addSpeed;
		/// <summary>
		/// Scales the push after a hit: a hit sets it to 1 and it falls by 1/90 per frame, so the
		/// push lasts 90 frames and eases out through CubeIn.
		/// </summary>
		private float hitMult;
		private SineWave hitSine;
		private Vector2 sidesSpeed;
		private float sidesAlpha = 1;
		private float startAlpha;


		public Gem(Vector2 position)
			: base(position)
		{
			EnableTarget(false, 0, Allegiance.Neutral);

			Collider = new Hitbox(18, 24, -9, -12);

			Add(sprite = new SineSprite<int>(TFGame.Atlas["gems/normal"], 18, 24, 0));
			sprite.CurrentFrame = 0;
			sprite.Add(0, 0.4f, false, 2, 2, 2, 2, 3, 4, 5, 5);
			sprite.CenterOrigin();
			sprite.OnAnimationComplete = AnimationComplete;
			sprite.Amplitude = 0;

			Add(leftImage = new Image(TFGame.Atlas["gems/normalLeft"]));
			leftImage.Origin = new Vector2(leftImage.Width, leftImage.Height / 2);
			leftImage.Visible = false;

			Add(rightImage = new Image(TFGame.Atlas["gems/normalRight"]));
			rightImage.Origin = new Vector2(0, rightImage.Height / 2);
			rightImage.Visible = false;

			Add(sine = new SineWave(240));
			sine.StartUp();

			Add(hitSine = new SineWave(30));
		}

		public Gem(XmlElement xml)
			: this(Calc.Position(xml))
		{
		}

		public override void Added()
		{
			base.Added();
			startAlpha = 1;
			sprite.Color = Color.White * startAlpha;
			leftImage.Color = Color.White * startAlpha;
			rightImage.Color = Color.White * startAlpha;
		}

		public override void Update()
		{
			base.Update();

			// The halves become visible only in Explode, so this branch runs from then on, and its
			// steps come less often as the halves fade, through UpdateInterval.
			if (leftImage.Visible && Level.OnInterval(UpdateInterval))
			{
				rightImage.Position += sidesSpeed;
				leftImage.Position += new Vector2(-sidesSpeed.X, sidesSpeed.Y);
				// Horizontal speed relaxes from 3 toward 0.1 while vertical speed grows by 0.003 a
				// step, so the halves slow and sag; alpha falls by 0.015 a step, about 67 steps
				// from 1 to 0.
				sidesSpeed.X = MathHelper.Lerp(sidesSpeed.X, 0.1f, 0.1f);
				sidesSpeed.Y += 0.003f;
				sidesAlpha = Calc.Approach(sidesAlpha, 0, 0.015f);
				leftImage.Color = rightImage.Color = Color.White * (startAlpha * sidesAlpha);
				leftImage.Rotation = (Ease.SineOut(1 - sidesAlpha) * (float)Math.PI) * 0.25f;
				rightImage.Rotation = (Ease.SineOut(1 - sidesAlpha) * (float)-Math.PI) * 0.25f;

				if (sidesAlpha <= 0)
					FinishTower();
			}
			else if (sprite.Visible)
			{
				sprite.Amplitude = MathHelper.Lerp(sprite.Amplitude, 0, 0.02f);
				speed.X = sine.Value * WAVE;
				speed.Y = sine.TwoValue * WAVE;

				if (hitMult > 0)
				{
					hitMult = Calc.Approach(hitMult, 0, 1 / 90f);
					Move(speed + addSpeed * hitSine.Value * Ease.CubeIn(hitMult));
				}
				else
				{
					Move(speed);
					// Once cracked, the sprite jitters by up to 2 pixels, with chance 0.3 at
					// health 1 and 0.6 at health 0 while the break animation plays.
					if (health < 2 && Calc.Chance(Calc.Random, 0.6f - 0.3f * health))
						sprite.Position = new Vector2(Calc.Range(Calc.Random, -2, 2), Calc.Range(Calc.Random, -2, 2));
				}
			}
		}

		private int UpdateInterval
		{
			get
			{
				// Steps thin out as the halves fade: every frame while alpha is 0.8 or more, every
				// second frame from 0.5, every third frame below that.
				if (sidesAlpha < 0.5f)
					return 3;
				else if (sidesAlpha < 0.8f)
					return 2;
				return 1;
			}
		}

		public override bool OnArrowHit(Arrow arrow)
		{
			base.OnArrowHit(arrow);

			health--;
			// The first hit shows the next, cracked frame; the second stops further collisions and
			// plays the break animation, whose completion leads to Explode.
			if (health == 0)
			{
				Collidable = false;
				sprite.Play(0);
				Level.ScreenShake(-1);
			}
			else
			{
				Level.ScreenShake(10);
				sprite.CurrentFrame++;
			}

			sprite.Amplitude = 5;
			Flash(30);

			addSpeed = arrow.Speed;
			hitSine.StartUp();
			hitMult = 1;

			// The arrow bounces off, so one shot is one hit.
			arrow.EnterFallMode();
			return true;
		}

		private void AnimationComplete(Sprite<int> sprite)
		{
			Alarm.Set(this, 60, Explode, Alarm.AlarmMode.Oneshot);
		}

		private void Explode()
		{
			Level.EndScreenShake();
			sprite.Visible = false;
			leftImage.Visible = rightImage.Visible = true;
			leftImage.Position = rightImage.Position = sprite.Position;
			sidesSpeed = new Vector2(3, 0);
			Flash(90);
		}

		private void FinishTower()
		{
		}
	}
}
