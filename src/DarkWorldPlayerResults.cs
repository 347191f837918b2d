/*
 * Builds one player's panel on the dark world results screen: a background and win portrait that
 * slide from a start point to a target, then a coroutine that reveals stat lines one by one. With
 * more than one player, the constructor marks each of four stats in which the player leads or ties
 * (most kills, fewest deaths, most revives, most boss hits), adding one to TotalScore for each;
 * those marks color the matching lines. InitWon or InitLost sets the player's crown flag, and
 * InitLost also swaps the background; TweenOut slides the panel back to where it came from.
 */
using System;
using System.Collections;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class DarkWorldPlayerResults : Entity
	{
		/// <summary>
		/// Ranges 0 to 4 and is counted only with more than one player; with one player it stays 0.
		/// </summary>
		public int TotalScore
		{
			get;
			private set;
		}

		DarkWorldSessionState stats;
		int playerIndex;
		Image bg;
		Image portrait;
		Vector2 tweenFrom;
		Vector2 tweenTo;
		bool wonKills;
		bool wonDeaths;
		bool wonBoss;
		bool wonRevives;

		public DarkWorldPlayerResults(DarkWorldSessionState stats, int playerIndex, Vector2 from, Vector2 to)
			: base(3)
		{
			this.stats = stats;
			this.playerIndex = playerIndex;
			// The slide-in tween sets Position from its first update onward.
			Position = to;
			tweenFrom = from;
			tweenTo = to;

			bg = new Image(TFGame.MenuAtlas["versusResults/winnerbg"]);
			bg.CenterOrigin();
			Add(bg);

			var archerData = ArcherData.Get(TFGame.Characters[playerIndex], TFGame.AltSelect[playerIndex]);
			portrait = new Image(archerData.Portraits.Win);
			portrait.CenterOrigin();
			// Places the portrait so its top edge sits 15 pixels below the top edge of the
			// background.
			portrait.Position = bg.Position + (Vector2.UnitY * ((-bg.Height / 2f) + (portrait.Height / 2f) + 15));
			Add(portrait);

			// Tween
			var tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
			tween.OnUpdate = delegate(Tween t) {
				Position = Vector2.Lerp(tweenFrom, tweenTo, t.Eased);
			};
			Add(tween);

			// Coroutine
			Add(new Coroutine(Sequence()));

			// Party stats
			if (TFGame.PlayerAmount > 1)
			{
				// Kills
				int killsTotal = 0;
				// Only active slots of the four count, and ties all win: with kills 5, 5 and 2,
				// both players with 5 get the mark.
				for (int i = 0; i < 4; i++)
					if (TFGame.Players[i])
						killsTotal = Math.Max(killsTotal, stats.EnemyKills[i]);
				wonKills = stats.EnemyKills[playerIndex] == killsTotal;
				if (wonKills) TotalScore += 1;
				// Deaths
				int deathsTotal = int.MaxValue;
				for (int i = 0; i < 4; i++)
					if (TFGame.Players[i])
						deathsTotal = Math.Min(deathsTotal, stats.Deaths[i]);
				wonDeaths = stats.Deaths[playerIndex] == deathsTotal;
				if (wonDeaths) TotalScore += 1;
				// Revives
				killsTotal = 0;
				for (int i = 0; i < 4; i++)
					if (TFGame.Players[i])
						killsTotal = Math.Max(killsTotal, stats.Revives[i]);
				wonRevives = stats.Revives[playerIndex] == killsTotal;
				if (wonRevives) TotalScore += 1;
				// Boss hits
				killsTotal = 0;
				for (int i = 0; i < 4; i++)
					if (TFGame.Players[i])
						killsTotal = Math.Max(killsTotal, stats.BossHits[i]);
				wonBoss = stats.BossHits[playerIndex] == killsTotal;
				if (wonBoss) TotalScore += 1;
			}
		}

		public void InitWon()
		{
			TFGame.CoOpCrowns[playerIndex] = true;
		}

		public void InitLost()
		{
			bg.SwapSubtexture(TFGame.MenuAtlas["versusResults/bg"]);
			TFGame.CoOpCrowns[playerIndex] = false;
		}

		public void TweenOut()
		{
			// Starts from the current position, so it also works when called partway through the
			// slide-in.
			var start = Position;
			var tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 30, true);
			tween.OnUpdate = delegate(Tween t) {
				Position = Vector2.Lerp(start, tweenFrom, t.Eased);
			};
			Add(tween);
		}

		IEnumerator Sequence()
		{
			// Each yield of 30 puts a pause between one stat line and the next.
			yield return 30;

			// KILLS
			{
				// Lines stack 10 pixels apart, starting 10 below the portrait's bottom edge, and
				// each slides in from 20 pixels to the left.
				var end = portrait.Position + (Vector2.UnitY * ((portrait.Height / 2f) + 10));
				var start = end + (Vector2.UnitX * -20);
				var text = new OutlineText(TFGame.Font, "KILLS: " + stats.EnemyKills[playerIndex], start, Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
				// Starts fully transparent so the text does not show before the tween's first
				// update.
				text.Color = Color.Transparent;
				text.OutlineColor = Color.Transparent;
				Add(text);
				var tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
				// The highlight color is used only when this player earned the kills mark.
				var color = wonKills ? QuestDifficultySelect.LegendaryColor : Color.White;
				tween.OnUpdate = delegate(Tween t) {
					text.Position = Vector2.Lerp(start, end, t.Eased);
					text.Color = color * t.Eased;
					// Outline alpha is the square of the eased value, so the outline lags the
					// fill: at 0.5 the fill is half visible and the outline a quarter.
					text.OutlineColor = Color.Black * t.Eased * t.Eased;
				};
				Add(tween);
			}

			yield return 30;

			// DEATHS
			{
				var end = portrait.Position + (Vector2.UnitY * ((portrait.Height / 2f) + 20));
				var start = end + (Vector2.UnitX * -20);
				var text = new OutlineText(TFGame.Font, "DEATHS: " + stats.Deaths[playerIndex], start, Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
				text.Color = Color.Transparent;
				text.OutlineColor = Color.Transparent;
				Add(text);
				var tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
				var color = wonDeaths ? QuestDifficultySelect.LegendaryColor : Color.White;
				tween.OnUpdate = delegate(Tween t) {
					text.Position = Vector2.Lerp(start, end, t.Eased);
					text.Color = color * t.Eased;
					text.OutlineColor = Color.Black * t.Eased * t.Eased;
				};
				Add(tween);
			}

			yield return 30;

			// With several players the third and fourth lines show revives and boss hits; a single
			// player gets best combo on the third line, never highlighted.
			if (TFGame.PlayerAmount > 1)
			{
				// REVIVES
				{
					var end = portrait.Position + (Vector2.UnitY * ((portrait.Height / 2f) + 30));
					var start = end + (Vector2.UnitX * -20);
					var text = new OutlineText(TFGame.Font, "REVIVES: " + stats.Revives[playerIndex], start, Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
					text.Color = Color.Transparent;
					text.OutlineColor = Color.Transparent;
					Add(text);
					var tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
					var color = wonRevives ? QuestDifficultySelect.LegendaryColor : Color.White;
					tween.OnUpdate = delegate(Tween t) {
						text.Position = Vector2.Lerp(start, end, t.Eased);
						text.Color = color * t.Eased;
						text.OutlineColor = Color.Black * t.Eased * t.Eased;
					};
					Add(tween);
				}

				yield return 30;

				// BOSS
				{
					var end = portrait.Position + (Vector2.UnitY * ((portrait.Height / 2f) + 40));
					var start = end + (Vector2.UnitX * -20);
					var text = new OutlineText(TFGame.Font, "BOSS: " + stats.BossHits[playerIndex], start, Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
					text.Color = Color.Transparent;
					text.OutlineColor = Color.Transparent;
					Add(text);
					var tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
					var color = wonBoss ? QuestDifficultySelect.LegendaryColor : Color.White;
					tween.OnUpdate = delegate(Tween t) {
						text.Position = Vector2.Lerp(start, end, t.Eased);
						text.Color = color * t.Eased;
						text.OutlineColor = Color.Black * t.Eased * t.Eased;
					};
					Add(tween);
				}
			}
			else
			{
				// COMBO
				var end = portrait.Position + (Vector2.UnitY * ((portrait.Height / 2f) + 30));
				var start = end + (Vector2.UnitX * -20);
				var text = new OutlineText(TFGame.Font, "COMBO: " + stats.BestCombos[playerIndex], start, Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
				text.Color = Color.Transparent;
				text.OutlineColor = Color.Transparent;
				Add(text);
				var tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
				var color = Color.White;
				tween.OnUpdate = delegate(Tween t) {
					text.Position = Vector2.Lerp(start, end, t.Eased);
					text.Color = color * t.Eased;
					text.OutlineColor = Color.Black * t.Eased * t.Eased;
				};
				Add(tween);
			}
		}
	}
}
