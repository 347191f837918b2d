/*
 * Plain arrow whose shaft swaps between a flying and a buried image, while a separate feather
 * image, tinted by the shooter's player and team colour, stays shown in both states. All three
 * images share origin 11,3, so they overlay exactly.
 */
using Monocle;

namespace TowerFall
{
    public class DefaultArrow : Arrow
    {
        private Image shaftImage;

        private Image buriedShaftImage;

        private Image featherImage;

        protected override void CreateGraphics()
        {
            shaftImage = new Image(TFGame.Atlas["arrows/arrow"]);
            shaftImage.Origin = new Microsoft.Xna.Framework.Vector2(11f, 3f);
            buriedShaftImage = new Image(TFGame.Atlas["arrows/arrowBuried"]);
            buriedShaftImage.Origin = new Microsoft.Xna.Framework.Vector2(11f, 3f);
            featherImage = new Image(TFGame.Atlas["arrows/arrowFeather"]);
            featherImage.Origin = new Microsoft.Xna.Framework.Vector2(11f, 3f);
            Graphics = new Image[3]
            {
                shaftImage,
                buriedShaftImage,
                featherImage
            };
            Add(Graphics);
        }

        protected override void InitGraphics()
        {
            shaftImage.Visible = true;
            buriedShaftImage.Visible = false;
            // The swaps never change the feather's visibility, so it is drawn with whichever shaft
            // is shown.
            featherImage.Color = ArcherData.GetColorB(PlayerIndex, TeamColor);
        }

        protected override void SwapToBuriedGraphics()
        {
            shaftImage.Visible = false;
            buriedShaftImage.Visible = true;
        }

        protected override void SwapToUnburiedGraphics()
        {
            shaftImage.Visible = true;
            buriedShaftImage.Visible = false;
        }

        public override ArrowTypes ArrowType
        {
            get
            {
                return ArrowTypes.Normal;
            }
        }
    }
}
