/*
 * Per-player panel of a [PerPlayer] variant, opened from its toggle with Alt. Left and right pick
 * a joined player, confirm turns the variant on or off for that player only, and Back or Alt closes
 * the panel and hands the selection back to the toggle. While it is open, Back cannot leave the
 * variants menu.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class VariantPerPlayer : MenuItem
	{
		private const float Spacing = 36f;

		private VariantToggle toggle;
		private Variant variant;
		private List<int> players;
		private int cursor;
		private Vector2 at;
		private bool closing;
		private MainMenu.MenuState oldBackState;
		private Wiggler wiggler;
		private SineWave sine;

		public VariantPerPlayer(VariantToggle toggle, Vector2 position)
			: base(position)
		{
			this.toggle = toggle;
			variant = toggle.Variant;
			at = position;
			Depth = -1000;

			players = new List<int>();
			for (int i = 0; i < 4; i++)
				if (TFGame.Players[i])
					players.Add(i);

			Add(wiggler = Wiggler.Create(20, 4f));
			Add(sine = new SineWave(60));
		}

		public override void Added()
		{
			base.Added();
			oldBackState = MainMenu.BackState;
			MainMenu.BackState = MainMenu.State;
			Selected = true;
		}

		public override void Update()
		{
			base.Update();
			if (!Selected || closing)
				return;

			if (MenuInput.Back || MenuInput.Alt)
			{
				Sounds.ui_clickBack.Play(160f, 1f);
				Close();
			}
			else if (MenuInput.Left && cursor > 0)
			{
				cursor--;
				Sounds.ui_move1.Play(160f, 1f);
			}
			else if (MenuInput.Right && cursor < players.Count - 1)
			{
				cursor++;
				Sounds.ui_move1.Play(160f, 1f);
			}
		}

		protected override void OnConfirm()
		{
			if (closing || players.Count == 0)
				return;
			int player = players[cursor];
			variant[player] = !variant[player];
			if (variant[player])
				Sounds.ui_subclickOn.Play(160f, 1f);
			else
				Sounds.ui_subclickOff.Play(160f, 1f);
			wiggler.Start();
		}

		private void Close()
		{
			closing = true;
			Selected = false;
			MenuInput.Clear();
			MainMenu.BackState = oldBackState;
			toggle.Selected = true;
			TweenOut();
			Alarm.Set(this, 12, RemoveSelf, Alarm.AlarmMode.Oneshot);
		}

		public override void Render()
		{
			base.Render();
			float width = players.Count * Spacing + 24f;
			MenuPanel.DrawPanel(X - width / 2f, Y - 24f, width, 48f);
			Draw.OutlineTextCentered(TFGame.Font, variant.Title, Position + new Vector2(0f, -14f), Color.White);

			for (int i = 0; i < players.Count; i++)
			{
				int player = players[i];
				Vector2 pos = Position + new Vector2((i - (players.Count - 1) / 2f) * Spacing, 0f);
				Color color = ArcherData.GetColorA(player);
				float scale = (i == cursor) ? 1f + wiggler.Value * 0.2f : 1f;
				Draw.OutlineTextCentered(TFGame.Font, "P" + (player + 1), pos, color, scale);
				Draw.OutlineTextCentered(TFGame.Font, variant[player] ? "ON" : "OFF", pos + new Vector2(0f, 10f), variant[player] ? VariantItem.ActiveSelection : Color.Gray);
				if (i == cursor && Selected)
				{
					float s = 15f + sine.Value;
					Draw.HollowRect(pos.X - s, pos.Y - 7f, s * 2f, 24f, VariantItem.NormalSelection);
				}
			}
		}

		public override void TweenIn()
		{
			Vector2 from = at + new Vector2(-320f, 0f);
			Position = from;
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 12, true);
			tween.OnUpdate = delegate(Tween t)
			{
				Position = Vector2.Lerp(from, at, t.Eased);
			};
			Add(tween);
		}

		public override void TweenOut()
		{
			Vector2 from = Position;
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 12, true);
			tween.OnUpdate = delegate(Tween t)
			{
				Position = Vector2.Lerp(from, at + new Vector2(320f, 0f), t.Eased);
			};
			Add(tween);
		}

		protected override void OnSelect()
		{
		}

		protected override void OnDeselect()
		{
		}
	}
}
