/*
 * Shows a scrolling credits page as a menu item. Update moves the item's Y from its resting value
 * toward -590: the player can scroll with Down and Up, and after a pause it drifts on its own.
 * Render lays out every line from a running offset y, measured from the item's Position. Each text
 * helper draws its line only when the line's screen position Y + y is near the visible band, then
 * advances y. The fill and outline alpha that every draw uses come only from the TweenIn and
 * TweenOut fades.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace TowerFall
{
	public class DrawCredits : MenuItem
	{
		/// <summary>
		/// Starting and Up-scroll limit for Y, and also the length in frames of the first pause
		/// before auto-scrolling begins.
		/// </summary>
		private const float AT_Y = 120f;
		private const float MAX_CAMERA = 710f;
		private static readonly Color TitleColor = Calc.HexToColor("EFD96B");
		/// <summary>
		/// Both alphas are written only by the TweenIn/TweenOut callbacks; text fill uses alpha and
		/// outlines use outlineAlpha.
		/// </summary>
		private float alpha;
		private float outlineAlpha;
		private Subtexture[] letters;
		private float[] lettersStartAngle;
		private Vector2[] lettersPositions;
		/// <summary>
		/// Frames left before auto-scroll resumes; any Down/Up input resets it to 30.
		/// </summary>
		private float moveCounter;
		private string[] thanks;

		public DrawCredits()
			: base(new Vector2(160f, AT_Y))
		{
			// Fourteen textures, named by index, are drawn at triple scale as three centred rows
			// at the end of the credits.
			letters = new Subtexture[14];
			lettersStartAngle = new float[14];
			lettersPositions = new Vector2[14];
			for (int i = 0; i < 14; i++)
			{
				letters[i] = TFGame.MenuAtlas["mmg/" + i];
				lettersStartAngle[i] = MathHelper.TwoPi + Calc.NextAngle(Calc.Random);
			}
			// Rows are split 4/5/5 over indices 0-13, at vertical offsets 0, 25 and 50 from the
			// point where Render places them.
			SetLetterPositions(0, 4, 0f);
			SetLetterPositions(4, 5, 25f);
			SetLetterPositions(9, 5, 50f);
			thanks = new string[] { "ADAM PRICE", "BRIAN COLE", "CARL DUNMORE", "DANA ELLERY", "EVAN FROST", "FIONA GRANT", "GINA HOLLOWAY", "SIMON FELLOWES", "HUGO IRWIN", "IRIS JENNER", "JULES KEATON", "KARIM LATEEF", "LEO MAXWELL", "MILES NORTON", "NOAH OAKES", "OTTO PARRISH", "PAVEL QUINLAN", "RENE SAUVAGE", "SETH TALBOT", "TOBY UNDERWOOD", "VINCE WALTON", "WADE YARBOROUGH", "YVONNE ZELLER", "ZOE ASHFORD", "MARK ODELL", "ANDY BECKETT", "BEN CARVER", "COLIN DRAKE", "NORTHWIND GAMES", "PRISMATIC LABS", "HARBOR LANE FORGE", "HUMBLE BUNDLE", "MONOGAME", "/R/TOWERFALL" };
			moveCounter = AT_Y;
		}

		public override void Update()
		{
			base.Update();
			// Down is tested first, so holding both keys scrolls toward the end; each branch
			// returns, so the idle countdown never runs while a key is held.
			if (MenuInput.DownCheck)
			{
				moveCounter = 30f;
				Y = Calc.Approach(Y, -590f, 1.2f * Engine.TimeMult);
				return;
			}
			if (MenuInput.UpCheck)
			{
				moveCounter = 30f;
				Y = Calc.Approach(Y, AT_Y, 1.2f * Engine.TimeMult);
				return;
			}
			// After input stops, the item holds still for 30 frames before resuming the slow
			// drift, which is a quarter of the manual speed.
			if (moveCounter > 0f)
			{
				moveCounter -= Engine.TimeMult;
				return;
			}
			Y = Calc.Approach(Y, -590f, 0.3f * Engine.TimeMult);
		}

		public override void Render()
		{
			// y is a layout offset from Position, not a screen coordinate; each helper adds 10 per
			// line drawn, and the extra gaps here separate blocks.
			float y = 0f;
			Text(ref y, "TOWERFALL ASCENSION", QuestDifficultySelect.LegendaryColor);
			Text(ref y, "CREDITS", Color.LightGray);
			y += 20f;
			Title(ref y, "OWEN HARTLEY", "DIRECTOR", "DESIGNER", "PROGRAMMER", null);
			y += 15f;
			Title(ref y, "LUIS CARVANO", "PIXEL ARTIST", "ANIMATOR", null, null);
			y += 15f;
			Title(ref y, "NORA QUILLFIELD", "CHARACTER DESIGNER", "CONCEPT ARTIST", null, null);
			y += 15f;
			Title(ref y, "IVAN DRESKIN", "MUSICIAN", null, null, null);
			y += 15f;
			TitleNames(ref y, "DANIEL MORROW", "PETER ALVANO", null, "SOUND DESIGN", null, null);
			y += 15f;
			Title(ref y, "SIMON FELLOWES", "TRAILERS", null, null, null);
			y += 15f;
			TitleNames(ref y, "DANIEL MORROW", "MARK ODELL", null, "TRIAL DEVTIMES", null, null);
			y += 15f;
			TitleNames(ref y, "BRIGHTPORT STUDIO", "OSCAR VANCE", null, "PORTING", null, null);
			y += 15f;
			Title(ref y, "LINGUA WORKS", "LOCALIZATION", null, null, null);
			TitleName(ref y, "MARCEL");
			TitleName(ref y, "DIEGO VARELA");
			TitleName(ref y, "HENRIK BLOM");
			TitleName(ref y, "GIULIA MARCHETTO");
			TitleName(ref y, "VICTOR ZAMMIT");
			TitleName(ref y, "LUKAS BRANDT");
			TitleName(ref y, "NORA QUILLFIELD");
			y += 15f;
			Text(ref y, "THANK YOU", TitleColor);
			// y advances only on the right-hand name, so names pair up on one row: even entries
			// right-aligned left of centre, odd ones left-aligned right of it; 34 entries take 17
			// rows, or 170 units.
			bool toggle = true;
			for (int i = 0; i < thanks.Length; i++)
			{
				if (toggle)
				{
					float left = y;
					TitleName(ref left, thanks[i]);
				}
				else TitleNameRight(ref y, thanks[i]);
				toggle = !toggle;
			}
			// The logo letters and the images below are not culled, unlike the text lines.
			y += 50f;
			for (int i = 0; i < letters.Length; i++)
				Draw.TextureCentered(letters[i], Position + Vector2.UnitY * y + lettersPositions[i], Color.White * alpha, 3f, 0f);
			y += 95f;
			Draw.TextureCentered(TFGame.MenuAtlas["mmg/miniboss"], Position + Vector2.UnitY * y + new Vector2(-80f, 0f), Color.White * alpha);
			Draw.TextureCentered(TFGame.MenuAtlas["mmg/powerupAudio"], Position + Vector2.UnitY * y + new Vector2(70f, 0f), Color.White * alpha);
			y += 65f;
			Draw.TextureCentered(TFGame.MenuAtlas["menuTitles/ThankYou"], Position + Vector2.UnitY * y, Color.White * alpha);
		}

		/// <summary>
		/// Draws a name right-aligned 4 units left of centre, with up to four role lines
		/// left-aligned 4 units right of it, one row per non-empty role.
		/// </summary>
		private void Title(ref float y, string name, string titleA, string titleB = null, string titleC = null, string titleD = null)
		{
			float at = Y + y;
			// Visibility is decided once, from the first row, so the lower margin of -50 keeps
			// later rows of a tall block drawn after its first row has scrolled off the top.
			bool onScreen = at >= -50f && at <= 250f;
			if (onScreen)
			{
				Draw.OutlineTextJustify(TFGame.Font, name, Position + new Vector2(-4f, y), Color.White * alpha, Color.Black * outlineAlpha, new Vector2(1f, 0.5f));
				Draw.OutlineTextJustify(TFGame.Font, titleA, Position + new Vector2(4f, y), TitleColor * alpha, Color.Black * outlineAlpha, new Vector2(0f, 0.5f));
			}
			y += 10f;
			if (!string.IsNullOrEmpty(titleB))
			{
				if (onScreen)
					Draw.OutlineTextJustify(TFGame.Font, titleB, Position + new Vector2(4f, y), TitleColor * alpha, Color.Black * outlineAlpha, new Vector2(0f, 0.5f));
				y += 10f;
			}
			if (!string.IsNullOrEmpty(titleC))
			{
				if (onScreen)
					Draw.OutlineTextJustify(TFGame.Font, titleC, Position + new Vector2(4f, y), TitleColor * alpha, Color.Black * outlineAlpha, new Vector2(0f, 0.5f));
				y += 10f;
			}
			if (!string.IsNullOrEmpty(titleD))
			{
				if (onScreen)
					Draw.OutlineTextJustify(TFGame.Font, titleD, Position + new Vector2(4f, y), TitleColor * alpha, Color.Black * outlineAlpha, new Vector2(0f, 0.5f));
				y += 10f;
			}
		}

		/// <summary>
		/// Same two-column layout as Title, but each row can pair a name with a role; a row is
		/// emitted when either its name or its role is non-empty.
		/// </summary>
		private void TitleNames(ref float y, string nameA, string nameB, string nameC, string titleA, string titleB = null, string titleC = null)
		{
			float at = Y + y;
			bool onScreen = at >= -40f && at <= 250f;
			if (onScreen)
			{
				Draw.OutlineTextJustify(TFGame.Font, nameA, Position + new Vector2(-4f, y), Color.White * alpha, Color.Black * outlineAlpha, new Vector2(1f, 0.5f));
				Draw.OutlineTextJustify(TFGame.Font, titleA, Position + new Vector2(4f, y), TitleColor * alpha, Color.Black * outlineAlpha, new Vector2(0f, 0.5f));
			}
			y += 10f;
			if (!string.IsNullOrEmpty(titleB) || !string.IsNullOrEmpty(nameB))
			{
				if (onScreen)
				{
					if (!string.IsNullOrEmpty(nameB))
						Draw.OutlineTextJustify(TFGame.Font, nameB, Position + new Vector2(-4f, y), Color.White * alpha, Color.Black * outlineAlpha, new Vector2(1f, 0.5f));
					if (!string.IsNullOrEmpty(titleB))
						Draw.OutlineTextJustify(TFGame.Font, titleB, Position + new Vector2(4f, y), TitleColor * alpha, Color.Black * outlineAlpha, new Vector2(0f, 0.5f));
				}
				y += 10f;
			}
			if (!string.IsNullOrEmpty(titleC) || !string.IsNullOrEmpty(nameC))
			{
				if (onScreen)
				{
					if (!string.IsNullOrEmpty(nameC))
						Draw.OutlineTextJustify(TFGame.Font, nameC, Position + new Vector2(-4f, y), Color.White * alpha, Color.Black * outlineAlpha, new Vector2(1f, 0.5f));
					if (!string.IsNullOrEmpty(titleC))
						Draw.OutlineTextJustify(TFGame.Font, titleC, Position + new Vector2(4f, y), TitleColor * alpha, Color.Black * outlineAlpha, new Vector2(0f, 0.5f));
				}
				y += 10f;
			}
		}

		/// <summary>
		/// Single name in the left column, right-aligned at centre minus 4; the -10 margin suits
		/// one-row entries.
		/// </summary>
		private void TitleName(ref float y, string name)
		{
			float at = Y + y;
			bool onScreen = at >= -10f && at <= 250f;
			if (onScreen)
				Draw.OutlineTextJustify(TFGame.Font, name, Position + new Vector2(-4f, y), Color.White * alpha, Color.Black * outlineAlpha, new Vector2(1f, 0.5f));
			y += 10f;
		}

		/// <summary>
		/// Mirror of TitleName, left-aligned in the right column at centre plus 4.
		/// </summary>
		private void TitleNameRight(ref float y, string name)
		{
			float at = Y + y;
			bool onScreen = at >= -10f && at <= 250f;
			if (onScreen)
				Draw.OutlineTextJustify(TFGame.Font, name, Position + new Vector2(4f, y), Color.White * alpha, Color.Black * outlineAlpha, new Vector2(0f, 0.5f));
			y += 10f;
		}

		private void Text(ref float y, string text)
		{
			float at = Y + y;
			bool onScreen = at >= -10f && at <= 250f;
			if (onScreen)
				Draw.OutlineTextCentered(TFGame.Font, text, Position + new Vector2(0f, y), Color.White * alpha, Color.Black * Ease.ExpoIn(alpha));
			y += 10f;
		}

		/// <summary>
		/// Centred heading; its outline alpha is derived as ExpoIn of alpha instead of
		/// outlineAlpha.
		/// </summary>
		private void Text(ref float y, string text, Color color)
		{
			float at = Y + y;
			bool onScreen = at >= -10f && at <= 250f;
			if (onScreen)
				Draw.OutlineTextCentered(TFGame.Font, text, Position + new Vector2(0f, y), color * alpha, Color.Black * Ease.ExpoIn(alpha));
			y += 10f;
		}

		/// <summary>
		/// Centres a row of scaled letters on x = 0 with 4-unit gaps. For example, two letters of
		/// width 10 give w = 30 + 30 + 4 = 64, so x starts at -32; the first centre is -32 + 15 =
		/// -17, x then moves to 2, and the second centre is 17.
		/// </summary>
		private void SetLetterPositions(int start, int amount, float y)
		{
			float w = 0f;
			for (int i = start; i < start + amount; i++) w += letters[i].Width * 3;
			w += (amount - 1) * 4f;
			// Flooring the start and each centre keeps the letters on whole pixels.
			float x = (float)Math.Floor(-w / 2f);
			for (int i = start; i < start + amount; i++)
			{
				x += letters[i].Width * 1.5f;
				lettersPositions[i].X = (float)Math.Floor(x);
				x += letters[i].Width * 1.5f;
				x += 4f;
				lettersPositions[i].Y = y;
			}
		}

		/// <summary>
		/// Fades in over 20 frames; the outline follows ExpoIn of the eased value, so it lags
		/// behind the fill. Y and the scroll pause are left as they were.
		/// </summary>
		public override void TweenIn()
		{
			alpha = 0f;
			outlineAlpha = 0f;
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
			tween.OnUpdate = delegate (Tween t)
			{
				alpha = t.Eased;
				outlineAlpha = Ease.ExpoIn(t.Eased);
			};
			Add(tween);
		}

		/// <summary>
		/// Fades out over 12 frames; because ExpoIn is applied before the lerp, the outline stays
		/// near full until late and the fill fades first.
		/// </summary>
		public override void TweenOut()
		{
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 12, true);
			tween.OnUpdate = delegate (Tween t)
			{
				alpha = MathHelper.Lerp(1f, 0f, t.Eased);
				outlineAlpha = MathHelper.Lerp(1f, 0f, Ease.ExpoIn(t.Eased));
			};
			Add(tween);
		}

		/// <summary>
		/// Selection and confirm do nothing here; scrolling reads MenuInput directly in Update.
		/// </summary>
		protected override void OnSelect()
		{
		}

		protected override void OnDeselect()
		{
		}

		protected override void OnConfirm()
		{
		}
	}
}
