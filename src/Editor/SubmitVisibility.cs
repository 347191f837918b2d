/*
 * One of three workshop visibility options, shown as a scaled icon with a label. Private and
 * FriendsOnly get their own art, and any other value uses the public art and label. The option is
 * grey and ignores clicks until Enable. Clicking an enabled option that is not selected writes its
 * visibility into the shared Submit.Tower.Workshop.Visibility. Every option reads that value on
 * each Render, so the one that was selected before notices the change and swaps back to its plain
 * icon.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall.Editor
{
    public class SubmitVisibility : EditorUI
    {
        private WorkshopSubmissionData.Visibilities visibility;
        private bool enabled;
        private Image image;
        /// <summary>
        /// subA is the plain icon, and subB is the pressed variant shown while this option is the
        /// selected one.
        /// </summary>
        private Subtexture subA;
        private Subtexture subB;

        /// <summary>
        /// This is true while subB is shown. Render uses it to switch back to subA once another
        /// option takes the selection.
        /// </summary>
        private bool clickShow;

        private Wiggler rotateWiggler;
        private Wiggler scaleWiggler;

        public SubmitVisibility(Vector2 position, WorkshopSubmissionData.Visibilities visibility)
            : base(position, 160, 60, -80, -30)
        {
            this.visibility = visibility;
            if (visibility == WorkshopSubmissionData.Visibilities.Private)
            {
                subA = TFGame.MenuAtlas["submit/private"];
                subB = TFGame.MenuAtlas["submit/privateP"];
            }
            else if (visibility == WorkshopSubmissionData.Visibilities.FriendsOnly)
            {
                subA = TFGame.MenuAtlas["submit/friends"];
                subB = TFGame.MenuAtlas["submit/friendsP"];
            }
            else
            {
                subA = TFGame.MenuAtlas["submit/public"];
                subB = TFGame.MenuAtlas["submit/publicP"];
            }

            image = new Image(subA);
            image.CenterOrigin();
            image.Scale = Vector2.One * 2;
            image.Color = Color.Gray;
            Add(image);

            scaleWiggler = Wiggler.Create(20, 4, null, (float v) => 
            {
                image.Scale = Vector2.One * (2 + 0.1f * v);
            });
            Add(scaleWiggler);
        }

        public void Enable()
        {
            enabled = true;

            // When Enable runs, the option matching the tower's current visibility starts pressed
            // and fully white. The others start light grey.
            if (visibility == Submit.Tower.Workshop.Visibility)
            {
                image.SwapSubtexture(subB);
                image.Color = Color.White;
                clickShow = true;
            }
            else
                image.Color = Color.LightGray;
        }

        private bool Selected
        {
            get
            {
                // Selected is false while there is no tower, so Render can run before a tower is
                // assigned.
                return Submit.Tower != null && Submit.Tower.Workshop.Visibility == visibility;
            }
        }

        public override void Render()
        {
            base.Render();
            var selected = Selected;

            // Deselection only happens when another option writes the shared value, so it is
            // picked up here on the next draw.
            if (clickShow && !selected)
            {
                clickShow = false;
                image.SwapSubtexture(subA);
            }

            string str;
            switch (visibility)
            {
                default:
                case WorkshopSubmissionData.Visibilities.Public:
                    str = "PUBLIC";
                    break;
                case WorkshopSubmissionData.Visibilities.FriendsOnly:
                    str = "FRIENDS";
                    break;
                case WorkshopSubmissionData.Visibilities.Private:
                    str = "PRIVATE";
                    break;
            }

            var pos = Position + new Vector2(20, -10);
            // A selected label is drawn 4 pixels lower.
            if (selected)
                pos.Y += 4;
            Color color = Calc.HexToColor("3E5259");
            // A disabled option's label is darkened halfway toward black. An enabled one switches
            // to the second colour when selected or hovered.
            if (!enabled)
                color = Color.Lerp(color, Color.Black, 0.5f);
            else if (selected || Hovered)
                color = Calc.HexToColor("F7F44A");
            Draw.TextCentered(TFGame.Font, str, pos, color, Vector2.One * 3, image.Rotation);
        }

        public override void OnMouseEnter()
        {
            base.OnMouseEnter();
            // The hover tint and sound only apply to enabled options that are not selected. A
            // selected option keeps its white tint.
            if (!Selected && enabled)
            {
                Sounds.ed_buttonMouse.Play(160, 1);
                image.Color = Color.White;
            }
        }

        public override void OnMouseLeave()
        {
            base.OnMouseLeave();
            if (!Selected && enabled)
            {
                Sounds.ed_buttonMouse.Play(160, 1);
                image.Color = Color.LightGray;
            }
        }

        public override void OnMouseClick(Vector2 localPosition)
        {
            base.OnMouseClick(localPosition);
            // Clicking the option that is already selected does nothing. Otherwise the option
            // takes the selection, plays a sound, wiggles its scale and shows the pressed icon.
            if (enabled && !Selected)
            {
                Sounds.ed_arrowBrowse.Play(160, 1);
                scaleWiggler.Start();
                image.SwapSubtexture(subB);
                Submit.Tower.Workshop.Visibility = visibility;
                clickShow = true;
            }
        }
    }
}
