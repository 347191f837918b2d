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
            this.Add((Component) new Monocle.Coroutine(this.Sequence()));
        }

        private IEnumerator Sequence()
        {
            int levelAt = (this.Scene as Level).Session.MatchSettings.LevelSystem.ID.X;
            Music.Stop();
            yield return (object) 120;
            Monocle.Tween t = Monocle.Tween.Create(Tween.TweenMode.Oneshot, (Ease.Easer) null, 20, true);
            t.OnUpdate = (Action<Tween>) (tween => this.fadeAlpha = tween.Eased);
            this.Add((Component) t);
            yield return (object) 20;
            (this.Scene as Level).Frozen = true;
            MapRenderer map = new MapRenderer(false);
            map.Offset = new Vector2(160f, 120f);
            map.Origin = MapScene.ClampCamera(GameData.VersusTowers[levelAt].Theme.MapPosition);
            this.Add((Component) map);
            t = Monocle.Tween.Create(Tween.TweenMode.Oneshot, (Ease.Easer) null, 20, true);
            t.OnUpdate = (Action<Tween>) (tween => this.fadeAlpha = 1f - tween.Eased);
            this.Add((Component) t);
            yield return (object) 20;
            t = Monocle.Tween.Create(Tween.TweenMode.Oneshot, Ease.SineInOut, 120, true);
            t.OnUpdate = (Action<Tween>) (tween => map.Origin = Vector2.Lerp(MapScene.ClampCamera(GameData.VersusTowers[levelAt].Theme.MapPosition), MapScene.ClampCamera(GameData.VersusTowers[8].Theme.MapPosition), tween.Eased));
            this.Add((Component) t);
            yield return (object) 180;
            map.RevealSunkenCity();
            yield return (object) 60;
            UnlockTowerIcon tower = new UnlockTowerIcon(8, map, 3);
            tower.Position = new Vector2(160f, 100f);
            this.Scene.Add<UnlockTowerIcon>(tower);
            while (!tower.Finished)
                yield return (object) 0;
            yield return (object) 180;
            t = Monocle.Tween.Create(Tween.TweenMode.Oneshot, (Ease.Easer) null, 20, true);
            t.OnUpdate = (Action<Tween>) (tween => this.fadeAlpha = tween.Eased);
            this.Add((Component) t);
            yield return (object) 20;
            (this.Scene as Level).Frozen = false;
            this.Remove((Component) map);
            t = Monocle.Tween.Create(Tween.TweenMode.Oneshot, (Ease.Easer) null, 20, true);
            t.OnUpdate = (Action<Tween>) (tween => this.fadeAlpha = 1f - tween.Eased);
            this.Add((Component) t);
            yield return (object) 20;
            this.Finished = true;
            this.RemoveSelf();
        }

        public override void Render()
        {
            base.Render();
            if ((double) this.fadeAlpha <= 0.0)
                return;
            Draw.Rect(0.0f, 0.0f, 320f, 240f, Color.Black * this.fadeAlpha);
        }
    }
}
