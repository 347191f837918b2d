/*
 * Component that draws a spinning, shrinking shine that fades in, then calls back when done. Show
 * restarts its tween over a given number of frames. When the tween completes, the callback runs
 * and the component switches itself off; Cancel hides it without calling back.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class PrepShine : Component
	{
		// Statics
		private static readonly Color Color = Calc.HexToColor("F83800");
		public Vector2 Position;
		private Subtexture subtexture;
		private System.Action onComplete;
		private Tween tween;



		// Constructor
		public PrepShine(Vector2 position)
			: base(false, false)
		{
			Position = position;
			subtexture = TFGame.Atlas["prepShine"];
			tween = new Tween(Tween.TweenMode.Persist, Ease.CubeIn, 1);
		}
		
		public override void Update()
		{
			tween.Update();
		}

		public override void Render()
		{
			Vector2 position = Calc.Floor(Entity.Position + Position);
			Color color = Color * tween.Eased;
			// As the eased value goes from 0 to 1, the shine turns from two full turns (4π) to
			// none, shrinks from 3x to 1x and rises from transparent to full color.
			float rotation = MathHelper.Lerp((float)Math.PI * 4, 0, tween.Eased);
			Vector2 scale = Vector2.One * MathHelper.Lerp(3, 1, tween.Eased);

			Draw.TextureCentered(subtexture, position, color, scale, rotation);
		}



		// Shows the shine with for the given amount of frames
		public void Show(int frames, System.Action onComplete)
		{
			Visible = Active = true;
			this.onComplete = onComplete;
			tween.Stop();
			tween.Easer = Ease.CubeIn;
			tween.OnComplete = AppearTweenComplete;
			tween.Start(frames);
		}

		public void Cancel()
		{
			Visible = Active = false;
		}
		
		private void AppearTweenComplete(Tween t)
		{
			if (onComplete != null)
				onComplete();
			Active = Visible = false;
		}
	}
}
