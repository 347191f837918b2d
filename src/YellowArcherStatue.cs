/*
 * Shows a statue whose floating symbol fades through seven images in a loop while a glow behind it
 * pulses, and stages a one-time unlock event. The constructor decides once whether a reveal is
 * allowed. Update starts RevealSequence when the player comes close. That coroutine stops the
 * symbol loop, opens overlapping fake walls and shakes the sprite in timed bursts with sounds. It
 * then records the unlock in save data and replaces the statue with an explosion and a
 * YellowArcherReveal.
 */
using System;
using System.Xml;
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
    public class YellowArcherStatue : LevelEntity
    {
        private Image sprite, glow;
        private SineWave glowSine, symbolSine;
        private Image symbol;
        private Coroutine symbolCoroutine;
        /// <summary>
        /// True only when at least 7 yellow gems are saved and the reveal has not yet happened; it
        /// is cleared as soon as the reveal starts.
        /// </summary>
        private bool canReveal;

        public YellowArcherStatue(XmlElement xml)
            : base(Calc.Position(xml) + new Vector2(0, 10))
        {
            glow = new Image(TFGame.Atlas["player/statues/yellowGlow"]);
            glow.JustifyOrigin(0.5f, 1);
            glow.FlipX = true;
            Add(glow);

            sprite = new Image(TFGame.Atlas["player/statues/yellow"]);
            sprite.JustifyOrigin(0.5f, 1);
            sprite.FlipX = true;
            Add(sprite);

            Add(glowSine = new SineWave(120));
            Add(symbolSine = new SineWave(240));
            Add(symbolCoroutine = new Coroutine(SymbolSequence()));
            canReveal = SaveData.Instance.Unlocks.YellowGemsFound.Count >= 7
                && !SaveData.Instance.Unlocks.YellowArcherRevealed;
        }

        public override void Update()
        {
            base.Update();
            
            // 1156 is 34 squared, so this fires when the player is within 34 units; canReveal is
            // cleared first so later frames cannot start a second RevealSequence.
            if (canReveal
                && Level.Player
                && Vector2.DistanceSquared(Position, Level.Player.Position) <= 1156)
            {
                canReveal = false;
                Add(new Coroutine(RevealSequence()));
            }
        }

        public override void Render()
        {
            if (symbol)
                symbol.Position = new Vector2(-30, -15 + symbolSine.Value * 4);
            // Glow opacity is 0.5 + 0.3 × sine, e.g. 0.8 when the sine is 1 and 0.2 when it is -1.
            glow.Color = Color.White * (0.5f + 0.3f * glowSine.Value);
            sprite.DrawOutline(2);
            base.Render();
        }

        /// <summary>
        /// Loops forever: hold, fade out over 30, wait 40 so the swap happens after the fade-out
        /// has run its length, then fade in over 30.
        /// </summary>
        private IEnumerator SymbolSequence()
        {
            var symbols = new Subtexture[]
            {
                TFGame.Atlas["special/yellowSymbols/sacredGround"],
                TFGame.Atlas["special/yellowSymbols/twilightSpire"],
                TFGame.Atlas["special/yellowSymbols/backfire"],
                TFGame.Atlas["special/yellowSymbols/thornwood"],
                TFGame.Atlas["special/yellowSymbols/kingsCourt"],
                TFGame.Atlas["special/yellowSymbols/sunkenCity"],
                TFGame.Atlas["special/yellowSymbols/moonstone"]
            };
            var index = 0;

            symbol = new Image(symbols[0]);
            symbol.CenterOrigin();
            Add(symbol);

            while (true)
            {
                yield return 200;
                var tween = Tween.Create(Tween.TweenMode.Oneshot, null, 30, true);
                tween.OnUpdate = (t) => symbol.Color = Color.White * (1 - t.Eased);
                Add(tween);

                yield return 40;
                // The index wraps with modulo, so after moonstone (6) it returns to sacredGround
                // (0).
                index = (index + 1) % symbols.Length;
                symbol.SwapSubtexture(symbols[index]);

                tween = Tween.Create(Tween.TweenMode.Oneshot, null, 30, true);
                tween.OnUpdate = (t) => symbol.Color = Color.White * t.Eased;
                Add(tween);
            }
        }

        private IEnumerator RevealSequence()
        {
            // Captures the symbol's current opacity, so the fade-out starts wherever a cycling
            // fade left it instead of jumping to full.
            var start = symbol.Color.A / 255f;
            // The loop and every running tween are removed before the new tween is added, so old
            // fades cannot overwrite it and the new tween is not removed with them.
            Remove(symbolCoroutine);
            Remove<Tween>();

            var tween = Tween.Create(Tween.TweenMode.Oneshot, null, 30, true);
            tween.OnUpdate = (t) => symbol.Color = Color.White * (1 - t.Eased) * start;
            Add(tween);

            // Only walls in layer 0 that contain the statue's position are forced open.
            foreach (var fakeWall in Level.Layers[0].GetList<FakeWall>())
                if (fakeWall.CollideCheck(Position))
                    fakeWall.ForceOpen = true;

            yield return 60;
            Music.Stop();
            Sounds.sfx_respawn3Mash1.Play(X);
            // Each burst jitters the sprite by -1, 0 or 1 per update and then resets X to 0. The
            // pauses shrink from 60 to 20, and the last burst lasts 30 steps.
            for (int i = 0; i < 10; i++)
            {
                sprite.X = (Calc.Random.Choose(-1, 0, 1));
                yield return 0;
            }
            sprite.X = 0;

            yield return 50;
            Sounds.sfx_respawn3Mash2.Play(X);
            for (int i = 0; i < 10; i++)
            {
                sprite.X = (Calc.Random.Choose(-1, 0, 1));
                yield return 0;
            }
            sprite.X = 0;
            
            yield return 20;
            Sounds.sfx_respawn3Mash2.Play(X);
            for (int i = 0; i < 10; i++)
            {
                sprite.X = (Calc.Random.Choose(-1, 0, 1));
                yield return 0;
            }
            sprite.X = 0;

            yield return 20;
            Sounds.sfx_respawn3Mash3.Play(X);
            for (int i = 0; i < 30; i++)
            {
                sprite.X = (Calc.Random.Choose(-1, 0, 1));
                yield return 0;
            }
            sprite.X = 0;

            // The flag is saved before the statue removes itself, so later statues read it and
            // keep canReveal false.
            SaveData.Instance.Unlocks.YellowArcherRevealed = true;
            Sounds.sfx_respawn4Break.Play(X);
            Explosion.Spawn(Level, Position + Vector2.UnitY * -5);
            Level.Add(new YellowArcherReveal(Position + Vector2.UnitY * -12));
            RemoveSelf();
        }
    }
}
