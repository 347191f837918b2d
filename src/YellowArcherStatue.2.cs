/*
 * Places a level statue, built from RespawnStatue frames, that cycles seven symbol images while it
 * waits. It can reveal only if save data lists at least seven YellowGemsFound and
 * YellowArcherRevealed is still false; this is checked once, at construction. The first time the
 * player comes within 34 pixels (1156 is 34 squared), Update clears canReveal and starts
 * RevealSequence once. That sequence stops the symbol cycle and fades the symbol out, opens
 * FakeWalls at the statue and shakes it to rising sounds. Then it sets the save flag, spawns an
 * explosion and a YellowArcherReveal above it, and removes the statue.
 */
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
    public class YellowArcherStatue : LevelEntity
    {
        private Sprite<int> sprite;
        private Sprite<int> glow;
        private SineWave glowSine;

        private SineWave symbolSine;
        private Image symbol;
        private Coroutine symbolCoroutine;

        private bool canReveal;

        /// <summary>
        /// Y grows downward in screen coordinates, so the statue sits 10 below its XML position.
        /// </summary>
        public YellowArcherStatue(XmlElement xml)
            : base(Calc.Position(xml) + new Vector2(0f, 10f))
        {
            // The glow and the statue are two frames (13 and 5) of one sprite sheet, both flipped.
            glow = TFGame.SpriteData.GetSpriteInt("RespawnStatue");
            glow.FlipX = true;
            glow.CurrentFrame = 13;
            Add(glow);

            sprite = TFGame.SpriteData.GetSpriteInt("RespawnStatue");
            sprite.FlipX = true;
            sprite.CurrentFrame = 5;
            Add(sprite);

            Add(glowSine = new SineWave(120));
            Add(symbolSine = new SineWave(240));

            Add(symbolCoroutine = new Coroutine(SymbolSequence()));
            canReveal = SaveData.Instance.Unlocks.YellowGemsFound.Count >= 7 && !SaveData.Instance.Unlocks.YellowArcherRevealed;
        }

        public override void Update()
        {
            base.Update();

            // The bool cast checks that a player exists before its position is read.
            if (canReveal && (bool)Level.Player && Vector2.DistanceSquared(Position, Level.Player.Position) <= 1156f)
            {
                canReveal = false;
                Add(new Coroutine(RevealSequence()));
            }
        }

        public override void Render()
        {
            // symbol is null until SymbolSequence first runs; once set, it bobs up and down by up
            // to 4 pixels.
            if (symbol)
                symbol.Position = new Vector2(-30f, -15f + symbolSine.Value * 4);
            // Only the glow's alpha pulses around 0.5; its colour stays white.
            glow.Color = Color.White * (0.5f + 0.3f * glowSine.Value);

            sprite.DrawOutline((int)sprite.Height, 1);
            sprite.DrawOutline((int)sprite.Height, 2);
            base.Render();
        }

        private IEnumerator SymbolSequence()
        {
            Subtexture[] options = new Subtexture[]
            {
                TFGame.Atlas["special/yellowSymbols/sacredGround"],
                TFGame.Atlas["special/yellowSymbols/twilightSpire"],
                TFGame.Atlas["special/yellowSymbols/backfire"],
                TFGame.Atlas["special/yellowSymbols/thornwood"],
                TFGame.Atlas["special/yellowSymbols/kingsCourt"],
                TFGame.Atlas["special/yellowSymbols/sunkenCity"],
                TFGame.Atlas["special/yellowSymbols/moonstone"]
            };
            int index = 0;
            symbol = new Image(options[0], null);
            symbol.CenterOrigin();
            Add(symbol);
            while (true)
            {
                // One cycle: the symbol shows for 200, fades out over 30, stays hidden for 10
                // more, then switches images and fades in over 30 while the next 200 wait begins.
                yield return 200;
                Tween fadeOut = Tween.Create(Tween.TweenMode.Oneshot, null, 30, true);
                fadeOut.OnUpdate = (Tween t) => { symbol.Color = Color.White * (1f - t.Eased); };
                Add(fadeOut);

                yield return 40;

                // Wraps from the seventh image (index 6) back to 0.
                index = (index + 1) % options.Length;
                symbol.SwapSubtexture(options[index], null);
                Tween fadeIn = Tween.Create(Tween.TweenMode.Oneshot, null, 30, true);
                fadeIn.OnUpdate = (Tween t) => { symbol.Color = Color.White * t.Eased; };
                Add(fadeIn);
            }
        }

        private IEnumerator RevealSequence()
        {
            // Stops the cycle and removes its running Tweens so they can't fight the fade-out
            // below.
            Remove(symbolCoroutine);
            Remove<Tween>();

            // Fades out from the current alpha rather than from full. For example, a symbol caught
            // mid-fade at A = 128 starts near 0.5 and goes to 0.
            float start = symbol.Color.A / 255f;
            Tween fadeOut = Tween.Create(Tween.TweenMode.Oneshot, null, 30, true);
            fadeOut.OnUpdate = (Tween t) => { symbol.Color = Color.White * (1f - t.Eased) * start; };
            Add(fadeOut);

            // Forces open each FakeWall on layer 0 whose area contains the statue's position.
            foreach (FakeWall wall in Level.Layers[0].GetList<FakeWall>())
            {
                if (wall.CollideCheck(Position))
                    wall.ForceOpen = true;
            }

            yield return 60;

            Music.Stop();

            Sounds.sfx_respawn3Mash1.Play(X, 1f);
            // Jitters the statue one pixel left, right or not at all each frame for 10 frames,
            // then resets it to 0. Later shakes repeat this, and the last one runs for 30 frames.
            for (int i = 0; i < 10; i++)
            {
                sprite.X = (float)Calc.Random.Choose<int>(-1, 0, 1);
                yield return 0;
            }
            sprite.X = 0;
            yield return 50;

            Sounds.sfx_respawn3Mash2.Play(X, 1f);
            for (int i = 0; i < 10; i++)
            {
                sprite.X = (float)Calc.Random.Choose<int>(-1, 0, 1);
                yield return 0;
            }
            sprite.X = 0;
            yield return 20;

            Sounds.sfx_respawn3Mash2.Play(X, 1f);
            for (int i = 0; i < 10; i++)
            {
                sprite.X = (float)Calc.Random.Choose<int>(-1, 0, 1);
                yield return 0;
            }
            sprite.X = 0;
            yield return 20;

            Sounds.sfx_respawn3Mash3.Play(X, 1f);
            for (int i = 0; i < 30; i++)
            {
                sprite.X = (float)Calc.Random.Choose<int>(-1, 0, 1);
                yield return 0;
            }
            sprite.X = 0;

            // Set before the explosion, so on later loads canReveal starts false and the reveal
            // never runs again.
            SaveData.Instance.Unlocks.YellowArcherRevealed = true;

            Sounds.sfx_respawn4Break.Play(X, 1f);
            Explosion.Spawn(Level, Position + Vector2.UnitY * -5f, -1, false);

            // The archer spawns 12 pixels above the statue and the statue removes itself.
            Level.Add<YellowArcherReveal>(new YellowArcherReveal(Position + Vector2.UnitY * -12f));

            RemoveSelf();
        }
    }
}
