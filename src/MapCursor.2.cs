/*
 * Draws the bobbing map cursor that marks the selected button, and glides and fades it to a new
 * spot when the scene asks. It takes its start position from the scene's selection when added,
 * bobs its image each frame, and SetTarget swaps in a fresh 30-step eased tween.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
    public class MapCursor : Entity
    {
        Image image;
        SineWave sine;
        Tween tween;

        public MapCursor(MapButton button) : base(MapScene.MAP_LAYER)
        {
            this.Depth = -1000;
            this.image = new Image(TFGame.MenuAtlas["mapCursor"]);
            // The origin is the image's bottom centre plus 10 px, so the cursor's tip hangs above
            // the point it marks.
            this.image.Origin = new Vector2(image.Width / 2f, image.Height + 10f);
            Add(this.image);
            this.sine = new SineWave(120);
            Add(this.sine);

            // A button with no LevelSystem (the random-select button) starts the cursor fully
            // transparent.
            if (button.LevelSystem == null)
                this.image.Color = Color.Transparent;
        }

        public override void Added()
        {
            base.Added();
            this.Position = (this.Scene as MapScene).Selection.MapPosition;
        }

        public override void Update()
        {
            base.Update();
            this.image.Position = Vector2.UnitY * (-5 + 5 * this.sine.Value);
        }

        public void SetTarget(Vector2 target, bool disappear)
        {
            // Any previous tween is removed first so two tweens never fight over position and
            // colour.
            if (this.tween != null && this.Contains(tween))
                this.Remove(tween);

            // Start values are captured at call time, so a retarget mid-move continues from
            // wherever the cursor is now.
            Vector2 startPos = this.Position;
            Vector2 endPos = target;

            Color startColor = this.image.Color;
            Color endColor = (disappear) ? Color.Transparent : Color.White;

            this.tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
            this.tween.OnUpdate = delegate(Tween t)
            {
                this.Position = Vector2.Lerp(startPos, endPos, t.Eased);
                this.image.Color = Color.Lerp(startColor, endColor, t.Eased);
            };
            Add(this.tween);
        }
    }
}
