/*
 * Runs a scripted cutscene as a coroutine. It waits for the level to start ending, dims everything
 * to a spotlight and lets the background play its moon break. It then fades to black and shows the
 * world map, where a meteor crosses and strikes. The map pans to another tower and an unlock icon
 * plays, and finally the screen fades back to the level, which is unfrozen. The coroutine and its
 * tweens set fadeAlpha, drawMap, shadowOffset, meteor and map, and Render reads them each frame to
 * layer the map, the meteor shadow, the entity's components and the black fade.
 */
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
    public class MoonBreakSequence : Entity
    {
        private float fadeAlpha;
        private bool drawMap;
        private float shadowOffset;
        private Sprite<int> meteor;
        private MapRenderer map;

        public MoonBreakSequence() : base(3)
        {
            this.Add(new Coroutine(this.Sequence()));
        }

        public override void Added()
        {
            // Clears the level's CanEnd flag as soon as the entity joins the scene, before the
            // coroutine has run.
            base.Added();
            ((Level)this.Scene).CanEnd = false;
        }

        private IEnumerator Sequence()
        {
            Level level = Scene as Level;
            Tween tween;
            // Polls every 5 ticks until the round is ending.
            while (!level.Ending)
            {
                yield return 5;
            }
            yield return 60;
            level.OrbLogic.CancelVariants();
            level.LightingLayer.SetSpotlight();
            // The spotlight starts at the lighting layer's current alpha so the switch shows no
            // jump, then ramps toward 1 over 240 ticks.
            level.LightingLayer.SpotlightAlpha = level.LightingLayer.Alpha;
            tween = Tween.Create(Tween.TweenMode.Oneshot, null, 240, true);
            tween.OnUpdate = (t) =>
            {
                level.LightingLayer.SpotlightAlpha = MathHelper.Lerp(level.LightingLayer.Alpha, 1f, tween.Eased);
            };
            this.Add(tween);
            yield return 120;
            level.Add<ScreenFlash>(new ScreenFlash(Color.White, 1f));
            Sounds.event_moonstoneBegin.Play(160f, 1f);
            Music.Stop();
            yield return 60;
            level.Background.StartMoonBreakSequence();
            // Waits one tick at a time until the background reports that its moon break has
            // finished.
            while (!level.Background.MoonBreakSequenceComplete)
            {
                yield return 0;
            }
            yield return 30;
            tween = Tween.Create(Tween.TweenMode.Oneshot, null, 20, true);
            tween.OnUpdate = (t) =>
            {
                this.fadeAlpha = t.Eased;
            };
            this.Add(tween);
            yield return 20;
            // This setup runs while the screen is fully black: the level is frozen and sound is
            // paused and unregistered, so play does not continue under the map.
            level.Frozen = true;
            Audio.RegisterSFX = false;
            Audio.Pause();
            this.map = new MapRenderer(true);
            this.map.Offset = new Vector2(160f, 120f);
            // Hidden so the component pass in base.Render skips it; Render draws it explicitly
            // first, beneath the meteor and its shadow.
            this.map.Visible = false;
            this.Add(this.map);
            this.drawMap = true;
            // The map opens on the first versus tower's map position, clamped to the camera
            // limits.
            this.map.Origin = MapScene.ClampCamera(GameData.VersusTowers[0].Theme.MapPosition);
            tween = Tween.Create(Tween.TweenMode.Oneshot, null, 20, true);
            tween.OnUpdate = (t) =>
            {
                this.fadeAlpha = 1f - t.Eased;
            };
            this.Add(tween);
            Sounds.event_moonstoneChunkBy.Play(160f, 1f);
            yield return 90;
            this.meteor = TFGame.MenuSpriteData.GetSpriteInt("meteor");
            this.meteor.Play(0, false);
            this.meteor.Position = new Vector2(-60f, 0f);
            this.Add(this.meteor);
            tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.SineIn, 60, true);
            tween.OnUpdate = (t) =>
            {
                this.meteor.Scale = Vector2.One * MathHelper.Lerp(2f, 1f, t.Eased);
                // Over 60 ticks the meteor shrinks from twice its size to normal while moving from
                // (-60, 60) to (400, 100). Its shadow offset falls from 1 to 0.4, that is from 120
                // to 48 pixels below it.
                this.meteor.Position = Vector2.Lerp(new Vector2(-60f, 60f), new Vector2(400f, 100f), t.Eased);
                this.shadowOffset = MathHelper.Lerp(1f, 0.4f, t.Eased);
            };
            this.Add(tween);
            yield return 80;
            // The impact comes 80 ticks after launch, 20 after the flight ends, with a stronger
            // flash, a 120-tick map shake and controller rumble.
            level.Add<ScreenFlash>(new ScreenFlash(Color.White, 2f));
            this.map.Shake(120);
            MenuInput.RumbleAll(1f, 120);
            yield return 120;
            tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.SineInOut, 120, true);
            tween.OnUpdate = (t) =>
            {
                // Pans from the first tower's map position to that of the tower at index 9, the
                // same index the unlock icon below receives.
                this.map.Origin = Vector2.Lerp(MapScene.ClampCamera(GameData.VersusTowers[0].Theme.MapPosition), MapScene.ClampCamera(GameData.VersusTowers[9].Theme.MapPosition), t.Eased);
            };
            this.Add(tween);
            yield return 60;
            UnlockTowerIcon icon = new UnlockTowerIcon(9, this.map, 3);
            icon.Position = new Vector2(160f, 100f);
            this.Scene.Add(icon);
            // Waits for the unlock icon to finish before fading out.
            while (!icon.Finished)
            {
                yield return 0;
            }
            yield return 30;
            tween = Tween.Create(Tween.TweenMode.Oneshot, null, 20, true);
            tween.OnUpdate = (t) =>
            {
                this.fadeAlpha = t.Eased;
            };
            this.Add(tween);
            yield return 20;
            // Undone only after the fade to black, so the switch from the map back to the level
            // stays hidden.
            Audio.RegisterSFX = true;
            Audio.Resume();
            level.Frozen = false;
            this.drawMap = false;
            // The last fade back in over the level; the coroutine ends here, leaving fadeAlpha at
            // 0 and the map undrawn.
            tween = Tween.Create(Tween.TweenMode.Oneshot, null, 20, true);
            tween.OnUpdate = (t) =>
            {
                this.fadeAlpha = 1f - t.Eased;
            };
            this.Add(tween);
        }

        public override void Render()
        {
            if (this.drawMap)
            {
                this.map.Render();
            }
            if (this.meteor != null && this.shadowOffset > 0f)
            {
                Vector2 position = this.meteor.Position;
                Vector2 scale = this.meteor.Scale;
                // The shadow is the meteor sprite itself, redrawn 120 × shadowOffset pixels lower
                // in half-transparent black and squashed to half height. Position and scale are
                // then restored and the color reset to white, so the normal draw in base.Render is
                // unaffected.
                this.meteor.Position += new Vector2(0f, 120f * this.shadowOffset);
                this.meteor.Color = Color.Black * 0.5f;
                this.meteor.Scale.Y *= 0.5f;
                this.meteor.Render();
                this.meteor.Position = position;
                this.meteor.Color = Color.White;
                this.meteor.Scale = scale;
            }
            base.Render();
            if (this.fadeAlpha > 0f)
            {
                // Covers the full 320 by 240 screen and is drawn last, so it darkens everything,
                // including the map.
                Draw.Rect(0f, 0f, 320f, 240f, Color.Black * this.fadeAlpha);
            }
        }
    }
}
