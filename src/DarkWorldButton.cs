/*
 * Main-menu button for the Dark World mode: an outlined icon with a glow that fades in while
 * selected and pulses on a sine wave. Confirming goes through the base confirm only when
 * GameData.DarkWorldDLC is set. Otherwise it tries the store, and if that call returns false it
 * plays an error sound, rumbles all controllers, shakes the icon and asks any CoOpDataDisplay on
 * layer -1 to shake too.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class DarkWorldButton : MainModeButton
	{
		private Sprite<string> icon;
		private Image glow;
		private SineWave glowSine;
		private float glowLerp;
		private float shake;
		private Vector2 shakeAdd;

		public DarkWorldButton(Vector2 position, Vector2 tweenFrom)
			: base(position, tweenFrom, "DARK WORLD", "")
		{
			icon = TFGame.MenuSpriteData.GetSpriteString("DarkWorldIcon");
			icon.Play("idle");
			Add(icon);

			glow = new Image(TFGame.MenuAtlas["darkWorldModeGlow"]);
			glow.CenterOrigin();
			Add(glow);

			Add(glowSine = new SineWave(300));
		}

		/// <summary>
		/// The shake offset applies only to this draw. The stored position is saved, offset for the
		/// outline and base render, then restored, so offsets never pile up and the glow stays
		/// centred on the icon.
		/// </summary>
		public override void Render()
		{
			Vector2 v = icon.Position;
			icon.Position += shakeAdd;
			glow.Position = icon.Position;
			icon.DrawOutline();
			base.Render();
			glow.Position = icon.Position = v;
		}

		protected override void MenuAction()
		{
			MainMenu.CurrentMatchSettings = MainMenu.DarkWorldMatchSettings;
			MainMenu.RollcallMode = MainMenu.RollcallModes.DarkWorld;
			MainMenu.State = MainMenu.MenuState.Rollcall;
		}

		protected override void OnConfirm()
		{
			if (GameData.DarkWorldDLC)
				base.OnConfirm();
			else if (!TFGame.OpenStoreDarkWorldDLC())
			{
				Sounds.ui_invalid.Play(160f, 1f);
				shake = 30f;
				MenuInput.RumbleAll(1f, 20);
				var dataDisplay = Scene.Layers[-1].GetFirst<CoOpDataDisplay>();
				if (dataDisplay != null)
					dataDisplay.DarkWorldShake();
			}
		}

		protected override void OnSelect()
		{
			icon.Play("selected");
		}

		protected override void OnDeselect()
		{
			icon.Play("idle");
		}

		public override void Update()
		{
			base.Update();
			// glowLerp moves 0.05 per frame at TimeMult 1, so the glow takes 20 frames to fade
			// fully in or out. At full glow the alpha swings between 0.8 and 1.0 as the sine runs
			// from -1 to 1.
			if (Selected)
			{
				glowLerp = Math.Min(glowLerp + 0.05f * Engine.TimeMult, 1f);
			}
			else
			{
				glowLerp = Math.Max(glowLerp - 0.05f * Engine.TimeMult, 0f);
			}
			glow.Color = Color.White * (0.9f * glowLerp + 0.1f * glowSine.Value * glowLerp);
			// The shake counts down from 30, about 30 frames at normal speed. Each frame picks a
			// new random offset, and the frame that reaches zero clears it so the icon settles
			// back.
			if (shake > 0f)
			{
				shake -= Engine.TimeMult;
				if (shake <= 0f)
					shakeAdd = Vector2.Zero;
				else
					shakeAdd = Calc.Range(Calc.Random, Vector2.One * -2f, Vector2.One * 4f);
			}
		}

		public override float ImageScale
		{
			get
			{
				return icon.Scale.X;
			}
			set
			{
				glow.Scale = icon.Scale = Vector2.One * value;
			}
		}

		public override float ImageRotation
		{
			get
			{
				return icon.Rotation;
			}
			set
			{
				icon.Rotation = value;
			}
		}

		public override float ImageY
		{
			get
			{
				return icon.Y;
			}
			set
			{
				glow.Y = icon.Y = value;
			}
		}

		public override float BaseScale
		{
			get
			{
				return 1f;
			}
		}
	}
}
