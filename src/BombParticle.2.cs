/*
 * Spawns short-lived debris from bombs, cracked walls or icicles. The constructor picks colour,
 * size, speed and bounce factors by type and sets an alarm that starts the fade. Each frame the
 * particle falls under gravity, or slides with friction on ground, and bounces off solids via the
 * move callbacks. When the alarm fires, a 120-frame tween fades it out and then removes it.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class BombParticle : Actor
	{
		public enum Type
		{
			Bomb,
			CrackedWall,
			Icicle
		}
		
		private const float GRAVITY = 0.15f;
		private const float MAX_FALL = 4f;
		
		private Vector2 speed;
		private BombParticle.Type type;
		private Subtexture image;
		private float size;
		private Color color;
		private float yBounce;
		private float xBounce;
		private float alpha;
		
		/// <summary>
		/// The angle is turned into a unit direction vector, so speed comes only from the per-type
		/// random magnitude.
		/// </summary>
		public BombParticle(Vector2 position, float angle, BombParticle.Type type) : this(position, Calc.AngleToVector(angle, 1f), type)
		{
		}
		
		public BombParticle(Vector2 position, Vector2 direction, BombParticle.Type type) : base(position)
		{
			this.type = type;
			switch (type)
			{
				case BombParticle.Type.Bomb:
					this.color = Color.Red;
					this.size = 2f;
					this.speed = direction * (float)Calc.Range(Calc.Random, 3, 1);
					this.xBounce = Calc.Range(Calc.Random, -0.85f, -0.1f);
					this.yBounce = Calc.Range(Calc.Random, -0.45f, -0.1f);
					Alarm.Set(this, Calc.Range(Calc.Random, 120, 40), new Action(this.FadeOut), Alarm.AlarmMode.Oneshot);
					break;
				case BombParticle.Type.CrackedWall:
					// Only this type gets a texture, so Render draws it as an image scaled by
					// size; the other types draw a coloured square of side size.
					this.image = TFGame.Atlas["stoneDebris"];
					this.size = Calc.Range(Calc.Random, 0.5f, 0.5f);
					this.speed = direction * (float)Calc.Range(Calc.Random, 3, 1);
					this.yBounce = Calc.Range(Calc.Random, -0.15f, -0.1f);
					this.xBounce = Calc.Range(Calc.Random, -0.4f, -0.4f);
					Alarm.Set(this, Calc.Range(Calc.Random, 80, 40), new Action(this.FadeOut), Alarm.AlarmMode.Oneshot);
					break;
				case BombParticle.Type.Icicle:
					this.color = Calc.HexToColor("88DFF6");
					this.size = Calc.Range(Calc.Random, 2, (4));
					this.speed = direction * (float)Calc.Range(Calc.Random, 2, 1);
					this.xBounce = Calc.Range(Calc.Random, -0.6f, -0.1f);
					this.yBounce = Calc.Range(Calc.Random, -0.3f, -0.1f);
					Alarm.Set(this, Calc.Range(Calc.Random, 120, 40), new Action(this.FadeOut), Alarm.AlarmMode.Oneshot);
					break;
			}
			this.Collider = new Hitbox(2f, 2f, -1f, -1f);
			this.ScreenWrap = true;
			this.Collidable = false;
			this.alpha = 1f;
		}
		
		public override void Added()
		{
			base.Added();
			if (this.type == BombParticle.Type.CrackedWall)
			{
				// The colour comes from the level theme, which is reached through Level, so it is
				// set here rather than in the constructor.
				this.color = this.Level.Session.MatchSettings.LevelSystem.Theme.CrackedBlockColor;
			}
		}
		
		public override void Update()
		{
			base.Update();
			// Checks one pixel below for ground. When grounded, horizontal speed is multiplied by
			// 0.8 each frame. Otherwise gravity adds 0.15 per frame up to a fall speed of 4,
			// reached from rest after about 27 frames.
			if (this.CollideCheck(GameTags.Solid, this.Position + Vector2.UnitY))
			{
				this.speed.X = this.speed.X * 0.8f;
			}
			else
			{
				this.speed.Y = Math.Min(this.speed.Y + 0.15f * Engine.TimeMult, 4f);
			}
			this.MoveH(this.speed.X * Engine.TimeMult, new Action<Solid>(this.CollideH));
			this.MoveV(this.speed.Y * Engine.TimeMult, new Action<Solid>(this.CollideV));
		}
		
		private void CollideH(Solid solid)
		{
			// The bounce factors are negative, so a hit reverses and damps the speed: 2 with a
			// factor of -0.5 becomes -1.
			this.speed.X = this.speed.X * this.xBounce;
		}
		
		private void CollideV(Solid solid)
		{
			// Slow downward landings under 0.8 stop dead instead of bouncing, so the particle
			// comes to rest rather than hopping on the ground forever.
			if (this.speed.Y > 0f && this.speed.Y < 0.8f)
			{
				this.speed.Y = 0f;
				return;
			}
			this.speed.Y = this.speed.Y * this.yBounce;
		}
		
		public override void Render()
		{
			if (this.image == null)
			{
				Draw.Rect(this.X - this.size / 2f, this.Y - this.size / 2f, this.size, this.size, this.color * this.alpha);
				return;
			}
			// The origin at (2,2) centres the debris texture on Position, and size acts as its
			// scale.
			Draw.Texture(this.image, this.Position, this.color * this.alpha, Vector2.One * 2f, this.size, 0f);
		}
		
		private void FadeOut()
		{
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, null, 120, true);
			tween.OnUpdate = delegate(Tween t)
			{
				// Alpha goes from 1 to 0 over the tween's eased progress and multiplies the colour
				// in Render.
				this.alpha = 1f - t.Eased;
			};
			tween.OnComplete = delegate(Tween t)
			{
				this.RemoveSelf();
			};
			this.Add(tween);
		}
	}
}
