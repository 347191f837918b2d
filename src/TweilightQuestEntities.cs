/*
 * Three scripted entities, each run by a coroutine started in its constructor. One opens a single
 * spawn portal at a random spawner once the round starts and keeps it feeding bats and slimes
 * while fewer than three enemies are alive or queued. One freezes the level and shows a black
 * overlay with holes cut at a corpse and at each living player, then fades it out and unfreezes
 * the level. One replaces a spawn portal with a spotlighted portal and escape animation, then sets
 * off explosions at the level's event positions and marks itself Finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
    public class DarkPortalsVariantSequence : Entity
    {
        private Level level;

        public DarkPortalsVariantSequence()
            : base(0)
        {
            // The iterator body does not run until the coroutine first updates, after Added has
            // set level, so Sequence can use level from its first line.
            Add(new Coroutine(Sequence()));
        }

        public override void Added()
        {
            base.Added();
            level = Scene as Level;
        }

        private IEnumerator Sequence()
        {
            // Waits for the round to start; in LevelTest mode it goes on at once.
            while (!level.Session.RoundLogic.RoundStarted && level.Session.MatchSettings.Mode != Modes.LevelTest)
                yield return 0;

            Random random = new Random();

            yield return 20;

            // With no spawner positions there is nowhere to open the portal, so the entity removes
            // itself.
            List<Vector2> spawns = level.GetXMLPositions("Spawner");
            if (spawns.Count == 0)
            {
                RemoveSelf();
                yield break;
            }

            // Shuffling and then taking the first element picks one random spawner.
            Calc.Shuffle(spawns, random);
            QuestSpawnPortal portal = new QuestSpawnPortal(spawns[0], null);
            level.Add(portal);
            portal.Appear();

            yield return 20;

            while (true)
            {
                // Queued spawns count along with living enemies, so a spawn in progress is not
                // requested twice. For example, 2 alive and 0 queued gives 2 < 3, so one more is
                // queued; 2 alive and 1 queued sums to 3, so nothing spawns until an enemy dies.
                if (level[GameTags.Enemy].Count + portal.QueuedSpawns < 3)
                    portal.SpawnEnemy(Calc.Choose(Calc.Random, new[] { "Bat", "Slime" }));

                // Checks once per 60, so at most one enemy is requested in each interval.
                yield return 60;
            }
        }
    }


    public class GunnStyle : HUD
    {
        private PlayerCorpse corpse;
        private Image image;
        private Canvas canvas;
        private BlendState blendState;

        public GunnStyle(PlayerCorpse corpse)
        {
            this.corpse = corpse;
            Add(new Coroutine(Sequence()));
            // A very negative depth keeps the overlay drawn in front of the level.
            Depth = -10000000;
            Visible = false;

            // The canvas matches the 320x240 screen; the wrap checks below split it at 160 and
            // 120.
            canvas = new Canvas(320, 240);
            Add(image = new Image(canvas));

            // ReverseSubtract computes destination minus source. On the black canvas, each opaque
            // texel drives color and alpha to zero, so every texture drawn punches a transparent
            // hole instead of painting.
            blendState = new BlendState()
            {
                AlphaBlendFunction = BlendFunction.ReverseSubtract,
                ColorBlendFunction = BlendFunction.ReverseSubtract,
                ColorSourceBlend = Blend.SourceAlpha,
                ColorDestinationBlend = Blend.One,
                AlphaSourceBlend = Blend.One,
                AlphaDestinationBlend = Blend.One,
            };
        }

        public override void HandleGraphicsReset()
        {
            // Adds the screen offsets so the holes line up with where the scene is drawn.
            Vector2 off = Engine.Instance.Screen.Offset + Engine.Instance.Screen.OffsetAdd;

            Draw.BeginCanvas(canvas, Color.Black, blendState);
            // The corpse's hole is rotated by its death angle.
            Draw.TextureCentered(TFGame.Atlas["gunnStyle"], corpse.Position + off, Color.White, 1f, corpse.DeathAngle);

            // Each living player gets one hole plus wrapped copies: one across each axis and one
            // diagonal, so a player near an edge still shows through where the screen wraps. For
            // example, a player at (300, 50) gets copies at pos - AddWidth, pos + AddHeight and
            // pos - AddWidth + AddHeight.
            foreach(Player p in Level.Players) {
                if (!p.Dead)
                {
                    Vector2 pos = p.Position + off;
                    Draw.TextureCentered(TFGame.Atlas["gunnStyleB"], pos, Color.White);

                    // X wrap offset
                    if (p.Position.X > 160f)
                        Draw.TextureCentered(TFGame.Atlas["gunnStyleB"], pos - WrapMath.AddWidth, Color.White);
                    else
                        Draw.TextureCentered(TFGame.Atlas["gunnStyleB"], pos + WrapMath.AddWidth, Color.White);
                    
                    // Y wrap offset
                    if (p.Position.Y > 120f)
                        Draw.TextureCentered(TFGame.Atlas["gunnStyleB"], pos - WrapMath.AddHeight, Color.White);
                    else
                        Draw.TextureCentered(TFGame.Atlas["gunnStyleB"], pos + WrapMath.AddHeight, Color.White);
                    
                    // X Y wrap diagonal offsets
                    if (p.Position.X > 160f && p.Position.Y > 120f)
                        Draw.TextureCentered(TFGame.Atlas["gunnStyleB"], pos - WrapMath.AddWidth - WrapMath.AddHeight, Color.White);
                    else if (p.Position.X < 160f && p.Position.Y < 120f)
                        Draw.TextureCentered(TFGame.Atlas["gunnStyleB"], pos + WrapMath.AddWidth + WrapMath.AddHeight, Color.White);
                    else if (p.Position.X > 160f && p.Position.Y < 120f)
                        Draw.TextureCentered(TFGame.Atlas["gunnStyleB"], pos - WrapMath.AddWidth + WrapMath.AddHeight, Color.White);
                    else
                        Draw.TextureCentered(TFGame.Atlas["gunnStyleB"], pos + WrapMath.AddWidth - WrapMath.AddHeight, Color.White);
                }
            }

            // Ends the batch that BeginCanvas opened and restores the render target; both steps
            // must follow every BeginCanvas.
            Draw.SpriteBatch.End();
            Draw.ResetTarget();
        }

        private IEnumerator Sequence()
        {
            yield return 10;
            // Draws the overlay once, just before it becomes visible.
            HandleGraphicsReset();
            Level.Frozen = true;
            Visible = true;

            // Turns RegisterSFX off only for this one sound, then restores the earlier value.
            bool wasRegister = Audio.RegisterSFX;
            Audio.RegisterSFX = false;
            Sounds.sfx_gunnFreeze.Play(160f, 1f);
            Audio.RegisterSFX = wasRegister;

            yield return 30;

            // Fades the overlay to transparent over 10; the wait after it matches the tween, so
            // the fade ends before the level unfreezes.
            Tween t = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 10, true);
            t.OnUpdate = (Tween self) =>
            {
                image.Color = Color.White * (1.0f - self.Eased);
            };
            Add(t);

            yield return 10;

            Visible = false;
            Level.Frozen = false;
            RemoveSelf();
        }
    }

    public class PurpleArcherPortal : LevelEntity
    {
        private QuestSpawnPortal portal;

        public bool Finished { get; private set; }

        /// <summary>
        /// Placed 38 below the portal it replaces; Added removes that portal so only this one
        /// shows.
        /// </summary>
        public PurpleArcherPortal(QuestSpawnPortal portal)
            : base(portal.Position + (Vector2.UnitY * 38))
        {
            this.portal = portal;
            Tag(GameTags.LightSource);
            LightRadius = 80f;
            LightVisible = false;
            Depth = -105;
            Add(new Coroutine(Sequence()));
        }

        public override void Added()
        {
            base.Added();
            portal.RemoveSelf();
        }

        private IEnumerator Sequence()
        {
            Sounds.event_purpleArcher1.Play(160f, 1f);
            Level.LightingLayer.SetSpotlight(this);
            LightVisible = true;
            Sprite<int> sprite = TFGame.SpriteData.GetSpriteInt("SuperPortal");
            sprite.Play(0, false);
            Add(sprite);

            // The descent begins at frame 16 of the portal animation and runs alongside the rest
            // of it.
            while (sprite.CurrentFrame < 16)
                yield return 0;

            float startY = Y;
            Tween t = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 30, true);
            t.OnUpdate = (Tween self) =>
            {
                // Moves from the starting Y to 144 over 30 with CubeIn, so it starts slow and
                // speeds up.
                Y = MathHelper.Lerp(startY, 144f, self.Eased);
            };
            Add(t);

            while (!sprite.Finished)
                yield return 0;

            yield return 30;
            Remove(sprite);

            Sounds.event_purpleArcher2.Play(160f, 1f);
            Sprite<int> escapeSprite = TFGame.SpriteData.GetSpriteInt("PurpleEscape");
            escapeSprite.Play(0, false);
            Add(escapeSprite);

            while (!escapeSprite.Finished)
                yield return 0;

            Remove(escapeSprite);
            // Hands the light over to a LightFade and drops the spotlight; this entity's own light
            // stays on for 20 more before hiding.
            Level.LightingLayer.CancelSpotlight();
            LightFade fade = Cache.Create<LightFade>();
            fade.Init(this, null);
            Level.Add(fade);

            yield return 20;
            LightVisible = false;
            yield return 10;

            // Explodes at every Event position in random order, 8 apart; with no positions, it
            // finishes at once.
            List<Vector2> spawns = Level.GetXMLPositions("Event");
            Calc.Shuffle(spawns, new Random());
            foreach (Vector2 v in spawns)
            {
                Explosion.Spawn(Level, v, -1, false, false, false);
                yield return 8;
            }

            // Set just before removal, once every explosion has been spawned.
            Finished = true;
            RemoveSelf();
        }
    }
}
