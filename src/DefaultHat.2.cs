/*
 * A dropped player hat that flutters down. While airborne, its horizontal speed chases a sine wave
 * so it sways, its tilt follows that sway, and it falls under gentle gravity with a low speed cap.
 * On the floor it straightens and slides to a stop. Only the character whose index matches the one
 * stored at construction can pick it up.
 */
using System;
using System.Linq;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class DefaultHat : Hat
	{
		const float GRAVITY = 0.08f;
		const float FRICTION = 0.1f;
		const float MAX_FALL = 1.2f;
		const float FLOAT_MAX = 1f;
		const float FLOAT_ACCEL = 1f;

		int characterIndex;
		Image image;
		SineWave sine;
		Action<Solid> onCollideH;
		Action<Solid> onCollideV;

		public DefaultHat(int characterIndex, TowerFall.Allegiance allegiance, Vector2 position, bool flipped, Arrow arrow)
			: base(position)
		{
			this.characterIndex = characterIndex;
			Subtexture tex;
			// Blue and Red allegiances use team-coloured textures; any other allegiance uses the
			// plain one.
			if (allegiance == Allegiance.Blue)
				tex = TFGame.Atlas["player/hat/hatBlue"];
			else if (allegiance == TowerFall.Allegiance.Red)
				tex = TFGame.Atlas["player/hat/hatRed"];
			else
				tex = TFGame.Atlas["player/hat/hat"];
			// Each character's hat is an 8x4 cell in a strip. Index 2 starts at x=16, and -1
			// selects the cell at x=32.
			image = new Image(
				tex,
				new Rectangle(characterIndex == -1 ? 32 : 8 * characterIndex, 0, 8, 4)
			);
			image.CenterOrigin();
			image.FlipX = flipped;
			Add(image);

			Collider = new Hitbox(2, 2, -1, 0);
			if (arrow != null)
				Speed = arrow.Speed + Vector2.UnitY * Calc.Range(Calc.Random, -1, -1.2f);
			else
				Speed.Y = Calc.Range(Calc.Random, -1, -1.2f);
			// The wave's rate and phase are randomized, so hats dropped together do not sway in
			// step.
			Add(sine = new SineWave(Calc.Range(Calc.Random, 50, 80)));
			sine.Randomize();

			onCollideH = CollideH;
			onCollideV = CollideV;
		}

		public override void Added()
		{
			base.Added();
			if (CollideCheck(GameTags.Solid) && !CollideCheck(GameTags.Solid, Position + Vector2.UnitY * 5))
				Y += 5;
		}

		public override void Update()
		{
			bool onFloor = CollideCheck(GameTags.Solid, Position + Vector2.UnitY);
			if (onFloor)
			{
				// On the floor the hat straightens toward 0 rotation by at most 5 degrees per
				// frame.
				image.Rotation += MathHelper.Clamp(Calc.AngleDiff(image.Rotation, 0), -5 * Calc.DegToRad, 5 * Calc.DegToRad) * Engine.TimeMult;
				Speed.X = Calc.Approach(Speed.X, 0, FRICTION * Engine.TimeMult);
			}
			else
			{
				// Speed.X moves toward the current sine value, so the hat sways side to side. Tilt
				// is -40 degrees per unit of that speed; for example, 0.5 gives -20 degrees.
				Speed.X = Calc.Approach(Speed.X, sine.Value * FLOAT_MAX, FLOAT_ACCEL * Engine.TimeMult);
				image.Rotation = Speed.X * -40 * Calc.DegToRad;
				Speed.Y = Math.Min(Speed.Y + GRAVITY * Engine.TimeMult, MAX_FALL);
			}

			MoveH(Speed.X * Engine.TimeMult, onCollideH);
			MoveV(Speed.Y * Engine.TimeMult, onCollideV);
			base.Update();
		}

		void CollideH(Solid solid)
		{
			// Hitting a wall just stops horizontal motion, with no bounce or sound.
			Speed.X = 0;
		}

		void CollideV(Solid solid)
		{
			Speed.Y = 0;
			Sounds.char_hatFall.Play(X);
		}

		public override Player.HatState HatState
		{
			get { return Player.HatState.Normal; }
		}

		public override bool CanPickUp(int characterIndex)
		{
			// The parameter is compared with the character index given to the constructor.
			return characterIndex == this.characterIndex;
		}
	}
}
