/*
 * Drives two deadly fog walls that grow in from the left and right screen edges, hurt players who
 * touch them, and light the scene. Percent is the fraction of the 160-pixel half width that each
 * wall covers, and tweens started by the Sequence coroutine animate it. Update turns Percent into
 * hitbox widths, surface sprite positions and loop volume. Render and DrawLight draw the fill, the
 * tentacles and the glow from the same values. Dissipate swaps in DissipateSequence, which
 * disables collisions, removes the running tweens, eases Percent back to -0.1 and removes the
 * entity. MiasmaCloud components read a Miasma's Percent to decide when their rotating cloud
 * sprites appear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
    public class Miasma : LevelEntity
    {
        /// <summary>
        /// The per-frame rotation step for MiasmaCloud, which is one degree in radians.
        /// </summary>
        public const float ANGULAR_SPEED = 1f * Calc.DEG;

        /// <summary>
        /// Negative values keep the walls offscreen. At 0.4, for example, each surface sits 64
        /// pixels in from its edge, and each hitbox is 59 pixels wide.
        /// </summary>
        public float Percent = -.1f;

        private static readonly Color Color = Calc.HexToColor("38004C") * 0.6f;
        private static readonly Color Light = Calc.Invert(Calc.HexToColor("7700C2"));
        private Coroutine coroutine;
        private bool dissipating;
        private Hitbox leftHitbox;
        private Hitbox rightHitbox;
        private Sprite<int>[] leftSprites;
        private Sprite<int>[] rightSprites;
        private SineWave sine;
        private SineWave tentaclesSine;

        public Miasma()
            : base(Vector2.Zero)
        {
            LayerIndex = 0;
            Depth = -600;
            Tag(GameTags.PlayerCollider, GameTags.LightSource);
            Collidable = false;

            Add(coroutine = new Coroutine(Sequence()));
            // The coroutine is kept after it completes so that Dissipate can later replace its
            // routine.
            coroutine.RemoveOnComplete = false;

            var sprite = TFGame.SpriteData.GetSpriteInt("MiasmaSurface");
            // Enough surface sprites are made to cover the 240-pixel height. A 32-pixel-wide
            // sprite, for example, gives ceil(7.5) = 8 per side.
            var count = (int)Math.Ceiling(240 / (float)sprite.Width);
            leftSprites = new Sprite<int>[count];
            rightSprites = new Sprite<int>[count];
            for (int i = 0; i < count; i++)
            {
                Add(leftSprites[i] = TFGame.SpriteData.GetSpriteInt("MiasmaSurface"));
                Add(rightSprites[i] = TFGame.SpriteData.GetSpriteInt("MiasmaSurface"));
                leftSprites[i].Play(0);
                rightSprites[i].Play(0);
                // The sprites are turned a quarter turn so their width runs vertically. The left
                // ones shift down one width so that, after the opposite rotation, each pair spans
                // the same rows.
                leftSprites[i].Y = rightSprites[i].Y = (i * sprite.Width);
                leftSprites[i].Y += sprite.Width;
                leftSprites[i].X = -10;
                rightSprites[i].X = 320 + 10;
                leftSprites[i].Rotation = -MathHelper.PiOver2;
                rightSprites[i].Rotation = MathHelper.PiOver2;
            }

            // Both boxes start with zero width and full screen height, at x 0 and x 320. Update
            // sets their widths.
            Collider = new ColliderList(
                leftHitbox = new Hitbox(0, 240, 0, 0),
                rightHitbox = new Hitbox(0, 240, 320, 0));

            sine = new SineWave(100);
            Add(sine);

            tentaclesSine = new SineWave(240);
            tentaclesSine.StartDown();
            Add(tentaclesSine);

            // The loop starts silent at the screen centre (x 160), and Update raises its volume
            // with Percent.
            Sounds.sfx_miasmaLoop.SetVolume(0);
            Sounds.sfx_miasmaLoop.Play(160);
        }
        
        private IEnumerator<int> Sequence()
        {
            // The timeline runs in frames. Percent expands from -0.1 to 0.4 over 600 frames, and
            // collisions switch on at frame 120. At 600 it shrinks to 0.2 over 175 frames. At 780
            // it eases to 1.02 over 360 frames, which pushes both walls past the centre. At 1140
            // it retreats to -0.1 over 240 frames.
            Tween expand = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 10 * 60, start: true);
            expand.OnUpdate = t => Percent = MathHelper.Lerp(-.1f, .4f, t.Eased);
            Add(expand);

            yield return 2 * 60;
            Collidable = true;

            yield return 8 * 60;

            Tween shrink = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 175, start: true);
            shrink.OnUpdate = t => Percent = MathHelper.Lerp(.4f, .2f, t.Eased);
            Add(shrink);

            yield return 3 * 60;

            Tween send = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 6 * 60, start: true);
            send.OnUpdate = t => Percent = MathHelper.Lerp(.2f, 1.02f, t.Eased);
            Add(send);

            yield return 6 * 60;

            Tween send2 = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 4 * 60, start: true);
            send2.OnUpdate = t => Percent = MathHelper.Lerp(1.02f, -.1f, t.Eased);
            Add(send2);
        }

        private IEnumerator<int> DissipateSequence()
        {
            Collidable = false;
            dissipating = true;
            // Removes the Tween components so that no Sequence tween keeps writing Percent during
            // the retreat.
            Remove<Tween>();
            var startX = Percent;

            // The retreat duration scales with coverage: Percent 0.4 gives (int)33.6 = 33 frames,
            // with a floor of 20. The entity is removed after 100 frames either way.
            var send = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeInOut, Math.Max(20, (int)(1.4f * 60f * Percent)), start: true);
            send.OnUpdate = t => Percent = MathHelper.Lerp(startX, -.1f, t.Eased);
            Add(send);

            yield return 100;

            RemoveSelf();
        }

        public override void Update()
        {
            base.Update();

            // Volume ramps from 0 at Percent -0.1 to full at 0.2.
            Sounds.sfx_miasmaLoop.SetVolume(MathHelper.Clamp((Percent + 0.1f) / 0.3f, 0f, 1f));

            // Hitboxes end 5 pixels short of the drawn surface and never go negative. Setting
            // Right after the width change keeps the right box flush with x 320.
            leftHitbox.Width = rightHitbox.Width = Math.Max(0, Percent * 160 - 5);
            rightHitbox.Right = 320;

            for (int i = 0; i < leftSprites.Length; i++)
            {
                // Each sprite's wobble is phase-shifted by an eighth turn per index and scaled to
                // 3 pixels, which makes the surface ripple.
                var off = sine.ValueOffset(i * (MathHelper.PiOver4)) * 3;
                leftSprites[i].X = Percent * 160 - 10 + off;
                rightSprites[i].X = (320 + 10) - Percent * 160 - off;
            }
        }

        public override void Render()
        {
            base.Render();

            // Each fill rect runs from a screen edge to its sprite's position, shifted by the
            // sprite origin. The right fill is a fixed 180 pixels wide.
            float edge = leftSprites[0].Origin.Y;
            float wide = leftSprites[0].Width;

            for (int i = 0; i < leftSprites.Length; i++)
            {
                Draw.Rect(0, i * wide, leftSprites[i].X - edge, wide, Color);
                Draw.Rect(rightSprites[i].X + edge, i * wide, 180, wide, Color);
            }

            // Tentacle opacity uses the same -0.1 to 0.2 ramp as the volume. The 240-frame sine
            // then pulses it between 0.3 and 0.7 of that value.
            var alpha = MathHelper.Clamp((Percent + 0.1f) / 0.3f, 0f, 1f) * (.5f + .2f * tentaclesSine.Value);
            Draw.SineTextureV(TFGame.Atlas["miasma/tentacles"], -Vector2.UnitX * 4, Vector2.Zero, Vector2.One, 0, Color.White * alpha,
                SpriteEffects.FlipHorizontally, sine.Value, 4, 4, MathHelper.PiOver4);

            // The right tentacles are drawn unflipped at x 229 (320 - 91).
            Draw.SineTextureV(TFGame.Atlas["miasma/tentacles"], Vector2.UnitX * (320 - 91), Vector2.Zero, Vector2.One, 0, Color.White * alpha,
                SpriteEffects.None, sine.Value, 4, 4, MathHelper.PiOver4);
        }

        public void Dissipate()
        {
            // The guard keeps repeated calls from restarting the retreat.
            if (!dissipating)
                coroutine.Replace(DissipateSequence());
        }

        public override void OnPlayerCollide(Player player)
        {
            // The hurt origin is placed one pixel toward the screen side the player is on. Players
            // at x 160 or less get the left side.
            player.Hurt(DeathCause.Countdown, player.Position + (player.X <= 160 ? -Vector2.UnitX : Vector2.UnitX));
        }

        public override void DrawLight(LightingLayer layer)
        {
            // Light reaches full strength at Percent 0, three times sooner than the volume ramp.
            var alpha = MathHelper.Clamp((Percent + 0.1f) / 0.1f, 0f, 1f);
            var width = 6 + (int)layer.Sine;

            // A solid band reaches 2 + width pixels past each hitbox edge. It is followed by eight
            // width-wide strips toward the centre, with alpha stepping 0.8, 0.7 and so on down to
            // 0.1.
            var leftX = (int)leftHitbox.Right + 2 + width;
            Draw.Rect(0, 0, leftX, 240, Light * alpha);
            for (float a = .8f; a > .05f; a -= .1f)
            {
                Draw.Rect(leftX, 0, width, 240, Light * a * alpha);
                leftX += width;
            }

            var rightX = (int)rightHitbox.Left - 2 - width;
            Draw.Rect(rightX, 0, 180, 240, Light * alpha);
            for (float a = .8f; a > .05f; a -= .1f)
            {
                rightX -= width;
                Draw.Rect(rightX, 0, width, 240, Light * a * alpha);
            }
        }
    }

    /// <summary>
    /// A component that shows one rotating cloud sprite orbiting the screen centre, visible only
    /// once the Miasma has closed in far enough.
    /// </summary>
    public class MiasmaCloud : Component
    {
        private Miasma miasma;
        private int sprites;
        private float radius;

        private Sprite<int> sprite;
        private float speedMult;
        private float angle;

        public MiasmaCloud(Miasma miasma, int sprites, float radius)
            : base(true, true)
        {
            this.miasma = miasma;
            this.sprites = sprites;
            this.radius = radius;
            
            InitSprite();
            Visible = false;
        }

        private void InitSprite()
        {
            angle = Calc.NextAngle(Calc.Random);
            sprite = TFGame.SpriteData.GetSpriteInt("MiasmaRotate" + Calc.Random.Next(sprites));
            // Each restart picks a random angle, a variant below sprites, a playback rate and a
            // speed multiplier. Scale.Y of -1 flips the sprite vertically, and it starts
            // transparent.
            sprite.Position = new Vector2(320, 240) / 2 + Calc.AngleToVector(angle, radius);
            sprite.Rate = Calc.Range(Calc.Random, .8f, 1.2f);
            sprite.Play(0);
            sprite.Color = Color.Transparent;
            sprite.Scale.Y = -1;

            speedMult = Calc.Range(Calc.Random, 0.6f, 0.8f);
        }

        public override void Update()
        {
            if (!Visible)
            {
                // The cloud appears once Lerp(220, 0, Percent) is within radius + 20. For radius
                // 60, that happens when 220 - 220p <= 80, so at Percent 0.636 or more.
                if (MathHelper.Lerp(220, 0, miasma.Percent) <= radius + 20)
                {
                    Visible = true;
                }
            }
            else
            {
                angle += Miasma.ANGULAR_SPEED * speedMult * Engine.TimeMult;
                sprite.Rotation = angle;
                sprite.Update();
                SetAlphaFromFrame();
                // While the cloud is visible it orbits at half the radius, while InitSprite places
                // it at the full radius.
                sprite.Position = new Vector2(320, 240) / 2 + Calc.AngleToVector(angle, radius * 0.5f);

                // Visibility is re-checked only after an animation finishes and the sprite is
                // re-rolled.
                if (sprite.Finished)
                {
                    InitSprite();

                    if (MathHelper.Lerp(220, 0, miasma.Percent) > radius + 20)
                    {
                        Visible = false;
                    }
                }
            }
        }

        public override void Render()
        {
            // Alpha is reapplied here so the drawn colour matches the current frame and Percent.
            SetAlphaFromFrame();
            sprite.Render();
        }

        private void SetAlphaFromFrame()
        {
            // Alpha rises and falls across the animation through UpDown of frame progress, peaking
            // at 0.3 times Max before CubeOut. Max ramps from 0 to 1 as Percent goes from -0.1 to
            // 0, so Percent -0.05 halves it.
            var Max = miasma.Percent < 0 ? (miasma.Percent + 0.1f) * 10f : 1;
            sprite.Color = Color.White * Ease.CubeOut(Ease.UpDown(sprite.AnimationFrame / (float)(sprite.CurrentAnimationFrames - 1)) * 0.3f * Max);
        }
    }
}
