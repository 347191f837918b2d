/*
 * Pre-fight figure of the boss that idles, plays a laugh or yell reaction on request, and on
 * DoBossIntro transforms into a KingReaper that takes its place. Reactions start only from the
 * idle animation, and any finished animation other than the transform returns to idle.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TowerFall
{
    public class KingIntro : LevelEntity
    {
        public bool Transformed { get; private set; }
        private Sprite<string> sprite;

        public KingIntro(Vector2 position)
            : base(position)
        {
            Tag(Monocle.GameTags.LightSource);
            LightRadius = 100;

            sprite = TFGame.SpriteData.GetSpriteString("KingReaperIntro");
            sprite.OnAnimationComplete = OnAnimationComplete;
            sprite.Play("idle");
            Add(sprite);
        }

        public KingIntro(XmlElement xml)
            : this(Calc.Position(xml))
        {
        }

        private void OnAnimationComplete(Sprite<string> sprite)
        {
            // Leaving the transform out keeps its last frame from being replaced by idle.
            if (sprite.CurrentAnimID != "transform")
                sprite.Play("idle");
        }

        public void Laugh()
        {
            if (sprite.CurrentAnimID == "idle")
            {
                Sounds.boss_humanLaugh.Play(X);
                sprite.Play("happy");
            }
        }

        public void GetMad()
        {
            if (sprite.CurrentAnimID == "idle")
            {
                Sounds.boss_humanYell.Play(X);
                sprite.Play("pissed");
            }
        }

        public void GetScared()
        {
        }

        public void DoBossIntro(QuestControl control, bool finalWave, int difficulty)
        {
            // Set at once, before the coroutine's first step runs.
            Transformed = true;
            Add(new Coroutine(TransformSequence(control, finalWave, difficulty)));
        }

        private IEnumerator TransformSequence(QuestControl control, bool finalWave, int difficulty)
        {
            Music.Stop();
            Level.LightingLayer.SetSpotlight(this);
            Sounds.pu_darkOrbCollect.Play(160);
            // Pauses 60 frames between the orb and head-off sounds.
            yield return 60;
            Sounds.boss_headOff.Play(160);
            sprite.Play("transform");

            // Waits frame by frame until frame 16, where the reaper is spawned at the same
            // position.
            while (sprite.CurrentFrame != 16)
                yield return 0;

            Music.Play("Boss");
            KingReaper reaper = new KingReaper(control, Position, true, finalWave, difficulty);
            Level.Add(reaper);
            // The spotlight moves to the reaper and this entity's light is hidden.
            Level.LightingLayer.SetSpotlight(reaper);
            LightVisible = false;
        }
    }
}
