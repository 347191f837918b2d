/*
 * Drives a large chest that waits 10 frames, flashes into view for a random time, becomes
 * collidable, and falls until it lands. Landing squashes it and schedules Open once, and a player
 * touching it while it rests on a solid also calls Open. Open spawns an IdolPickup, swaps to the
 * open frame and plays a 40-frame tween that fades the glow and eases the scale back. The
 * scheduler carries each step to the next.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class BigTreasureChest : Actor
	{
		private const float MAX_FALL = 3.6f;
		private const float GRAVITY = 0.2f;

		private Image image;
		private Sprite<int> light;
		private float vSpeed;

		private bool waiting;
		private bool open;
		private bool opening;

		private Scheduler scheduler;
		/// <summary>
		/// Keeps repeated landings from queuing more than one Open.
		/// </summary>
		private bool canScheduleOpen;

		public BigTreasureChest(Vector2 position)
			: base(position)
		{
			canScheduleOpen = true;
			Depth = Game.DEPTH_CHEST;

			Collider = new Hitbox(20, 12, -10, -2);
			ScreenWrap = true;
			EnableTarget(false, 0, Allegiance.Neutral);
			Tag(GameTags.Pickup, GameTags.CheckWrap);

			image = new Image(Game.Atlas["bigChest"], new Rectangle(0, 0, 20, 19));
			image.Position = Vector2.UnitY * 10;
			image.Origin = new Vector2(10, 19);
			Add(image);

			light = new Sprite<int>(Game.Atlas["bigChestLight"], 18, 16);
			light.Add(0, 0.04f, 0, 1, 2, 3);
			light.Play(0, false);
			light.Active = light.Visible = false;
			light.Origin = new Vector2(9, 15);
			Add(light);

			scheduler = new Scheduler();
			scheduler.ScheduleAction(StartAppear, 10);
			Add(scheduler);
			
			Active = waiting = true;
			LightVisible = Visible = Collidable = false;
		}

		public override void Update()
		{
			base.Update();

			// Nothing falls, glows or settles while the chest is hidden or still flashing in.
			if (!waiting && !Flashing)
			{
				if (!open && Level.OnInterval(6))
					Level.Particles.Emit(Particles.TreasureChestGlow, 1, Position, new Vector2(10, 6));

				// The opening flag lets the Open tween own the scale without this approach
				// fighting it.
				if (image.Scale != Vector2.One && !opening)
				{
					image.Scale.X = Calc.Approach(image.Scale.X, 1, 0.01f);
					image.Scale.Y = Calc.Approach(image.Scale.Y, 1, 0.01f);
				}

				if (!CollideCheck(GameTags.Solid, Position + Vector2.UnitY))
				{
					// Falling speed rises by 0.2 each frame and reaches the 3.6 cap after 18
					// frames.
					vSpeed = Calc.Approach(vSpeed, MAX_FALL, GRAVITY);
					MoveV(vSpeed, HitFloor);
				}
			}
		}

		public override void Render()
		{
			if (light.Visible)
			{
				light.Scale = image.Scale;
				// Keeps the glow on the lid as the chest squashes. For example, with image Y 10
				// and scale Y 1.2, 10 - 9.6 = 0.4, which rounds up to 1.
				light.Y = (float)System.Math.Ceiling(image.Position.Y - 8 * image.Scale.Y);
			}
			base.Render();
		}

		public override void OnArrowHit(Arrow arrow)
		{
			arrow.EnterFallMode(true);
		}

		private void StartAppear()
		{
			waiting = false;
			LightVisible = Visible = true;
			image.Scale = Vector2.One * 1.2f;
			int dur = Calc.Range(Calc.Random, 120, 60);
			Flash(dur);
			scheduler.ScheduleAction(Appear, dur);
			Sounds.sfx_chestAppearBig.Play(X);
		}

		private void Appear()
		{
			Collidable = true;
			Sounds.sfx_chestAppearBig.Stop();
		}

		private void HitFloor(Solid solid)
		{
			vSpeed = 0;
			image.Scale.X = 1.25f;
			image.Scale.Y = 0.75f;
			if (canScheduleOpen)
			{
				canScheduleOpen = false;
				scheduler.ScheduleAction(Open, 10);
			}
			Sounds.sfx_chestDropBig.Play(X);
		}

		private void Open()
		{
			// Guards against being called twice, once from the landing schedule and once from
			// player contact.
			if (open)
				return;
			Collidable = false;
			open = true;
			// Moves the clip one 20-pixel frame right in the chest sheet to show the open chest.
			image.ClipRect.X += 20;
			Vector2 position = Pickup.GetTargetPositionFromChest(Level, Position);
			Level.Add(new IdolPickup(Position, position));

			opening = true;
			light.Active = light.Visible = true;
			image.Scale.X = 0.8f;
			image.Scale.Y = 1.2f;
			Add(new Tween(Tween.TweenMode.Oneshot, Ease.CubeIn, 40, true)
				{
					OnUpdate = (Tween t) =>
						{
							light.Color = Color.Lerp(Color.White, Color.Transparent, t.Eased);
							float scale = Ease.BackIn(t.Percent);
							image.Scale.X = MathHelper.Lerp(0.8f, 1f, scale);
							image.Scale.Y = MathHelper.Lerp(1.2f, 1f, scale);
						},
					OnComplete = (Tween t) =>
						{
							opening = false;
							LightVisible = false;
							light.Visible = light.Active = false;
						}
				});
			Sounds.sfx_unlockChestCoin.Play(160);
		}

		public override void OnPlayerCollide(Player player)
		{
			// Opens only while the chest is resting on a solid, never in mid-fall.
			if (CollideCheck(GameTags.Solid, Position + Vector2.UnitY))
				Open();
		}
	}
}
