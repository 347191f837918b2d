/*
 * One player's tallies for the current match: kills and deaths (KillStats), movement frames,
 * shots, catches, treasure and the many per-event counters the awards rate. Players, arrows and
 * round logic bump the fields; the Register methods keep only the best value seen; the session
 * fills the round and match totals when a round ends.
 */
namespace TowerFall
{
	public struct MatchStats
	{
		public KillStats Kills;
		public KillStats Deaths;

		public bool Won;
		public bool GotWin;
		public int PointsFromGoal;
		public uint FurthestBehind;
		public uint RoundSweeps;
		public uint SurvivedWithNoKills;
		public uint WinnerKills;
		public uint KillsWhileDead;
		public long FastestKill;

		// Movement
		public float FramesAlive;
		public float DuckFrames;
		public float FastFallFrames;
		public float LedgeFrames;
		public uint Jumps;
		public uint Dodges;
		public uint DodgesTooLate;
		public uint DodgeStomps;
		public uint DuckDances;
		public uint ScreenWraps;
		public uint HyperStomps;

		// Arrows
		public uint ArrowsShot;
		public uint SpamShots;
		public uint FailedShots;
		public uint ArrowsCollected;
		public uint ArrowsCaught;
		public uint OwnArrowsCaught;
		public uint TeamArrowCatches;
		public uint GracePeriodCatches;
		public uint ArrowsStolen;
		public uint ArrowScreenWraps;
		public float LongestShot;
		public uint MostBouncesLaserKill;
		public uint MostBoltTurns;
		public uint DrillHits;
		public uint DroppedArrowKills;
		public uint HyperArrowKills;

		// Deaths and kills by circumstance
		public uint DeathsDuringDodgeCooldown;
		public uint HyperDeaths;
		public uint HyperSelfKills;
		public uint SelfLaserKills;
		public uint LedgeGrabbedKills;
		public uint CrushOthersKills;
		public uint KillsDuringMiasma;
		public uint EnemyInPrismKills;
		public uint EnemyInTeamPrismKills;
		public uint SelfInPrismKills;
		public uint KillsAsGhost;
		public uint GhostKills;
		public uint Revives;

		// Treasure, hats and explosives
		public uint TreasuresTaken;
		public uint ShieldsBroken;
		public uint HatsPickedUp;
		public uint HatsShotOff;
		public uint CrownsPickedUp;
		public uint CrownSpawns;
		public uint ExplosionsSurvived;
		public uint BombMultiKill;
		public uint BombTrapKills;
		public uint BombsDefused;
		public uint TriggerBombKills;
		public uint TriggerBombsLost;

		/// <summary>
		/// Keeps the shortest round time (in ticks) at which this player killed someone.
		/// </summary>
		public void RegisterFastestKill(long time)
		{
			if (FastestKill == 0 || time < FastestKill)
				FastestKill = time;
		}

		public void RegisterShot(float travelFrames)
		{
			if (travelFrames > LongestShot)
				LongestShot = travelFrames;
		}

		public void RegisterLaserShot(int bounces)
		{
			if (bounces > MostBouncesLaserKill)
				MostBouncesLaserKill = (uint)bounces;
		}

		public void RegisterBoltShot(int turns)
		{
			if (turns > MostBoltTurns)
				MostBoltTurns = (uint)turns;
		}
	}
}
