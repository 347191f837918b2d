/*
 * A 480 by 480 map panel for choosing the tower's map position. A marker, plus a portal sprite for
 * Dark-world towers, sits on MapPosition, and a half-transparent copy follows the mouse. A click
 * stores the clamped point and slides the marker there over 20 frames. Local points are centred on
 * Position, so they are shifted by 240 to reach map coordinates and back.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall.Editor
{
	public class OverlayMapView : EditorUI
	{
		private MapRenderer map;
		private Image marker;
		private Image cursor;
		private SineWave cursorSine;
		private Tween markerTween;
		private Vector2 tweenFrom;
		private Sprite<string> portal;

		public OverlayMapView(Vector2 position)
			: base(position, 480, 480, -240, -240)
		{
			this.Add(map = new MapRenderer(false));
			this.map.Offset = Vector2.One * -240;

			this.portal = TFGame.MenuSpriteData.GetSpriteString("customPortal");
			this.portal.Play("idleUp");
			this.Add(this.portal);

			this.marker = new Image(TFGame.MenuAtlas["mapCursor"]);
			this.marker.Origin = new Vector2(marker.Width / 2, marker.Height + 10);
			this.Add(this.marker);

			this.cursor = new Image(TFGame.MenuAtlas["mapCursor"]);
			this.cursor.Origin = new Vector2(marker.Width / 2, marker.Height + 10);
			this.cursor.Color = Color.White * 0.5f;
			this.cursor.Visible = false;
			this.Add(this.cursor);

			this.Add(this.cursorSine = new SineWave(120));

			this.markerTween = Tween.Create(Tween.TweenMode.Persist, Ease.CubeInOut, 20);
			this.markerTween.OnUpdate = (Tween t) => {
				// Lerps toward the current MapPosition on each step, so tweenFrom must be set
				// before Start. The portal follows the marker.
				this.marker.Position = Vector2.Lerp(this.tweenFrom, Editor.Tower.MapPosition + new Vector2(-240, -240), t.Eased);
				this.portal.Position = this.marker.Position;
			};
			this.Add(this.markerTween);
		}

		public override void Added()
		{
			base.Added();
			this.portal.Visible = Editor.Tower.World == TowerTheme.Worlds.Dark;
			this.marker.Position = Editor.Tower.MapPosition + new Vector2(-240, -240);
			this.portal.Position = this.marker.Position;
		}

		public override void Update()
		{
			base.Update();
			// Both markers bob together: the origin sits 15 above the image base minus up to 5
			// from the sine wave, which keeps it between 10 and 20 pixels above the point.
			this.cursor.Origin.Y = this.marker.Origin.Y = (this.marker.Height + 15) - 5 * this.cursorSine.Value;
		}

		public override void Render()
		{
			base.Render();
			// Four 8-pixel black bars frame the square. The side bars are 496 tall so they cover
			// the corners.
			Draw.Rect(this.X - 240 - 8, this.Y - 240 - 8, 8, 496, Color.Black);
			Draw.Rect(this.X + 240, this.Y - 240 - 8, 8, 496, Color.Black);
			Draw.Rect(this.X - 240, this.Y - 240 - 8, 480, 8, Color.Black);
			Draw.Rect(this.X - 240, this.Y + 240, 480, 8, Color.Black);
		}

		public override void OnMouseOver(Vector2 localPosition)
		{
			base.OnMouseOver(localPosition);
			this.cursor.Visible = true;
			// The cursor uses the same clamp as a click, so it shows exactly where a click would
			// put the marker.
			this.cursor.Position = this.EnforceBounds(localPosition - new Vector2(-240, -240)) + new Vector2(-240, -240);
		}

		public override void OnMouseLeave()
		{
			base.OnMouseLeave();
			this.cursor.Visible = false;
		}

		public override void OnMouseClick(Vector2 localPosition)
		{
			base.OnMouseClick(localPosition);
			Editor.Tower.MapPosition = this.EnforceBounds(localPosition - new Vector2(-240, -240));
			tweenFrom = this.marker.Position;
			this.markerTween.Start();
			Editor.Tower.SetDirty();
			Sounds.ed_actorPlace.Play();
		}

		private Vector2 EnforceBounds(Vector2 at)
		{
			// Clamps in map coordinates to x 35 to 445 and y 60 to 450. For example, a click at
			// local (-240, 230) maps to (0, 470) and is stored as (35, 450).
			at.X = MathHelper.Clamp(at.X, 35, 445);
			at.Y = MathHelper.Clamp(at.Y, 60, 450);
			return at;
		}
	}
}
