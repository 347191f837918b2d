/*
 * Per-character portrait on the join screen, drawn at its entity's position plus an offset. Join
 * and Leave swap between the joined and not-joined textures and start gem animations, wiggles and
 * sounds; Join adds a flash and Leave adds a 20-tick shake. SetCharacter changes the shown archer
 * only while the portrait is not joined. Each frame Render rebuilds squash, gem spin and jitter,
 * framing a joined portrait in the player colour and optionally drawing a two-line name title.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class ArcherPortrait : CompositeComponent
	{
		/// <summary>
		/// Together with NamesB, this is indexed by CharacterIndex to form the two title lines, so
		/// both need an entry for every character.
		/// </summary>
		public static readonly string[] NamesA = new string[]
		{
			"VIGILANTE", "LAST OF", "ASSASSIN", "TURNCLOAK", "ANCIENT", "FORGOTTEN", "PRANCING", "VICIOUS"
		};

		public static readonly string[] NamesB = new string[]
		{
			"THIEF", "THE ORDER", "PRINCE", "SOLDIER", "EXILE", "MASTER", "PUPPET", "VESSEL"
		};

		public int CharacterIndex { get; private set; }

		private bool showTitle;
		private Vector2 offset;
		private bool joined;
		private Image portrait;
		private Sprite<int> flash;
		private Sprite<string> gem;
		private Wiggler wiggler;
		private Wiggler gemWiggler;
		/// <summary>
		/// Direction of the last character switch; it sets the sign of the gem's wiggle rotation.
		/// </summary>
		private int lastMove;
		private Vector2 lastShake;
		private Counter shakeCounter;

		public ArcherPortrait(Vector2 offset, int characterIndex, bool showTitle)
			: base(true, true)
		{
			this.offset = offset;
			this.showTitle = showTitle;

			CharacterIndex = characterIndex;
			portrait = new Image(TFGame.MenuAtlas["portraits/notJoined" + characterIndex]);
			portrait.CenterOrigin();
			portrait.Color = Color.Gray;
			Add(portrait);

			// Eight 60 by 120 frames played once at 0.06 per frame; the sprite hides itself when
			// the animation ends.
			flash = new Sprite<int>(TFGame.MenuAtlas["portraits/flash"], 60, 120);
			flash.Add(0, 0.06f, false, 0, 1, 2, 3, 4, 5, 6, 7);
			flash.Visible = false;
			flash.CenterOrigin();
			flash.OnAnimationComplete = delegate(Sprite<int> s)
			{
				s.Visible = false;
			};
			Add(flash);

			InitGem();

			wiggler = Wiggler.Create(30, 4f);
			Add(wiggler);
			gemWiggler = Wiggler.Create(30, 5f);
			Add(gemWiggler);

			shakeCounter = new Counter();
		}

		public override void Update()
		{
			base.Update();

			// While the counter runs, the portrait jitters by a fresh random offset each tick;
			// once it ends, the offset returns to zero.
			if (shakeCounter)
			{
				shakeCounter.Update();
				lastShake = Calc.Range(Calc.Random, Vector2.One * -2, Vector2.One * 4);
			}
			else
			{
				lastShake = Vector2.Zero;
			}
		}

		public override void Render()
		{
			Vector2 pos = Entity.Position + offset;

			// Portrait and flash squash and stretch in opposite directions on each axis; a wiggler
			// value of 1 gives 1.05 by 0.95.
			flash.Scale = portrait.Scale = new Vector2(1 + wiggler.Value * 0.05f, 1 - wiggler.Value * 0.05f);
			if (joined)
			{
				gem.Scale = Vector2.One * (1.5f + 0.2f * gemWiggler.Value);
				gem.Rotation = 45 * lastMove * Calc.DEG_TO_RAD * gemWiggler.Value;
			}
			else
			{
				gem.Scale = Vector2.One * (1 + 0.2f * gemWiggler.Value);
				gem.Rotation = 20 * lastMove * Calc.DEG_TO_RAD * gemWiggler.Value;
			}

			flash.Position = portrait.Position = offset + lastShake;

			if (joined)
			{
				// The backing rectangle is the scaled portrait plus 2 pixels on each side, rounded
				// and filled with the player colour.
				var rectPos = Calc.Round(new Vector2(pos.X - portrait.Width / 2 * portrait.Scale.X - 2, pos.Y - portrait.Height * portrait.Scale.Y / 2 - 2));
				var rectSize = Calc.Round(new Vector2(portrait.Width * portrait.Scale.X + 4, portrait.Height * portrait.Scale.Y + 4));
				Draw.Rect(rectPos.X, rectPos.Y, rectSize.X, rectSize.Y, Player.Colors[CharacterIndex]);
				portrait.DrawOutline();
			}
			else
				portrait.DrawOutline(2);

			base.Render();

			// The gem is hidden from the base pass and drawn here, on top of the portrait and
			// flash.
			gem.DrawOutline();
			gem.Render();

			if (showTitle)
			{
				// A 21-pixel band as wide as the scaled portrait, spanning from 11 above to 10
				// below the point 30 under the centre; the two name lines sit 4 above and 4 below
				// that point.
				var bgPos = Calc.Floor(new Vector2(pos.X + lastShake.X - (float)Math.Ceiling(portrait.Width * 0.5f * portrait.Scale.X), pos.Y + lastShake.Y + 30 - 10 - 1));
				var bgSize = Calc.Ceiling(new Vector2(portrait.Width * portrait.Scale.X, 21));
				Color color = joined ? Player.LightColors[CharacterIndex] : Player.Colors[CharacterIndex];
				Draw.Rect(bgPos.X, bgPos.Y, bgSize.X, bgSize.Y, Color.Black * 0.75f);
				Draw.TextCentered(TFGame.Font, NamesA[CharacterIndex], pos + lastShake + new Vector2(0, 30) + new Vector2(0, -4), color);
				Draw.TextCentered(TFGame.Font, NamesB[CharacterIndex], pos + lastShake + new Vector2(0, 30) + new Vector2(0, 4), color);
			}
		}

		void InitGem()
		{
			// Drops the previous character's gem before fetching the new one, so only one gem
			// stays attached.
			if (gem != null)
				Remove(gem);
			gem = TFGame.MenuSpriteData.GetSpriteString("Gem" + CharacterIndex);
			gem.Position = offset + new Vector2(0, 60);
			gem.Visible = false;
			Add(gem);
		}

		/// <summary>
		/// Switches to the joined look without the flash, sounds and wiggles that Join adds.
		/// </summary>
		public void StartJoined()
		{
			if (!joined)
			{
				joined = true;
				portrait.Color = Color.White;
				portrait.SwapSubtexture(TFGame.MenuAtlas["portraits/joined" + CharacterIndex]);
				gem.Scale = Vector2.One * 1.5f;
			}
		}

		public void Join(bool unlock)
		{
			if (!joined)
			{
				StartJoined();

				flash.Visible = true;
				flash.Play(0, restart: true);
				gem.Play("on");
				gemWiggler.Start();
				wiggler.Start();
				if (unlock)
					Sounds.char_ready[CharacterIndex].PlaySpecific(1, 160);
				else
					Sounds.char_ready[CharacterIndex].Play(Entity.Position.X + offset.X);
				Sounds.ui_characterLock.Play(Entity.Position.X + offset.X);
			}
		}

		public void Leave()
		{
			if (joined)
			{
				joined = false;
				portrait.Color = Color.Gray;
				portrait.SwapSubtexture(TFGame.MenuAtlas["portraits/notJoined" + CharacterIndex]);

				gem.Play("off");
				gemWiggler.Start();
				wiggler.Start();
				shakeCounter.Set(20);
				Sounds.char_deselect[CharacterIndex].Play(Entity.Position.X + offset.X);
			}
		}

		public void SetCharacter(int characterIndex, int moveDir)
		{
			// Ignored while joined, so an archer who has joined cannot be switched.
			if (!joined)
			{
				lastMove = moveDir;
				CharacterIndex = characterIndex;
				portrait.SwapSubtexture(TFGame.MenuAtlas["portraits/notJoined" + CharacterIndex]);
				InitGem();

				wiggler.Start();
				gemWiggler.Start();
			}
		}
	}
}
