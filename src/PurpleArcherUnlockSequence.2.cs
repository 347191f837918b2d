/*
 * Runs a scripted fight inside a level that ends with a PurpleArcherPortal and sets the
 * PurpleArcherRevealed save flag. Once the round starts, the Sequence coroutine turns off level
 * ending and miasma and opens a QuestSpawnPortal at a random spawner. It feeds that portal eight
 * shuffled enemies, keeping at most two alive or queued, then one Skeleton. Update and the
 * coroutine share level.CanEnd and finalSequence: while finalSequence is false, Update lets the
 * level end once every player is dead. The coroutine reads level on its first step, so Added must
 * run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
    public class PurpleArcherUnlockSequence : Entity
    {
        private Level level;
        private bool finalSequence;

        public PurpleArcherUnlockSequence()
            : base(0)
        {
            Add(new Coroutine(Sequence()));
        }

        public override void Added()
        {
            base.Added();
            level = Scene as Level;
        }

        public override void Update()
        {
            base.Update();

            // A player wipe can still end the level although Sequence turned CanEnd off; during
            // the portal scene it cannot.
            if (!level.CanEnd && level.LivingPlayers == 0 && !finalSequence)
                level.CanEnd = true;
        }

        private IEnumerator Sequence()
        {
            // In LevelTest mode there is no wait for the round to start.
            while (!level.Session.RoundLogic.RoundStarted && level.Session.MatchSettings.Mode != Modes.LevelTest)
                yield return 0;

            level.CanEnd = false;
            level.Session.RoundLogic.CanMiasma = false;
            Random random = new Random();

            yield return 20;

            List<Vector2> spawners = level.GetXMLPositions("Spawner");
            if (spawners.Count == 0)
            {
                RemoveSelf();
                yield break;
            }

            // Shuffling and then taking element 0 picks one random spawner.
            Calc.Shuffle<Vector2>(spawners, random);
            QuestSpawnPortal portal = new QuestSpawnPortal(spawners[0], null);
            level.Add<QuestSpawnPortal>(portal);
            portal.Appear();

            yield return 20;

            // Eight enemies in random order: two Cultists, two Bats and four Slimes.
            List<string> enemies = new List<string>();
            for (int i = 0; i < 2; i++)
                enemies.Add("Cultist");
            for (int i = 0; i < 2; i++)
                enemies.Add("Bat");
            for (int i = 0; i < 4; i++)
                enemies.Add("Slime");
            Calc.Shuffle<string>(enemies, random);

            while (enemies.Count > 0)
            {
                // Enemies on the field and spawns still queued in the portal both count. For
                // example, one alive and none queued gives 1 < 2, so one more is sent; a second
                // check 30 later sees 2 and waits.
                if (level[GameTags.Enemy].Count + portal.QueuedSpawns < 2)
                {
                    portal.SpawnEnemy(enemies[0]);
                    enemies.RemoveAt(0);
                }
                yield return 30;
            }

            while (!level.AllEnemiesDead)
                yield return 10;

            portal.SpawnEnemy("Skeleton");

            yield return 60;

            while (!level.AllEnemiesDead)
                yield return 10;

            // Keeps Update from setting CanEnd while the purple portal plays, even if every player
            // dies.
            finalSequence = true;
            Music.Stop();
            level.OrbLogic.CancelVariants();

            yield return 30;

            PurpleArcherPortal purplePortal = new PurpleArcherPortal(portal);
            level.Add<PurpleArcherPortal>(purplePortal);

            while (!purplePortal.Finished)
                yield return 0;

            // The portal has finished, so the coroutine itself now sets CanEnd and the save flag.
            finalSequence = false;
            SaveData.Instance.Unlocks.PurpleArcherRevealed = true;
            level.CanEnd = true;
        }
    }
}
