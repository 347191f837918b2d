/*
 * Two-stage frame countdown that decides when a round may end. While ghosts and living players
 * both exist, the 90-frame ghost wait drains first; otherwise the end counter drains, and Finished
 * turns true at zero. Reset restores both counters to 90.
 */
using Monocle;

namespace TowerFall
{
    public class RoundEndCounter
    {
		private Session session;

        private float endCounter;
		private float ghostWaitCounter;

        public RoundEndCounter(Session session)
        {
			this.session = session;
            Reset();
        }

        public void Update()
        {
            if (this.ghostWaitCounter > 0 && session.CurrentLevel[GameTags.PlayerGhost].Count > 0 && session.CurrentLevel.Players.Count > 0)
                this.ghostWaitCounter -= Engine.TimeMult;
            else
                this.endCounter -= Engine.TimeMult;
        }

        public void Reset()
        {
            this.endCounter = 1.5f * 60;
			this.ghostWaitCounter = 1.5f * 60;
        }

        public bool Finished
        {
            get
            {
                return this.endCounter <= 0;
            }
        }
    }
}
