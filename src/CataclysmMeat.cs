/*
 * Spawns a short-lived chunk of debris that flies away from a source point, falls under gravity
 * and spins. It fades to transparent over 180 frames, then removes itself.
 */
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace TowerFall
{
	public class CataclysmMeat : Entity
	{
		public CataclysmMeat(Vector2 position, Vector2 from)
			: base(position, 0)
		{
			this.Depth = -72;
			this.image = new Image (TFGame.BossAtlas ["cataclysm/meat"]);
			this.image.CenterOrigin ();
			this.image.Rotation = Calc.NextAngle (Calc.Random);
			this.Add (this.image);
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 180, true);
			tween.OnUpdate = delegate(Tween t)
			{
				this.image.Color = (Color.White * (1f - t.Eased));
			};
			tween.OnComplete = delegate(Tween t)
			{
				base.RemoveSelf();
			};
			this.Add(tween);
			// The launch velocity points from the from point toward this entity's position and has
			// length 3.
			this.speed = Calc.SafeNormalize(position - from, 3f);
			// The spin's sign follows the horizontal launch direction, so pieces thrown left
			// rotate the other way from those thrown right.
			this.spin = Math.Sign(speed.X) * Calc.Range(Calc.Random, 0.034906585f, 0.034906585f);
		}

		public override void Update()
		{
			base.Update();
			// Gravity adds 0.2 per frame (scaled by TimeMult) to the vertical speed, bending the
			// path into a falling arc.
			this.speed += Vector2.UnitY * 0.2f * Engine.TimeMult;
			this.Position += this.speed * Engine.TimeMult;
			this.image.Rotation += this.spin * Engine.TimeMult;
		}

		Image image;
		Vector2 speed;
		float spin;
	}
}
