/*
 * Provides a quicker dust effect that draws the whole subtexture through a sine-wave distortion.
 * Over 300 frames a cube-in tween slides the image toward (-50, 40), fades it out and grows the
 * wave, and the component removes itself when the tween completes. Update drives the tween and
 * advances the wave phase.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class TurnToDustFastImage : Component
	{
		private Vector2 origin;
		private Subtexture subtexture;

		private float counter;
		private float alpha;
		private Tween tween;
		private Vector2 offset;
		private float lerp;

		public TurnToDustFastImage(Subtexture subtexture, Vector2 origin)
			: base(true, true)
		{
			this.subtexture = subtexture;
			this.origin = origin;
			this.alpha = 1;

			// The tween is not added as a component, so Update steps it by hand while it is
			// Active.
			this.tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 300, true);
			this.tween.OnUpdate = delegate(Tween t)
			{
				this.lerp = t.Percent;
				this.offset = Vector2.Lerp(Vector2.Zero, new Vector2(-50, 40), t.Eased);
				this.alpha = MathHelper.Lerp(1, 0, Ease.CubeInOut(t.Percent));
			};
			this.tween.OnComplete = delegate(Tween t)
			{
				RemoveSelf();
			};
		}

		public override void Update()
		{
			base.Update();

			if (tween.Active)
				tween.Update();

			// The wave phase speeds up from 0.02 to 0.04 cycles per frame as lerp goes from 0 to
			// 1.
			counter += Engine.TimeMult * MathHelper.TwoPi * MathHelper.Lerp(0.02f, 0.04f, lerp);
		}

		public override void Render()
		{
			base.Render();

			// The wave amplitude grows from 0 to 6 with the same lerp that drives the phase speed.
			Draw.SineTextureV(subtexture, Entity.Position + offset, origin, Color.White * alpha, counter, MathHelper.Lerp(0, 6, lerp), 2, MathHelper.PiOver4 * 0.5f);
		}
	}
}
