/*
 * A large play button that starts a test match of the tower being edited, by click or hotkey.
 * While hovered it emits particles every update and sits slightly larger; entering and leaving
 * restart a scale wiggle and switch the tint.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Monocle;

namespace TowerFall.Editor
{
	public class PlayButton : EditorUI
	{
		private Image image;
		private Wiggler wiggler;

		public PlayButton(Vector2 position)
			: base(position, 280, 60, -140, -30)
		{
			this.image = new Image(TFGame.EditorAtlas["playButton"]);
			this.image.CenterOrigin();
			this.image.Color = Color.LightGray;
			this.image.Scale = Vector2.One * 2f;
			base.Add(this.image);
			// Base scale is 2.1 while hovered and 2 otherwise, with a small wiggle of 0.02 times
			// the value on top.
			this.wiggler = Wiggler.Create(20, 4f, null, (float v) =>
			{
				if (base.Hovered)
				{
					this.image.Scale = Vector2.One * (2.1f + 0.02f * v);
					return;
				}
				this.image.Scale = Vector2.One * (2f + 0.02f * v);
			}, false, false);
			base.Add(this.wiggler);
		}

		public override void Update()
		{
			base.Update();
			if (base.Hovered)
			{
				// One particle per update, spread over 125 by 25 around the button center.
				base.Editor.Particles.Emit(Particles.EdPlayButton, 1, this.Position, new Vector2(125f, 25f));
			}
		}

		public override void OnMouseEnter()
		{
			Sounds.ed_buttonMouse.Play(160f, 1f);
			this.wiggler.Start();
			this.image.Color = Color.White;
		}

		public override void OnMouseLeave()
		{
			this.wiggler.Start();
			this.image.Color = Color.LightGray;
		}

		public override void OnHotkey(Keys key, bool repeating)
		{
			this.OnMouseClick(Vector2.Zero);
		}

		public override void OnMouseClick(Vector2 localPosition)
		{
			Sounds.ed_buttonPlay.Play(160f, 1f);
			// The test session uses the editor's tower and its variants, a neutral team and the
			// normal hat state.
			new Session(new MatchSettings(new EditorTestLevelSystem(base.Editor.Tower, base.Editor), Modes.EditorTest, MatchSettings.MatchLengths.Standard))
			{
				MatchSettings = 
				{
					Variants = base.Editor.Tower.Variants
				},
				TestTeam = Allegiance.Neutral,
				TestHatState = Player.HatStates.Normal
			}.StartGame();
		}
	}
}
