/*
 * A pooled spinning flash that grows to double scale in 5 frames, shrinks to nothing over 10, then
 * bursts into 20 particles and removes itself back into Cache. Init must be called after each take
 * from the pool, because it resets the transform and restarts the sequence.
 */
using Monocle;
using System.Collections;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class PrismVanish : LevelEntity
	{
		private Image image;

		public PrismVanish()
		{
			ScreenWrap = true;
			Tag(GameTags.LightSource);
			Depth = -60;

			image = new Image(TFGame.Atlas["prepShine"]);
			image.CenterOrigin();
			image.Color = Calc.HexToColor("FF88FF");
			Add(image);
		}

		public void Init(Vector2 position)
		{
			Position = position;
			LightAlpha = 0f;
			image.Scale = Vector2.Zero;
			image.Rotation = 0f;

			// Drops any sequence still running from earlier pooled use.
			Remove<Coroutine>();
			Add(new Coroutine(Sequence()));
		}

		public override void Removed()
		{
			base.Removed();
			Cache.Store(this);
		}

		public override void Update()
		{
			base.Update();
			// Pi/18 is 10 degrees per frame.
			image.Rotation += MathHelper.Pi / 18f * Engine.TimeMult;
		}

		private IEnumerator Sequence()
		{
			// Spawn
			Vector2 scale = new Vector2(2f, 2f);
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 5, true);
			tween.OnUpdate = delegate(Tween t)
			{
				image.Scale = scale * t.Eased;
			};
			Add(tween);
			yield return 5;

			// Despawn
			tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 10, true);
			tween.OnUpdate = delegate(Tween t)
			{
				image.Scale = scale * (1f - t.Eased);
			};
			Add(tween);
			yield return 10;

			Level.ParticlesFG.Emit(Particles.PrismVanish, 20, Position, Vector2.One * 2f);
			RemoveSelf();
			yield break;
		}
	}
}
