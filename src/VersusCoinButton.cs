/*
 * Versus options row for the match length. Left and right step MatchSettings.MatchLength between
 * Instant and Epic; the row shows the length's name and the points needed to win it (GoalScore)
 * as a crown count.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class VersusCoinButton : BorderButton
	{
		private const MatchSettings.MatchLengths MinLength = MatchSettings.MatchLengths.Instant;
		private const MatchSettings.MatchLengths MaxLength = MatchSettings.MatchLengths.Epic;

		private Wiggler wiggler;

		public VersusCoinButton(Vector2 position, Vector2 tweenFrom)
			: base(position, tweenFrom, 160, 30)
		{
			Add(wiggler = Wiggler.Create(15, 6f));
			UpdateSides();
		}

		public override void Update()
		{
			base.Update();
			// Hidden like the rows below it while the mode cannot be played; the mode's warning
			// takes its place.
			Visible = MainMenu.VersusMatchSettings.CanPlayThisMode;
			if (!Selected)
				return;

			int length = (int)MainMenu.VersusMatchSettings.MatchLength;
			if (MenuInput.Right && length < (int)MaxLength)
				Step(length + 1);
			else if (MenuInput.Left && length > (int)MinLength)
				Step(length - 1);
		}

		private void Step(int length)
		{
			MainMenu.VersusMatchSettings.MatchLength = (MatchSettings.MatchLengths)length;
			Sounds.ui_move2.Play(160f, 1f);
			wiggler.Start();
			base.OnConfirm();
			UpdateSides();
		}

		private void UpdateSides()
		{
			DrawLeft = MainMenu.VersusMatchSettings.MatchLength > MinLength;
			DrawRight = MainMenu.VersusMatchSettings.MatchLength < MaxLength;
		}

		public override void Render()
		{
			base.Render();
			MatchSettings settings = MainMenu.VersusMatchSettings;
			Draw.OutlineTextCentered(TFGame.Font, "MATCH LENGTH:", Position + new Vector2(0, -12), DrawColor);
			Draw.OutlineTextCentered(TFGame.Font, settings.MatchLength.ToString().ToUpper(), Position + new Vector2(0, -2), DrawColor, 2f + wiggler.Value * 0.2f);

			string goal = "x" + settings.GoalScore;
			Subtexture crown = TFGame.Atlas["versus/crown"];
			float width = crown.Width + 2 + TFGame.Font.MeasureString(goal).X;
			Vector2 at = Position + new Vector2(-width / 2f, 12);
			Draw.TextureCentered(crown, at + new Vector2(crown.Width / 2f, 0), Color.White);
			Draw.OutlineTextJustify(TFGame.Font, goal, at + new Vector2(crown.Width + 2, 0), DrawColor, Color.Black, new Vector2(0f, 0.5f));
		}

		protected override void OnConfirm()
		{
		}
	}
}
