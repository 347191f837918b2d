/*
 * Draws the help panel for whichever editor layer is active: a title, two mouse icons with left
 * and right click labels, and Shift and Ctrl hint rows. The layers are checked in the order
 * solids, background, actors, tiles, and the first Collidable one decides the text; if none is
 * Collidable, every label stays empty.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall.Editor
{
	public class EditorTutorial : EditorUI
	{
		/// <summary>
		/// The element has zero size, so it works as an anchor point. Everything is drawn at
		/// offsets from (155, 510).
		/// </summary>
		public EditorTutorial() : base(new Vector2(155, 510), 0, 0)
		{
		}

		public override void Render()
		{
			base.Render();
			Vector2 position = this.Position + new Vector2(0, -110);
			Vector2 left = this.Position + new Vector2(-60, -50);
			Vector2 right = this.Position + new Vector2(60, -50);
			Vector2 shift = this.Position + new Vector2(0, 50);
			Vector2 ctrl = this.Position + new Vector2(0, 90);

			Vector2 offsetText = new Vector2(0, 50);
			string centerText = "";
			string leftText = "";
			string rightText = "";
			string shiftText = "";
			string ctrlText = "";

			if (this.Editor.SolidsLayerUI.Collidable)
			{
				centerText = "DRAW SOLID BLOCKS";
				leftText = "BUILD";
				rightText = "DESTROY";
				shiftText = "RECTANGLE";
				ctrlText = "FLOOD FILL";
			}
			else if (this.Editor.BGLayerUI.Collidable)
			{
				centerText = "DRAW BACKGROUND WALLS";
				leftText = "BUILD";
				rightText = "DESTROY";
				shiftText = "RECTANGLE";
				ctrlText = "FLOOD FILL";
			}
			else if (this.Editor.ActorsLayerUI.Collidable)
			{
				centerText = "PLACE GAMEPLAY ACTORS";
				leftText = "CREATE";
				rightText = "DESTROY";
				shiftText = "DUPLICATE";
				ctrlText = "SYMMETRICAL COPY";
			}
			else if (this.Editor.TilesLayerUI.Collidable)
			{
				centerText = "HAND-DRAW BACKGROUND TILES";
				leftText = "DRAW";
				rightText = "ERASE";
				shiftText = "RECTANGLE";
				ctrlText = "EYEDROPPER";
			}

			Draw.TextCentered(TFGame.Font, centerText, position, Color.Black, 2);
			Draw.TextureCentered(TFGame.EditorAtlas["tutorial/leftClick"], left, Color.White, 2);
			Draw.TextCentered(TFGame.Font, leftText, left + offsetText, Color.Black, 2);
			Draw.TextureCentered(TFGame.EditorAtlas["tutorial/rightClick"], right, Color.White, 2);
			Draw.TextCentered(TFGame.Font, rightText, right + offsetText, Color.Black, 2);
			if (shiftText != "")
			{
				Subtexture tex = TFGame.EditorAtlas["tutorial/shift"];
				float textX = TFGame.Font.MeasureString(shiftText).X;
				// texW is the width of icon plus text at scale 2, with a 14 px gap between them;
				// the pair is centred on the row. For example, an icon 10 wide and text 30 wide
				// give texW 94, so the icon is centred at -37 and the text at 17.
				float texW = tex.Width * 2 + 14 + textX * 2;
				Draw.TextureCentered(tex, shift + Vector2.UnitX * (-texW / 2 + tex.Width), Color.White, 2);
				Draw.TextCentered(TFGame.Font, shiftText, shift + Vector2.UnitX * (texW / 2 - textX), Color.Black, 2);
			}
			if (ctrlText != "")
			{
				Vector2 offsetCtrl = Vector2.Zero;
				// With no Shift row, the Ctrl row moves up 20 px to close the gap.
				if (shiftText == "")
					offsetCtrl = Vector2.UnitY * -20;
				Subtexture tex = TFGame.EditorAtlas["tutorial/ctrl"];
				float textX = TFGame.Font.MeasureString(ctrlText).X;
				float texW = tex.Width * 2 + 14 + textX * 2;
				Draw.TextureCentered(tex, ctrl + Vector2.UnitX * (-texW / 2 + tex.Width) + offsetCtrl, Color.White, 2);
				Draw.TextCentered(TFGame.Font, ctrlText, ctrl + Vector2.UnitX * (texW / 2 - textX) + offsetCtrl, Color.Black, 2);
			}
		}
	}
}
