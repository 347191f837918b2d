/*
 * Quest entry with an animated icon and a glow that fades in while selected. Its action switches
 * the menu to roll call with the quest match settings.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class QuestButton : MainModeButton
	{
		private Sprite<string> icon;
		private Image glow;
		private SineWave glowSine;
		private float glowLerp;

		public QuestButton(Vector2 position, Vector2 tweenFrom)
			: base(position, tweenFrom, "QUEST", "1-2 ARCHERS")
		{
			icon = TFGame.MenuSpriteData.GetSpriteString("QuestIcon");
			icon.Play("idle");
			Add(icon);

			glow = new Image(TFGame.MenuAtlas["questModeGlow"]);
			glow.CenterOrigin();
			Add(glow);
			Add(glowSine = new SineWave(300));
		}

		public override void Render()
		{
			icon.DrawOutline();
			base.Render();
		}

		protected override void MenuAction()
		{
			MainMenu.CurrentMatchSettings = MainMenu.QuestMatchSettings;
			MainMenu.RollcallMode = MainMenu.RollcallModes.Quest;
			this.MainMenu.State = MainMenu.MenuState.Rollcall;
		}

		/// <summary>
		/// Replaces the base select handling without calling it, so this button neither spins nor
		/// plays the move sound and only switches animations.
		/// </summary>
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
			if (Selected)
				glowLerp = Math.Min(glowLerp + 0.05f * Engine.TimeMult, 1);
			else
				glowLerp = Math.Max(glowLerp - 0.05f * Engine.TimeMult, 0);
			// Glow alpha is 0.8 plus 0.2 times the sine, all scaled by glowLerp; glowLerp moves
			// 0.05 per tick, so the glow reaches full after about 20 ticks.
			glow.Color = Color.White * (0.8f * glowLerp + 0.2f * glowSine.Value * glowLerp);
		}

		public override float ImageScale
		{
			get
			{
				return icon.Scale.X;
			}
			set
			{
				// The glow copies the icon's scale here and its Y below, so it stays aligned
				// through the selection and press animations.
				icon.Scale = Vector2.One * value;
				glow.Scale = icon.Scale;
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
				icon.Y = value;
				glow.Y = icon.Y;
			}
		}

		public override float BaseScale
		{
			get { return 1; }
		}
	}
}
