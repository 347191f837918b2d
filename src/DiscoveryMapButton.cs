/*
 * Button that leaves the tower list for a workshop discovery screen.
 */
using System.Collections.Generic;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class DiscoveryMapButton : MapButton
	{

		public DiscoveryMapButton()
			: base("DISCOVERY")
		{

		}

		protected override List<Image> InitImages()
		{
			Image icon = new Image(TFGame.MenuAtlas["randomLevelBlock"]);
			icon.CenterOrigin();
			
			Image block = new Image(TFGame.MenuAtlas["towerIcons/discovery"]);
			block.CenterOrigin();
			block.Color = Color.Gray;
			
			return new List<Image> { icon, block };
		}

		public override void OnConfirm()
		{
			// Deselects first, then tweens out and clears every button, so none stays selectable
			// behind the WorkshopDiscovery entity.
			OnDeselect();
			Map.TweenOutAllButtons();
			Map.Buttons.Clear();
			Map.Add<WorkshopDiscovery>(new WorkshopDiscovery());
		}
	}
}
