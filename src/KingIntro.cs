/*
 * Places the king as a lit sprite that plays reaction animations and, when asked, transforms into
 * the KingReaper boss. Reactions start only from idle, and the animation-complete handler returns
 * every animation except transform to idle. DoBossIntro marks the king Transformed and runs a
 * coroutine that stops the music, spotlights the king, plays the transform, and at frame 16 hands
 * music, spotlight and the fight over to a new KingReaper.
 */
using System.Collections;
using System.Xml;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
    public class KingIntro : LevelEntity
    {
        private Sprite<string> sprite;

        /// <summary>
        /// Set as soon as DoBossIntro is called, before the coroutine reaches its first wait.
        /// </summary>
        public bool Transformed { get; private set; }

        public KingIntro(Vector2 position)
            : base(position)
        {
            this.Tag(GameTags.LightSource);
            this.LightRadius = 100f;

            this.Depth = 150;
            this.sprite = TFGame.SpriteData.GetSpriteString("KingReaperIntro");
            this.sprite.OnAnimationComplete = OnAnimationComplete;
            this.sprite.Play("idle", false);
            this.Add(this.sprite);
        }

        public KingIntro(XmlElement xml)
            : this(Calc.Position(xml))
        { }

        /// <summary>
        /// The transform animation is not followed by idle, so the king does not loop back once the
        /// change has started.
        /// </summary>
        private void OnAnimationComplete(Sprite<string> sprite)
        {
            if (sprite.CurrentAnimID != "transform")
                sprite.Play("idle", false);
        }

        public void Laugh()
        {
            // Reactions start only from idle, so they never cut into another reaction or into the
            // transform.
            if (this.sprite.CurrentAnimID == "idle")
            {
                Sounds.boss_humanLaugh.Play(this.X);
                this.sprite.Play("happy");
            }
        }

        public void GetMad()
        {
            if (this.sprite.CurrentAnimID == "idle")
            {
                Sounds.boss_humanYell.Play(this.X);
                this.sprite.Play("pissed");
            }
        }

        public void GetScared()
        {

        }

        public void DoBossIntro(QuestControl control, bool finalWave, int difficulty)
        {
            this.Transformed = true;
            base.Add(new Coroutine(TransformSequence(control, finalWave, difficulty)));
        }

        private IEnumerator TransformSequence(QuestControl control, bool finalWave, int difficulty)
        {
            Music.Stop();
            this.Level.LightingLayer.SetSpotlight(this);
            Sounds.pu_darkOrbCollect.Play(160f);
            yield return 60;

            Sounds.boss_headOff.Play(160f);
            this.sprite.Play("transform");

            // Checked every frame until the sprite reaches frame 16, the point at which the reaper
            // is spawned.
            while (this.sprite.CurrentFrame != 16)
                yield return 0;

            Music.Play("Boss");
            var reaper = new KingReaper(control, this.Position, true, finalWave, difficulty);
            this.Level.Add(reaper);
            this.Level.LightingLayer.SetSpotlight(reaper);
            // The spotlight now follows the reaper and the king's own light is hidden.
            this.LightVisible = false;
        }
    }
}
