/*
 * Runs a boss that floats near the arena centre, swings two mirrored fists, fires shots from the
 * eye and goes through four states: Intro, Idle, Mad and Dead. The constructor defines these
 * states by name, and the Enter, Update, Leave and Coroutine methods below carry the same names.
 * In Idle, two coroutines run side by side: one plays random fist sequences one after another, and
 * the other fires shots while the eye is hittable. Hits close the eye for a while, and losing
 * health past each third of MaxHealth triggers a Mad phase that raises madCounter, which makes
 * later fist sequences harder and faster. Update steers the body toward a sine-driven target and
 * fades the lights, while Render and DrawLight briefly shift positions to draw shake offsets and
 * extra lights, then restore them.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections;
using System.Collections.Generic;

namespace TowerFall
{
    public class CyclopsEye : DarkWorldBoss
    {
        /// <summary>
        /// Number of hits in Idle before the eye shuts; Hurt counts closeEyeCounter down from this
        /// value and resets it back to this value.
        /// </summary>
        private const int HITS_TO_CLOSE = 2;
        /// <summary>
        /// After each bounce or arrow hit, Speed is multiplied by this, so the drifting body keeps
        /// 70% of its velocity.
        /// </summary>
        private const float HIT_SPEED_MULT = 0.7f;

        /// <summary>
        /// Fist coordinates are given for the left fist only; FistMirrorTo reflects them across x =
        /// 160, so LFistStartX 90 pairs with RFistStartX 230 (320 − 90), FistFloorMinX 70 with 250,
        /// FistTopMinX 40 with 280, and LFistCenterX 140 with 180.
        /// </summary>
        private const int LFistStartX = 90;
        private const int RFistStartX = 230;
        private const int FistStartY = 300;
        private const int FistHomeY = 120;
        private const int FistFloorY = 190;
        private const int FistFloorMinX = 70;
        private const int FistFloorMaxX = 250;
        private const int FistTopY = 150;
        private const int FistTopMinX = 40;
        private const int FistTopMaxX = 280;
        private const int LFistCenterX = 140;
        private const int RFistCenterX = 180;
        private const int FistCeilingY = 60;

        /// <summary>
        /// Shared origin for the solid head, the wavy head image and the wavy texture drawn in
        /// Render, so all three line up.
        /// </summary>
        public static readonly Vector2 HeadOrigin = new Vector2(61, 6);
        /// <summary>
        /// Spawn point of the body, anchor of the movement target in Update, and position of the
        /// appear sound.
        /// </summary>
        private static readonly Vector2 LevelCenter = new Vector2(160, 90);

        /// <summary>
        /// Rest points where the fists are created in Added and where most fist sequences send them
        /// back.
        /// </summary>
        private readonly Vector2 LFistHome = new Vector2(LFistStartX, FistHomeY);
        private readonly Vector2 RFistHome = new Vector2(RFistStartX, FistHomeY);
        private readonly Vector2 LFistFloor = new Vector2(FistFloorMinX, FistFloorY);
        private readonly Vector2 RFistFloor = new Vector2(FistFloorMaxX, FistFloorY);
        private readonly Vector2 LFistTop = new Vector2(FistTopMinX, FistTopY);
        private readonly Vector2 RFistTop = new Vector2(FistTopMaxX, FistTopY);
        private readonly Vector2 LFistCenter = new Vector2(LFistCenterX, FistFloorY);
        private readonly Vector2 RFistCenter = new Vector2(RFistCenterX, FistFloorY);

        /// <summary>
        /// Offsets of the two eye-fire spots, used for the torch particles in Update and the two
        /// fire lights in DrawLight.
        /// </summary>
        private static readonly Vector2 LeftEyeFireOffset = new Vector2(-14, 46);
        private static readonly Vector2 RightEyeFireOffset = new Vector2(14, 46);

        /// <summary>
        /// State ids passed to DefineState and compared against State.
        /// </summary>
        private const int ST_INTRO = 0;
        private const int ST_IDLE = 1;
        private const int ST_MAD = 2;
        private const int ST_DEAD = 3;

        private Monocle.Sprite<string> eyeSprite;

        private Monocle.Image headImage;
        private Monocle.Image eyeFlash;
        private Monocle.Image wavyImage;
        private CyclopsFist LFist;
        private CyclopsFist RFist;
        private CyclopsPlatform platform;

        /// <summary>
        /// Both coroutines are kept attached when they finish (RemoveOnComplete false), so Replace
        /// can restart them many times over the fight.
        /// </summary>
        private Coroutine fistSeq;
        private Coroutine shootSeq;

        /// <summary>
        /// The sequence played last, which GetFistSequence leaves out of the next draw.
        /// </summary>
        private System.Func<IEnumerator> lastFistSequence;

        private List<System.Func<IEnumerator>> fistSequenceList;

        private List<QuestSpawnPortal> portals;

        private Wiggler eyeWiggler;

        /// <summary>
        /// Hits left before the eye closes in Idle; a player bounce in Idle drops it to 1.
        /// </summary>
        private int closeEyeCounter;
        /// <summary>
        /// Frames until the eye reopens; only IdleUpdate counts it down, and Open sets it to zero.
        /// </summary>
        private float openTimer;
        /// <summary>
        /// Frames per unit of fist timing in FR; it starts at 13 − Difficulty and MadEnter lowers
        /// it by one, so sequences speed up after each Mad phase.
        /// </summary>
        private int fistRate;
        private float wavyAlpha;
        /// <summary>
        /// Completed Mad phases; raised in MadLeave, and it lowers the health threshold in
        /// IdleUpdate and selects a harder fist set in IdleEnter.
        /// </summary>
        private int madCounter;
        /// <summary>
        /// Base point for shots, read from the level's first "BossMarker" position in Added.
        /// </summary>
        private Vector2 shootFrom;
        private SineWave moveSine;
        /// <summary>
        /// Extra shift added to the movement target in Update; fist sequences and Mad/Dead set it
        /// to lift or lower the eye.
        /// </summary>
        private Vector2 moveOffset;
        /// <summary>
        /// Scales the sine sway of the target: 1 in Idle, 1.5 after MadEnter, 0 while dying.
        /// </summary>
        private float sineMult = 1f;
        /// <summary>
        /// When set, Update emits torch particles at both fire offsets and fireLight rises.
        /// </summary>
        private bool eyeFire;

        /// <summary>
        /// Hurt ignores all damage while this is false; it also drives eyeLight.
        /// </summary>
        private bool open;

        private float eyeLight;
        private float fireLight;

        /// <summary>
        /// Frames of random eye jitter left; Update rolls eyeShakeOffset while it is positive and
        /// zeroes it when it runs out.
        /// </summary>
        private float eyeShakeCounter;
        private Vector2 eyeShakeOffset;
        /// <summary>
        /// flashCounter is the total flashing time left; flashInterval counts down to the next
        /// toggle of eyeFlash.
        /// </summary>
        private float flashCounter;
        private float flashInterval;
        /// <summary>
        /// Texture drawn with the sine wobble in Render; DeadCoroutine swaps it for the broken
        /// head.
        /// </summary>
        private Subtexture wavyTexture;
        private float wavyCounter;
        private Vector2 wavyOffset;

        /// <summary>
        /// Health grows with difficulty and, from three players up, with player count. For example,
        /// 2 players at difficulty 1 give 16 + 6 = 22, and 4 players at difficulty 1 give 14 + 6 +
        /// 8 = 28.
        /// </summary>
        private static int GetMaxHealth( int difficulty )
        {
            if ( TFGame.PlayerAmount < 3 )
                return 16 + difficulty * 6;
            return 14 + difficulty * 6 + TFGame.PlayerAmount * 2;
        }

        /// <summary>
        /// The body starts hidden, non-collidable and non-seeking; IntroCoroutine reveals it and
        /// IdleEnter makes it hittable.
        /// </summary>
        public CyclopsEye( int difficulty )
          : base( CyclopsEye.LevelCenter, Facing.Right, 4, CyclopsEye.GetMaxHealth( difficulty ), difficulty )
        {
            this.Tag( GameTags.LightSource );
            this.LightRadius = 80f;
            this.LightAlpha = 0.0f;
            // Collider is a flat 32×10 strip, and TargetCollider is a separate 20×20 box centred
            // on the body.
            this.Collider = new Monocle.Hitbox( 32f, 10f, -16f, 0.0f );
            this.TargetCollider = new Monocle.Hitbox( 20f, 20f, -10f, -5f );
            this.LayerIndex = -3;
            this.Depth = 1100;
            this.NaiveMove = true;
            this.eyeSprite = TFGame.BossSpriteData.GetSpriteString( "DarkfangEye" );
            this.eyeSprite.Play( "startClosed", false );
            this.eyeSprite.Visible = false;
            // Once "open" finishes, the sprite moves on to the "idle" loop. Other animations are
            // left to end on their own.
            this.eyeSprite.OnAnimationComplete = s =>
            {
                if ( s.CurrentAnimID == "open" )
                    s.Play( "idle", false );
            };
            this.Add( this.eyeSprite );
            this.eyeFlash = new Monocle.Image( TFGame.BossAtlas[ "darkfang/eyeFlash" ] );
            this.eyeFlash.Origin = this.eyeSprite.Origin;
            this.eyeFlash.Visible = false;
            this.Add( this.eyeFlash );
            this.headImage = new Monocle.Image( TFGame.BossAtlas[ "darkfang/head" ] );
            this.headImage.Origin = CyclopsEye.HeadOrigin;
            this.headImage.Visible = false;
            this.Add( this.headImage );
            this.wavyImage = new Monocle.Image( TFGame.BossAtlas[ "darkfang/headWavy" ] );
            this.wavyImage.Origin = CyclopsEye.HeadOrigin;
            this.wavyImage.Visible = false;
            this.Add( this.wavyImage );
            // On each wiggle, sets the eye scale to 1 + 0.1 × the wiggle value, so Open and each
            // hit give a short pulse.
            this.Add( this.eyeWiggler = Monocle.Wiggler.Create( 40, 4f, null, v => this.eyeSprite.Scale = Vector2.One * ( 1f + 0.1f * v ), false, false ) );
            this.wavyTexture = TFGame.BossAtlas[ "darkfang/headWavy" ];
            this.Seek = false;
            this.Collidable = false;
            this.StompDamage = 2;
            this.Pushable = false;
            Add( fistSeq = new Coroutine() );
            fistSeq.RemoveOnComplete = false;
            Add( shootSeq = new Coroutine() );
            shootSeq.RemoveOnComplete = false;
            // Sway source for the movement target; it stays inactive until the intro ends, so the
            // target holds still before then.
            Add( moveSine = new SineWave( 240 ) );
            moveSine.Active = false;
            DefineState( ST_INTRO, "Intro" );
            DefineState( ST_IDLE, "Idle" );
            DefineState( ST_MAD, "Mad" );
            DefineState( ST_DEAD, "Dead" );
            // Difficulty 0 gives 13 frames per FR unit, and difficulty 3 gives 10.
            fistRate = 13 - Difficulty;
            this.AutoSpawnMidwayTreasure = false;
        }

        /// <summary>
        /// The fists, platform and bone props need the Level, so they are created here and not in
        /// the constructor.
        /// </summary>
        public override void Added()
        {
            base.Added();
            this.Level.Add<CyclopsFist>( this.LFist = new CyclopsFist( this.LFistHome, Facing.Left ) );
            this.Level.Add<CyclopsFist>( this.RFist = new CyclopsFist( this.RFistHome, Facing.Right ) );
            this.shootFrom = this.Level.GetXMLFirstPosition( "BossMarker" );
            this.Level.Add<CyclopsPlatform>( this.platform = new CyclopsPlatform() );
            this.Level.Add<CyclopsBones>( new CyclopsBones( new Vector2( 50f, 210f ), 220 ) );
            this.Level.Add<CyclopsCeilingBones>( new CyclopsCeilingBones() );
        }

        /// <summary>
        /// Returning false keeps any solid from carrying the body along.
        /// </summary>
        public override bool IsRiding( Solid solid )
        {
            return false;
        }

        /// <summary>
        /// Plays the close sound only when the animation actually changes. It also turns off Seek
        /// and Collidable, so OnArrowHit returns false and Hurt ignores damage while closed.
        /// </summary>
        private void Close()
        {
            if ( this.eyeSprite.CurrentAnimID != "close" )
                Sounds.en_rambossEyeClose.Play( X );
            this.eyeSprite.Play( "close", false );
            this.open = false;
            this.Seek = false;
            this.Collidable = false;
        }

        /// <summary>
        /// Closes the eye and sets openTimer, so IdleUpdate reopens it after openTime frames.
        /// </summary>
        private void Close( int openTime )
        {
            Close();
            this.openTimer = (float)openTime;
        }

        /// <summary>
        /// Makes the eye hittable again and clears any pending reopen countdown. The sound only
        /// plays when the animation changes.
        /// </summary>
        private void Open()
        {
            if ( this.eyeSprite.CurrentAnimID != "open" )
                Sounds.en_rambossEyeOpen.Play( X );
            this.openTimer = 0.0f;
            this.eyeSprite.Play( "open", false );
            this.eyeWiggler.Start();
            this.open = true;
            this.Seek = true;
            this.Collidable = true;
        }

        /// <summary>
        /// Fades the wavy head in over a 240-frame tween. At 180 frames the fists shake and light
        /// up, and at 240 (180 + 60) the wavy image gives way to the solid head and eye, and
        /// swaying begins before the boss enters Idle.
        /// </summary>
        private IEnumerator IntroCoroutine()
        {
            yield return DarkWorldBoss.DoStandardIntro();
            Sounds.en_rambossAppear.Play( CyclopsEye.LevelCenter.X, 1f );
            Tween t = Tween.Create( Tween.TweenMode.Oneshot, null, 240, true );
            t.OnUpdate = tw => this.wavyAlpha = tw.Eased;
            this.Add( t );
            yield return 180;
            this.ShakeFists();
            this.LFist.LightUp();
            this.RFist.LightUp();
            yield return 60;
            this.wavyAlpha = 0.0f;
            this.headImage.Visible = true;
            this.eyeSprite.Visible = true;
            this.moveSine.Active = true;
            this.portals = this.Level.Layers[ 0 ].GetList<QuestSpawnPortal>();
            this.State = ST_IDLE;
        }

        /// <summary>
        /// The fist set is picked from Difficulty + madCounter, so difficulty 1 after one Mad phase
        /// uses case 2. On the first entry the eye opens at once; after a Mad phase it waits 120
        /// frames. The shoot loop restarts on every entry.
        /// </summary>
        private void IdleEnter()
        {
            BuildFistSequenceList(this.Difficulty + this.madCounter);
            this.closeEyeCounter = HITS_TO_CLOSE;
            Sounds.en_rambossEyeFire.Play( X );
            this.eyeFire = true;
            this.sineMult = 1f;
            if ( this.madCounter > 0 )
                this.openTimer = 120f;
            else
                Open();
            this.shootSeq.Replace( this.ShootSequence() );
        }

        /// <summary>
        /// Only shooting is paused here; MadEnter and DeadEnter stop the fist coroutine.
        /// </summary>
        private void IdleLeave()
        {
            this.shootSeq.Active = false;
        }

        /// <summary>
        /// Waits 60 − 10 × Difficulty frames (40 at difficulty 2), then starts one fist sequence
        /// and polls until it finishes before pausing again, so sequences never overlap.
        /// </summary>
        private IEnumerator IdleCoroutine()
        {
            while ( true )
            {
                yield return 60 - 10 * this.Difficulty;
                this.fistSeq.Replace( this.GetFistSequence() );
                while ( !this.fistSeq.Finished )
                {
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Fires shots forever, but only while the eye is neither closing nor closed.
        /// </summary>
        private IEnumerator ShootSequence()
        {
            while ( true )
            {
                // Holds until the close animation has changed, then polls every 25 frames until
                // the eye is collidable again.
                while ( this.eyeSprite.CurrentAnimID == "close" )
                {
                    yield return null;
                }
                int leftRight = Calc.Choose( Calc.Random, 1, -1 );
                while ( !this.Collidable )
                {
                    yield return 25;
                }
                // Each shot starts at a random horizontal offset from shootFrom and aims at (160,
                // 220). Its angle is skewed to one side by a random extra of 0.087 to 0.785
                // radians.
                Vector2 shotPosition = this.shootFrom + Vector2.UnitX * (float)Calc.Range( Calc.Random, -50, 100 );
                float shotAngle = Calc.Angle( shotPosition, new Vector2( 160f, 220f ) ) + ( 0.08726647f + Calc.NextFloat( Calc.Random, 0.69813174f ) ) * (leftRight);
                this.Level.Add<CyclopsShot>( Cache.Create<CyclopsShot>().Init( shotPosition, shotAngle ) );
                leftRight *= -1;
                // Gap between shots: 45 frames at difficulty 0, 25 at difficulty 1.
                yield return 45 - 20 * this.Difficulty;
            }
        }

        /// <summary>
        /// Counts down the reopen timer, then leaves Idle once Health falls to the threshold
        /// MaxHealth × (2 − madCounter) / 3. For MaxHealth 21, that is 14 before the first Mad
        /// phase, 7 before the second, and 0 after two.
        /// </summary>
        private int IdleUpdate()
        {
            if ( this.openTimer > 0f )
            {
                this.openTimer -= Engine.TimeMult;
                if ( this.openTimer <= 0f )
                    Open();
            }
            return (double)Health > (double)( MaxHealth * ( 2 - madCounter ) / 3 ) ? ST_IDLE : ST_MAD;
        }

        /// <summary>
        /// Stops the fists mid-move, shuts the eye, widens the sway by 1.5, shortens FR units by
        /// one frame and removes every live shot on layer 0.
        /// </summary>
        private void MadEnter()
        {
            this.fistSeq.Active = false;
            Close();
            this.sineMult = 1.5f;
            --this.fistRate;
            foreach ( CyclopsShot cyclopsShot in this.Level.Layers[ 0 ].GetList<CyclopsShot>() )
                cyclopsShot.Die();
        }

        /// <summary>
        /// Bumping madCounter on leave means the next IdleEnter and IdleUpdate already see the new
        /// phase. Clearing moveOffset undoes the lift from MadCoroutine.
        /// </summary>
        private void MadLeave()
        {
            ++this.madCounter;
            this.moveOffset = Vector2.Zero;
        }

        /// <summary>
        /// Shakes the level, fades and drops a wavy copy of the head, then pops the eye open at
        /// triple animation rate and lifts it 30 pixels. After that it spawns an Eye entity, raises
        /// the body to the top of the camera and returns to Idle.
        /// </summary>
        private IEnumerator MadCoroutine()
        {
            Sounds.en_rambossEyeOpen.Play( X );
            DarkWorldBoss.ShakeLevel( 150 );
            Tween t = Tween.Create( Tween.TweenMode.Oneshot, null, 30 );
            t.OnUpdate = tw =>
            {
                this.wavyOffset = Vector2.UnitY * MathHelper.Lerp( 0.0f, 50f, tw.Eased );
                this.wavyAlpha = MathHelper.Lerp( 1f, 0.0f, tw.Eased );
            };
            this.Add( t );
            yield return 10;
            this.Level.ScreenShake( 60 );
            this.eyeWiggler.Start();
            this.eyeSprite.Play( "open", false );
            this.eyeSprite.Rate = 3f;
            this.eyeSprite.Visible = true;
            this.open = true;
            // Pushes the body upward at 4 per frame while the eye tween runs.
            this.Speed = -Vector2.UnitY * 4f;
            Vector2 start = this.eyeSprite.Position = Vector2.Zero;
            Tween tween = Tween.Create( Tween.TweenMode.Oneshot, Ease.CubeOut, 30 );
            tween.OnUpdate = tw => this.eyeSprite.Position = Vector2.Lerp( start, start + -Vector2.UnitY * 30f, tw.Eased );
            this.Add( tween );
            yield return null;
            while ( (headImage.Position - Vector2.UnitY * 50f - Vector2.UnitY * Level.CameraY).Y >= -this.Level.CameraY - 20.0f )
            {
                this.Speed = -Vector2.UnitY * 4f;
                yield return null;
            }
            this.headImage.Position = (int)(headImage.Position.Y + Level.CameraY) * -Vector2.UnitY;
            this.wavyImage.Position = this.headImage.Position;
            // Swaps the solid head for the wavy image at the same spot, and makes the body
            // hittable again.
            this.wavyImage.Visible = true;
            this.headImage.Visible = false;
            this.Speed = Vector2.Zero;
            this.Collidable = true;
            yield return null;
            Eye eye = Level.Add(new Eye(this.Position + eyeSprite.Position));
            eye.SnapToScreen = false;
            eye.DestroyOnExitCamera = false;
            // Raises the body one pixel per frame until it reaches the top of the camera view.
            // moveOffset tracks the eye lift so Update's steering does not pull against the climb.
            while (this.Y >= -this.Level.CameraY + 1)
            {
                this.Position.Y -= 1;
                this.moveOffset.Y = this.eyeSprite.Position.Y;
                yield return null;
            }
            this.Speed = Vector2.Zero;
            // Snaps to the exact camera top. Zeroing moveOffset lets Update steer the body back
            // toward LevelCenter once Idle starts.
            this.Position.Y = (int)(-this.Level.CameraY);
            this.moveOffset = Vector2.Zero;
            yield return 10;
            this.State = ST_IDLE;
        }

        /// <summary>
        /// Every interval, jitters the solid head to a random offset for `time` frames, then puts
        /// it back at zero so no offset is left behind.
        /// </summary>
        private IEnumerator ShakeHead( int time )
        {
            float t = (float)time;
            while ( t > 0f )
            {
                t -= Engine.TimeMult;
                if (Level.OnInterval(1))
                {
                    this.headImage.Position = Calc.Range(Calc.Random, -Vector2.One * 2f, Vector2.One * 4f);
                }
                yield return null;
            }
            this.headImage.Position = Vector2.Zero;
        }

        /// <summary>
        /// Same jitter as ShakeHead, applied to the wavy image.
        /// </summary>
        private IEnumerator ShakeWavyHead( int time )
        {
            float t = (float)time;
            while (t > 0f)
            {
                t -= Engine.TimeMult;
                if (Level.OnInterval(1))
                {
                    this.wavyImage.Position = Calc.Range(Calc.Random, -Vector2.One * 2f, Vector2.One * 4f);
                }
                yield return null;
            }
            this.wavyImage.Position = Vector2.Zero;
        }

        /// <summary>
        /// Freezes the fists, starts closing the eye and removes every live shot.
        /// </summary>
        private void DeadEnter()
        {
            this.fistSeq.Active = false;
            this.eyeSprite.Play( "close", false );
            foreach ( CyclopsShot cyclopsShot in this.Level.Layers[ 0 ].GetList<CyclopsShot>() )
                cyclopsShot.Die();
        }

        /// <summary>
        /// Stops the music and fists, gathers both fists at their homes and shatters them, then
        /// puts out the eye fire and lifts the body 20 pixels. Next it shakes the head, reopens the
        /// eye and swaps the head for the broken wavy texture, which falls and fades. Finally it
        /// blows up the eye and, 180 frames later, marks the round's boss as finished.
        /// </summary>
        private IEnumerator DeadCoroutine()
        {
            Sounds.en_rambossDeath.Play( 160f );
            this.Level.Add<ScreenFlash>( new ScreenFlash( Color.White, 2f ) );
            Music.Stop();
            this.LFist.Stop();
            this.RFist.Stop();
            this.ShakeFists();
            yield return 30;
            // Mirroring sends LFist to (90, 120) and RFist to (230, 120), its own home.
            this.FistMirrorTo( this.LFistHome, Ease.CubeInOut, 60, CyclopsFist.Impacts.None );
            yield return 60;
            this.LFist.Shatter();
            this.RFist.Shatter();
            yield return 30;
            this.eyeFire = false;
            this.moveOffset = -Vector2.UnitY * 20f;
            this.sineMult = 0.0f;
            yield return 40;
            DarkWorldBoss.ShakeLevel( 60 );
            // 300 frames of eye jitter cover both ShakeHead calls (200 + 100).
            this.eyeShakeCounter = 300f;
            yield return this.ShakeHead( 200 );
            this.eyeSprite.Play( "open", false );
            this.open = true;
            this.eyeSprite.Rate = 3f;
            this.eyeWiggler.Start();
            yield return this.ShakeHead( 100 );
            this.moveOffset = Vector2.Zero;
            yield return 10;
            this.Speed = Vector2.UnitY * 1f;
            // From here on, Render draws the broken head texture in place of the solid head.
            this.wavyTexture = TFGame.BossAtlas[ "darkfang/headC" ];
            this.headImage.Visible = false;
            Tween tween = Tween.Create( Tween.TweenMode.Oneshot, Ease.CubeOut, 90, true );
            tween.OnUpdate = t =>
            {
                this.wavyOffset = Vector2.UnitY * MathHelper.Lerp( 0.0f, 50f, t.Eased );
                this.wavyAlpha = MathHelper.Lerp( 1f, 0.0f, t.Eased );
            };
            this.Add( tween );
            this.Level.ScreenShake( 15 );
            this.eyeWiggler.Start();
            Vector2 eyeStart = this.eyeSprite.Position;
            tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
            tween.OnUpdate = t => this.eyeSprite.Position = Vector2.Lerp(eyeStart, eyeStart + -Vector2.UnitY * 30f, t.Eased);
            this.Add(tween);
            yield return 10;
            this.eyeShakeCounter = 30f;
            yield return 30;
            Explosion.Spawn( this.Level, this.Position + this.eyeSprite.Position, -1, false, false, false);
            this.eyeSprite.Visible = false;
            this.open = false;
            this.Level.ScreenShake( 60 );
            // Waits after the explosion before telling the round logic the boss is done and
            // dropping the boss tag.
            yield return 180;
            ( this.Level.Session.RoundLogic as DarkWorldRoundLogic ).BossFinished = true;
            this.Untag( GameTags.DarkWorldBoss );
        }

        /// <summary>
        /// Rebuilds the candidate list on each IdleEnter. Higher values swap in later variants (B,
        /// C, D) and, from 1 up, add a Middle sequence.
        /// </summary>
        private void BuildFistSequenceList( int difficulty )
        {
            this.fistSequenceList = new List<System.Func<IEnumerator>>();
            switch ( difficulty )
            {
                case 0:
                    this.fistSequenceList.Add(new System.Func<IEnumerator>(this.FistStompA));
                    this.fistSequenceList.Add(new System.Func<IEnumerator>(this.FistCeilingA));
                    this.fistSequenceList.Add(new System.Func<IEnumerator>(this.FistSideA));
                    break;
                case 1:
                    this.fistSequenceList.Add(new System.Func<IEnumerator>(this.FistStompB));
                    this.fistSequenceList.Add(new System.Func<IEnumerator>(this.FistCeilingA));
                    this.fistSequenceList.Add(new System.Func<IEnumerator>(this.FistSideA));
                    this.fistSequenceList.Add(new System.Func<IEnumerator>(this.FistMiddleA));
                    break;
                case 2:
                    this.fistSequenceList.Add(new System.Func<IEnumerator>(this.FistStompB));
                    this.fistSequenceList.Add(new System.Func<IEnumerator>(this.FistCeilingB));
                    this.fistSequenceList.Add(new System.Func<IEnumerator>(this.FistSideB));
                    this.fistSequenceList.Add(new System.Func<IEnumerator>(this.FistMiddleB));
                    break;
                case 3:
                    this.fistSequenceList.Add(new System.Func<IEnumerator>(this.FistStompC));
                    this.fistSequenceList.Add(new System.Func<IEnumerator>(this.FistCeilingC));
                    this.fistSequenceList.Add(new System.Func<IEnumerator>(this.FistSideB));
                    this.fistSequenceList.Add(new System.Func<IEnumerator>(this.FistMiddleC));
                    break;
                case 4:
                    this.fistSequenceList.Add(new System.Func<IEnumerator>(this.FistStompD));
                    this.fistSequenceList.Add(new System.Func<IEnumerator>(this.FistCeilingD));
                    this.fistSequenceList.Add(new System.Func<IEnumerator>(this.FistSideB));
                    this.fistSequenceList.Add(new System.Func<IEnumerator>(this.FistMiddleD));
                    break;
            }
        }

        /// <summary>
        /// Takes the last-played sequence out, shuffles, picks the first entry and puts the removed
        /// one back. With {A, B, C} and last = B, the pick is A or C. Delegate equality compares
        /// method and target, so the check still finds the last one after the list is rebuilt. On
        /// the first call the last sequence is null and nothing is removed.
        /// </summary>
        private IEnumerator GetFistSequence()
        {
            bool removed = false;
            if ( this.fistSequenceList.Contains( this.lastFistSequence ) && fistSequenceList.Count > 1 )
            {
                removed = true;
                this.fistSequenceList.Remove( this.lastFistSequence );
            }
            Calc.Shuffle<Func<IEnumerator>>( this.fistSequenceList );
            Func<IEnumerator> nextSequence = this.fistSequenceList[ 0 ];
            if ( removed )
                this.fistSequenceList.Add( this.lastFistSequence );
            this.lastFistSequence = nextSequence;
            return nextSequence();
        }

        /// <summary>
        /// Converts timing units to frames: at fistRate 12, FR(9) is 108 frames.
        /// </summary>
        private int FR( int mult )
        {
            return this.fistRate * mult;
        }

        /// <summary>
        /// Slams both fists onto the floor at (90, 190) and (230, 190), then curves them home. Each
        /// wait equals its move time, so the shake lands on arrival. SineFists then restarts the
        /// fists' idle bob.
        /// </summary>
        private IEnumerator FistStompA()
        {
            this.FistMirrorTo( new Vector2( LFistHome.X, LFistFloor.Y ), Ease.BackIn, this.FR( 3 ), CyclopsFist.Impacts.Arena);
            yield return this.FR( 3 );
            DarkWorldBoss.ShakeLevel();
            yield return this.FR( 1 );
            this.FistMirrorTo( this.LFistHome, LFistHome + new Vector2(0f, 50f), Ease.CubeInOut, this.FR( 9 ), CyclopsFist.Impacts.None);
            yield return this.FR( 9 );
            this.SineFists();
        }

        /// <summary>
        /// After the first slam, hops the fists inward twice, to x 115 then 140 (mirrored 205 then
        /// 180). Each hop arcs through a control point 90 above the floor, at y 100.
        /// </summary>
        private IEnumerator FistStompB()
        {
            this.FistMirrorTo( new Vector2( LFistHome.X, LFistFloor.Y ), Ease.BackIn, this.FR( 3 ), CyclopsFist.Impacts.Arena );
            yield return this.FR( 3 );
            DarkWorldBoss.ShakeLevel();
            yield return this.FR( 1 );
            this.FistMirrorTo( new Vector2( LFistHome.X + 25f, LFistFloor.Y ), new Vector2( LFistHome.X + 25, LFistFloor.Y - 90f ), Ease.CubeIn, this.FR( 6 ), CyclopsFist.Impacts.Arena );
            yield return this.FR( 6 );
            DarkWorldBoss.ShakeLevel();
            yield return this.FR( 1 );
            this.FistMirrorTo( new Vector2( LFistHome.X + 50f, LFistFloor.Y ), new Vector2( LFistHome.X + 50, LFistFloor.Y - 90f ), Ease.CubeIn, this.FR( 6 ), CyclopsFist.Impacts.Arena );
            yield return this.FR( 6 );
            DarkWorldBoss.ShakeLevel();
            yield return this.FR( 1 );
            this.FistMirrorTo( this.LFistHome, LFistHome + new Vector2(0f, 50f), Ease.CubeInOut, this.FR( 9 ), CyclopsFist.Impacts.None);
            yield return this.FR( 9 );
            this.SineFists();
        }

        /// <summary>
        /// Like FistStompB, but skips the x 115 hop and gives the single x 140 hop 8 units.
        /// </summary>
        private IEnumerator FistStompC()
        {
            this.FistMirrorTo( new Vector2( LFistHome.X, LFistFloor.Y ), Ease.BackIn, this.FR( 3 ), CyclopsFist.Impacts.Arena );
            yield return this.FR( 3 );
            DarkWorldBoss.ShakeLevel();
            yield return this.FR( 1 );
            this.FistMirrorTo( new Vector2( LFistHome.X + 50f, LFistFloor.Y ), new Vector2( LFistHome.X + 50, LFistFloor.Y - 90f ), Ease.CubeIn, this.FR( 8 ) , CyclopsFist.Impacts.Arena );
            yield return this.FR( 8 );
            DarkWorldBoss.ShakeLevel();
            yield return this.FR( 1 );
            this.FistMirrorTo( this.LFistHome, LFistHome + new Vector2(0f, 50f), Ease.CubeInOut, this.FR( 9 ), CyclopsFist.Impacts.None);
            yield return this.FR( 9 );
            this.SineFists();
        }

        /// <summary>
        /// Hops in to x 140, then back out to x 115 on a shorter 4-unit move.
        /// </summary>
        private IEnumerator FistStompD()
        {
            this.FistMirrorTo( new Vector2( LFistHome.X, LFistFloor.Y ), Ease.BackIn, this.FR( 3 ), CyclopsFist.Impacts.Arena );
            yield return this.FR( 3 );
            DarkWorldBoss.ShakeLevel();
            yield return this.FR( 1 );
            this.FistMirrorTo( new Vector2( LFistHome.X + 50f, LFistFloor.Y ), new Vector2( LFistHome.X + 50, LFistFloor.Y - 90f ), Ease.CubeIn, this.FR( 6 ), CyclopsFist.Impacts.Arena );
            yield return this.FR( 6 );
            DarkWorldBoss.ShakeLevel();
            yield return this.FR( 1 );
            this.FistMirrorTo( new Vector2( LFistHome.X + 25f, LFistFloor.Y ), new Vector2( LFistHome.X + 25f, LFistFloor.Y - 90f ), Ease.CubeIn, this.FR( 4 ), CyclopsFist.Impacts.Arena );
            yield return this.FR( 4 );
            DarkWorldBoss.ShakeLevel();
            yield return this.FR( 1 );
            this.FistMirrorTo( this.LFistHome, LFistHome + new Vector2(0f, 50f), Ease.CubeInOut, this.FR( 9 ), CyclopsFist.Impacts.None);
            yield return this.FR( 9 );
            this.SineFists();
        }

        /// <summary>
        /// Raises the eye 10 pixels while the fists clap together at (140, 160) and (180, 160),
        /// curving in from the outer side.
        /// </summary>
        private IEnumerator FistMiddleA()
        {
            this.moveOffset = -Vector2.UnitY * 10f;
            this.FistMirrorTo( new Vector2( 140f, 160f ), new Vector2( LFistHome.X - 10f, 160f ), Ease.CubeIn, this.FR( 3 ), CyclopsFist.Impacts.Fists );
            yield return this.FR( 3 );
            DarkWorldBoss.ShakeLevel();
            yield return this.FR( 2 );
            this.moveOffset = Vector2.Zero;
            this.FistMirrorTo( this.LFistHome, LFistHome + new Vector2(-40f, 40f), Ease.CubeInOut, this.FR( 9 ), CyclopsFist.Impacts.None);
            yield return this.FR( 9 );
            this.SineFists();
        }

        /// <summary>
        /// Arcs the fists to the floor corners (70, 190) and (250, 190), then slides them together
        /// to (140, 190) and (180, 190) for a fist-to-fist impact.
        /// </summary>
        private IEnumerator FistMiddleB()
        {
            this.FistMirrorTo( this.LFistFloor, LFistFloor + new Vector2(0f, -80f), Ease.CubeIn, this.FR( 4 ), CyclopsFist.Impacts.Arena );
            yield return this.FR( 4 );
            DarkWorldBoss.ShakeLevel();
            yield return this.FR( 2 );
            this.FistMirrorTo( this.LFistCenter, Ease.CubeIn, this.FR( 7 ), CyclopsFist.Impacts.Fists);
            yield return this.FR( 7 );
            DarkWorldBoss.ShakeLevel();
            yield return this.FR( 3 );
            this.FistMirrorTo( this.LFistHome, LFistHome + new Vector2(-40f, 40f), Ease.CubeInOut, this.FR( 9 ), CyclopsFist.Impacts.None);
            yield return this.FR( 9 );
            this.SineFists();
        }

        /// <summary>
        /// Like FistMiddleB, with a slide back out to the floor corners before returning home.
        /// </summary>
        private IEnumerator FistMiddleC()
        {
            this.FistMirrorTo( this.LFistFloor, LFistFloor + new Vector2(0f, -80f), Ease.CubeIn, this.FR( 4 ), CyclopsFist.Impacts.Arena );
            yield return this.FR( 4 );
            DarkWorldBoss.ShakeLevel();
            yield return this.FR( 2 );
            this.FistMirrorTo( this.LFistCenter, Ease.CubeIn, this.FR( 6 ), CyclopsFist.Impacts.Fists);
            yield return this.FR( 6 );
            DarkWorldBoss.ShakeLevel();
            yield return this.FR( 3 );
            this.FistMirrorTo( this.LFistFloor, Ease.CubeIn, this.FR( 4 ), CyclopsFist.Impacts.Arena );
            yield return this.FR( 4 );
            DarkWorldBoss.ShakeLevel();
            yield return this.FR( 2 );
            this.FistMirrorTo( this.LFistHome, LFistFloor + new Vector2(0f, -80f), Ease.CubeInOut, this.FR( 9 ), CyclopsFist.Impacts.None);
            yield return this.FR( 9 );
            this.SineFists();
        }

        /// <summary>
        /// Like FistMiddleB, then punches both fists up to the ceiling at y 60 over x 90 and 230
        /// before returning home.
        /// </summary>
        private IEnumerator FistMiddleD()
        {
            this.FistMirrorTo( this.LFistFloor, LFistFloor + new Vector2(0f, -80f), Ease.CubeIn, this.FR( 4 ), CyclopsFist.Impacts.Arena );
            yield return this.FR( 4 );
            DarkWorldBoss.ShakeLevel();
            yield return this.FR( 2 );
            this.FistMirrorTo( this.LFistCenter, Ease.CubeIn, this.FR( 6 ), CyclopsFist.Impacts.Fists);
            yield return this.FR( 6 );
            DarkWorldBoss.ShakeLevel();
            yield return this.FR( 2 );
            this.FistMirrorTo( new Vector2( LFistHome.X, FistCeilingY ), LFistHome + new Vector2(-20f, 30f), Ease.CubeIn, this.FR( 4 ), CyclopsFist.Impacts.Arena );
            yield return this.FR( 4 );
            DarkWorldBoss.ShakeLevel();
            yield return this.FR( 2 );
            this.FistMirrorTo( this.LFistHome, Ease.CubeInOut, this.FR( 9 ), CyclopsFist.Impacts.None);
            yield return this.FR( 9 );
            this.SineFists();
        }

        /// <summary>
        /// Lowers the eye 20 pixels while the fists punch the ceiling at x 100 and 220. They then
        /// ease 16 pixels outward from wherever they are. The wait is FR(5) for an FR(3) move, so
        /// they rest briefly before heading home.
        /// </summary>
        private IEnumerator FistCeilingA()
        {
            this.moveOffset = Vector2.UnitY * 20f;
            this.FistMirrorTo( new Vector2( LFistHome.X + 10f, 60f ), new Vector2( LFistHome.X + 10f, LFistHome.Y ), Ease.CubeIn, this.FR( 3 ), CyclopsFist.Impacts.Arena );
            yield return this.FR( 3 );
            DarkWorldBoss.ShakeLevel();
            yield return this.FR( 2 );
            FistMirrorTo( this.LFist.Position, this.LFist.Position + new Vector2( -16f, 0 ), Ease.BackOut, this.FR( 3 ), CyclopsFist.Impacts.None );
            yield return this.FR( 5 );
            this.moveOffset = Vector2.Zero;
            this.FistMirrorTo( LFistHome, LFistFloor + new Vector2(0f, -80f), Ease.CubeInOut, this.FR( 9 ), CyclopsFist.Impacts.None);
            yield return this.FR( 9 );
            this.SineFists();
        }

        /// <summary>
        /// Punches the ceiling, then claps the fists together under it at (140, 60) and (180, 60).
        /// </summary>
        private IEnumerator FistCeilingB()
        {
            this.moveOffset = Vector2.UnitY * 20f;
            this.FistMirrorTo( new Vector2( LFistHome.X + 10f, 60f ), new Vector2( LFistHome.X + 10f, LFistHome.Y ), Ease.CubeIn, this.FR( 3 ), CyclopsFist.Impacts.Arena );
            yield return this.FR( 3 );
            DarkWorldBoss.ShakeLevel();
            yield return this.FR( 1 );
            this.FistMirrorTo( new Vector2( 140f, 60f ), Ease.CubeIn, this.FR( 2 ), CyclopsFist.Impacts.Fists );
            yield return this.FR( 2 );
            DarkWorldBoss.ShakeLevel();
            yield return this.FR( 2 );
            this.moveOffset = Vector2.Zero;
            this.FistMirrorTo(LFistHome, LFistHome + new Vector2(0f, -60f), Ease.CubeInOut, this.FR( 9 ), CyclopsFist.Impacts.None);
            yield return this.FR( 9 );
            this.SineFists();
        }

        /// <summary>
        /// Punches the ceiling, then drives both fists straight down to the floor at y 190 from the
        /// left fist's current x.
        /// </summary>
        private IEnumerator FistCeilingC()
        {
            this.FistMirrorTo( new Vector2(LFistHome.X + 10f, FistCeilingY), new Vector2( LFistHome.X + 10f, LFistHome.Y ), Ease.CubeIn, this.FR( 3 ), CyclopsFist.Impacts.Arena );
            yield return this.FR( 3 );
            DarkWorldBoss.ShakeLevel();
            yield return this.FR( 1 );
            this.FistMirrorTo( new Vector2( this.LFist.X, 190f ), new Vector2( LFistHome.X + 10f, LFistHome.Y ), Ease.CubeIn, this.FR( 4 ), CyclopsFist.Impacts.Arena );
            yield return this.FR( 4 );
            DarkWorldBoss.ShakeLevel();
            yield return this.FR( 1 );
            this.FistMirrorTo( this.LFistHome, LFistFloor + new Vector2(0f, -80f), Ease.CubeInOut, this.FR( 9 ), CyclopsFist.Impacts.None);
            yield return this.FR( 9 );
            this.SineFists();
        }

        /// <summary>
        /// Punches the ceiling, then brings the fists together on the floor at 140 and 180, curving
        /// via x 70.
        /// </summary>
        private IEnumerator FistCeilingD()
        {
            this.FistMirrorTo( new Vector2(LFistHome.X + 10f, FistCeilingY), new Vector2( LFistHome.X + 10f, LFistHome.Y ), Ease.CubeIn, this.FR( 3 ), CyclopsFist.Impacts.Arena );
            yield return this.FR( 3 );
            DarkWorldBoss.ShakeLevel();
            yield return this.FR( 1 );
            this.FistMirrorTo( new Vector2( 140f, 190f ), new Vector2(LFistHome.X - 20f, 190f), Ease.CubeIn, this.FR( 4 ), CyclopsFist.Impacts.Fists );
            yield return this.FR( 4 );
            DarkWorldBoss.ShakeLevel();
            yield return this.FR( 1 );
            this.FistMirrorTo( this.LFistHome, LFistFloor + new Vector2(0f, -80f), Ease.CubeInOut, this.FR( 9 ), CyclopsFist.Impacts.None);
            yield return this.FR( 9 );
            this.SineFists();
        }

        /// <summary>
        /// Swings the fists out to the side walls at (40, 110) and (280, 110).
        /// </summary>
        private IEnumerator FistSideA()
        {
            this.FistMirrorTo( new Vector2( FistTopMinX, FistTopY - 40f), Ease.CubeIn, this.FR( 2 ), CyclopsFist.Impacts.Arena );
            yield return this.FR( 2 );
            DarkWorldBoss.ShakeLevel();
            yield return this.FR( 1 );
            this.FistMirrorTo( this.LFistHome, LFistHome + new Vector2(0f, 30f), Ease.CubeInOut, this.FR( 9 ), CyclopsFist.Impacts.None);
            yield return this.FR( 9 );
            this.SineFists();
        }

        /// <summary>
        /// Hits the side walls, then drops to (40, 150) and (280, 150).
        /// </summary>
        private IEnumerator FistSideB()
        {
            this.FistMirrorTo( new Vector2( FistTopMinX, FistTopY - 40f), Ease.CubeIn, this.FR( 2 ), CyclopsFist.Impacts.Arena );
            yield return this.FR( 2 );
            DarkWorldBoss.ShakeLevel();
            yield return this.FR( 1 );
            this.FistMirrorTo( this.LFistTop, Ease.CubeIn, this.FR( 3 ), CyclopsFist.Impacts.Arena );
            yield return this.FR( 3 );
            DarkWorldBoss.ShakeLevel();
            yield return this.FR( 3 );
            this.FistMirrorTo( this.LFistHome, LFistHome + new Vector2(0f, 30f), Ease.CubeInOut, this.FR( 9 ), CyclopsFist.Impacts.None);
            yield return this.FR( 9 );
            this.SineFists();
        }

        /// <summary>
        /// Reflects the target across x = 160, so 90 becomes 230. The move sound only plays for
        /// moves that end in an impact.
        /// </summary>
        private void FistMirrorTo( Vector2 to, Ease.Easer ease, int time, CyclopsFist.Impacts impact )
        {
            Vector2 mirroredTo = new Vector2( 320 - to.X, to.Y);
            this.LFist.To( to, ease, time, impact );
            this.RFist.To( mirroredTo, ease, time, impact );
            if ( impact == CyclopsFist.Impacts.None )
                return;
            Sounds.en_rambossMove.Play( 160f );
        }

        /// <summary>
        /// Mirrors the curve control point as well, so both fists trace matching arcs.
        /// </summary>
        private void FistMirrorTo( Vector2 to, Vector2 control, Ease.Easer ease, int time, CyclopsFist.Impacts impact )
        {
            Vector2 mirroredTo = new Vector2(320 - to.X, to.Y);
            Vector2 mirroredControl = new Vector2(320 - control.X, control.Y);
            this.LFist.To( to, control, ease, time, impact );
            this.RFist.To( mirroredTo, mirroredControl, ease, time, impact );
            if ( impact == CyclopsFist.Impacts.None )
                return;
            Sounds.en_rambossMove.Play( 160f );
        }

        private void ShakeFists()
        {
            this.LFist.Shake();
            this.RFist.Shake();
        }

        private void SineFists()
        {
            this.LFist.StartSine();
            this.RFist.StartSine();
        }

        /// <summary>
        /// eyeLight and fireLight rise by 0.1 per frame (full after 10) and fade by 0.02 (gone
        /// after 50).
        /// </summary>
        public override void Update()
        {
            if ( this.open )
                this.eyeLight = Calc.Approach( this.eyeLight, 1f, 0.1f * Engine.TimeMult );
            else
                this.eyeLight = Calc.Approach( this.eyeLight, 0.0f, 0.02f * Engine.TimeMult );
            if ( this.eyeFire )
                this.fireLight = Calc.Approach( this.fireLight, 1f, 0.1f * Engine.TimeMult );
            else
                this.fireLight = Calc.Approach( this.fireLight, 0.0f, 0.02f * Engine.TimeMult );
            if ( this.eyeFire && this.Level.OnInterval( 1 ) )
            {
                this.Level.ParticlesBG.Emit( Particles.BGTorch, 1, this.Position + CyclopsEye.LeftEyeFireOffset, Vector2.One * 2f );
                this.Level.ParticlesBG.Emit( Particles.BGTorch, 1, this.Position + CyclopsEye.RightEyeFireOffset, Vector2.One * 2f );
            }
            // Advances the phase of the wavy-head wobble that Render draws.
            this.wavyCounter += Engine.TimeMult / 5f;
            if ( this.eyeShakeCounter > 0f )
            {
                this.eyeShakeCounter -= Engine.TimeMult;
                if ( this.eyeShakeCounter <= 0f )
                    this.eyeShakeOffset = Vector2.Zero;
                else
                    this.eyeShakeOffset = Calc.Range( Calc.Random, -Vector2.One * 2f, Vector2.One * 4f );
            }
            // While flashing, toggles eyeFlash every 3 frames; the 20 frames set by Hurt give
            // about seven toggles. It ends hidden when the counter runs out.
            if ( this.flashCounter > 0f )
            {
                this.flashCounter -= Engine.TimeMult;
                if ( this.flashCounter <= 0f )
                {
                    this.flashInterval = 0f;
                    this.eyeFlash.Visible = false;
                }
                else
                {
                    this.flashInterval -= Engine.TimeMult;
                    if ( this.flashInterval <= 0f )
                    {
                        this.flashInterval = 3f;
                        this.eyeFlash.Visible = !this.eyeFlash.Visible;
                    }
                }
            }
            // The target sways around LevelCenter plus moveOffset, up to 30 across and 10 up or
            // down, scaled by sineMult. Within 10 pixels (100 squared) the body slows to a stop.
            // Further out it accelerates toward a velocity of length 0.4 pointing at the target.
            Vector2 target = CyclopsEye.LevelCenter + this.moveOffset + new Vector2( 30f * moveSine.ValueOverTwo, 10f * moveSine.Value ) * this.sineMult;
            if ( ( target - this.Position ).LengthSquared() <= 100f )
                this.Speed = Calc.Approach( this.Speed, Vector2.Zero, 0.1f * Engine.TimeMult );
            else
                this.Speed = Calc.Approach( this.Speed, Calc.SafeNormalize( target - this.Position, 0.4f), 0.2f * Engine.TimeMult );
            // Runs last, so the base update uses the Speed set just above.
            base.Update();
        }

        /// <summary>
        /// The wobble amplitude shrinks as the wavy head becomes opaque: alpha 0.5 gives 3. The eye
        /// shake offset is added for drawing only and removed afterward, so it never builds up in
        /// the sprite position.
        /// </summary>
        public override void Render()
        {
            if ( this.wavyAlpha > 0f )
            {
                float amplitude = MathHelper.Lerp(6f, 0f, this.wavyAlpha);
                Draw.SineTextureV( this.wavyTexture, this.Position + this.wavyOffset, CyclopsEye.HeadOrigin, Color.White * this.wavyAlpha, this.wavyCounter, amplitude, 3, 0.3926991f );
            }
            Vector2 position = this.eyeSprite.Position;
            this.eyeSprite.Position += this.eyeShakeOffset;
            if ( this.eyeSprite.Visible )
                this.eyeSprite.DrawOutline();
            // Keeps the flash overlay on the shaken, wiggle-scaled eye.
            this.eyeFlash.Position = this.eyeSprite.Position;
            this.eyeFlash.Scale = this.eyeSprite.Scale;
            base.Render();
            this.eyeSprite.Position = position;
        }

        /// <summary>
        /// Bounces only count while the player is falling or level, not while rising into the body.
        /// </summary>
        public override bool PlayerBounceCheck( Player player )
        {
            return player.Speed.Y >= 0.0 && base.PlayerBounceCheck( player );
        }

        /// <summary>
        /// A bounce in Idle primes the counter so the next Hurt closes the eye.
        /// </summary>
        protected override void OnPlayerBounce( Player player )
        {
            if ( this.State == ST_IDLE )
                closeEyeCounter = 1;
            base.OnPlayerBounce( player );
            this.Speed *= HIT_SPEED_MULT;
        }

        /// <summary>
        /// Left empty so touching the body has no effect.
        /// </summary>
        protected override void OnPlayerTouch( Player player )
        {
        }

        /// <summary>
        /// While closed, arrows go through (returns false). While open, the hit is passed to the
        /// base, the arrow bounces away and the body is slowed.
        /// </summary>
        public override bool OnArrowHit( Arrow arrow )
        {
            if ( this.Collidable )
            {
                base.OnArrowHit( arrow );
                arrow.EnterFallModeBounceFrom( this.Position, false );
                this.Speed *= HIT_SPEED_MULT;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Damage while closed is dropped entirely, base included. In Idle, every second hit closes
        /// the eye for 120 + 60 × Difficulty frames (240 at difficulty 2). Every accepted hit
        /// jitters the eye for 20 frames, flashes it and shakes the screen.
        /// </summary>
        public override void Hurt( Vector2 force, int damage, int killerIndex, Arrow arrow = null, Explosion explosion = null, ShockCircle shock = null )
        {
            if ( !this.open )
                return;
            Sounds.en_rambossHurt.Play( X );
            if ( this.State == ST_IDLE && --this.closeEyeCounter <= 0 )
            {
                this.closeEyeCounter = HITS_TO_CLOSE;
                this.Close( 120 + 60 * this.Difficulty );
            }
            this.eyeShakeCounter = 20f;
            this.eyeWiggler.Start();
            this.flashCounter = 20f;
            this.Level.ScreenShake( 20 );
            base.Hurt( force, damage, killerIndex, arrow, explosion, shock );
        }

        /// <summary>
        /// Lets the base handle death first, then switches to the Dead state and its death
        /// sequence.
        /// </summary>
        public override void Die( int killerIndex, Arrow arrow = null, Explosion explosion = null, ShockCircle shock = null)
        {
            base.Die(killerIndex, arrow, explosion, shock);
            this.State = ST_DEAD;
        }

        /// <summary>
        /// The base draws a light at Position, so Position is moved to each light spot in turn and
        /// restored at the end. The eye light has radius 80, and the two fire lights have radius
        /// 60.
        /// </summary>
        public override void DrawLight( LightingLayer layer )
        {
            Vector2 position = this.Position;
            if ( this.eyeLight > 0f )
            {
                this.LightRadius = 80f;
                this.LightAlpha = this.eyeLight;
                this.Position = position + this.eyeSprite.Position;
                base.DrawLight( layer );
            }
            if ( this.fireLight > 0f )
            {
                this.LightRadius = 60f;
                this.LightAlpha = this.fireLight;
                this.Position = position + CyclopsEye.LeftEyeFireOffset;
                base.DrawLight( layer );
                this.Position = position + CyclopsEye.RightEyeFireOffset;
                base.DrawLight( layer );
            }
            this.Position = position;
        }
    }
}
