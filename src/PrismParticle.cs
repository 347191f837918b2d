/*
 * Breaks a prism image into a 5×5 grid of 10-pixel pieces that fly off along a direction, spinning
 * and fading. Pieces come from and return to the Cache pool, so Init must fully reset a reused
 * instance: colour, subtexture, transform and tween.
 */
using Monocle;
using System;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class PrismParticle : Entity
	{
		public static void Create(Level level, Prism prism, Vector2 direction)
		{
			// A null level or prism makes no pieces.
			if (level == null || prism == null)
				return;

			for (int x = 0; x < 5; x++)
			for (int y = 0; y < 5; y++)
			{
				level.Add(Cache.Create<PrismParticle>().Init(prism, new Rectangle(x * 10, y * 10, 10, 10), direction));
			}
		}

		private Image image;
		
		public PrismParticle()
			: base(0)
		{
			image = new Image(TFGame.Atlas["prism"]);
			Add(image);
		}

		public PrismParticle Init(Prism prism, Rectangle rect, Vector2 direction)
		{
			Color color;
			if (prism.EncasedPlayer != null)
				color = ArcherData.GetColorB(prism.EncasedPlayer.PlayerIndex, prism.EncasedPlayer.TeamColor);
			else
				color = ArcherData.Enemies.ColorB;

			// Offset of the piece centre from the prism centre on a 50-pixel sheet: piece (0,0)
			// gives (-20,-20).
			Vector2 relativeCenter = new Vector2(-25 + rect.X + rect.Width / 2, -25 + rect.Y + rect.Height / 2);
			Position = prism.Position + relativeCenter;
			image.SwapSubtexture(new Subtexture(TFGame.Atlas["prism"], rect.X, rect.Y, rect.Width, rect.Height));
			image.CenterOrigin();
			image.Rotation = 0f;
			image.Scale = Vector2.One;
			image.Color = color;

			Vector2 startPosition = Position;
			// End point: 40 along the direction, plus 0.8 of the offset to spread outward, plus a
			// random jitter between -10 and 20 on each axis.
			Vector2 endPosition = Position + direction * 40f + relativeCenter * 0.8f + Calc.Range(Calc.Random, -Vector2.One * 10f, Vector2.One * 20f);
			// The range from Pi to Pi always gives Pi, so each piece turns exactly half a turn in
			// a random direction.
			float endRotation = Calc.Range(Calc.Random, MathHelper.Pi, MathHelper.Pi) * Calc.Choose(Calc.Random, new int[]{1, -1});

			// Drops the tween left over from an earlier use of this pooled piece.
			Remove<Tween>();
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 20, true);
			tween.OnUpdate = delegate(Tween t)
			{
				// Fade follows the eased value, while spin and motion follow linear progress.
				image.Color = color * (1f - t.Eased);
				image.Rotation = endRotation * t.Percent;
				this.Position = Vector2.Lerp(startPosition, endPosition, t.Percent);
			};
			tween.OnComplete = delegate(Tween t)
			{
				RemoveSelf();
			};
			Add(tween);

			return this;
		}

		public override void Removed()
		{
			base.Removed();
			Cache.Store(this);
		}
	}
}
