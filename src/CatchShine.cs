/*
 * Pooled one-shot flash effect: Init places and tints it, then a 30-step tween fades, unspins and
 * enlarges the shine image. When the tween finishes, the entity removes itself and goes back to
 * the cache.
 */
namespace TowerFall
{
	public class CatchShine : Monocle.Entity
	{
		private Monocle.Image image;
		private Microsoft.Xna.Framework.Color color;
		private Monocle.Tween tween;
		
		public CatchShine() : base(Microsoft.Xna.Framework.Vector2.Zero, 0)
		{
			this.Depth = -110;
			this.image = new Monocle.Image(TFGame.Atlas["prepShine"], default(System.Nullable<Microsoft.Xna.Framework.Rectangle>));
			this.image.CenterOrigin();
			this.Add(this.image);
			this.tween = Monocle.Tween.Create(Monocle.Tween.TweenMode.Persist, Monocle.Ease.CubeIn, 30, true);
			this.tween.OnUpdate = new System.Action<Monocle.Tween>(delegate(Monocle.Tween t)
			{
				// Eased rises from 0 to 1 under CubeIn, so the tint fades to fully transparent,
				// rotation winds from one full turn (2π) down to 0, and scale grows from 1 to 3.
				this.image.Color = (this.color * (1f - this.tween.Eased));
				this.image.Rotation = Microsoft.Xna.Framework.MathHelper.Lerp(6.28318548f, 0f, this.tween.Eased);
				this.image.Scale = Microsoft.Xna.Framework.Vector2.One * Microsoft.Xna.Framework.MathHelper.Lerp(1f, 3f, this.tween.Eased);
			});
			this.tween.OnComplete = new System.Action<Monocle.Tween>(delegate(Monocle.Tween t)
			{
				this.RemoveSelf();
			});
			this.Add(this.tween);
		}
		
		public override void Removed()
		{
			base.Removed();
			// Storing the instance here lets it be fetched again, which is why Init must reset
			// position and color and restart the tween.
			Monocle.Cache.Store<TowerFall.CatchShine>(this);
		}
		
		public TowerFall.CatchShine Init(Microsoft.Xna.Framework.Color color, Microsoft.Xna.Framework.Vector2 position)
		{
			this.Position = position;
			this.image.Color = (this.color = color);
			this.tween.Start();
			return this;
		}
	}
}
