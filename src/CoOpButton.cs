/*
 * Co-op entry of the main menu, drawn with the animated quest icon. Its action opens the co-op
 * menu, where quest and dark world are chosen.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class CoOpButton : MainModeButton
	{
		private Sprite<string> icon;

		public CoOpButton(Vector2 position, Vector2 tweenFrom)
			: base(position, tweenFrom, "CO-OP", "1-4 ARCHERS")
		{
			icon = TFGame.MenuSpriteData.GetSpriteString("QuestIcon");
			icon.Play("idle");
			Add(icon);
		}

		public override void Render()
		{
			icon.DrawOutline();
			base.Render();
		}

		protected override void MenuAction()
		{
			MainMenu.State = MainMenu.MenuState.CoOp;
		}

		protected override void OnSelect()
		{
			base.OnSelect();
			icon.Play("selected");
		}

		protected override void OnDeselect()
		{
			base.OnDeselect();
			icon.Play("idle");
		}

		public override float ImageScale
		{
			get { return icon.Scale.X; }
			set { icon.Scale = Vector2.One * value; }
		}

		public override float ImageRotation
		{
			get { return icon.Rotation; }
			set { icon.Rotation = value; }
		}

		public override float ImageY
		{
			get { return icon.Y; }
			set { icon.Y = value; }
		}

		public override float BaseScale
		{
			get { return 1; }
		}
	}
}
