/*
 * Plays a cutscene over a frozen level. It fades to black, swaps in a map view on the current
 * tower and fades back, then pans the map to tower 8 and reveals it. After an unlock icon has run,
 * it fades out and back to the live level. Each fade is a 20-long tween that writes fadeAlpha,
 * which Render uses to cover the 320x240 screen with black. The level is frozen and unfrozen only
 * while the screen is fully black. Finished turns true just before the entity removes itself, for
 * callers that poll it.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections;

namespace TowerFall
{
    public class SunkenCityRevealSequence : Entity
    {
        private float fadeAlpha;
        public bool Finished { get; private set; }

        public SunkenCityRevealSequence()
            : base(3)
        {
            this.Depth = -10000;
            this.Add(new Monocle.Coroutine(this.Sequence()));
        }

        private IEnumerator Sequence()
        {
            // ID.X of the current level indexes GameData.VersusTowers to find where the pan
            // starts.
            int levelAt = (this.Scene as Level).Session.MatchSettings.LevelSystem.ID.X;
            Music.Stop();
            yield return 120;
            Monocle.Tween t = Monocle.Tween.Create(Tween.TweenMode.Oneshot, null, 20, true);
            t.OnUpdate = tween => this.fadeAlpha = tween.Eased;
            this.Add(t);
            // After this wait the fade is fully black, so the level freezes and the map appears
            // unseen.
            yield return 20;
            (this.Scene as Level).Frozen = true;
            MapRenderer map = new MapRenderer(false);
            // Half of the 320x240 area that Render covers.
            map.Offset = new Vector2(160f, 120f);
            map.Origin = MapScene.ClampCamera(GameData.VersusTowers[levelAt].Theme.MapPosition);
            this.Add(map);
            t = Monocle.Tween.Create(Tween.TweenMode.Oneshot, null, 20, true);
            t.OnUpdate = tween => this.fadeAlpha = 1f - tween.Eased;
            this.Add(t);
            yield return 20;
            t = Monocle.Tween.Create(Tween.TweenMode.Oneshot, Ease.SineInOut, 120, true);
            t.OnUpdate = tween => map.Origin = Vector2.Lerp(MapScene.ClampCamera(GameData.VersusTowers[levelAt].Theme.MapPosition), MapScene.ClampCamera(GameData.VersusTowers[8].Theme.MapPosition), tween.Eased);
            this.Add(t);
            // Waits past the 120-long pan, holding 60 more on tower 8 before the reveal.
            yield return 180;
            map.RevealSunkenCity();
            yield return 60;
            UnlockTowerIcon tower = new UnlockTowerIcon(8, map, 3);
            tower.Position = new Vector2(160f, 100f);
            this.Scene.Add<UnlockTowerIcon>(tower);
            while (!tower.Finished)
                yield return 0;
            // This hold follows the icon reporting Finished, before the closing fade starts.
            yield return 180;
            t = Monocle.Tween.Create(Tween.TweenMode.Oneshot, null, 20, true);
            t.OnUpdate = tween => this.fadeAlpha = tween.Eased;
            this.Add(t);
            yield return 20;
            (this.Scene as Level).Frozen = false;
            this.Remove(map);
            t = Monocle.Tween.Create(Tween.TweenMode.Oneshot, null, 20, true);
            t.OnUpdate = tween => this.fadeAlpha = 1f - tween.Eased;
            this.Add(t);
            yield return 20;
            this.Finished = true;
            this.RemoveSelf();
        }

        public override void Render()
        {
            base.Render();
            if (this.fadeAlpha <= 0f)
                return;
            Draw.Rect(0.0f, 0.0f, 320f, 240f, Color.Black * this.fadeAlpha);
        }
    }
}
