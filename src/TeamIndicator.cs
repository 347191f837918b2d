using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class TeamIndicator : Component
	{
		private Subtexture subtexture;

		public TeamIndicator(Allegiance team) : base(false, false)
		{
			// Any allegiance other than Blue gets the team B marker.
			this.subtexture = ((team == Allegiance.Blue) ? TFGame.Atlas["player/teamA"] : TFGame.Atlas["player/teamB"]);
		}

		public override void Render()
		{
			// Drawn 18 pixels above the entity's position, centred.
			Draw.TextureCentered(this.subtexture, base.Entity.Position + new Vector2(0f, -18f), Color.White);
		}
	}
}
