/*
 * One player's row on the team select screen. The player's own left and right put them on the
 * blue team (left banner) or the red team (right banner) in the versus match settings; the tag
 * slides under the chosen banner. Once every joined player has a side and both sides are used,
 * confirm or start (read by the first player's row only) fades on to versus tower select.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class TeamSelector : MenuItem
	{
		private const float SideX = 96f;

		private int playerIndex;
		private Vector2 tweenFrom;
		private Vector2 tweenTo;
		private float offsetX;
		private SineWave arrowSine;
		private Wiggler wiggler;

		public TeamSelector(Vector2 position, Vector2 from, int playerIndex)
			: base(position)
		{
			this.playerIndex = playerIndex;
			tweenFrom = from;
			tweenTo = position;
			offsetX = TargetX;
			Add(arrowSine = new SineWave(60));
			Add(wiggler = Wiggler.Create(20, 4f));
		}

		private Allegiance Team
		{
			get { return MainMenu.VersusMatchSettings.Teams[playerIndex]; }
			set { MainMenu.VersusMatchSettings.Teams[playerIndex] = value; }
		}

		private float TargetX
		{
			get
			{
				switch (Team)
				{
					case Allegiance.Blue:
						return -SideX;
					case Allegiance.Red:
						return SideX;
					default:
						return 0f;
				}
			}
		}

		public override void Update()
		{
			base.Update();
			offsetX = Calc.Approach(offsetX, TargetX, 12f * Engine.TimeMult);

			if (MainMenu == null || MainMenu.State != MainMenu.MenuState.TeamSelect || MainMenu.Transitioning || !MainMenu.CanAct)
				return;

			PlayerInput input = TFGame.PlayerInputs[playerIndex];
			if (input != null)
			{
				if (input.MenuLeft && Team != Allegiance.Blue)
					SetTeam(Team == Allegiance.Red ? Allegiance.Neutral : Allegiance.Blue);
				else if (input.MenuRight && Team != Allegiance.Red)
					SetTeam(Team == Allegiance.Blue ? Allegiance.Neutral : Allegiance.Red);
			}

			if (playerIndex == TFGame.FirstPlayer && MenuInput.ConfirmOrStart && MainMenu.VersusMatchSettings.CanStartWithTeams)
			{
				Sounds.ui_startGameType.Play(160f, 1f);
				MainMenu.FadeAction = MainMenu.GotoVersusLevelSelect;
				MainMenu.State = MainMenu.MenuState.Fade;
			}
		}

		private void SetTeam(Allegiance team)
		{
			Team = team;
			wiggler.Start();
			Sounds.ui_move2.Play(160f, 1f);
		}

		public override void Render()
		{
			base.Render();
			Vector2 at = Position + new Vector2(offsetX, 0f);
			Color color = ArcherData.GetColorA(playerIndex);
			Draw.OutlineTextCentered(TFGame.Font, "P" + (playerIndex + 1), at, color, 2f + wiggler.Value * 0.3f);
			float arrow = 16f + 2f * arrowSine.Value;
			if (Team != Allegiance.Blue)
				Draw.OutlineTextCentered(TFGame.Font, "<", at - Vector2.UnitX * arrow, color, 2f);
			if (Team != Allegiance.Red)
				Draw.OutlineTextCentered(TFGame.Font, ">", at + Vector2.UnitX * arrow, color, 2f);
		}

		public override void TweenIn()
		{
			Position = tweenFrom;
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
			tween.OnUpdate = delegate(Tween t)
			{
				Position = Vector2.Lerp(tweenFrom, tweenTo, t.Eased);
			};
			Add(tween);
		}

		public override void TweenOut()
		{
			Vector2 start = Position;
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 12, true);
			tween.OnUpdate = delegate(Tween t)
			{
				Position = Vector2.Lerp(start, tweenFrom, t.Eased);
			};
			Add(tween);
		}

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
