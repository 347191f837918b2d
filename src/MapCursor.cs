/*
 * Marker that bobs above the selected map button and glides to new targets. It starts fully
 * transparent when the button has no Data. When added, it jumps to the selection's MapPosition, so
 * the scene must be a MapScene. SetTarget replaces any running move with a 30-step ease that also
 * fades the colour to white or transparent.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall {
	public class MapCursor : Monocle.Entity {
		private Image image;
		private SineWave sine;
		private Monocle.Tween tween;
		
		public MapCursor(MapButton button) : base(-1) {
			this.Depth = -1000;
			this.image = new Image(TFGame.MenuAtlas["mapCursor"], null);
			// The origin is centred horizontally and 10 pixels below the image's bottom, so the
			// art floats above the position point.
			this.image.Origin = new Vector2(this.image.Width / 2f, this.image.Height + 10f);
			base.Add(this.image);
			this.sine = new SineWave(120);
			base.Add(this.sine);
			if (button.Data == null)
			{
				this.image.Color = Color.Transparent;
			}
		}
		
		public override void Added() {
			base.Added();
			this.Position = (this.Scene as MapScene).Selection.MapPosition;
		}
		
		public override void Update() {
			base.Update();
			// A sine Value between -1 and 1 gives a y offset between -10 and 0; for example, a
			// Value of 0 gives -5.
			this.image.Position = Vector2.UnitY * (-5f + 5f * this.sine.Value);
		}
		
		public void SetTarget(Vector2 target, bool disappear) {
			// The old tween is removed so that two OnUpdate handlers never write Position and
			// Color at once.
			if (this.tween && this.Contains(this.tween)) {
				this.Remove(this.tween);
			}
			// The start values are read now, so a retarget in mid-move continues from where the
			// cursor is.
			Vector2 startPos = this.Position;
			Vector2 endPos = target;
			Color startColor = this.image.Color;
			Color endColor = (!disappear) ? Color.White : Color.Transparent;
			this.tween = Monocle.Tween.Create(Monocle.Tween.TweenMode.Oneshot, Monocle.Ease.CubeOut, 30, true);
			this.tween.OnUpdate = delegate(Monocle.Tween t) {
				this.Position = Vector2.Lerp(startPos, endPos, t.Eased);
				this.image.Color = Color.Lerp(startColor, endColor, t.Eased);
			};
			this.Add(this.tween);
		}
	}
}
