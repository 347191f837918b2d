/*
 * A seven-step slider that sets the level's darkness opacity and shows a matching preview picture.
 * Added finds the step for the level's stored opacity and places the arrow there. A click starts a
 * drag; each Update while dragging snaps the mouse X to the nearest tick, and a change of step
 * writes the new opacity, tweens the arrow to that tick, swaps the preview and marks the level
 * changed. Releasing the mouse ends the drag. The track, ticks, frame and title stay at the
 * starting position while the entity itself slides.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall.Editor
{
    public class OverlayTowerDarknessSlider : EditorUI
    {
        /// <summary>
        /// Ticks are 28 apart, so the seven ticks span 6 x 28 = 168, from 84 left to 84 right of
        /// the start point.
        /// </summary>
        private const int TICK_X = 28;
        private const int TOTAL_TICKS = 7;
        private const float DARK_MIN = 0.1f;
        private const float DARK_MAX = 0.4f;
        private const float DARK_TICK = 0.05f;
        private const int PREV_Y = -125;

        private Vector2 startAt;
        private Image arrow;
        private Image preview;
        private SineWave sine;
        private Tween tween;
        private Vector2 tweenFrom, tweenTo;
        private bool dragging;
        private int index;
        private float[] settings;

        /// <summary>
        /// The hitbox reaches 30 up from the origin, covering the arrow, whose origin is its bottom
        /// centre so it hangs above that point.
        /// </summary>
        public OverlayTowerDarknessSlider(Vector2 position) : base(position, 30, 30, -15, -30)
        {
            // The constructor position is kept as the track's centre; Position later moves along
            // the track.
            startAt = position;
            arrow = new Image(TFGame.EditorAtlas["overlay/treasure/slider"]);
            arrow.JustifyOrigin(0.5f, 1f);
            Add(arrow);
            sine = new SineWave(120);
            Add(sine);
            // Ordered from darkest to lightest in 0.05 steps: index 0 is 0.4 and index 6 is 0.1,
            // so moving right lowers the darkness.
            settings = new float[] {
                DARK_MAX, 0.35f, 0.3f, 0.25f, 0.2f, 0.15f, DARK_MIN
            };
            // A tween of 15 ticks with ease-out; its update lerps Position from tweenFrom to
            // tweenTo.
            tween = Tween.Create(Tween.TweenMode.Persist, Ease.CubeOut, 15, false);
            tween.OnUpdate = delegate(Tween t) {
                Position = Vector2.Lerp(tweenFrom, tweenTo, t.Eased);
            };
            Add(tween);
        }

        public override void Added()
        {
            base.Added();
            // Picks the first (darkest) step that is not above the stored opacity, so 0.33 matches
            // 0.3 at index 2; a value below 0.1 matches nothing and falls back to the last step.
            index = -1;
            for (var i = 0; i < settings.Length; i++)
            {
                if (Editor.Tower.DarknessOpacity >= settings[i])
                {
                    index = i;
                    break;
                }
            }
            if (index == -1)
                index = settings.Length - 1;
            X = GetX(index);
            // Preview images are numbered the other way: index 0 (darkest) loads dark6 and index 6
            // loads dark0.
            preview = new Image(TFGame.EditorAtlas["overlay/tower/dark" + (6 - index)]);
            preview.CenterOrigin();
            preview.Position = new Vector2(0f, PREV_Y);
            Add(preview);
        }

        /// <summary>
        /// For example, with a start X of 400, tick 0 is at 316 and tick 6 is at 484.
        /// </summary>
        private float GetX(int index)
        {
            float width = (TOTAL_TICKS - 1) * TICK_X;
            return startAt.X - width / 2f + TICK_X * index;
        }

        public override void Update()
        {
            base.Update();
            if (Hovered || dragging)
                arrow.Color = Color.Lime;
            else
                arrow.Color = Color.White;
            if (dragging)
            {
                float width = (TOTAL_TICKS - 1) * TICK_X;
                float dif = startAt.X - width / 2f;
                // Nearest tick to the mouse: with a start X of 400, a mouse at 350 gives (350 -
                // 316) / 28 ≈ 1.21, which rounds to 1. Results outside 0 to 6 are clamped, so
                // dragging past either end holds the end step.
                int own = (int)Math.Round((MInput.Mouse.X - dif) / TICK_X);
                own = Math.Max(own, 0);
                own = Math.Min(own, settings.Length - 1);
                // Work happens only when the step changes, so holding still mid-drag does not
                // re-tick, re-tween or re-mark the level.
                if (own != index)
                {
                    EditorBase.SFXTick();
                    index = own;
                    Editor.Tower.DarknessOpacity = settings[index];
                    // The tween starts from wherever the arrow is now, so a quick drag redirects
                    // it smoothly mid-move.
                    tweenFrom = Position;
                    tweenTo = new Vector2(GetX(index), Y);
                    tween.Start();
                    preview.SwapSubtexture(TFGame.EditorAtlas["overlay/tower/dark" + (6 - index)]);
                    Editor.Tower.SetDirty();
                }
            }
        }

        public override void OnMouseEnter()
        {
            base.OnMouseEnter();
            if (!dragging)
                Sounds.ed_buttonMouse.Play(160f, 1f);
        }

        public override void OnMouseClick(Vector2 localPosition)
        {
            base.OnMouseClick(localPosition);
            // Update reads this flag every frame; it stays set until OnUnClick clears it.
            dragging = true;
        }

        public override void OnUnClick()
        {
            base.OnUnClick();
            dragging = false;
        }

        public override void Render()
        {
            // The sine bobs the arrow between -6 and 0.
            arrow.Y = -3f + 3f * sine.Value;
            // The preview is a component and moves with the entity, so offsetting it by startAt.X
            // - X keeps it fixed inside the frame.
            preview.X = startAt.X - X;
            Draw.HollowRect(startAt.X - 83f, startAt.Y + PREV_Y - 63f, 166f, 126f, Color.White);
            Draw.OutlineTextCentered(TFGame.Font, "LIGHT", startAt + new Vector2(0f, -40f), Color.White, 3f);
            
            float width = (TOTAL_TICKS - 1) * TICK_X;
            float dif = startAt.X - width / 2f;
            Draw.Line(startAt + new Vector2(-width / 2, 0), startAt + new Vector2(width / 2, 0), Color.Gray * 0.5f);
            for (int i = 0; i < settings.Length; i ++)
            {
                Vector2 pos = new Vector2(dif + TICK_X * i, startAt.Y);
                Draw.Line(pos, pos + new Vector2(0, -5f), Color.Gray * 0.5f);
            }
            // base.Render runs last, so the arrow and preview are drawn over the track and ticks.
            base.Render();
        }
    }
}
