/*
 * Button that leaves the workshop list for the standard towers and clears MatchStarting, so this
 * confirm starts no match.
 */
using System.Collections.Generic;
using Monocle;

namespace TowerFall
{
	public class ExitWorkshopMapButton : MapButton
	{


		public ExitWorkshopMapButton()
			: base("STANDARD LEVELS")
		{
			
		}


		protected override List<Image> InitImages()
		{
			return InitBackToStandardGraphics();
		}


		public override void OnConfirm()
		{
			this.OnDeselect();
			this.Map.ExitWorkshop();
			this.Map.MatchStarting = false;
		}

	}
}
