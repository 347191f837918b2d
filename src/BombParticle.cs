/*
 * Short-lived debris bits for bombs, broken walls, icicles, crumbling blocks and team revives. The
 * constructor picks colour, size, launch speed, bounce factors and lifetime for each Type. Update
 * applies ground friction or gravity, then moves the particle. The collision callbacks reflect and
 * damp its speed. When the lifetime alarm fires, FadeOut tweens alpha to zero and then removes the
 * particle.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class BombParticle : Actor
	{
		/// <summary>
		/// Added to vertical speed each frame while airborne, up to MAX_FALL.
		/// </summary>
		private const float GRAVITY = 0.15f;
		private const float MAX_FALL = 4f;

		public enum Type
		{
			Bomb,
			GreenBomb,
			CrackedWall,
			Icicle,
			CrumbleBlock,
			TeamRevive
		}

		private Vector2 speed;
		private Type type;
		private Subtexture image;
		private float size;
		private Color color;
		private float yBounce;
		private float xBounce;
		private float alpha;
		private Action<Platform> onCollideH;
		private Action<Platform> onCollideV;

		/// <summary>
		/// The angle is turned into a unit vector, so the chosen speed sets the launch magnitude.
		/// </summary>
		public BombParticle(Vector2 position, float angle, Type type)
			: this(position, Calc.AngleToVector(angle, 1f), type)
		{
		}

		public BombParticle(Vector2 position, Vector2 direction, Type type)
			: base(position)
		{
			this.type = type;

			switch (type)
			{
				case Type.Bomb:
					color = Color.Red;
					size = 2f;
					speed = direction * Calc.Range(Calc.Random, 3, 1);
					xBounce = Calc.Range(Calc.Random, -0.85f, -0.1f);
					yBounce = Calc.Range(Calc.Random, -0.45f, -0.1f);
					// The random lifetime passes before FadeOut starts; the fade itself adds 120
					// more.
					Alarm.Set(this, Calc.Range(Calc.Random, 120, 40), FadeOut);
					break;
				case Type.GreenBomb:
					color = Color.Lime;
					size = 2f;
					speed = direction * Calc.Range(Calc.Random, 3, 1);
					xBounce = Calc.Range(Calc.Random, -0.85f, -0.1f);
					yBounce = Calc.Range(Calc.Random, -0.45f, -0.1f);
					Alarm.Set(this, Calc.Range(Calc.Random, 120, 40), FadeOut);
					break;
				case Type.CrackedWall:
					// Types with an image are drawn as a texture scaled by size; all others are
					// drawn as a size-by-size square.
					image = TFGame.Atlas["stoneDebris"];
					size = Calc.Range(Calc.Random, 0.5f, 0.5f);
					speed = direction * Calc.Range(Calc.Random, 3, 1);
					yBounce = Calc.Range(Calc.Random, -0.15f, -0.1f);
					xBounce = Calc.Range(Calc.Random, -0.4f, -0.4f);
					Alarm.Set(this, Calc.Range(Calc.Random, 80, 40), FadeOut);
					break;
				case Type.Icicle:
					color = Calc.HexToColor("88DFF6");
					size = Calc.Range(Calc.Random, 2, 4);
					speed = direction * Calc.Range(Calc.Random, 2, 1);
					xBounce = Calc.Range(Calc.Random, -0.6f, -0.1f);
					yBounce = Calc.Range(Calc.Random, -0.3f, -0.1f);
					Alarm.Set(this, Calc.Range(Calc.Random, 120, 40), FadeOut);
					break;
				case Type.CrumbleBlock:
					// Shares the stone debris look with CrackedWall but uses a fixed tint;
					// CrackedWall takes its tint from the level theme in Added.
					image = TFGame.Atlas["stoneDebris"];
					size = Calc.Range(Calc.Random, 0.5f, 0.5f);
					speed = direction * Calc.Range(Calc.Random, 3, 1);
					yBounce = Calc.Range(Calc.Random, -0.15f, -0.1f);
					xBounce = Calc.Range(Calc.Random, -0.4f, -0.4f);
					color = Calc.HexToColor("B9DFFE");
					Alarm.Set(this, Calc.Range(Calc.Random, 80, 40), FadeOut);
					break;
				case Type.TeamRevive:
					color = Color.White;
					size = 1f;
					speed = direction * Calc.Range(Calc.Random, 3, 1);
					// Both bounce factors are negative for every type, so any hit reverses
					// direction and loses speed.
					xBounce = Calc.Range(Calc.Random, -0.95f, -0.04f);
					yBounce = Calc.Range(Calc.Random, -0.95f, -0.04f);
					Alarm.Set(this, Calc.Range(Calc.Random, 15, 5), FadeOut);
					break;
			}

			// A 2x2 box used only for movement collisions; since Collidable is false, other
			// entities never hit the particle.
			Collider = new Hitbox(2f, 2f, -1f, -1f);
			ScreenWrap = true;
			Collidable = false;
			alpha = 1f;
			// The delegates are created once, so each MoveH/MoveV call reuses them instead of
			// converting the method group every frame.
			onCollideH = CollideH;
			onCollideV = CollideV;
		}

		public override void Added()
		{
			base.Added();
			if (type == Type.CrackedWall)
				color = Level.Session.MatchSettings.LevelSystem.Theme.CrackedBlockColor;
		}

		public override void Update()
		{
			base.Update();
			// On the ground the horizontal speed approaches zero by TimeMult per frame, so 2.5
			// stops in 3 frames. In the air, gravity applies instead.
			if (speed.Y == 0f && CheckBelow())
				speed.X = Calc.Approach(speed.X, 0f, Engine.TimeMult);
			else
				speed.Y = Math.Min(speed.Y + GRAVITY * Engine.TimeMult, MAX_FALL);
			MoveH(speed.X * Engine.TimeMult, onCollideH);
			MoveV(speed.Y * Engine.TimeMult, onCollideV);
		}

		private void CollideH(Platform platform)
		{
			// For example, a speed of 2 with an xBounce of -0.5 becomes -1.
			speed.X *= xBounce;
		}

		private void CollideV(Platform platform)
		{
			// A slow downward landing, below 0.8, settles to exactly zero, which lets Update take
			// the resting branch. Faster landings and any ceiling hit bounce instead.
			if (speed.Y > 0f && speed.Y < 0.8f)
				speed.Y = 0f;
			else
				speed.Y *= yBounce;
		}

		public override void Render()
		{
			if (image == null)
				Draw.Rect(X - size / 2f, Y - size / 2f, size, size, color * alpha);
			else
				Draw.Texture(image, Position, color * alpha, Vector2.One * 2, size, 0f);
		}


		private void FadeOut()
		{
			// A 120-step tween takes alpha from 1 to 0, then the particle removes itself on
			// completion.
			var tween = Tween.Create(Tween.TweenMode.Oneshot, null, 120, true);
			tween.OnUpdate = (t) =>
			{
				alpha = 1f - t.Eased;
			};
			tween.OnComplete = (t) =>
			{
				RemoveSelf();
			};
			Add(tween);
		}
	}
}
