/*
 * Builds and animates the title-screen logo as one entity whose images are picked in the
 * constructor from either a Dark World set or a standard set, based on GameData.DarkWorldDLC.
 * TweenIn and TweenOut slide the title and arrow in from opposite sides, grow the background and
 * raise the tower, and TweenInLetters and TweenOutLetters stagger the extra parts with alarms. The
 * tweens only write shared multipliers and positions, and Render turns those into per-frame
 * colors, glow pulses and letter bobbing. The isIn and isLettersIn flags make repeated calls
 * no-ops, and StartOut snaps to the hidden pose without animating.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
	public class Logo : Entity
	{
		/// <summary>
		/// The title image built at the top of the constructor is replaced in both branches, so
		/// only the branch images are used.
		/// </summary>
		Image title;
		Image titleLight;
		Image arrow;
		Image bg;
		Image ascension;
		Sprite<int> ascensionCore;
		/// <summary>
		/// letters and lettersY are only created in the standard branch and stay null in Dark World
		/// mode, so every use of them is guarded by darkWorldMode.
		/// </summary>
		Image[] letters;
		/// <summary>
		/// Holds each letter's tweened Y during Render so the sine bob can be added for drawing and
		/// then removed.
		/// </summary>
		float[] lettersY;
		bool isIn;
		bool isLettersIn;
		/// <summary>
		/// Progress of the main tween in or out, from 0 to 1; Render multiplies the tower core's
		/// color by it, so the core fades with the rest.
		/// </summary>
		float tweenMult;
		float darkTweenMult;
		float worldTweenMult;
		/// <summary>
		/// Brightness factor that TweenDark drives down to 0 and TweenLight back up to 1; it dims
		/// the title light and greys the tower core in Render.
		/// </summary>
		float lightMult = 1f;
		SineWave lettersSine;
		SineWave lightSine;
		bool darkWorldMode;

		Image darkGlow;
		Image worldGlow;
		Image dark;
		Image world;


		/// <summary>
		/// Off-screen start points: the title slides in from 320 to the left and the arrow from 320
		/// to the right, meeting at the entity origin.
		/// </summary>
		private static readonly Vector2 titleTweenFrom = new Vector2(-320, 0);
		private static readonly Vector2 arrowTweenFrom = new Vector2(320, 0);
		private static readonly Vector2 towerTarget = new Vector2(0, 8);
		private static readonly Vector2 coreTarget = new Vector2(-43, -35);

		/// <summary>
		/// The entity sits at (160, 70), so every part's Position is an offset from that point and
		/// a position of zero means fully in.
		/// </summary>
		public Logo() : base(new Vector2(160, 70), -2)
		{
			this.title = new Image(TFGame.MenuAtlas["title/titleLetters"]);
			this.title.CenterOrigin();

			// Read once here, so switching modes later has no effect on an existing logo.
			this.darkWorldMode = GameData.DarkWorldDLC;

			if (this.darkWorldMode)
			{
				this.title = new Image(TFGame.MenuAtlas["title/darkWorld/title"]);
				this.title.Origin = new Vector2(126, 37);

				this.titleLight = new Image(TFGame.MenuAtlas["title/darkWorld/titleLight"]);
				this.titleLight.Origin = new Vector2(126, 37);

				this.arrow = new Image(TFGame.MenuAtlas["title/darkWorld/arrow"]);
				this.arrow.Origin = new Vector2(156, 24);

				this.bg = new Image(TFGame.MenuAtlas["title/darkWorld/bg"]);
				this.bg.Origin = new Vector2(148, 74);

				this.ascension = new Image(TFGame.MenuAtlas["title/darkWorld/towerBase"]);
				this.ascension.Position = towerTarget;
				this.ascension.Origin = new Vector2(58, 2);

				this.ascensionCore = new Sprite<int>(TFGame.MenuAtlas["title/darkWorld/towerCore"], 55, 83, 0);
				this.ascensionCore.Add(0, 0.1f, new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 });
				this.ascensionCore.Play(0, false);
				this.ascensionCore.Position = coreTarget;
				this.ascensionCore.CenterOrigin();
				// CenterOrigin on an odd frame width such as 55 gives a half-pixel origin of 27.5,
				// which Math.Round turns into 28.
				this.ascensionCore.Origin.X = (float)Math.Round(this.ascensionCore.Origin.X);

				this.darkGlow = new Image(TFGame.MenuAtlas["title/darkWorld/darkGlow"]);
				// The dark and world words and their glows start transparent and stay hidden until
				// TweenInLetters fades them in.
				this.darkGlow.Color = Color.Transparent;
				this.darkGlow.Origin = new Vector2(76, -27);

				this.worldGlow = new Image(TFGame.MenuAtlas["title/darkWorld/worldGlow"]);
				this.worldGlow.Color = Color.Transparent;
				this.worldGlow.Origin = new Vector2(-21, -27);

				this.dark = new Image(TFGame.MenuAtlas["title/darkWorld/dark"]);
				this.dark.Color = Color.Transparent;
				this.dark.Origin = new Vector2(76, -28);

				this.world = new Image(TFGame.MenuAtlas["title/darkWorld/world"]);
				this.world.Color = Color.Transparent;
				this.world.Origin = new Vector2(-22, -28);

				this.Add(bg, ascension, ascensionCore, arrow, title, titleLight, dark, world, darkGlow, worldGlow);
			}
			else
			{
				this.title = new Image(TFGame.MenuAtlas["title/titleLetters"]);
				this.title.Origin = new Vector2(126, 37);

				this.titleLight = new Image(TFGame.MenuAtlas["title/titleLettersLight"]);
				this.titleLight.Origin = new Vector2(126, 37);

				this.arrow = new Image(TFGame.MenuAtlas["title/bigArrow"]);
				this.arrow.Origin = new Vector2(156, 24);

				this.bg = new Image(TFGame.MenuAtlas["title/titleBg"]);
				this.bg.Origin = new Vector2(141, 60);

				this.ascension = new Image(TFGame.MenuAtlas["title/ascension"]);
				this.ascension.Position = towerTarget;
				this.ascension.Origin = new Vector2(60, 15);

				this.ascensionCore = new Sprite<int>(TFGame.MenuAtlas["title/ascensionCoreAnimation"], 59, 55, 0);
				this.ascensionCore.Add(0, 0.1f, new int[] { 0, 1, 2, 3, 4, 5, 6, 7 });
				this.ascensionCore.Play(0, false);
				this.ascensionCore.Position = coreTarget;
				this.ascensionCore.CenterOrigin();

				// Nine letter images loaded from files named 0 to 8; each starts transparent with
				// no target position until its own tween in TweenInLetters moves it.
				this.letters = new Image[9];
				this.lettersY = new float[9];
				for (int i = 0; i < this.letters.Length; i++)
				{
					this.letters[i] = new Image(TFGame.MenuAtlas["title/ascensionLetters/" + i]);
					this.letters[i].CenterOrigin();
					this.letters[i].Color = Color.Transparent;
				}

				this.Add(bg, ascension, ascensionCore, arrow, title, titleLight);
				this.Add(letters);
			}


			this.lettersSine = new SineWave(120);
			this.Add(lettersSine);

			this.lightSine = new SineWave(240);
			this.Add(lightSine);

			// isIn starts true, so TweenIn does nothing until StartOut or TweenOut has cleared it.
			this.isIn = true;
			this.isLettersIn = false;
			this.tweenMult = 1;
		}

		public override void Render()
		{
			// The pulse is 0.6 plus 0.5 times the sine value, scaled by lightMult; with lightMult
			// at 0 after TweenDark the light vanishes.
			this.titleLight.Color = Color.White * (0.6f + 0.5f * lightSine.Value) * lightMult;
			this.ascensionCore.Color = Color.Lerp(Color.Gray, Color.White, lightMult) * tweenMult;

			if (this.darkWorldMode)
			{
				// Each glow pulses only as far as its word has tweened in, because darkTweenMult
				// and worldTweenMult are 0 until TweenInLetters runs.
				this.darkGlow.Color = Color.White * ((0.7f + 0.3f * lightSine.Value) * darkTweenMult);
				this.worldGlow.Color = Color.White * ((0.7f + 0.3f * lightSine.Value) * worldTweenMult);
				this.darkGlow.Position = this.dark.Position;
				this.worldGlow.Position = this.world.Position;
			}
			else
			{
				for (int i = 0; i < this.letters.Length; i++)
				{
					// Saves the real Y and adds a bob with a phase step of pi/8 per letter, so the
					// nine letters ripple rather than move together.
					this.lettersY[i] = this.letters[i].Y;
					this.letters[i].Y += lettersSine.ValueOffset(i * (float)Math.PI / 8) * 2f;
				}
			}

			base.Render();

			if (!this.darkWorldMode)
			{
				// Restoring Y after drawing keeps the bob from piling up each frame and leaves the
				// letter tweens working on clean positions.
				for (int i = 0; i < this.letters.Length; i++)
					this.letters[i].Y = this.lettersY[i];
			}
		}

		private Vector2 GetLetterTarget(int index)
		{
			// Letters are 26 apart starting at -80, so letter 0 lands at (-80, 35) and letter 8 at
			// (128, 35).
			return new Vector2(-80 + 26 * index, 35);
		}

		public void TweenIn(bool letters)
		{
			if (this.isIn)
				return;

			// Places everything at its hidden pose before the tween starts, so the first frame
			// does not flash the parts in their in positions.
			this.title.Position = titleTweenFrom;
			this.arrow.Position = arrowTweenFrom;
			this.bg.Scale = Vector2.Zero;
			this.ascension.Color = Color.Transparent;

			Tween titleIn = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
			titleIn.OnUpdate = delegate (Tween t)
			{
				tweenMult = t.Eased;
				title.Position = Vector2.Lerp(titleTweenFrom, Vector2.Zero, t.Eased);
				arrow.Position = Vector2.Lerp(arrowTweenFrom, Vector2.Zero, t.Eased);
				titleLight.Position = title.Position;
				// The background scale uses BackOut on the raw percent, so it overshoots past full
				// size before settling, while the other parts use the CubeOut eased value.
				bg.Scale = Vector2.One * Ease.BackOut(t.Percent);
				bg.Color = Color.White * t.Eased;
				// Tower and core rise from 50 below their targets into place.
				ascension.Position = Vector2.Lerp(towerTarget + (Vector2.UnitY * 50), towerTarget, t.Eased);
				ascension.Color = Color.White * t.Eased;
				ascensionCore.Position = Vector2.Lerp(coreTarget + (Vector2.UnitY * 50), coreTarget, t.Eased);
			};
			this.Add(titleIn);

			if (letters)
				this.TweenInLetters();

			// Set right away rather than when the tween finishes, so a second call during the
			// animation is ignored.
			this.isIn = true;
		}

		public void TweenInLetters()
		{
			if (this.isLettersIn)
				return;

			if (this.darkWorldMode)
			{
				Vector2 target = Vector2.Zero;
				Vector2 add = new Vector2(20, 50);
				Tween worldIn = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 12, true);
				worldIn.OnUpdate = delegate(Tween t)
				{
					worldTweenMult = t.Eased;
					this.world.Color = Color.White * t.Eased;
					this.world.Position = Vector2.Lerp(target + add, target, t.Eased);
				};
				this.Add(worldIn);

				// The dark word starts after an alarm of 2, so the two words arrive one after the
				// other; both share the same 20 right and 50 down start offset.
				Monocle.Alarm.Set(this, 2, delegate
				{
					worldIn = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 12, true);
					worldIn.OnUpdate = delegate(Tween t)
					{
						darkTweenMult = t.Eased;
						this.dark.Color = Color.White * t.Eased;
						this.dark.Position = Vector2.Lerp(target + add, target, t.Eased);
					};
					this.Add(worldIn);
				});
			}
			else
			{
				for (int i = 0; i < this.letters.Length; i++)
				{
					int index = i;
					// Letter i starts after an alarm of 2 plus i, giving a left-to-right wave; the
					// check inside drops the letter if TweenOutLetters ran before its alarm fired.
					Monocle.Alarm.Set(this, 2 + index, delegate()
					{
						if (!this.isLettersIn)
							return;
						Image l = this.letters[index];
						Vector2 target = this.GetLetterTarget(index);
						Tween letterIn = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 12, true);
						letterIn.OnUpdate = delegate(Tween t)
						{
							l.Color = Color.White * t.Eased;
							// Each letter slides in diagonally from 30 right and 30 below its
							// target.
							l.Position = Vector2.Lerp(target + (Vector2.One * 30), target, t.Eased);
						};
						this.Add(letterIn);
					});
				}
			}

			// Set before any alarm fires, which is what the isLettersIn checks inside the alarms
			// rely on.
			this.isLettersIn = true;
		}

		public void TweenOut()
		{
			if (!this.isIn)
				return;

			Tween titleOut = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 12, true);
			titleOut.OnUpdate = delegate (Tween t)
			{
				tweenMult = 1 - t.Eased;
				title.Position = Vector2.Lerp(Vector2.Zero, titleTweenFrom, t.Eased);
				arrow.Position = Vector2.Lerp(Vector2.Zero, arrowTweenFrom, t.Eased);
				titleLight.Position = title.Position;
				this.bg.Scale = Vector2.One * Ease.BackIn(1 - t.Percent);
				bg.Color = Color.White * (1 - t.Eased);
				ascension.Position = Vector2.Lerp(towerTarget, towerTarget + (Vector2.UnitY * 50), t.Eased);
				ascension.Color = Color.White * (1 - t.Eased);
				ascensionCore.Position = Vector2.Lerp(coreTarget, coreTarget + (Vector2.UnitY * 50), t.Eased);
			};
			this.Add(titleOut);

			// The letters always leave with the title; TweenOutLetters returns at once if they
			// were not in.
			this.TweenOutLetters();

			this.isIn = false;
		}

		public void TweenOutLetters()
		{
			if (!this.isLettersIn)
				return;

			if (this.darkWorldMode)
			{
				Vector2 target = Vector2.Zero;
				Vector2 add = new Vector2(20, 50);
				Tween worldOut = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 12, true);
				worldOut.OnUpdate = delegate(Tween t)
				{
					worldTweenMult = 1 - t.Eased;
					this.world.Color = Color.White * (1 - t.Eased);
					this.world.Position = Vector2.Lerp(target, target + add, t.Eased);
				};
				this.Add(worldOut);

				Monocle.Alarm.Set(this, 2, delegate ()
				{
					worldOut = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 12, true);
					worldOut.OnUpdate = delegate (Tween t)
					{
						darkTweenMult = 1 - t.Eased;
						this.dark.Color = Color.White * (1 - t.Eased);
						this.dark.Position = Vector2.Lerp(target, target + add, t.Eased);
					};
					this.Add(worldOut);
				});
			}
			else
			{
				for (int i = 0; i < this.letters.Length; i++)
				{
					// Reversed delay: letter 0 waits 9 and letter 8 waits 1, so letters leave
					// right to left; l and target are copied per pass so each closure keeps its
					// own letter.
					int index = this.letters.Length - 1 - i;
					Image l = this.letters[i];
					Vector2 target = this.GetLetterTarget(i);
					Monocle.Alarm.Set(this, 1 + index, delegate ()
					{
						// Skips the exit if TweenInLetters was called again before this alarm
						// fired.
						if (this.isLettersIn)
							return;
						Tween letterOut = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 12, true);
						letterOut.OnUpdate = delegate (Tween t)
						{
							l.Color = Color.White * (1 - t.Eased);
							l.Position = Vector2.Lerp(target, target + (Vector2.One * 30), t.Eased);
						};
						this.Add(letterOut);
					});
				}
			}

			this.isLettersIn = false;
		}

		public void TweenDark()
		{
			// Fades the title, arrow, background and tower toward grey; Render keeps overwriting
			// the core's color from lightMult and tweenMult.
			Tween lightOut = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 12, true);
			lightOut.OnUpdate = delegate(Tween t)
			{
				Color c = Color.Lerp(Color.White, Color.Gray, t.Eased);
				this.title.Color = c;
				this.arrow.Color = c;
				this.bg.Color = c;
				this.ascension.Color = c;
				this.ascensionCore.Color = c;
				this.lightMult = 1 - t.Eased;
			};
			this.Add(lightOut);
		}

		public void TweenLight()
		{
			// The reverse of TweenDark over 20 instead of 12, bringing colors back to white and
			// lightMult back to 1.
			Tween lightIn = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 20, true);
			lightIn.OnUpdate = delegate(Tween t)
			{
				Color c = Color.Lerp(Color.White, Color.Gray, 1 - t.Eased);
				this.title.Color = c;
				this.arrow.Color = c;
				this.bg.Color = c;
				this.ascension.Color = c;
				this.ascensionCore.Color = c;
				this.lightMult = t.Eased;
			};
			this.Add(lightIn);
		}

		public void StartOut()
		{
			// Snaps to the same hidden pose that TweenIn starts from, without animating, and
			// clears isIn so a following TweenIn will run.
			this.tweenMult = 0;
			this.title.Position = titleTweenFrom;
			this.titleLight.Position = this.title.Position;
			this.arrow.Position = arrowTweenFrom;
			this.bg.Scale = Vector2.Zero;
			this.ascension.Color = Color.Transparent;
			this.ascensionCore.Color = Color.Transparent;
			
			if (!this.darkWorldMode)
			{
				foreach (Image l in this.letters)
					l.Color = Color.Transparent;
			}
			this.isIn = false;
		}
	}
}
