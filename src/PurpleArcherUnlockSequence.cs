/*
 * Runs a scripted round: after the round starts, it opens one spawn portal at a random "Spawner"
 * position and feeds it a shuffled list of eight enemies, then sends one Skeleton. Once every
 * enemy is dead, it stops the music, cancels variants and passes the same portal to a
 * PurpleArcherPortal. When that portal finishes, it records the reveal in save data. The coroutine
 * and Update share the level's CanEnd flag. The coroutine holds the round open, and Update lets it
 * end if every player dies, except while finalSequence marks the final portal stage.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections;
using System.Collections.Generic;

namespace TowerFall
{
    public class PurpleArcherUnlockSequence : Entity
    {
        private Level level;
        /// <summary>
        /// True only while the PurpleArcherPortal runs, so losing every player then does not let
        /// the level end.
        /// </summary>
        private bool finalSequence;

        public PurpleArcherUnlockSequence()
            : base(0)
        {
            Add((Component) new Monocle.Coroutine(this.Sequence()));
        }

        public override void Added()
        {
            base.Added();
            this.level = (this.Scene as Level);
        }

        public override void Update()
        {
            base.Update();
            if (!this.level.CanEnd && this.level.LivingPlayers == 0 && !this.finalSequence)
                this.level.CanEnd = true;
        }

        private IEnumerator Sequence()
        {
            // In LevelTest mode the wait for the round to start is skipped.
            while (!this.level.Session.RoundLogic.RoundStarted && !(this.level.Session.MatchSettings.Mode == Modes.LevelTest))
                yield return (object) 0;
            this.level.CanEnd = false;
            this.level.Session.RoundLogic.CanMiasma = false;
            Random random = new Random();
            yield return (object) 20;
            List<Vector2> xmlPositions = this.level.GetXMLPositions("Spawner");
            if (xmlPositions.Count == 0)
            {
                this.RemoveSelf();
            }
            else
            {
                // Shuffling and then taking index 0 picks one spawner at random.
                Calc.Shuffle<Vector2>(xmlPositions, random);
                QuestSpawnPortal portal = new QuestSpawnPortal(xmlPositions[0], null);
                this.level.Add<QuestSpawnPortal>(portal);
                portal.Appear();
                yield return (object) 20;
                List<string> stringList = new List<string>();
                for (int index = 0; index < 2; ++index)
                    stringList.Add("Cultist");
                for (int index = 0; index < 2; ++index)
                    stringList.Add("Bat");
                for (int index = 0; index < 4; ++index)
                    stringList.Add("Slime");
                Calc.Shuffle<string>(stringList, random);
                while (stringList.Count > 0)
                {
                    // Queued spawns count with living enemies, so the cap of two holds before a
                    // queued enemy appears. For example, one alive plus one queued makes 2, so
                    // this pass spawns nothing and checks again after 30.
                    if (this.level[GameTags.Enemy].Count + portal.QueuedSpawns < 2)
                    {
                        portal.SpawnEnemy(stringList[0]);
                        stringList.RemoveAt(0);
                    }
                    yield return (object) 30;
                }
                while (!this.level.AllEnemiesDead)
                    yield return (object) 10;
                portal.SpawnEnemy("Skeleton");
                yield return (object) 60;
                while (!this.level.AllEnemiesDead)
                    yield return (object) 10;
                // Set before the music stops, so Update can no longer end the level while the last
                // portal plays out.
                this.finalSequence = true;
                Music.Stop();
                this.level.OrbLogic.CancelVariants();
                yield return (object) 30;
                PurpleArcherPortal purpleArcherPortal = new PurpleArcherPortal(portal);
                this.level.Add<PurpleArcherPortal>(purpleArcherPortal);
                while (!purpleArcherPortal.Finished)
                    yield return (object) 0;
                this.finalSequence = false;
                SaveData.Instance.Unlocks.PurpleArcherRevealed = true;
                // Until here the level can end only through Update.
                this.level.CanEnd = true;
            }
        }
    }
}
