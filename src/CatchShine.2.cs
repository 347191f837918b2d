/*
 * A pooled flash: Init places and tints it and restarts the tween, which fades it out, unspins it
 * and triples its size, then removes it back into the cache so Init can reuse it.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class CatchShine : Entity
	{
		private Image image;
		/// <summary>
		/// Base tint kept apart from image.Color, which each tween update scales toward zero.
		/// </summary>
		private Color color;
		private Tween tween;

		public CatchShine()
			: base(Vector2.Zero)
		{
			Depth = -110;
			image = new Image(TFGame.Atlas["prepShine"]);
			image.CenterOrigin();
			Add(image);
			tween = Tween.Create(Tween.TweenMode.Persist, Ease.CubeIn, 30, start: true);
			tween.OnUpdate = delegate
			{
				image.Color = color * (1 - tween.Eased);
				image.Rotation = MathHelper.Lerp(MathHelper.TwoPi, 0f, tween.Eased);
				image.Scale = Vector2.One * MathHelper.Lerp(1f, 3f, tween.Eased);
			};
			tween.OnComplete = delegate
			{
				RemoveSelf();
			};
			Add(tween);
		}

		public override void Removed()
		{
			base.Removed();
			Cache.Store(this);
		}

		public CatchShine Init(Color color, Vector2 position)
		{
			Position = position;
			image.Color = (this.color = color);
			tween.Start();
			return this;
		}
	}
}
