/*
 * Plays a scripted sequence for a freed archer drawn with character index 4's body, head, bow and
 * hair. The Sequence coroutine drives the state: it hovers, fires up to four arrows at players
 * with a clear line of sight, drops until landing into a duck, then vanishes. Each frame, Update
 * applies the vertical motion for the current state and chooses animations. The level is held from
 * ending from Added until the sequence allows it again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class WhiteArcherFreed : Actor
	{
		private enum States
		{
			Hover,
			Shooting,
			Drop,
			Duck
		}

		/// <summary>
		/// Selects this character's sprites, aimer frame, dash particles and sounds throughout the
		/// class.
		/// </summary>
		private const int CHAR_INDEX = 4;

		private PlayerHair hair;
		private Sprite<int> aimer;
		private Sprite<string> bodySprite;
		private Sprite<string> headSprite;
		private Sprite<string> bowSprite;
		private States state;
		/// <summary>
		/// Head height per body animation frame, read from the body sprite XML and indexed by the
		/// body's current frame when placing the head and hair.
		/// </summary>
		private int[] headYOrigins;
		private int bowY;
		private int bowDownY;

		private float vSpeed;
		private Action<Solid> onCollideV;

		public WhiteArcherFreed(Vector2 position)
			: base(position)
		{
			this.Tag(GameTags.LightSource);
			this.LightRadius = 30f;

			this.Allegiance = Allegiance.Neutral;

			// Collisions
			this.Collider = new Hitbox(8f, 14f, -4f, -6f);

			// Depth
			this.Depth = -90;

			// Hair
			this.hair = new PlayerHair(this, Vector2.Zero, 1f);
			this.Add(this.hair);

			// Aimer
			this.aimer = TFGame.SpriteData.GetSpriteInt("PlayerAimers");
			this.aimer.Visible = false;
			this.aimer.Position = Player.ArrowOffset;
			this.aimer.Play(CHAR_INDEX, false);
			this.Add(this.aimer);

			// Body
			this.bodySprite = TFGame.SpriteData.GetSpriteString("PlayerBody" + CHAR_INDEX);
			this.bodySprite.Play("dodge");
			this.bodySprite.Rate = 0.3f;
			// Starts stretched vertically. Update eases the scale back to 1 at 0.01 per frame,
			// which takes about 40 frames.
			this.bodySprite.Scale.Y = 1.4f;
			this.Add(this.bodySprite);
			this.headYOrigins = Calc.ReadCSVInt(TFGame.SpriteData.GetXML("PlayerBody" + CHAR_INDEX)["HeadYOrigins"].InnerText);

			// Head
			this.headSprite = TFGame.SpriteData.GetSpriteString("PlayerHeadNoHat" + CHAR_INDEX);
			this.headSprite.Play("idle", 0);
			this.Add(this.headSprite);

			// Bow
			this.bowSprite = TFGame.SpriteData.GetSpriteString("PlayerBow" + CHAR_INDEX);
			this.SetBowRotation(0);
			this.bowY = (int)this.bowSprite.Y;
			this.bowDownY = Calc.ChildInt(TFGame.SpriteData.GetXML("PlayerBow" + CHAR_INDEX), "DownY");
			this.Add(this.bowSprite);

			// One delegate instance is kept so the Drop state can pass it to MoveV every frame.
			this.onCollideV = OnCollideV;

			// State
			this.vSpeed = -2f;
			this.Add(new Coroutine(Sequence()));

			// Sound
			Sounds.event_whiteArcher_yallBeTrippin.Play(160f);
		}

		public override void Added()
		{
			base.Added();
			// Keeps the round from ending while the scene plays; Sequence sets it back to true
			// before removal.
			this.Level.CanEnd = false;
		}

		public override void Update()
		{
			base.Update();

			switch (this.state)
			{
				case States.Hover:
					this.vSpeed = Math.Min(0.3f, this.vSpeed + 0.05f * Engine.TimeMult);
					this.MoveV(this.vSpeed);
					break;

				case States.Shooting:
					// While shooting, the archer slows and drifts upward, approaching -0.3.
					this.vSpeed = Math.Max(-0.3f, this.vSpeed - 0.05f * Engine.TimeMult);
					this.MoveV(this.vSpeed);
					break;

				case States.Drop:
					this.vSpeed = Math.Min(this.vSpeed + 0.15f * Engine.TimeMult, 2.8f);
					// The landing callback is passed only while dropping, so the switch to Duck
					// can happen only from this state.
					this.MoveV(this.vSpeed, this.onCollideV);
					break;

				default: break;
			}

			this.Level.Particles.Emit(Particles.Dash[CHAR_INDEX], 2, this.Position, new Vector2(4f, 5f));

			if (this.state != States.Drop)
			{
				// The hair is pushed along the facing direction and upward, except during the
				// drop.
				this.hair.AddSpeed(new Vector2(this.bodySprite.Scale.X, -1f));
			}

			this.hair.Position.X = -this.bodySprite.Scale.X * 3f;
			// The hair follows the head, whose height is the per-frame origin scaled by the
			// current vertical stretch.
			this.hair.Position.Y = 12f - (this.headYOrigins[this.bodySprite.CurrentFrame] * this.bodySprite.Scale.Y);
			this.bodySprite.Scale.Y = Calc.Approach(this.bodySprite.Scale.Y, 1f, 0.01f * Engine.TimeMult);

			if (this.state == States.Duck)
			{
				this.bowSprite.Visible = false;
				this.bodySprite.Play("duck");
			}
			else if (this.state == States.Hover)
			{
				this.bowSprite.Visible = true;
				this.bodySprite.Play("fall");
			}
			else
			{
				this.bowSprite.Visible = true;
				this.bodySprite.Play("fall");
			}

			this.headSprite.Origin.Y = this.headYOrigins[this.bodySprite.CurrentFrame] * this.bodySprite.Scale.Y;
			if (this.state == States.Duck)
			{
				this.headSprite.Play("duck");
			} else if (this.state == States.Hover) {
				this.headSprite.Play("lookBack");
			} else {
				this.headSprite.Play("idle");
			}
		}

		public override void Render()
		{
			if (this.aimer.Visible)
			{
				this.aimer.DrawOutline();
			}
			this.hair.RenderOutline();
			this.headSprite.DrawOutline();
			this.bodySprite.DrawOutline();
			this.bowSprite.DrawOutline();
			base.Render();
		}

		private void SetBowRotation(float aimDirection)
		{
			this.aimer.Rotation = aimDirection;
			// An aim into the left half flips the bow and adds pi, so the sprite is mirrored
			// instead of drawn upside down. An aim of pi gives scale -1 and rotation 2pi.
			if (aimDirection >= 1.57079637f || aimDirection < -1.57079637f)
			{
				this.bowSprite.Scale.X = -1f;
				this.bowSprite.Rotation = aimDirection + 3.14159274f;
				return;
			}
			this.bowSprite.Scale.X = 1f;
			this.bowSprite.Rotation = aimDirection;
		}

		private void OnCollideV(Solid solid)
		{
			this.vSpeed = 0f;
			this.state = States.Duck;
			Sounds.char_land[CHAR_INDEX].Play(this.X);
			// A landing squash to 0.6 that Update eases back toward 1.
			this.bodySprite.Scale.Y = 0.6f;
		}

		private IEnumerator Sequence()
		{
			yield return 120;
			this.state = States.Shooting;
			List<Player> validTargets = this.Level.Layers[0].GetList<Player>();
			for (int i = 0; i < validTargets.Count; i++)
			{
				// Drops any player whose line from this archer's arrow point is blocked by a
				// solid, with screen wrap taken into account.
				if (WrapMath.WrapLineHit(this.Level, GameTags.Solid, this.Position + Player.ArrowOffset, validTargets[i].Position + Player.ArrowOffset))
				{
					validTargets.RemoveAt(i);
					// Stepping back rechecks the element that shifted into index i after the
					// removal.
					i--;
				}
			}
			if (validTargets.Count > 0)
			{
				for (int i = 0; i < 4; i++)
				{
					// Four shots are shared round-robin among the visible targets: with 3 targets
					// the order is 0, 1, 2, 0. With no targets, the shooting is skipped but the
					// hover-to-drop timeline still runs.
					Player target = validTargets[i % validTargets.Count];
					float angle = WrapMath.WrapAngle(this.Position + Player.ArrowOffset, target.Position + Player.ArrowOffset);
					// The snapped 45° angle is only for the bow and aimer display; the arrow
					// itself is fired at the exact angle.
					float snap = Calc.Snap(angle, MathHelper.PiOver4);
					
					Sounds.char_aim[CHAR_INDEX].Play(this.X);
					this.aimer.Visible = true;
					this.SetBowRotation(snap);
					
					this.bowSprite.Play("drawn");
					// Faces the target using the wrapped horizontal difference; a target at the
					// same X gives a sign of 0.
					this.headSprite.Scale.X = this.bodySprite.Scale.X = (float)Math.Sign(WrapMath.DiffX(this.X, target.X));
					yield return 4;
					
					Sounds.char_fireArrow[CHAR_INDEX].Play(this.X);
					Arrow arrow = Arrow.Create(ArrowTypes.Normal, this, this.Position + Player.ArrowOffset, angle, CHAR_INDEX);
					this.Level.Add(arrow);
					this.aimer.Visible = false;
					this.bowSprite.Play("idle");
					yield return 2;
				}
			}
			yield return 30;
			// After a 30 wait, the archer is drawn in front of more things and falls. After 40
			// more, the level may end. After 20 more, it poofs and removes itself.
			this.Depth -= 10;
			this.state = States.Drop;

			yield return 40;
			this.Level.CanEnd = true;

			yield return 20;
			Sounds.event_whiteArcherPoof.Play(160f);
			this.Level.ParticlesFG.Emit(Particles.WhiteArcherDisappear, 24, this.Position, new Vector2(4f, 6f));
			this.RemoveSelf();
			yield break;

		}
	}
}
