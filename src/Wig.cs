/*
 * A hat that falls loose from a character. It picks a blue, red or neutral sheet by allegiance and
 * cuts an 8x4 frame by character index. It is launched upward, adding the arrow's velocity when
 * one is given. On each update it either settles on the ground or sways along a sine wave while
 * falling, and only the matching character index can pick it up.
 */
using System;
using Monocle;

namespace TowerFall
{
	public class Wig : Hat
	{
		private const float GRAVITY = 0.08f;

		private const float FRICTION = 0.1f;

		private const float MAX_FALL = 1.5f;

		private const float FLOAT_MAX = 0.2f;

		private const float FLOAT_ACCEL = 1f;

		private int characterIndex;

		private Image image;

		private SineWave sine;

		private Action<Solid> onCollideH;

		private Action<Solid> onCollideV;

		public Wig(int characterIndex, Allegiance allegiance, Microsoft.Xna.Framework.Vector2 position, bool flipped, Arrow arrow) : base(position)
		{
			this.characterIndex = characterIndex;
			Subtexture subtexture;
			if (allegiance == Allegiance.Blue)
			{
				subtexture = TFGame.Atlas["player/hat/hatBlue"];
			}
			else if (allegiance == Allegiance.Red)
			{
				subtexture = TFGame.Atlas["player/hat/hatRed"];
			}
			else
			{
				subtexture = TFGame.Atlas["player/hat/hat"];
			}
			// Frame x is 8 times the character index, so index 2 gives x 16, while -1 uses x 32.
			this.image = new Image(subtexture, new Microsoft.Xna.Framework.Rectangle?(new Microsoft.Xna.Framework.Rectangle((characterIndex == -1) ? 32 : (8 * characterIndex), 0, 8, 4)));
			this.image.CenterOrigin();
			this.image.FlipX = flipped;
			base.Add(this.image);
			this.Collider = new Hitbox(2f, 2f, -1f, 0f);
			if (arrow != null)
			{
				// Calc.Range between -1 and -1.2 adds an upward kick on top of the arrow's
				// velocity.
				this.Speed = arrow.Speed + Microsoft.Xna.Framework.Vector2.UnitY * Calc.Range(Calc.Random, -1f, -1.2f);
			}
			else
			{
				this.Speed.Y = Calc.Range(Calc.Random, -1f, -1.2f);
			}
			// Random sine rate from 50 to 80, then a random phase, so wigs dropped together sway
			// out of step.
			base.Add(this.sine = new SineWave(Calc.Range(Calc.Random, 50, 80)));
			this.sine.Randomize();
			this.onCollideH = new Action<Solid>(this.CollideH);
			this.onCollideV = new Action<Solid>(this.CollideV);
		}

		public override void Added()
		{
			base.Added();
			// If it spawns inside a solid but the spot 5 pixels lower is clear, it is moved down
			// 5.
			if (base.CollideCheck(GameTags.Solid) && !base.CollideCheck(GameTags.Solid, this.Position + Microsoft.Xna.Framework.Vector2.UnitY * 5f))
			{
				base.Y = base.Y + 5f;
			}
		}

		public override void Update()
		{
			// Grounded means a solid lies one pixel below.
			bool flag = base.CollideCheck(GameTags.Solid, this.Position + Microsoft.Xna.Framework.Vector2.UnitY);
			if (flag)
			{
				// On the ground, rotation turns back toward 0 by at most 0.0873 rad (5 degrees)
				// per frame scaled by TimeMult, and horizontal speed falls by 0.1.
				this.image.Rotation = this.image.Rotation + Microsoft.Xna.Framework.MathHelper.Clamp(Calc.AngleDiff(this.image.Rotation, 0f), -0.08726647f, 0.08726647f) * Engine.TimeMult;
				this.Speed.X = Calc.Approach(this.Speed.X, 0f, 0.1f * Engine.TimeMult);
			}
			else
			{
				this.Speed.X = Calc.Approach(this.Speed.X, this.sine.Value * 0.2f, 1f * Engine.TimeMult);
				// In the air it tilts -200 degrees per unit of horizontal speed, so 0.1 gives -20
				// degrees.
				this.image.Rotation = this.Speed.X * -200f * 0.017453292f;
				// Gravity of 0.08 per frame, capped at a fall speed of 1.5.
				this.Speed.Y = Math.Min(this.Speed.Y + 0.08f * Engine.TimeMult, 1.5f);
			}
			base.MoveH(this.Speed.X * Engine.TimeMult, this.onCollideH);
			base.MoveV(this.Speed.Y * Engine.TimeMult, this.onCollideV);
			base.Update();
		}

		private void CollideH(Solid solid)
		{
			this.Speed.X = 0f;
		}

		private void CollideV(Solid solid)
		{
			// Any vertical hit stops vertical motion and plays the hat-fall sound at the wig's x.
			this.Speed.Y = 0f;
			Sounds.char_hatFall.Play(base.X, 1f);
		}

		public override Player.HatState HatState
		{
			get
			{
				return Player.HatState.Normal;
			}
		}

		/// <summary>
		/// Only the character whose index was given to the constructor can pick it up.
		/// </summary>
		public override bool CanPickUp(int characterIndex)
		{
			return characterIndex == this.characterIndex;
		}
	}
}
