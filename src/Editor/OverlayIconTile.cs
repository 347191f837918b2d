/*
 * A clickable choice for the block tile of the tower's icon. Selection is read from the tower's
 * icon data rather than stored, so it follows whichever tile was last chosen. Clicking an
 * unselected tile writes its type, marks the tower dirty, and plays a scale wiggle and a sound.
 * Hovering over an unselected tile plays a rotation wiggle and a sound.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall.Editor
{
    public class OverlayIconTile : EditorUI
    {
        private Image image;
        private MapButton.TowerType tile;
        private Wiggler rotateWiggler;
        private Wiggler scaleWiggler;
        private SineWave arrowSine;

        public OverlayIconTile(Vector2 position, Subtexture subtexture, MapButton.TowerType tile)
            : base(position, 60, 60, -30, -30)
        {
            this.tile = tile;

            image = new Image(subtexture);
            image.CenterOrigin();
            image.Scale = Vector2.One * 2;
            Add(image);

            // The wigglers set the image's rotation to 10 degrees times the wiggle value and its
            // scale to 2 plus 0.4 times that value.
            rotateWiggler = Wiggler.Create(20, 4, null, delegate(float v)
            {
                image.Rotation = 10 * v * Calc.DEG2RAD;
            });
            Add(rotateWiggler);

            scaleWiggler = Wiggler.Create(20, 4, null, delegate(float v)
            {
                image.Scale = Vector2.One * (2 + 0.4f * v);
            });
            Add(scaleWiggler);

            Add(arrowSine = new SineWave(90));
        }

        public override void Render()
        {
            // The selected tile is drawn half a unit larger, then the scale is restored so the
            // extra half isn't added again on every frame.
            if (Selected)
                image.Scale += Vector2.One * 0.5f;

            base.Render();

            if (Selected)
            {
                image.Scale -= Vector2.One * 0.5f;
                // Draws an arrow to the right of the tile that bobs 6 pixels with the sine wave.
                Draw.TextureCentered(TFGame.EditorAtlas["leftArrow"], Position + new Vector2(56 + 6 * arrowSine.Value, 0), Color.White, 3f);
            }
        }

        public override void OnMouseClick(Vector2 localPosition)
        {
            base.OnMouseClick(localPosition);

            if (!Selected)
            {
                Editor.Tower.IconData.Tile = tile;
                Editor.Tower.SetDirty();
                scaleWiggler.Start();
                Sounds.ed_buttonClick.Play(160, 1);
            }
        }

        public override void OnMouseEnter()
        {
            base.OnMouseEnter();
            if (!Selected)
            {
                Sounds.ed_buttonMouse.Play(160, 1);
                rotateWiggler.Start();
            }
        }

        public bool Selected
        {
            get { return Editor.Tower.IconData.Tile == tile; }
        }
    }
}
