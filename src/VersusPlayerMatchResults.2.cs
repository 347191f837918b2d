/*
 * Builds one player's panel on the versus results screen and animates it. The constructor picks
 * the winner or loser background, portrait, border colour and gem from the session's match stats,
 * placing the portrait near the panel's top. A caller drives it: TweenIn slides the panel in and
 * then nudges it, DoSequence runs a coroutine that reveals the stat lines and awards below the
 * portrait, and TweenOut slides it back to where it started. The coroutine sets Finished as its
 * last step, so other code can poll that flag to know every reveal has been started.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class VersusPlayerMatchResults : HUD
	{
		/// <summary>
		/// Set only as the last step of Sequence; it stays false until all stat lines, awards and
		/// any unlock message have been started.
		/// </summary>
		public bool Finished;
		private Session session;
		private int playerIndex;
		private int characterIndex;
		private Vector2 tweenFrom;
		private Vector2 tweenTo;
		private List<AwardInfo> awards;
		private Image bg;
		private Image portrait;
		private Sprite<string> gem;
		private bool won;
		private VersusMatchResults matchResults;
		private Vector2 particlesAt;
		private Vector2 particlesRange;
		private static readonly Color WinBorder = Calc.HexToColor("FFE23F");
		private static readonly Color LoseBorder = Calc.HexToColor("896B61");

		public VersusPlayerMatchResults(Session session, VersusMatchResults matchResults, int playerIndex, Vector2 tweenFrom, Vector2 tweenTo, List<AwardInfo> awards)
		{
			this.session = session;
			this.matchResults = matchResults;
			this.playerIndex = playerIndex;
			// The panel starts at tweenFrom, so it sits off its final spot until TweenIn runs.
			this.tweenFrom = Position = tweenFrom;
			this.tweenTo = tweenTo;
			this.awards = awards;
			characterIndex = TFGame.Characters[playerIndex];
			won = session.MatchStats[playerIndex].Won;

			bg = new Image(TFGame.MenuAtlas[won ? "versusResults/winnerbg" : "versusResults/bg"]);
			bg.CenterOrigin();
			Add(bg);

			if (won)
				portrait = new Image(TFGame.MenuAtlas["portraits/win" + characterIndex]);
			else
				portrait = new Image(TFGame.MenuAtlas["portraits/lose" + characterIndex]);
			portrait.CenterOrigin();

			// Both images have centred origins, so the portrait's top edge lands at -bg.Height / 2
			// + 15, which is 15 below the background's top edge.
			portrait.Position = bg.Position + Vector2.UnitY * (-bg.Height / 2 + portrait.Height / 2 + 15);
			// The rectangle is 1 larger than the portrait on every side and is added before it, so
			// only a one-unit frame shows around the portrait.
			var border = new DrawRectangle(portrait.X - portrait.Width / 2 - 1, portrait.Y - portrait.Height / 2 - 1, portrait.Width + 2, portrait.Height + 2, won ? WinBorder : LoseBorder);

			Add(border);
			Add(portrait);

			gem = TFGame.MenuSpriteData.GetSpriteString("Gem" + characterIndex);
			if (won)
				gem.Play("on");
			else
				gem.Play("off");
			// The gem sits on the background's top edge. It is hidden from the normal component
			// pass, and Render draws it explicitly after base.Render with an outline, so it
			// appears above the other components.
			gem.Position = -Vector2.UnitY * bg.Height / 2;
			gem.Visible = false;
			Add(gem);

			if (won)
			{
				// Only character indices 0 to 3 set these vectors. Any other index, or a loss,
				// leaves both at zero.
				switch (characterIndex)
				{
					case 0:
						particlesAt = new Vector2(21, 11);
						particlesRange = new Vector2(11, 7);
						break;
					case 1:
						particlesAt = new Vector2(29, 8);
						particlesRange = new Vector2(14, 6);
						break;
					case 2:
						particlesAt = new Vector2(29, 10);
						particlesRange = new Vector2(10, 8);
						break;
					case 3:
						particlesAt = new Vector2(25, 14);
						particlesRange = new Vector2(15, 6);
						break;
				}
			}
		}

		public void TweenIn()
		{
			var tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
			tween.OnUpdate = delegate(Tween t)
			{
				Position = Vector2.Lerp(tweenFrom, tweenTo, t.Eased);
			};
			tween.OnComplete = delegate(Tween t) 
			{
				// After the slide-in completes and a further delay of 30, a second tween settles
				// the panel.
				Alarm.Set(this, 30, delegate()
				{	
					Vector2 start = tweenTo;
					// Winners rise 4 and losers sink 4 from tweenTo. Positions here are rounded,
					// while the first slide uses unrounded positions.
					Vector2 end = tweenTo + Vector2.UnitY * 4 * (won ? -1 : 1);
					
					var tween2 = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
					tween2.OnUpdate = delegate(Tween ttt)
					{
						Position = Calc.Round(Vector2.Lerp(start, end, ttt.Eased));
					};
					Add(tween2);
				});
			};
			Add(tween);
		}

		public void TweenOut()
		{
			// Starting from the current Position rather than tweenTo means the slide-out still
			// begins from wherever the panel is if the settle tween has moved it.
			Vector2 start = Position;
			var tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 30, true);
			tween.OnUpdate = delegate(Tween t)
			{
				Position = Vector2.Lerp(start, tweenFrom, t.Eased);
			};
			Add(tween);
		}

		public void DoSequence()
		{
			Add(new Coroutine(Sequence()));
		}

		public override void Render()
		{
			base.Render();

			gem.DrawOutline();
			gem.Render();
		}

		private IEnumerator Sequence()
		{
			// Each wait of 30 matches the 30-length tween of the line before it, so each stat line
			// finishes sliding in before the next appears.
			yield return 30;

			OutlineText killsText;
			Vector2 start, end;
			// Stat lines stack 10 apart below the portrait's bottom edge (at +10, +20 and +30),
			// and each slides in from 20 to the left.
			end = portrait.Position + Vector2.UnitY * (portrait.Height / 2 + 10);
			start = end + Vector2.UnitX * -20;
			string kills = "KILLS: " + session.MatchStats[playerIndex].Kills.Kills;
			killsText = new OutlineText(TFGame.Font, kills, start, Monocle.Text.HorizontalAlign.Center, Monocle.Text.VerticalAlign.Center);
			killsText.Color = Color.Transparent;
			killsText.OutlineColor = Color.Transparent;

			Add(killsText);
			var tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
			tween.OnUpdate = delegate(Tween t)
			{
				killsText.Position = Vector2.Lerp(start, end, t.Eased);
				killsText.Color = Color.White * t.Eased;
				// The outline fades in quadratically, so it trails the text. At an eased value of
				// 0.5, the text alpha is 0.5 and the outline alpha is 0.25.
				killsText.OutlineColor = Color.Black * t.Eased * t.Eased;
			};
			Add(tween);

			yield return 30;

			OutlineText deathsText;
			Vector2 deathsStart, deathsEnd;
			deathsEnd = portrait.Position + Vector2.UnitY * (portrait.Height / 2 + 20);
			deathsStart = deathsEnd + Vector2.UnitX * -20;
			// Environmental deaths are subtracted here and counted on the SELF or TEAM line
			// instead.
			ulong deaths = session.MatchStats[playerIndex].Deaths.Total - session.MatchStats[playerIndex].Deaths.Environment;
			string deathsStringText = "DEATHS: " + deaths;
			deathsText = new OutlineText(TFGame.Font, deathsStringText, deathsStart, Monocle.Text.HorizontalAlign.Center, Monocle.Text.VerticalAlign.Center);
			deathsText.Color = Color.Transparent;
			deathsText.OutlineColor = Color.Transparent;

			Add(deathsText);
			tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
			tween.OnUpdate = delegate(Tween t)
			{
				deathsText.Position = Vector2.Lerp(deathsStart, deathsEnd, t.Eased);
				deathsText.Color = Color.White * t.Eased;
				deathsText.OutlineColor = Color.Black * t.Eased * t.Eased;
			};
			Add(tween);

			yield return 30;

			OutlineText selfText;
			Vector2 selfStart, selfEnd;
			selfEnd = portrait.Position + Vector2.UnitY * (portrait.Height / 2 + 30);
			selfStart = selfEnd + Vector2.UnitX * -20;
			string selfStringText;
			if (Level.Session.MatchSettings.TeamMode)
			{
				// In team mode the line adds self kills, team kills and environmental deaths. For
				// example, 1 + 2 + 3 shows "TEAM: 6".
				ulong selfKills = session.MatchStats[playerIndex].Kills.SelfKills + session.MatchStats[playerIndex].Kills.TeamKills + session.MatchStats[playerIndex].Deaths.Environment;
				selfStringText = "TEAM: " + selfKills;
				selfText = new OutlineText(TFGame.Font, selfStringText, selfStart, Monocle.Text.HorizontalAlign.Center, Monocle.Text.VerticalAlign.Center);
			}
			else
			{
				ulong deathsBySelf = session.MatchStats[playerIndex].Deaths.SelfKills + session.MatchStats[playerIndex].Deaths.Environment;
				selfStringText = "SELF: " + deathsBySelf;
				selfText = new OutlineText(TFGame.Font, selfStringText, selfStart, Monocle.Text.HorizontalAlign.Center, Monocle.Text.VerticalAlign.Center);
			}

			selfText.Color = Color.Transparent;
			selfText.OutlineColor = Color.Transparent;

			Add(selfText);
			tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
			tween.OnUpdate = delegate(Tween t)
			{
				selfText.Position = Vector2.Lerp(selfStart, selfEnd, t.Eased);
				selfText.Color = Color.White * t.Eased;
				selfText.OutlineColor = Color.Black * t.Eased * t.Eased;
			};
			Add(tween);

			yield return 30;

			for (int i = 0; i < awards.Count; i++)
			{
				AwardInfo awardInfo = awards[i];

				// Award rows start 46 below the portrait's bottom edge and are 30 apart: i = 0
				// gives 46, i = 1 gives 76 and i = 2 gives 106. The name text sits 10 below its
				// icon.
				Vector2 iconEnd = portrait.Position + Vector2.UnitY * (portrait.Height / 2 + 46 + (i * 30));
				Vector2 iconStart = iconEnd + Vector2.UnitX * -20;
				Vector2 textEnd = iconEnd + Vector2.UnitY * 10;
				Vector2 textStart = textEnd + Vector2.UnitX * -20;

				// The argument is true only for awards after the first when HasBoughtGame is
				// false.
				Sprite<int> icon = awardInfo.GetSprite(OuyaPurchaseData.HasBoughtGame == false && i > 0);
				icon.CenterOrigin();
				icon.Position = iconStart;
				icon.Scale = Vector2.One * 1.5f;
				icon.Color = Color.Transparent;
				icon.Play(0);

				int anim = 0;
				// Each time a non-looping animation ends, the next index is played. The chain
				// stops advancing once a looping animation is reached.
				icon.OnAnimationComplete = delegate(Sprite<int> s)
				{
					if (!icon.Looping)
					{
						icon.Play(++anim);
					}
				};
				Add(icon);

				String[] drawStrings = awardInfo.GetDrawName(TFGame.Characters[playerIndex]);
				OutlineText[] texts = new OutlineText[drawStrings.Length];
				for (int j = 0; j < drawStrings.Length; j++)
				{
					OutlineText drawText = new OutlineText(TFGame.Font, drawStrings[j], textStart, Monocle.Text.HorizontalAlign.Center, Monocle.Text.VerticalAlign.Center);
					drawText.Color = Color.Transparent;
					drawText.OutlineColor = Color.Transparent;
					Add(drawText);
					texts[j] = drawText;
				}

				tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
				tween.OnUpdate = delegate(Tween t)
				{
					icon.Color = Color.White * t.Eased;
					icon.Rotation = MathHelper.Lerp(-20 * Calc.D2R, 0, t.Eased);
					icon.Position = Vector2.Lerp(iconStart, iconEnd, t.Eased);
				};
				// The icon first fades in, rotates from -20 degrees to 0 and slides into place
				// over 20. After that, a second 20-length tween shrinks it from 1.5 to 1 and
				// reveals its text.
				tween.OnComplete = delegate(Tween t)
				{
					Tween t2 = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 20, true);
					t2.OnUpdate = delegate(Tween tt)
					{
						icon.Scale = Vector2.One * MathHelper.Lerp(1.5f, 1, tt.Eased);
						// Name text is revealed for the first award always, and for the others
						// only when HasBoughtGame is true. Otherwise those texts stay transparent.
						if (OuyaPurchaseData.HasBoughtGame || i == 0)
						{
							for (int j = 0; j < texts.Length; j++)
							{
								// Multi-line award names are stacked 6 apart below textEnd.
								texts[j].Position = Vector2.Lerp(textStart, textEnd, tt.Eased) + Vector2.UnitY * 6 * j;
								texts[j].Color = Color.White * tt.Eased;
								texts[j].OutlineColor = Color.Black * t.Eased * tt.Eased;
							}
						}
					};
					Add(t2);
				};
				Add(tween);

				// Each of the first two awards gets its own sound, and every award from the third
				// on reuses the third sound.
				if (i == 0)
					Sounds.sfx_statscreenReward1.Play(X, 1);
				else if (i == 1)
					Sounds.sfx_statscreenReward2.Play(X, 1);
				else
					Sounds.sfx_statscreenReward3.Play(X, 1);

				// The wait of 40 covers both 20-length tweens before the next award begins.
				yield return 40;
			}

			// The unlock message appears only when at least one award's text was left hidden, that
			// is, when more than one award exists and HasBoughtGame is false.
			if (!OuyaPurchaseData.HasBoughtGame && awards.Count > 1)
			{
				string[] buyText = new[] { "UNLOCK FULL", "GAME FOR", "MORE AWARDS!" };
				for (int i = 0; i < buyText.Length; i++)
				{
					// The message lines sit 86, 92 and 98 below the portrait's bottom edge, and
					// each starts 10 after the previous one.
					Vector2 textEnd = portrait.Position + Vector2.UnitY * (portrait.Height / 2 + 86 + (6 * i));
					Vector2 textStart = textEnd + Vector2.UnitX * -20;
					OutlineText draw = new OutlineText(TFGame.Font, buyText[i]);
					draw.Color = Color.Transparent;
					draw.OutlineColor = Color.Transparent;
					Add(draw);

					Tween tween3 = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
					tween3.OnUpdate = delegate(Tween t)
					{
						draw.Position = Vector2.Lerp(textStart, textEnd, t.Eased);
						draw.Color = Color.White * t.Eased;
						draw.OutlineColor = Color.Black * t.Eased * t.Eased;
					};
					Add(tween3);
					yield return 10;
				}
			}

			Finished = true;
		}
	}
}
