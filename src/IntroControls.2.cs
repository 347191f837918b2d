/*
 * Shows a control card for each distinct active input and flies it in from above the screen to the
 * centre, then waits for a menu confirm, flies it out below the screen, runs the optional callback
 * and marks itself finished. The constructor builds every icon and label as child components, laid
 * out around the entity's position. Render draws one backing panel per column before those
 * children. The Sequence coroutine moves the entity and drives the shared fade value that Render
 * uses for the optional backdrop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class IntroControls : HUD
	{
		/// <summary>
		/// Invoked once at the very end of Sequence, just before Finished becomes true; may be
		/// null.
		/// </summary>
		private Action onComplete;

		/// <summary>
		/// Number of columns, one per distinct input name; Render uses it to place the backing
		/// panels so they line up with the children built here.
		/// </summary>
		private int amount;

		public bool Finished { get; private set; }

		/// <summary>
		/// When true, Render dims the screen behind the cards in step with the fly-in and fly-out.
		/// </summary>
		private bool fade;

		/// <summary>
		/// Starts just above the top edge (y = -120) so the fly-in tween can slide the whole group
		/// down to screen centre.
		/// </summary>
		public IntroControls(Action onComplete, bool fade)
		{
			this.onComplete = onComplete;
			Position = new Vector2(TFGame.ScreenWidth / 2, -120);
			Depth = -11000;

			Add(new Coroutine(Sequence()));
			this.fade = fade;

			// Only slots 0 to 3 that have an input and an active player are kept, and inputs
			// sharing a Name collapse into one column, so two players on the same device see a
			// single card.
			List<string> addedInputs = new List<string>();
			List<PlayerInput> listInputs = new List<PlayerInput>();
			for (int i = 0; i < 4; i++)
			{
				PlayerInput input = TFGame.PlayerInputs[i];
				if (input != null)
				{
					if (TFGame.Players[i])
					{
						if (!addedInputs.Contains(input.Name))
						{
							addedInputs.Add(input.Name);
							listInputs.Add(input);
						}
					}
				}
			}
			amount = addedInputs.Count;

			for (int i = 0; i < listInputs.Count; i++)
			{
				PlayerInput input = listInputs[i];

				// Columns are 76 apart and centred on the entity; with 3 inputs totalWidth is 152,
				// so the columns sit at x = -76, 0 and 76.
				const int width = 76;
				int totalWidth = width * (amount - 1);

				const int height = 176;
				// The first row sits at y = -88 + 16 = -72; each later row is 44 lower, giving
				// -28, 16 and 60 for jump, shoot and dodge.
				Vector2 at = new Vector2(-totalWidth / 2 + width * i, -height / 2 + 16);

				Image icon = new Image(input.Icon);
				icon.CenterOrigin();
				// The device icon sits 30 above the move row, at y = -102.
				icon.Position = new Vector2(at.X, -height / 2 - 30 + 16);
				Add(icon);

				Image move = new Image(input.MoveIcon);
				move.CenterOrigin();
				move.Position = at;
				Add(move);

				Text moveExtra = new Text(TFGame.Font, "MOVE", at + new Vector2(0, 18), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
				moveExtra.Color = Color.Gray;
				Add(moveExtra);

				Text moveExtra2 = new Text(TFGame.Font, "+ AIM", at + new Vector2(0, 24), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
				moveExtra2.Color = Color.Gray;
				Add(moveExtra2);

				// Every step changes the shared `at` value, so the rows must stay in this order.
				at += Vector2.UnitY * 44;
				Image jump = new Image(input.JumpIcon);
				jump.CenterOrigin();
				jump.Position = at;
				Add(jump);
				Text jumpText = new Text(TFGame.Font, "JUMP", at + new Vector2(0, 21), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
				jumpText.Color = Color.Gray;
				Add(jumpText);

				at += Vector2.UnitY * 44;
				Image shoot = new Image(input.ShootIcon);
				shoot.CenterOrigin();
				shoot.Position = at;
				Add(shoot);
				Text shootText = new Text(TFGame.Font, "SHOOT", at + new Vector2(0, 21), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
				shootText.Color = Color.Gray;
				Add(shootText);

				at += Vector2.UnitY * 44;
				Image dodge = new Image(input.DodgeIcon);
				dodge.CenterOrigin();
				dodge.Position = at;
				Add(dodge);
				Text dodgeExtra = new Text(TFGame.Font, "DODGE", at + new Vector2(0, 18), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
				dodgeExtra.Color = Color.Gray;
				Add(dodgeExtra);
				Text dodgeExtra2 = new Text(TFGame.Font, "+ CATCH", at + new Vector2(0, 24), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
				dodgeExtra2.Color = Color.Gray;
				Add(dodgeExtra2);
			}
		}

		public override void Render()
		{
			// The backdrop peaks at 80% black when fadeAlpha reaches 1 at the end of the fly-in.
			if (fade && fadeAlpha > 0)
				Draw.Rect(0, 0, TFGame.ScreenWidth, TFGame.ScreenHeight, Color.Black * 0.8f * fadeAlpha);

			// These constants must match the constructor's spacing so each 60×206 panel, spanning
			// x ±30 and y -100 to 106 around its column, sits behind that column's icons.
			const int width = 76;
			int totalWidth = width * (amount - 1);

			for (int i = 0; i < amount; i++)
				MenuPanel.DrawPanel(X - totalWidth / 2 + width * i - 30, Y - 100, 60, 206);

			// Panels are drawn first so the child images and text render on top of them.
			base.Render();
		}

		/// <summary>
		/// Written only by the tweens in Sequence: it rises from 0 to 1 while flying in and falls
		/// from 1 to 0 while flying out.
		/// </summary>
		private float fadeAlpha;

		/// <summary>
		/// Each step waits for the previous one, so the confirm check starts only once the cards
		/// have settled at the centre.
		/// </summary>
		private IEnumerator Sequence()
		{
			Sounds.sfx_multiStartLevelControlFlyin.Play();
			yield return 20;

			// A 20-step cube-out ease moves the entity from y = -120 to mid-screen, decelerating
			// as it arrives.
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
			tween.OnUpdate = t =>
			{
				Position = Vector2.Lerp(new Vector2(TFGame.ScreenWidth / 2, -120), new Vector2(TFGame.ScreenWidth / 2, TFGame.ScreenHeight / 2), t.Eased);
				fadeAlpha = t.Eased;
			};
			Add(tween);
			yield return tween.Wait();

			// MenuInput.Confirm is polled once per coroutine tick until it becomes true.
			while (!MenuInput.Confirm)
				yield return 0;

			Sounds.sfx_multiStartLevelControlFlyout.Play();

			Tween tween2 = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 20, true);
			tween2.OnUpdate = t =>
			{
				// The fly-out ends at y = 360, and the cube-in ease makes the cards speed up as
				// they leave.
				Position = Vector2.Lerp(new Vector2(TFGame.ScreenWidth / 2, TFGame.ScreenHeight / 2), new Vector2(TFGame.ScreenWidth / 2, 360), t.Eased);
				fadeAlpha = 1 - t.Eased;
			};
			Add(tween2);
			yield return tween2.Wait();

			// The callback runs before Finished is set, so anything polling Finished sees it only
			// after the callback has returned.
			if (onComplete != null)
				onComplete();
			Finished = true;
		}

		/// <summary>
		/// Draws a 180×70 panel centred at Position + at, with four gamepad icons at x offsets -60,
		/// -20, 20 and 60, each labelled 22 pixels below its icon row.
		/// </summary>
		private void DrawGamepadControls(Vector2 at)
		{
			Vector2 pos = Position + at + new Vector2(0, -8);
			Vector2 posPlus = Position + at + new Vector2(0, 14);

			MenuPanel.DrawPanel(Position.X + at.X - 90, Position.Y + at.Y - 35, 180, 70);

			Draw.TextureCentered(TFGame.MenuAtlas["controls/gamepad/move"], pos + new Vector2(-60, 0), Color.White);
			Draw.TextCentered(TFGame.Font, "MOVE", posPlus + new Vector2(-60, -3), Color.White);
			Draw.TextCentered(TFGame.Font, "+ AIM", posPlus + new Vector2(-60, 3), Color.White);

			Draw.TextureCentered(TFGame.MenuAtlas["controls/gamepad/confirm"], pos + new Vector2(-20, 0), Color.White);
			Draw.TextCentered(TFGame.Font, "JUMP", posPlus + new Vector2(-20, 0), Color.White);

			Draw.TextureCentered(TFGame.MenuAtlas["controls/gamepad/shoot"], pos + new Vector2(20, 0), Color.White);
			Draw.TextCentered(TFGame.Font, "SHOOT", posPlus + new Vector2(20, 0), Color.White);

			Draw.TextureCentered(TFGame.MenuAtlas["controls/gamepad/alt"], pos + new Vector2(60, 0), Color.White);
			Draw.TextCentered(TFGame.Font, "DODGE", posPlus + new Vector2(60, 0), Color.White);
		}

		/// <summary>
		/// Same layout as DrawGamepadControls but with keyboard textures; the SHOOT column uses the
		/// "controls/keyboard/back" texture.
		/// </summary>
		private void DrawKeyboardControls(Vector2 at)
		{
			Vector2 pos = Position + at + new Vector2(0, -8);
			Vector2 posPlus = Position + at + new Vector2(0, 14);

			MenuPanel.DrawPanel(Position.X + at.X - 90, Position.Y + at.Y - 35, 180, 70);

			Draw.TextureCentered(TFGame.MenuAtlas["controls/keyboard/move"], pos + new Vector2(-60, 0), Color.White);
			Draw.TextCentered(TFGame.Font, "MOVE", posPlus + new Vector2(-60, -3), Color.White);
			Draw.TextCentered(TFGame.Font, "+ AIM", posPlus + new Vector2(-60, 3), Color.White);

			Draw.TextureCentered(TFGame.MenuAtlas["controls/keyboard/confirm"], pos + new Vector2(-20, 0), Color.White);
			Draw.TextCentered(TFGame.Font, "JUMP", posPlus + new Vector2(-20, 0), Color.White);

			Draw.TextureCentered(TFGame.MenuAtlas["controls/keyboard/back"], pos + new Vector2(20, 0), Color.White);
			Draw.TextCentered(TFGame.Font, "SHOOT", posPlus + new Vector2(20, 0), Color.White);

			Draw.TextureCentered(TFGame.MenuAtlas["controls/keyboard/alt"], pos + new Vector2(60, 0), Color.White);
			Draw.TextCentered(TFGame.Font, "DODGE", posPlus + new Vector2(60, 0), Color.White);
		}
	}
}
