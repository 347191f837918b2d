/*
 * Arrow that bursts into brambles where it sticks. The first wall hit of a flight grows a patch of
 * brambles in the owner's colours from the arrow's tip; the spent arrow can then no longer be
 * picked up and flashes away. Its shaft uses the plain arrow art tinted in the bramble colour.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class BrambleArrow : Arrow
	{
		private const int FADE_TIME = 60;

		private Image image;
		private Image buriedImage;
		private bool bloomed;

		protected override void Init(LevelEntity owner, Vector2 position, float direction)
		{
			base.Init(owner, position, direction);
			bloomed = false;
			StopFlashing();
			// A pooled arrow may come back with the growth of its last use unfinished.
			Remove<Coroutine>();
		}

		protected override void CreateGraphics()
		{
			image = new Image(TFGame.Atlas["arrows/arrow"]);
			image.Origin = new Vector2(11f, 3f);
			buriedImage = new Image(TFGame.Atlas["arrows/arrowBuried"]);
			buriedImage.Origin = new Vector2(11f, 3f);
			image.Color = buriedImage.Color = Arrow.Colors[(int)ArrowTypes.Bramble];
			Graphics = new Image[] { image, buriedImage };
			Add(Graphics);
		}

		protected override void InitGraphics()
		{
			image.Visible = true;
			buriedImage.Visible = false;
		}

		protected override void SwapToBuriedGraphics()
		{
			image.Visible = false;
			buriedImage.Visible = true;
		}

		protected override void SwapToUnburiedGraphics()
		{
			image.Visible = true;
			buriedImage.Visible = false;
		}

		protected override void HitWall(Platform platform)
		{
			base.HitWall(platform);
			if (!bloomed && State == ArrowStates.Stuck)
			{
				bloomed = true;
				Vector2 at = Position - Calc.AngleToVector(Direction, 4f);
				Add(new Coroutine(Brambles.CreateBrambles(Level, at, PlayerIndex, null)));
				Flash(FADE_TIME, RemoveSelf);
			}
		}

		public override bool IsCollectible
		{
			get
			{
				return !bloomed && base.IsCollectible;
			}
		}

		public override ArrowTypes ArrowType
		{
			get
			{
				return ArrowTypes.Bramble;
			}
		}
	}
}
