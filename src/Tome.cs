/*
 * Floating book that opens while a grounded player touches it and shows its text on a paper box
 * above. Every six frames Update steps the open animation by one frame, forward while the text is
 * shown and backward otherwise, with glow particles at either end. Render draws the box once the
 * sprite reaches its last three frames.
 */
using System;
using System.Linq;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace TowerFall
{
	public class Tome : Actor
	{
		// Constants
		private const int MAX_LINE_WIDTH = 80;
		private const int LINE_HEIGHT = 7;
		private const int PAD = 3;
		private const int TWO_PAD = PAD * 2;

		// Statics
		private static readonly Color PaperColor = Calc.HexToColor("F8D878");
		private static readonly Color TextColor = Calc.HexToColor("503000");

		// Members
		private SineWave sine;
		private Sprite<int> sprite;
		private bool drawText;
		private string[] text;
		private float drawLeft;
		private bool special;
		
		public Tome(Vector2 position, string text, bool special)
			: base(position)
		{
			this.special = special;
			Tag(GameTags.Crushable);
			Collider = new Hitbox(28, 20, -14, -5);

			this.text = Calc.SplitLines(text, Game.Font, MAX_LINE_WIDTH, '#');

			Add(sprite = new Sprite<int>(special ? Game.Atlas["specialTome"] : Game.Atlas["tome"], 17, 18, 0));
			sprite.CenterOrigin();

			Add(sine = new SineWave(128));

			// Left edge of the box, centred on the book and clamped into a 320-wide span with a
			// 5-unit margin. For example, X = 20 gives -23, which is raised to 5; the upper limit
			// is 320 - 5 - 86 = 229.
			drawLeft = MathHelper.Clamp(X - (MAX_LINE_WIDTH / 2) - PAD, 5, 320 - 5 - (MAX_LINE_WIDTH + TWO_PAD));
		}

		public Tome(XmlElement xml)
			: this(Calc.Position(xml), Calc.Attr(xml, "Text"), Calc.AttrBool(xml, "Special"))
		{
		}

		public override void Update()
		{
			base.Update();

			sprite.X = sine.Value * 2;
			sprite.Y = sine.ValueOverTwo * 2;

			Player player = CollideFirst(GameTags.Player) as Player;
			if (player != null)
				drawText = player.OnGround;
			else
				drawText = false;

			if (Level.OnInterval(6))
			{
				if (drawText)
				{
					sprite.CurrentFrame = Math.Min(sprite.FramesTotal - 1, sprite.CurrentFrame + 1);
					if (sprite.CurrentFrame == sprite.FramesTotal - 1)
					{
						Level.Particles.Emit(Particles.BookGlow, 1, Position + new Vector2(0, -5), new Vector2(6, 4));
					}
				}
				else
				{
					sprite.CurrentFrame = Math.Max(0, sprite.CurrentFrame - 1);
					// This sits inside the 6-frame check, so closed-book particles appear only
					// when both intervals line up.
					if (sprite.CurrentFrame == 0 && Level.OnInterval(3))
					{
						Level.Particles.Emit(special ? Particles.ClosedSpecialBookGlow : Particles.ClosedBookGlow, 1, Position, Vector2.One * 10);
					}
				}
			}
		}

		public override void Render()
		{
			base.Render();

			if (drawText && sprite.CurrentFrame >= sprite.FramesTotal - 3)
			{
				// The box ends 12 above Y and grows upward by 7 per line: two lines give a top at
				// Y - 30 and a height of 18.
				Draw.Rect(drawLeft, Y - 10 - TWO_PAD - text.Length * LINE_HEIGHT, MAX_LINE_WIDTH + TWO_PAD, text.Length * LINE_HEIGHT + TWO_PAD - 2, PaperColor);
				for (int i = 0; i < text.Length; i++)
				{
					Vector2 textPosition = new Vector2(drawLeft + PAD, Y - 10 - PAD - (text.Length - i) * LINE_HEIGHT);
					// Each line is centred in the 80-wide area by moving to its middle and back by
					// half its measured width, then floored to whole pixels.
					textPosition.X += MAX_LINE_WIDTH / 2;
					textPosition.X -= Game.Font.MeasureString(text[i]).X / 2;
					Draw.SpriteBatch.DrawString(Game.Font, text[i], Calc.Floor(textPosition), TextColor);
				}
			}
		}
	}
}
