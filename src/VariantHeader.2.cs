/*
 * Section title in the variant list that takes no action: it draws its text left-aligned 20 pixels
 * left of its position, faded by the inherited Alpha.
 */
using Monocle;
using Microsoft.Xna.Framework;


namespace TowerFall
{
	public class VariantHeader : VariantItem
	{
		private string title;

		public VariantHeader(string title)
			: base()
		{
			this.title = title;
		}

		public override void Render()
		{
			Draw.TextJustify(TFGame.Font, title, Position + new Vector2(-20, 5), VariantItem.ActiveSelection * Alpha, new Vector2(0, 0.5f));
		}

		protected override void OnConfirm()
		{
		}
	}
}
