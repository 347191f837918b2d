/*
 * An idol pickup that travels from its spawn point to a target point, hovers until a player
 * touches it, and is then held by that player. While held, a countdown runs, and when it reaches
 * zero the idol is collected: it spawns a kill effect, floats upward and removes itself. If the
 * holder drops it first, the idol becomes a bouncing physics item that cannot be touched for a
 * short time. The private Mode field selects which of these behaviours Update runs, and the Player
 * property links the idol and its holder in both directions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class IdolPickup : Actor
	{
		private const int DROP_TIME = 40;
		private const int COLLECT_TIME = 239;
		public static readonly Color EffectColor = Calc.HexToColor("FCF353");
		public static readonly Color BodyColor = Calc.HexToColor("FCF353");

		private const float GRAVITY = 0.2f;
		private const float MAX_FALL = 2.8f;
		private const float BOUNCE = -0.7f;
		private const float FRICTION = 0.4f;
		private const float AIR_FRICTION = 0.005f;
		private const float BOUNCE_MIN = 0.6f;

		private Image image;
		private SineWave sine;
		private Vector2 speed;
		private Mode mode;
		
		/// <summary>
		/// The holder while the idol is held. Drop clears it, but Collect leaves it set so the kill
		/// effect can still read the holder.
		/// </summary>
		public Player Player { get; private set; }
		public int CollectTimer { get; private set; }

		public IdolPickup(Vector2 position, Vector2 targetPosition)
			: base(position)
		{
			Depth = Depths.Pickups;
			Collidable = false;
			ScreenWrap = true;
			Tag(GameTags.Pickup, GameTags.PlayerCollider, GameTags.Crushable);

			Collider = new Hitbox(8, 10, -4, -5);
			Add(image = new Image(Game.Atlas["pickups/idol"]));
			image.CenterOrigin();
			image.Color = BodyColor;
			Add(sine = new SineWave(120));

			// Over 30 frames the idol grows from zero scale to full size while moving from
			// position to targetPosition. The idol stays non-collidable until FinishUnpack runs.
			Tween unpack = new Tween(Tween.TweenMode.Oneshot, Ease.BackOut, 30, true);
			unpack.OnStart = unpack.OnUpdate = delegate(Tween t)
			{
				image.Scale = Vector2.One * t.Eased;
				Position = Vector2.Lerp(position, targetPosition, t.Eased);
			};
			unpack.OnComplete = FinishUnpack;
			Add(unpack);
		}

		public static Sprite<int> GetSprite()
		{
			Sprite<int> sprite = new Sprite<int>(Game.Atlas["pickups/coin"], 8, 10, 0);
			sprite.Add(0, 0.08f, new int[] { 0, 0, 0, 1, 2, 3, 4, 5, 6, 7 });
			sprite.Play(0, false);
			sprite.CenterOrigin();
			return sprite;
		}

		public override void Update()
		{
			base.Update();

			switch (mode)
			{
				case Mode.Pickup:
					image.Position = new Vector2(sine.Value * 3, (float)Math.Sin(sine.Counter * 2) * 3);
					break;
				case Mode.Held:
					// The countdown starts at COLLECT_TIME (239) in OnPlayerCollide, so Collect
					// fires on the 239th held frame unless Drop switches the mode first.
					CollectTimer--;
					if (CollectTimer == 0)
						Collect();
					break;
				case Mode.Item:
					float friction = AIR_FRICTION;
					if(CollideCheck(GameTags.Solid, Position + Vector2.UnitY))
					{
						// Ground friction applies only while resting on a solid with a nonzero
						// vertical speed. In every other case the smaller air friction is used.
						if(speed.Y != 0)
							friction = FRICTION;
					}
					else
						speed.Y = Calc.Approach(speed.Y, MAX_FALL, Math.Abs(speed.Y) <= 0.5f ? 0.080000006f : GRAVITY);

					speed.X = Calc.Approach(speed.X, 0, friction);
					Move(speed, CollideH, CollideV);
					break;
			}

			if (Visible && mode != Mode.Use)
			{
				// The trail emits a particle every 2 frames while a player holds the idol and
				// every 8 frames otherwise. No trail is emitted once the idol is being used.
				if ((Player && this.Level.OnInterval(2)) || this.Level.OnInterval(8))
					this.Level.Particles.Emit(Particles.IdolTrail, 1, Position, Vector2.One * 6);
			}
		}

		private void CollideH(Solid solid)
		{
			speed.X *= -1;
			Sounds.char_crownFall.Play(X);
		}

		private void CollideV(Solid solid)
		{
			// A ceiling hit reflects upward speed downward. A downward hit below BOUNCE_MIN stops
			// the idol; otherwise it rebounds at 70% strength, so 2.8 becomes -1.96.
			if (speed.Y < 0)
				speed.Y *= -1;
			else if (speed.Y < BOUNCE_MIN)
				speed.Y = 0;
			else
				speed.Y *= BOUNCE;

			Sounds.char_crownFall.Play(X);
		}

		public override void Render()
		{
			// The outline is drawn only when the image is fully opaque.
			if (image.Color.A == 255)
				image.DrawOutline(1);
			base.Render();
		}

		public override void OnPlayerCollide(Player player)
		{
			// Touches are ignored while another player holds the idol or while it is flashing
			// after a drop.
			if (Player != null || Flashing) return;

			StopFlashing();
			image.Position = Vector2.Zero;

			mode = Mode.Held;
			Player = player;
			player.CollectCoin(this);
			player.Idol = this;
			Visible = true;
			CollectTimer = COLLECT_TIME;

			Sounds.pu_coin.Play(X);
		}

		/// <summary>
		/// Requires a current holder. The idol is tossed up at -3.5 and sideways at 1.5 in the
		/// direction dir, and it cannot be picked up again until the 40-frame flash ends.
		/// </summary>
		public void Drop(int dir)
		{
			Player.Idol = null;
			Player = null;

			mode = Mode.Item;
			speed.X = 1.5f * dir;
			speed.Y = -3.5f;

			Flash(DROP_TIME, null);
			Alarm.Set(this, DROP_TIME, delegate
			{
				Collidable = true;
			});
		}

		void FinishUnpack(Tween t)
		{
			Collidable = true;
		}

		/// <summary>
		/// Requires Player to still be set. Turning off collision and switching to Mode.Use stops
		/// the held countdown and the trail.
		/// </summary>
		public void Collect()
		{
			Player.IdolCountdown.Clear();
			Level.Add(new IdolKillEffect(this, Player.PlayerIndex));
			Collidable = false;
			Player.Idol = null;
			mode = Mode.Use;
			sine.Restart();
			Add(new Coroutine(CollectedEffect()));
		}

		private IEnumerator CollectedEffect()
		{
			Vector2 shakeOffset = Vector2.Zero;
			Vector2 start = Position;

			for (int i = 0; i < 60; i++)
			{
				// The idol rises 30 pixels over 60 frames. Each frame the previous random shake is
				// undone before a new one is applied, so the jitter never accumulates.
				Position = Vector2.Lerp(start, start + Vector2.UnitY * -30, i / (float)60);
				image.Position -= shakeOffset;
				shakeOffset = Calc.Range(Calc.Random, Vector2.One * -2, Vector2.One * 4);
				image.Position += shakeOffset;
				image.Scale.X = image.Scale.Y = Calc.Approach(image.Scale.X, 3, 0.1f);
				// The wobble has a 24-frame period. Its amplitude grows linearly with i, from 0
				// toward 30 degrees, as the idol scales up toward 3x.
				image.Rotation = (float)Math.Sin((60 - i) * Math.PI / 12) * 30 * Calc.D2R * (i / 60.0f);
				yield return 0;
			}

			RemoveSelf();
		}

		/// <summary>
		/// Pickup covers the unpack and hover phases, Held covers the collect countdown, Item
		/// covers the dropped physics, and Use covers the final collected animation.
		/// </summary>
		private enum Mode
		{
			Pickup,
			Held,
			Item,
			Use,
		}
	}
}
