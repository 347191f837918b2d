/*
 * A 40x40 palette button for one actor type. It shows that type's atlas image at double size, and
 * clicking it or pressing its hotkey stores the type in the scene-wide ActorBrush, which the
 * actors layer reads when placing actors.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall.Editor
{
	public class ActorSelector : EditorUI
	{
		private Actor.Types type;

		private Image image;
		
		public ActorSelector(Vector2 position, Actor.Types type)
			: base(position, 40, 40, -20, -20)
		{
			this.type = type;

			switch (type)
			{
				case Actor.Types.PlayerSpawn:
					image = new Image(TFGame.MenuAtlas["editor/actors/playerSpawn"]);
					break;
				case Actor.Types.TreasureChest:
					image = new Image(TFGame.MenuAtlas["editor/actors/treasureChest"]);
					break;
				case Actor.Types.BigTreasureChest:
					image = new Image(TFGame.MenuAtlas["editor/actors/bigTreasureChest"]);
					break;
				case Actor.Types.BGLantern:
					image = new Image(TFGame.MenuAtlas["editor/actors/bgTorch"]);
					break;
			}

			image.CenterOrigin();
			image.Scale = Vector2.One * 2f;

			base.Add(image);
		}

		public override void OnHotkey()
		{
			Select();
		}

		public override void OnMouseClick(Vector2 localPosition)
		{
			Select();
		}

		/// <summary>
		/// The brush is a static field, so selecting a type here replaces whatever brush was set
		/// before.
		/// </summary>
		private void Select()
		{
			EditorScene.ActorBrush = this.type;
		}
	}
}
