/*
 * A pooled crystal cage made of four thin wall hitboxes around a captured player or enemy, which
 * shatters after a timed life. Each use goes through one of the public Init overloads, which reset
 * shared state before recording the captive, and Removed returns the instance to the cache. Update
 * counts down while a captive is held, shakes once the count reaches zero, and shatters 30 ticks
 * later. The Captive methods end it early or extend it.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;

namespace TowerFall
{
    public class Prism : Solid
    {
	    public int OwnerIndex { get; private set; }
	    public Player EncasedPlayer { get; private set; }
	    public Enemy EncasedEnemy { get; private set; }
	    private SpritePart<int> sprite;
        private const int SIZE = 30;
        public const int LIFE_TIME = 120;
        private const int VULN_TIME = 30;
        private bool finished;
        /// <summary>
        /// Ticks left before shaking begins. It runs from LIFE_TIME down to -VULN_TIME, which is
        /// 150 ticks in all at a TimeMult of 1.
        /// </summary>
        private float counter;
        private int maxHeight;
        private Wiggler scaleWiggler;
        private const int MIRACLE_TIME = 6;
        private const float MIRACLE_THRES = 3.2f;
        private bool startedShaking;

        public Prism()
            : base()
        {
            Depth = -99;
            ScreenWrap = true;
            Tag(GameTags.SolidOnly);

            sprite = TFGame.SpriteData.GetSpritePartInt("Prism");
            sprite.OnAnimationComplete = OnAnimComplete;

            maxHeight = (int)sprite.Height;

            Add(sprite);

            // Four 5-pixel walls frame a 40x40 square centred on Position and leave the middle
            // open for the captive.
            Collider = new ColliderList(new Collider[]
            {
                new WrapHitbox(5, 40, -20, -20),
                new WrapHitbox(5, 40, 15, -20),
                new WrapHitbox(30, 5, -20, -20),
                new WrapHitbox(30, 5, -20, 15)
            });

            scaleWiggler = Wiggler.Create(20, 4f);
            Add(scaleWiggler);
        }

        public void Init(Vector2 position, int ownerIndex, Player encasedPlayer)
        {
	        Init(position, ownerIndex);
	        EncasedPlayer = encasedPlayer;
	        OnlyPlayerIndex = encasedPlayer.PlayerIndex;
	        EncasedEnemy = null;
            OnlyCollidableSwitch = true;
            sprite.Color = ArcherData.GetColorB(encasedPlayer.PlayerIndex, encasedPlayer.TeamColor);
        }
        
        public void Init(Vector2 position, int ownerIndex, Enemy encasedEnemy)
        {
	        Init(position, ownerIndex);
	        EncasedPlayer = null;
	        OnlyPlayerIndex = -1;
            EncasedEnemy = encasedEnemy;
            OnlyCollidableSwitch = false;
            sprite.Color = ArcherData.Enemies.ColorB;
        }
        
        private void Init(Vector2 position, int ownerIndex)
        {
            // Resets everything a recycled prism may carry over, replays a random animation at a
            // random rate, and grows the sprite from nothing over 20 ticks.
            this.Position = position;
            OwnerIndex = ownerIndex;
            finished = false;
            Collidable = false;
            startedShaking = false;
            counter = LIFE_TIME;
            sprite.Play(Calc.Random.Next(sprite.TotalAnimations), true);
            sprite.Rate = Calc.Range(Calc.Random, 0.8f, 0.4f);
            
            sprite.DrawHeight = 0;
            sprite.Scale = Vector2.Zero;
            sprite.Position = Vector2.Zero;
            // Drops any tween left from a previous use so that two growth tweens never write to
            // the sprite at once.
            Remove<Tween>();
            Tween t = Tween.Create(Tween.TweenMode.Oneshot, Ease.BackOut, 20, true);
            t.OnUpdate = (Tween t1) => 
            {
	            sprite.Scale = t1.Eased * Vector2.One;
	            sprite.DrawHeight = t1.Eased;
	            sprite.DrawY = 1f - t1.Eased;
            };
            Add(t);
        }

        public override void Removed()
        {
            base.Removed();
            Cache.Store(this);
        }

        public override void Update()
        {
            base.Update();
            if (!finished)
            {
	            // A prism with no captive shatters on its first Update.
	            if (EncasedPlayer != null || EncasedEnemy != null)
	            {
		            counter -= Engine.TimeMult;
		            if (counter <= -VULN_TIME)
			            Shatter(Vector2.Zero);
	            }
	            else
		            Shatter(Vector2.Zero);
            }
            // Runs only at or past the end of the life time. The sound plays once, then the sprite
            // jitters on each OnInterval(1) tick.
            if (counter <= 0 && Level.OnInterval(1))
            {
	            if (!startedShaking)
		            Sounds.sfx_prismShake.Play(X, 1f);
	            startedShaking = true;
	            sprite.Position = Calc.Range(Calc.Random, -Vector2.One, Vector2.One * 2f);
            }
        }
        
        public override void Render()
        {
	        Vector2 origScale = sprite.Scale;
	        // The wiggle applies to this draw only, and the tween-driven scale is restored
	        // afterward so it never compounds across frames.
	        sprite.Scale *= 1f - scaleWiggler.Value * 0.2f;
	        base.Render();
	        sprite.Scale = origScale;
        }

        private void OnAnimComplete(Sprite<int> s)
        {
            s.Play(Calc.Random.Next(s.TotalAnimations), true);
        }

        private void Shatter(Vector2 direction)
        {
	        OnlyCollidableSwitch = false;
            finished = true;
            // Removing the tween stops the growth animation from touching the sprite after the
            // prism is gone.
            Remove<Tween>();
            PrismParticle.Create(Level, this, direction);
            if (EncasedPlayer != null)
            {
	            EncasedPlayer.ReleasePrism();
	            EncasedPlayer = null;
            }
            if (EncasedEnemy != null)
            {
	            EncasedEnemy.Prism = null;
	            EncasedEnemy = null;
            }
            // RemoveSelf is skipped when the prism is no longer in a scene.
            if (Scene != null)
	            RemoveSelf();
            Sounds.sfx_prismShatter.Play(X, 1f);
        }
        
        public void CaptiveDie(Vector2 direction)
        {
	        if (!finished)
		        Shatter(direction);
        }
        
        public void CaptiveForceShatter()
        {
	        // A forced break is refused until the life time has run out, meaning the counter is at
	        // or below zero.
	        if (!finished && counter <= 0)
		        Shatter(Vector2.Zero);
        }
        
        public void CaptiveResnared()
        {
            if (!finished)
            {
                scaleWiggler.Start();
                // Snaring the captive again restarts the full life time and pops the scale
                // wiggler.
                counter = LIFE_TIME;
            }
        }
    }
}
