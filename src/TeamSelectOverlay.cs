/*
 * Shows a sliding panel where each joined player picks Blue or Red before a workshop map starts.
 * Input stays locked until the slide-in finishes. Each team change is written straight into
 * MainMenu.VersusMatchSettings.Teams, and a per-player tween then glides that player's label to
 * the new column. Confirm is accepted only while Teams.ProperlyAssigned is true: the panel then
 * slides off left and adds a WorkshopMapLoader for the button's map. Back slides it off right and
 * hands control back to the map scene's buttons.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace TowerFall
{
	public class TeamSelectOverlay : Entity
	{
		private const int AT_Y = 110;
		public CustomMapButton Button { get; private set; }

		/// <summary>
		/// Set true only when the slide-in completes and cleared by Confirm or Cancel, so input
		/// during any slide is ignored.
		/// </summary>
		private bool canControl;
		private bool selectionFlash;
		private SineWave arrowSine;
		private bool drawConfirm;
		/// <summary>
		/// Per-slot arrays indexed 0 to 3; slots whose player has not joined keep default entries,
		/// and every loop checks TFGame.Players before reading them.
		/// </summary>
		private string[] playerDraws;
		private Color[] playerColorsA;
		private Color[] playerColorsB;
		private Tween[] playerTweens;
		/// <summary>
		/// playerAts is each label's current horizontal offset from the panel centre, and
		/// playerFroms and playerTos are the endpoints its tween lerps between.
		/// </summary>
		private float[] playerAts;
		private float[] playerFroms;
		private float[] playerTos;

		public TeamSelectOverlay(CustomMapButton button) : base(0)
		{
			Button = button;

			var tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 10, true);
			tween.OnUpdate = delegate (Tween t) {
				Position = Vector2.Lerp(new Vector2(480f, AT_Y), new Vector2(160f, AT_Y), t.Eased);
			};
			tween.OnComplete = delegate (Tween t) {
				canControl = true;
			};
			Add(tween);
			
			Add(arrowSine = new SineWave(60));

			playerDraws = new string[4];
			playerColorsA = new Color[4];
			playerColorsB = new Color[4];
			playerAts = new float[4];
			playerFroms = new float[4];
			playerTos = new float[4];
			playerTweens = new Tween[4];

			for (int i = 0; i < 4; i++)
			{
				if (TFGame.Players[i])
				{
					// Copied because the for-loop variable is shared across iterations; capturing
					// i directly would make every tween write to slot 4.
					int playerIndex = i;
					int archer = TFGame.Characters[i];

					playerDraws[i] = "P" + (i + 1);
					playerColorsA[i] = ArcherData.Archers[archer].ColorA;
					playerColorsB[i] = ArcherData.Archers[archer].ColorB;

					playerAts[i] = GetPlayerX(i);

					// Created without starting so that RefreshPlayer can restart it on each team
					// change; the label begins at the offset of its current team, with no glide.
					playerTweens[i] = Tween.Create(Tween.TweenMode.Persist, Ease.CubeOut, 12, false);
					playerTweens[i].OnUpdate = delegate (Tween t) {
						playerAts[playerIndex] = MathHelper.Lerp(playerFroms[playerIndex], playerTos[playerIndex], t.Eased);
					};
					Add(playerTweens[i]);
				}
			}

			drawConfirm = MainMenu.VersusMatchSettings.Teams.ProperlyAssigned;
		}
		
		/// <summary>
		/// Blue sits in the left column (-80), Red in the right column (80), and any other
		/// allegiance, such as Neutral, sits at the centre (0).
		/// </summary>
		private float GetPlayerX(int playerIndex)
		{
			switch (MainMenu.VersusMatchSettings.Teams[playerIndex])
			{
			case Allegiance.Blue:
				return -80;
			case Allegiance.Red:
				return 80;
			}
			return 0;
		}

		private void RefreshPlayer(int playerIndex)
		{
			// Starting from the current offset rather than the old target keeps a mid-glide switch
			// smooth, e.g. a label at -40 heading to -80 turns toward 80 from -40.
			playerFroms[playerIndex] = playerAts[playerIndex];
			playerTos[playerIndex] = GetPlayerX(playerIndex);
			playerTweens[playerIndex].Start();

			drawConfirm = MainMenu.VersusMatchSettings.Teams.ProperlyAssigned;
		}
		
		public override void Update()
		{
			base.Update();
			if (Scene.OnInterval(4)) selectionFlash = !selectionFlash;
			if (canControl)
			{
				for (int i = 0; i < 4; i++)
				{
					if (TFGame.Players[i] && TFGame.PlayerInputs[i] != null)
					{
						// Unassigned players get a light rumble on every update while control is
						// enabled.
						if (MainMenu.VersusMatchSettings.Teams[i] == Allegiance.Neutral)
						{
							TFGame.PlayerInputs[i].Rumble(0.2f, 2);
						}

						// Left is tested first, so holding both picks Blue; the inequality checks
						// stop a held direction from replaying the sound and restarting the tween
						// each frame.
						if (TFGame.PlayerInputs[i].MenuLeft && MainMenu.VersusMatchSettings.Teams[i] != Allegiance.Blue)
						{
							MainMenu.VersusMatchSettings.Teams[i] = Allegiance.Blue;
							RefreshPlayer(i);
							Sounds.ui_move2.Play(160);
						}
						else if (TFGame.PlayerInputs[i].MenuRight && MainMenu.VersusMatchSettings.Teams[i] != Allegiance.Red)
						{
							MainMenu.VersusMatchSettings.Teams[i] = Allegiance.Red;
							RefreshPlayer(i);
							Sounds.ui_move2.Play(160);
						}
					}
				}
				if (MenuInput.Confirm && MainMenu.VersusMatchSettings.Teams.ProperlyAssigned)
					Confirm();
				else if (MenuInput.Back)
					Cancel();
			}
		}
		public override void Render()
		{
			base.Render();
			MenuPanel.DrawPanel(X - 120, Y - 70, 240, 140);

			Draw.OutlineTextureJustify(TFGame.MenuAtlas["teamA"], new Vector2(X - 120 + 30, Y - 70), new Vector2(0.5f, 0f));
			Draw.OutlineTextureJustify(TFGame.MenuAtlas["teamB"], new Vector2(X + 120 - 30, Y - 70), new Vector2(0.5f, 0f));
			Draw.TextCentered(TFGame.Font, "SELECT TEAMS", Position + new Vector2(0f, -52), Color.White);
			Vector2 playerPos = Position + new Vector2(0f, -30f);
			for (int i = 0; i < 4; i++)
			{
				if (TFGame.Players[i])
				{
					Color drawColor;
					if (MainMenu.VersusMatchSettings.Teams[i] != Allegiance.Neutral)
					{
						drawColor = playerColorsA[i];
					}
					else
					{
						drawColor = selectionFlash ? playerColorsB[i] : playerColorsA[i];
					}
					Vector2 at = playerPos + new Vector2(playerAts[i], 20 * i);
					Draw.OutlineTextCentered(TFGame.Font, playerDraws[i], at, drawColor, 2f);
					// Arrows point toward the columns a label can still reach: red or centred
					// labels show '<', blue or centred labels show '>', so a neutral player sees
					// both.
					if (playerAts[i] >= 0)
					{
						Draw.OutlineTextCentered(TFGame.Font, "<", at - Vector2.UnitX * (16 + 2*arrowSine.Value), drawColor, 2f);
					}
					if (playerAts[i] <= 0)
					{
						Draw.OutlineTextCentered(TFGame.Font, ">", at + Vector2.UnitX * (16 + 2*arrowSine.Value), drawColor, 2f);
					}
				}
			}
			if (drawConfirm)
			{
				Subtexture confirmButton = MenuButtons.Confirm;
				float textWidth = TFGame.Font.MeasureString("BEGIN!").X;
				float totalWidth = confirmButton.Width + 8 + textWidth;
				Vector2 at = Position + new Vector2(0f, 50f);
				Draw.TextureCentered(confirmButton, at + new Vector2(-totalWidth / 2 + confirmButton.Width / 2, 0));
				Draw.TextCentered(TFGame.Font, "BEGIN!", at + new Vector2(totalWidth / 2 - textWidth / 2f, 0), Color.White);
			}
		}
		public void Confirm()
		{
			Sounds.ui_click.Play(160);
			canControl = false;
			TweenOut(Finish, false);
		}
		public void Cancel()
		{
			Sounds.ui_clickBack.Play(160);
			canControl = false;
			(Scene as MapScene).MatchStarting = false;

			TweenOut((Scene as MapScene).TweenInButtons, true);
		}
		private void Finish()
		{
			Scene.Add(new WorkshopMapLoader(Button.Map, Button.Data, true));
		}
		private void TweenOut(Action onComplete, bool reverse)
		{
			Vector2 from = Position;
			// reverse picks the exit side: false exits to the left (-160), true exits to the right
			// (480).
			Vector2 to = new Vector2(!reverse ? -160 : 480, AT_Y);

			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 10, true);
			tween.OnUpdate = delegate (Tween t) {
				Position = Vector2.Lerp(from, to, t.Eased);
			};
			tween.OnComplete = delegate (Tween t) {
				// Runs before RemoveSelf, so the callback can still reach the scene.
				if (onComplete != null) onComplete();
				RemoveSelf();
			};
			Add(tween);
		}
	}
}
