/*
 * A wide theme button that switches the level's music to the custom track and keeps its highlight
 * in step with the level. Clicking it while unselected sets Music to "Custom", marks the level
 * changed, refreshes the editor's music and the display it was given, and may preview the new
 * track. Update drops the highlight whenever Music is changed away from "Custom" by anything else.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall.Editor
{
    public class OverlayCustomMusicButton : OverlayThemeButton
    {
        private OverlayMusicDisplay display;
        private string desc;

        public OverlayCustomMusicButton(OverlayMusicDisplay display, Vector2 position) : base(position, MapButton.TowerType.Random, TFGame.MenuAtlas["towerIcons/random"])
        {
            this.display = display;
            (Collider as Hitbox).Width += 370f;
            desc = "WAV FILE - MAX SIZE " + 50 + " MB";
        }

        public override void Added()
        {
            base.Added();
            // Starts highlighted only if the level already uses custom music.
            Selected = Editor.Tower.Music == "Custom";
        }

        public override void Update()
        {
            // Polled every frame, so a music change made elsewhere clears the highlight here with
            // a shrinking wiggle.
            if (Selected && Editor.Tower.Music != "Custom")
            {
                Selected = false;
                ScaleWiggle(false);
            }
            base.Update();
        }

        public override void Render()
        {
            base.Render();
            Color color;
            if (Selected)
                color = Color.White;
            else if (Hovered)
                color = Color.DarkGray * 0.8f;
            else
                color = Color.DarkGray * 0.5f;
            Draw.TextCentered(TFGame.Font, "CUSTOM MUSIC", Position + new Vector2(220, -20), color, Vector2.One * 4f, 0f);
            Draw.Line(Position + new Vector2(50, 0), Position + new Vector2(390, 0), color);
            Draw.TextCentered(TFGame.Font, desc, Position + new Vector2(220, 20), color * 0.6f, Vector2.One * 2f, 0f);
        }

        public override void OnMouseEnter()
        {
            base.OnMouseEnter();
            if (!Selected)
                RotateWiggle();
        }

        public override void OnMouseClick(Vector2 localPosition)
        {
            base.OnMouseClick(localPosition);
            if (!Selected)
            {
                // Captured before anything changes, so it reflects the song playing at the moment
                // of the click; when that song is "TheTale", no preview is started.
                bool doPreview = Music.CurrentSong != "TheTale";
                Editor.Tower.Music = "Custom";
                Editor.Tower.SetDirty();
                Editor.RefreshMusic();
                display.Refresh();
                // The display wiggles too, so the change shows there as well as on this button.
                display.ScaleWiggle(false);
                if (doPreview)
                    Editor.PreviewMusic();
                Selected = true;
                ScaleWiggle(true);
            }
        }
    }
}
