/*
 * A button that shows the tower's recommended game mode and steps to the next mode on each click.
 * Render draws a hollow frame, yellow when hovered and dark gray otherwise. It then draws a
 * "MODE:" label and the mode name, scaled and rotated by two wigglers. Hovering starts the rotate
 * wiggle and clicking starts the scale wiggle.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall.Editor
{
    public class OverlayRecommendedModeButton : EditorUI
    {
        Wiggler rotateWiggler;
        Wiggler scaleWiggler;

        public OverlayRecommendedModeButton(Vector2 position)
            : base(position, 300, 50, -150, -35)
        {
            // Drives the small tilt of the mode text when the mouse enters.
            rotateWiggler = Wiggler.Create(20, 4);
            Add(rotateWiggler);

            // Drives the brief shrink of the mode text when the button is clicked.
            scaleWiggler = Wiggler.Create(20, 4);
            Add(scaleWiggler);
        }

        public override void Render()
        {
            Draw.HollowRect(Left, Top, Width, Height, Hovered ? Color.Yellow * 0.5f : Color.DarkGray * 0.5f);


            // "ANY" is also the fallback for any mode value the switch does not list.
            string text = "ANY";
            switch (Editor.Tower.RecommendedMode)
            {
                case global::TowerFall.TowerMapData.RecommendedModes.Any:
                    text = "ANY";
                    break;
                case global::TowerFall.TowerMapData.RecommendedModes.HeadHunters:
                    text = "HEADHUNTERS";
                    break;
                case global::TowerFall.TowerMapData.RecommendedModes.LastManStanding:
                    text = "LAST MAN STANDING";
                    break;
                case global::TowerFall.TowerMapData.RecommendedModes.TeamDeathmatch:
                    text = "TEAM DEATHMATCH";
                    break;
            }
            Draw.TextCentered(TFGame.Font, "MODE:", Position + new Vector2(0, -22f), Color.White, 2f);
            // The text scale is 3 minus 0.2 times the wiggle value, and the rotation is 4 degrees
            // times the wiggle value, in radians.
            Draw.TextCentered(TFGame.Font, text, Position, Color.White, Vector2.One * (3f - 0.2f * scaleWiggler.Value), 4 * (float)(System.Math.PI / 180) * rotateWiggler.Value);
        }

        public override void OnMouseEnter()
        {
            base.OnMouseEnter();
            Sounds.ed_buttonMouse.Play();
            rotateWiggler.Start();
        }

        public override void OnMouseClick(Vector2 localPosition)
        {
            base.OnMouseClick(localPosition);

            // Cycles through the integer values 0 to 3 in enum order and wraps after the last one.
            // Example: 3 gives (3 + 1) % 4 = 0.
            int currentMode = (int)Editor.Tower.RecommendedMode;
            currentMode = (currentMode + 1) % 4;
            Editor.Tower.RecommendedMode = (global::TowerFall.TowerMapData.RecommendedModes)(currentMode);

            Sounds.ed_buttonClick.Play();
            scaleWiggler.Start();
        }
    }
}
