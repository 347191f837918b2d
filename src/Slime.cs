/*
 * Hopping slime enemy of the quest waves. It rests on the ground, then jumps: green slimes hop on
 * in the way they face and turn at walls, red ones warn with a squash and leap at the nearest
 * player they can see, blue ones also chase the nearest player and take two hits. A slime in the
 * air kills any player it touches; on the ground it only pushes, and it dies to a stomp, an arrow
 * or an explosion, leaving its eye behind. The round body is drawn from its colour, with squash
 * and stretch on jumps and landings, under the eye image.
 */
using System;
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class Slime : Enemy
	{
		public enum SlimeColors { Green, Red, Blue }

		private const int ST_GROUND = 0;
		private const int ST_AIR = 1;

		private const int WIDTH = 12;
		private const int HEIGHT = 9;
		private const float AIR_GRAVITY = 0.2f;
		private const float AIR_MAX_FALL = 3f;
		private const float GROUND_FRICTION = 0.2f;

		private static readonly Color[] BodyColors = new Color[]
		{
			Calc.HexToColor("58D854"),
			Calc.HexToColor("F83800"),
			Calc.HexToColor("3C9FFC")
		};

		private SlimeColors color;
		private Image eye;
		private Vector2 scale = Vector2.One;

		public Slime(Vector2 position, Facing facing, SlimeColors color)
			: base(position, facing, 2, color == SlimeColors.Blue ? 2 : 1, color == SlimeColors.Green ? 100 : 200)
		{
			this.color = color;
			Collider = new WrapHitbox(10f, 8f, -5f, -4f);
			ExplosionCheckOffsets = new Vector2[] { Collider.Center };

			eye = new Image(TFGame.Atlas["enemies/slime/eye"]);
			eye.CenterOrigin();
			Add(eye);

			DefineState(ST_GROUND, "Ground");
			DefineState(ST_AIR, "Air");
		}

		private int GroundUpdate()
		{
			Speed.X = Calc.Approach(Speed.X, 0f, GROUND_FRICTION * Engine.TimeMult);
			if (!CheckBelow())
				return ST_AIR;
			return ST_GROUND;
		}

		private IEnumerator GroundCoroutine()
		{
			yield return color == SlimeColors.Green ? 50 : 35;

			Player target = null;
			if (color != SlimeColors.Green)
			{
				target = GetClosestPlayerWithSight();
				if (target != null)
					SetFacing(target.Position);
			}
			if (color == SlimeColors.Red && target != null)
			{
				Sounds.en_redSlimePreJump.Play(X);
				scale = new Vector2(1.3f, 0.7f);
				yield return 20;
			}
			if (color == SlimeColors.Green && CollideCheck(GameTags.Solid, Position + Vector2.UnitX * 6f * (int)Facing))
				FlipFacing();

			Sounds.en_slimeJump.Play(X);
			scale = new Vector2(0.7f, 1.3f);
			Speed = new Vector2((int)Facing * (target != null ? 1.6f : 1f), target != null ? -3.5f : -2.8f);
			State = ST_AIR;
		}

		private int AirUpdate()
		{
			Speed.Y = Math.Min(Speed.Y + AIR_GRAVITY * Engine.TimeMult, AIR_MAX_FALL);
			if (Speed.Y >= 0f && CheckBelow())
			{
				Sounds.en_slimeLand.Play(X);
				scale = new Vector2(1.4f, 0.6f);
				Speed.Y = 0f;
				return ST_GROUND;
			}
			return ST_AIR;
		}

		public override void Update()
		{
			base.Update();
			scale = Calc.Approach(scale, Vector2.One, 0.05f * Engine.TimeMult);
			eye.Position = new Vector2((int)Facing * 2f, -1f - (scale.Y - 1f) * HEIGHT / 2);
			eye.FlipX = Facing == Facing.Left;
		}

		protected override void OnCollideH(Platform platform)
		{
			Speed.X = 0f;
			FlipFacing();
			scale = new Vector2(0.7f, 1.2f);
		}

		protected override void OnPlayerTouch(Player player)
		{
			if (State == ST_AIR)
				player.Hurt(DeathCause.Enemy, Position, -1);
			else
				base.OnPlayerTouch(player);
		}

		public override bool OnArrowHit(Arrow arrow)
		{
			if (!base.OnArrowHit(arrow))
				return false;
			if (Alive)
				Flash(30);
			arrow.EnterFallMode();
			return true;
		}

		public override void Die(int killerIndex, Arrow arrow = null, Explosion explosion = null, ShockCircle shock = null)
		{
			base.Die(killerIndex, arrow, explosion, shock);
			Sounds.en_slimeDeath.Play(X);
			Level.Add(new SlimeEye(Position));
			RemoveSelf();
		}

		public override void DoWrapRender()
		{
			DrawBody(Color.Black, 1);
			DrawBody(BodyColors[(int)color], 0);
			base.DoWrapRender();
		}

		/// <summary>
		/// Fills a half-ellipse row by row, its bottom at the slime's feet; grow widens it on every
		/// side for the outline.
		/// </summary>
		private void DrawBody(Color bodyColor, int grow)
		{
			float width = WIDTH * scale.X + grow * 2;
			float height = HEIGHT * scale.Y + grow * 2;
			float bottom = Y + 4 + grow;
			for (int row = 0; row < (int)height; row++)
			{
				float up = (row + 0.5f) / height;
				float half = (float)Math.Round(width / 2 * Math.Sqrt(1 - up * up));
				Draw.Rect(X - half, bottom - row - 1, half * 2, 1, bodyColor);
			}
		}
	}
}
