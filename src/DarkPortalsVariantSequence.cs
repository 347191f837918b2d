/*
 * Runs a one-shot spawning sequence as a coroutine. Once the round has started (or immediately in
 * level test mode) it places a portal at a randomly chosen "Spawner" position. From then on, every
 * 60 ticks, it asks that portal to spawn a Bat or a Slime while fewer than three enemies are alive
 * or queued. If the level has no spawner positions, the entity removes itself instead.
 */
using System;
using System.Collections.Generic;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class DarkPortalsVariantSequence : Entity
	{
		
		private Level level;

		public DarkPortalsVariantSequence() : base(0)
		{
			Add(new Coroutine(Sequence()));
		}

		public override void Added()
		{
			base.Added();
			level = Scene as Level;
		}

		private IEnumerator<object> Sequence()
		{
			// The level is read in Added, so this loop only runs after the entity is in a Level
			// scene.
			while (!level.Session.RoundLogic.RoundStarted && level.Session.MatchSettings.Mode != Modes.LevelTest)
				yield return 0;
			Random random = new Random();

			yield return 20;
			List<Vector2> positions = level.GetXMLPositions("Spawner");
			if (positions.Count == 0)
				RemoveSelf();
			else
			{
				Calc.Shuffle<Vector2>(positions, random);

				QuestSpawnPortal portal = new QuestSpawnPortal(positions[0], null);
				level.Add(portal);
				portal.Appear();

				yield return 20;

				while (true)
				{
					// Queued spawns count toward the cap, so with 2 enemies alive and 1 queued the
					// total is 3 and nothing new is requested.
					if (level[GameTags.Enemy].Count + portal.QueuedSpawns < 3)
						portal.SpawnEnemy(Calc.Choose(Calc.Random, "Bat", "Slime"));
					yield return 60;
				}
			}
		}
	}
}
