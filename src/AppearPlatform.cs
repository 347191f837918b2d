/*
 * Runs a platform that switches between solid and ghostly on a looping 180-frame timer, flashing
 * near the end of each solid phase. Toggle flips the intended state, and Update turns collision on
 * only once CanAppear allows it. Both states ease alpha and wobble amplitude toward their own
 * targets, and Render draws the tiles through a vertical sine distortion.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using System.Xml;

namespace TowerFall
{
	public class AppearPlatform : Solid
	{
		private const int INTERVAL = 180;
		/// <summary>
		/// Counted from the start of a solid phase: the flash begins at frame 140 and lasts 35
		/// frames, ending at 175, just before the toggle at 180.
		/// </summary>
		private const int FLASH_AT = 140;

		private Tilemap tiles;
		private SineWave sine;
		private Vector2 startAt;
		private float alpha;
		private bool solid;
		private bool faded;
		private float sineAmp;
		private Alarm startFlashingAlarm;

		public AppearPlatform(Vector2 position, int width, int height, bool startOn)
			: base(position, width, height, false)
		{
			Add(tiles = Solid.TileRect(TFGame.Atlas["appearingTiles"], width, height));
			startAt = Position;
			sine = new SineWave(90);
			sine.Randomize();
			Add(sine);
			faded = Collidable = solid = startOn;
			if (!Collidable)
			{
				tiles.Color = Color.Transparent;
				alpha = 0f;
				// Starts fully wobbling and invisible so a ghost platform does not fade in when
				// the level loads.
				sineAmp = 1f;
			}
			else
			{
				sineAmp = 0f;
				alpha = 1f;
			}
			Alarm.Set(this, INTERVAL, Toggle, Alarm.AlarmMode.Looping);
			Add(startFlashingAlarm = new Alarm(Alarm.AlarmMode.Persist, StartFlashing, FLASH_AT, startOn));
		}

		public AppearPlatform(XmlElement xml)
			: this(Calc.Position(xml), Calc.AttrInt(xml, "width"), Calc.AttrInt(xml, "height"), Calc.AttrBool(xml, "StartOn"))
		{
		}

		public override void Update()
		{
			base.Update();

			// Going solid can lag behind Toggle: collision waits until CanAppear allows it.
			if (solid && !Collidable && CanAppear)
			{
				Collidable = true;
			}

			if (!Collidable)
			{
				sineAmp = Calc.Approach(sineAmp, 2f, 0.04f);
				// At 0.02 per frame, a full fade from 0 up to the ghost alpha of about 0.4 takes
				// roughly 20 frames.
				alpha = Calc.Approach(alpha, 0.4f + 0.05f * sine.Value, 0.02f);
			}
			else
			{
				sineAmp = Calc.Approach(sineAmp, 0f, 0.04f);
				alpha = Calc.Approach(alpha, 0.9f + 0.05f * sine.Value, 0.02f);
			}

			tiles.Color = Color.White * this.alpha;
		}

		public override void Render()
		{
			Draw.SineTextureV(tiles.Canvas, tiles.Canvas.Rect, Position, Vector2.Zero, Vector2.One, 0f, tiles.Color, SpriteEffects.None, sine.Counter, sineAmp, 2, 0.3926991f);
		}

		public void Toggle()
		{
			solid = !solid;
			if (solid)
			{
				faded = false;
				// Restarts the flash countdown on every solid phase, so each phase flashes 140
				// frames after it begins.
				startFlashingAlarm.Start();
			}
			else
			{
				Collidable = false;
				ReleaseArrows();
			}
		}

		private void StartFlashing()
		{
			faded = true;
			Flash(35);
		}

	}
}
