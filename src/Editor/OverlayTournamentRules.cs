/*
 * A toggle icon for the tower's team tournament rules. It draws the icon at half alpha when the
 * rules are off, and at full colour with a lime frame when they are on. A tooltip with the title
 * appears on hover. Hovering starts a rotate wiggle and clicking starts a scale wiggle. Turning
 * the rules off calls DisableAll, so every variant is cleared, not just this one.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System;

namespace TowerFall.Editor
{
    public class OverlayTournamentRules : EditorUI
    {
        const string TITLE = "TOURNAMENT RULES";

        private Image image;
        private Wiggler rotateWiggler;
        private Wiggler scaleWiggler;

        public OverlayTournamentRules(Vector2 position) : base(position, 30, 30, -15, -15)
        {
            image = new Image(TFGame.MenuAtlas["variants/tournamentRules1v1"]);
            image.CenterOrigin();
            image.Scale = Vector2.One * 2f;
            Add(image);

            // Tilts the icon up to 10 degrees times the wiggle value.
            rotateWiggler = Wiggler.Create(20, 4, null, (float v) =>
            {
                image.Rotation = (float)(System.Math.PI / 180) * 10 * v;
            });
            Add(rotateWiggler);

            // Pulses the scale around its base of 2, reaching 2.4 at a wiggle value of 1.
            scaleWiggler = Wiggler.Create(20, 4, null, (float v) =>
            {
                image.Scale = Vector2.One * (2f + 0.4f * v);
            });
            Add(scaleWiggler);
        }

        public override void Render()
        {
            // The state is read from the tower every frame, so changes made elsewhere show at
            // once.
            bool selected = Editor.Tower.Variants.IsTeamTournamentRules;
            if (selected)
                image.Color = Color.White;
            else
                image.Color = Color.White * 0.5f;

            base.Render();

            if (selected)
                Draw.HollowRect(X - 18, Y - 18, 36, 36, Color.Lime);

            if (Hovered)
            {
                Vector2 tooltipPosition = Position + new Vector2(0, -30);
                // The title width is measured at the drawn scale of 2. Wider titles get a bigger
                // tooltip and a smaller maximum centre X, which keeps wide tooltips further from
                // the right edge. Example: a title 150 wide picks bigTooltip, and an icon at X 900
                // has its tooltip centred at 850.
                float titleSize = TFGame.Font.MeasureString(TITLE).X * 2;
                if (titleSize >= 188)
                {
                    tooltipPosition.X = Math.Min(tooltipPosition.X, 800);
                    Draw.OutlineTextureCentered(TFGame.EditorAtlas["actors/reallyBigTooltip"], tooltipPosition, Color.White);
                }
                else if (titleSize >= 128)
                {
                    tooltipPosition.X = Math.Min(tooltipPosition.X, 850);
                    Draw.OutlineTextureCentered(TFGame.EditorAtlas["actors/bigTooltip"], tooltipPosition, Color.White);
                }
                else
                {
                    tooltipPosition.X = Math.Min(tooltipPosition.X, 880);
                    Draw.OutlineTextureCentered(TFGame.EditorAtlas["actors/bigTooltip"], tooltipPosition, Color.White);
                }
                // The title is drawn last so it sits on top of the tooltip texture.
                Draw.TextCentered(TFGame.Font, TITLE, tooltipPosition + new Vector2(0, 0f), Color.Black, 2f);
            }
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

            scaleWiggler.Start();

            // When the rules are on, DisableAll switches off every variant. When they are off,
            // TeamTournamentRules turns them on.
            if (Editor.Tower.Variants.IsTeamTournamentRules)
            {
                Sounds.ui_subclickOff.Play();
                Editor.Tower.Variants.DisableAll();
            }
            else
            {
                Sounds.ui_subclickOn.Play();
                Editor.Tower.Variants.TeamTournamentRules();
            }
        }
    }
}
