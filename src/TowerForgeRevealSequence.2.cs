/*
 * Plays a full-screen cutscene over a frozen level that reveals a tower on the world map. Fades to
 * black, shows a MapRenderer on tower 7's map position, pans to tower 10, then shakes the map and
 * rumbles controllers around RevealTowerForge. It shows an UnlockTowerIcon and waits for it to
 * finish, then fades back, removes the map and sets Finished. fadeAlpha is written only by the
 * fade tweens and read by Render. The coroutine reads Scene as a Level on its first step, so the
 * entity must be added to a Level.
 */
using System.Collections;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
    public class TowerForgeRevealSequence : Entity
    {
        /// <summary>
        /// Opacity of the black overlay: 0 shows nothing, 1 is fully black.
        /// </summary>
        private float fadeAlpha;

        public bool Finished { get; private set; }

        public TowerForgeRevealSequence()
            : base(3)
        {
            Depth = -10000;
            Add(new Coroutine(Sequence()));
        }

        private IEnumerator Sequence()
        {
            Level level = Scene as Level;
            Music.Stop();

            yield return 120;

            // The tween and the pause below are both 20 long, so the screen is fully black when
            // the level freezes and the map appears.
            Tween fadeIn = Tween.Create(Tween.TweenMode.Oneshot, null, 20, true);
            fadeIn.OnUpdate = (Tween t) => { fadeAlpha = t.Eased; };
            Add(fadeIn);

            yield return 20;

            level.Frozen = true;
            MapRenderer map = new MapRenderer(false);
            // Half the 320 by 240 area that Render covers, so the map origin sits at screen
            // centre.
            map.Offset = new Vector2(160f, 120f);
            map.Origin = MapScene.ClampCamera(GameData.VersusTowers[7].Theme.MapPosition);
            Add(map);

            Sounds.sfx_unlockTowerForge.Play(160f, 1f);

            Tween fadeOut = Tween.Create(Tween.TweenMode.Oneshot, null, 20, true);
            fadeOut.OnUpdate = (Tween t) => { fadeAlpha = 1f - t.Eased; };
            Add(fadeOut);

            yield return 20;

            Tween cameraSlide = Tween.Create(Tween.TweenMode.Oneshot, Ease.SineInOut, 120, true);
            // Eased pan between the clamped map positions of towers 7 and 10. The pause below is
            // 180 against the pan's 120, so the camera rests for 60 before the shaking starts.
            cameraSlide.OnUpdate = (Tween t) =>
                {
                    map.Origin = Vector2.Lerp(MapScene.ClampCamera(GameData.VersusTowers[7].Theme.MapPosition),
                        MapScene.ClampCamera(GameData.VersusTowers[10].Theme.MapPosition), t.Eased);
                };
            Add(cameraSlide);

            yield return 180;

            map.Shake(60);
            MenuInput.RumbleAll(0.5f, 60);
            yield return 120;

            map.Shake(20);
            MenuInput.RumbleAll(1f, 20);
            map.RevealTowerForge();

            yield return 100;

            map.Shake(60);
            MenuInput.RumbleAll(1f, 60);

            yield return 110;

            // Tower index 10 is the pan's destination; x 160 centres the icon horizontally.
            UnlockTowerIcon icon = new UnlockTowerIcon(10, map, 3);
            icon.Position = new Vector2(160f, 100f);
            Scene.Add(icon);

            while (!icon.Finished)
                yield return 0;

            yield return 180;

            // Goes black again before unfreezing the level and removing the map, so the switch
            // happens off screen.
            fadeIn = Tween.Create(Tween.TweenMode.Oneshot, null, 20, true);
            fadeIn.OnUpdate = (Tween t) => { fadeAlpha = t.Eased; };
            Add(fadeIn);

            yield return 20;

            level.Frozen = false;
            Remove(map);

            fadeOut = Tween.Create(Tween.TweenMode.Oneshot, null, 20, true);
            fadeOut.OnUpdate = (Tween t) => { fadeAlpha = 1f - t.Eased; };
            Add(fadeOut);

            // A 30 pause against a 20 fade-out, so the overlay is fully clear before Finished is
            // set.
            yield return 30;

            Finished = true;
            RemoveSelf();
        }

        public override void Render()
        {
            base.Render();

            // Skips the draw when the overlay is fully transparent.
            if (fadeAlpha > 0f)
                Draw.Rect(0f, 0f, 320f, 240f, Color.Black * fadeAlpha);
        }
    }
}
