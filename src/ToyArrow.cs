/*
 * Squeaky toy arrow that never sticks: hitting a wall or a target turns it back into a falling
 * arrow with a wiggle, a scale pop and a squeak.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class ToyArrow : Arrow
	{
		private Wiggler scaleWiggler;
		private Image image;

		public ToyArrow()
			: base()
		{
			// Over 20 frames the image scale follows 1 + 0.5v, so v = 1 gives 1.5x size.
			scaleWiggler = Wiggler.Create(20, 4.0f, null, delegate(float v)
			{
				image.Scale = Vector2.One * (1f + (.5f * v));
			});
			Add(scaleWiggler);
		}

		protected override void CreateGraphics()
		{
			image = new Image(TFGame.Atlas["arrows/squeakyArrow"]);
			image.Origin = new Vector2(11, 3);
			Add(image);
			Graphics = new Monocle.Image[]
			{
				image
			};
		}

		protected override void InitGraphics()
		{
		}

		protected override void SwapToUnburiedGraphics()
		{
		}

		protected override void SwapToBuriedGraphics()
		{
		}

		protected override void HitWall(Platform platform)
		{
			// After the flip, SafeNormalize with -2 reverses the vector and rescales it to length
			// 2. A horizontal hit at (4, 1) becomes (4, -1), then about (-1.94, 0.49), so X
			// reverses and Y keeps its sign.
			if (CollidedH)
				Speed.Y *= -1f;
			else
				Speed.X *= -1f;
			Speed = Calc.SafeNormalize(Speed, -2f);
			State = ArrowStates.Falling;
			StartWiggle();
			scaleWiggler.Start();
			Sounds.env_arrowToyWall.Play(X);

			var mud = CollideFirst(GameTags.Mud) as Mud;
			if (mud != null)
				mud.SplashDown(X);
		}

		protected override bool CheckForTargetCollisions()
		{
			foreach (LevelEntity entity in Level[GameTags.Target])
			{
				if (entity.ArrowCheck(this))
				{
					if (entity != CannotHit)
					{
						// Direction runs from the arrow's previous-frame position to the target,
						// and the arrow leaves at speed 2 the opposite way. A target equal to
						// CannotHit is skipped and the scan goes on.
						Vector2 vector = Calc.SafeNormalize(entity.Position - (Position - Speed));
						entity.OnSqueakyBounce(this, vector);
						State = ArrowStates.Falling;
						Speed = vector * -2f;
						StartWiggle();
						scaleWiggler.Start();
						Sounds.env_arrowToyChar.Play(X);

						return true;
					}
				}
			}
			return false;
		}

		public override ArrowTypes ArrowType
		{
			get { return ArrowTypes.Toy; }
		}
		
		public override bool CanCatchFire
		{
			get { return false; }
		}
	}
}
