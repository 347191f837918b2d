/*
 * Shows a faint, pulsing chest outline at a position until Finish removes it, and the isBig flag
 * selects the larger outline.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class TreasurePreview : Entity
	{
		private Image image;
		private SineWave sine;

		public TreasurePreview(Vector2 position, bool isBig)
			: base(position)
		{
			if (isBig)
				this.image = new Image(TFGame.Atlas["bigChestContour"]);
			else
				this.image = new Image(TFGame.Atlas["treasureChestContour"]);
			// Bottom-center origin keeps the outline resting on the position while the sine
			// stretches it upward.
			image.Origin = new Vector2(this.image.Width / 2f, this.image.Height);
			image.Color = Color.White * 0.6f;
			Add(image);
			Add(sine = new SineWave(40));
		}

		public override void Update()
		{
			base.Update();
			image.Color = Color.White * (0.6f + 0.2f * sine.Value);
			image.Scale = new Vector2(1 + sine.Value * 0.2f, 1 + sine.ValueOverTwo * 0.3f);
		}

		public void Finish()
		{
			this.RemoveSelf();
		}
	}
}
