/*
 * A results overlay between versus rounds that animates each score row from its old value to its
 * new one and crowns the leader. The constructor builds one CoinTicks row per score slot, plus
 * crown images and player labels. It then queues a timeline on the scheduler: four fades, one coin
 * tick per unit of the largest score change, a crown update and Finish. CoinTick moves each row
 * one step toward its score, UpdateCrowns sets crown targets that Update eases toward, and once
 * finished Update reads menu input to continue or replay.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class VersusResults : HUD
	{
		/// <summary>
		/// One row of score icons: Scales holds each slot's drawn size, TargetScales the size it
		/// eases to, and Showing the number of filled slots. Being a struct, it changes only
		/// through the array element, as the outer code uses it.
		/// </summary>
		private struct CoinTicks
		{
			public Sprite<int> CoinSprite;

			public int CoinSep;

			public Vector2 Position;

			public float[] Scales;

			public float[] TargetScales;

			public int Showing;

			public int Goal;

			public CoinTicks(Sprite<int> coinSprite, int coinSep, Vector2 position, int startAmount, int goal, int max)
			{
				// Arrays are sized to the larger of goal and score so a score above the goal still
				// has slots; goal 5 with score 7 gives 7.
				max = Math.Max(goal, max);
				this.CoinSprite = coinSprite;
				this.CoinSep = coinSep;
				this.Position = position;
				this.Scales = new float[max];
				this.TargetScales = new float[max];
				this.Showing = startAmount;
				this.Goal = goal;
				for (int i = 0; i < this.Showing; i++)
				{
					this.Scales[i] = (this.TargetScales[i] = 1f);
				}
			}

			public void Add()
			{
				this.Showing++;
				this.TargetScales[this.Showing - 1] = 1f;
				this.Scales[this.Showing - 1] = 1.4f;
			}

			public void Remove()
			{
				// Only the target is zeroed, so the icon shrinks over later updates rather than
				// vanishing.
				this.Showing--;
				this.TargetScales[this.Showing] = 0f;
			}

			public void Update()
			{
				for (int i = 0; i < this.Scales.Length; i++)
				{
					this.Scales[i] = Calc.Approach(this.Scales[i], this.TargetScales[i], 0.05f);
				}
			}

			public void Render()
			{
				// Slots are drawn until the first one whose scale has reached zero. The remaining
				// slots up to Goal are drawn at quarter opacity from the sprite's first frame as
				// placeholders.
				int i = 0;
				while (i < this.Scales.Length)
				{
					if (this.Scales[i] == 0f)
					{
						break;
					}
					this.CoinSprite.Position = this.Position + Vector2.UnitX * (float)this.CoinSep * (float)i;
					this.CoinSprite.Scale = new Vector2(this.Scales[i]);
					this.CoinSprite.Render();
					i++;
				}
				while (i < this.Goal)
				{
					Vector2 position = this.Position + Vector2.UnitX * (float)this.CoinSep * (float)i;
					Draw.Texture(this.CoinSprite.Texture, this.CoinSprite.FrameRects[0], position - this.CoinSprite.Origin, Color.White * 0.25f);
					i++;
				}
			}
		}

		private const int P_TEXT_SEP = 25;

		private Session session;

		private Scheduler scheduler;

		private bool finished;

		private bool canReturnToMenu;

		private float fadeAlpha;

		private Sprite<int> coinSprite;

		private Image[] crowns;

		private float[] crownTargets;

		private VersusResults.CoinTicks[] coinTicks;

		public VersusResults(Session session)
		{
			this.session = session;
			int num;
			// num is the horizontal spacing per icon: 12 for skulls, 10 otherwise.
			if (session.MatchSettings.Mode == MatchSettings.MatchModes.Skulls)
			{
				this.coinSprite = DeathSkull.GetSprite();
				num = 12;
			}
			else
			{
				this.coinSprite = IdolPickup.GetSprite();
				num = 10;
			}
			this.coinSprite.Visible = false;
			base.Add(this.coinSprite);
			int maxTeamSize = session.MatchSettings.GetMaxTeamSize();
			// num2 is the row width, made of the goal icons plus 25 per label. num3 centres it on
			// x=160 and shifts it right past the labels. Goal 10, spacing 10 and team size 1 give
			// width 125 and start 160 - 62 + 25 = 123.
			int num2 = session.MatchSettings.GoalScore * num + 25 * maxTeamSize;
			int num3 = 160 - num2 / 2 + 25 * maxTeamSize;
			this.coinTicks = new VersusResults.CoinTicks[session.Scores.Length];
			for (int i = 0; i < this.coinTicks.Length; i++)
			{
				// Rows exist only for present players, or for every slot in team mode. Other
				// entries stay default with null arrays, and Update and Render skip them with the
				// same check.
				if (session.MatchSettings.TeamMode || Game.Players[i])
				{
					this.coinTicks[i] = new VersusResults.CoinTicks(this.coinSprite, num, new Vector2((float)num3, (float)(80 + i * 20)), session.OldScores[i], session.MatchSettings.GoalScore, session.Scores[i]);
				}
			}
			this.crowns = new Image[session.Scores.Length];
			this.crownTargets = new float[session.Scores.Length];
			for (int j = 0; j < session.Scores.Length; j++)
			{
				this.crowns[j] = new Image(Game.Atlas["versus/crown"], null);
				this.crowns[j].CenterOrigin();
				// Crowns sit 5 pixels right of the row width, starting at zero scale.
				this.crowns[j].Position = new Vector2((float)(160 + num2 / 2 + 5), (float)(80 + j * 20));
				this.crowns[j].Scale = Vector2.Zero;
				base.Add(this.crowns[j]);
			}
			this.UpdateCrowns(false);
			int num4 = num3 - 12;
			// array counts labels already placed in each team score slot, with room for two.
			// Players run from 4 down to 1, so each later label in a team steps 25 pixels further
			// left.
			int[] array = new int[2];
			for (int k = 3; k >= 0; k--)
			{
				if (Game.Players[k])
				{
					string @string = "P" + (k + 1);
					Vector2 position;
					if (session.MatchSettings.TeamMode)
					{
						int scoreIndex = session.GetScoreIndex(k);
						position = new Vector2((float)(num4 - array[scoreIndex] * 25), (float)(81 + scoreIndex * 20));
						array[scoreIndex]++;
					}
					else
					{
						position = new Vector2((float)num4, (float)(81 + k * 20));
					}
					Text component = new Text(Game.Font, @string, position, Player.Colors[k], Text.HorizontalAlign.Right, Text.VerticalAlign.Middle)
					{
						Scale = Vector2.One * 2f
					};
					base.Add(component);
				}
			}
			int num5 = 0;
			for (int l = 0; l < session.Scores.Length; l++)
			{
				// The number of ticks equals the largest absolute change, so every row reaches its
				// score; changes of +1 and -2 need two ticks.
				num5 = Math.Max(num5, Math.Abs(session.Scores[l] - session.OldScores[l]));
			}
			base.Add(this.scheduler = new Scheduler());
			// Four fades of 0.2 each, spaced 8 apart, bring the backdrop alpha to 0.8.
			this.scheduler.RelativeSchedule(new Action(this.Fade), 8);
			this.scheduler.RelativeSchedule(new Action(this.Fade), 8);
			this.scheduler.RelativeSchedule(new Action(this.Fade), 8);
			this.scheduler.RelativeSchedule(new Action(this.Fade), 8);
			this.scheduler.RelativePad();
			for (int m = 0; m < num5; m++)
			{
				this.scheduler.RelativeSchedule(new Action(this.CoinTick), 30);
			}
			this.scheduler.RelativeSchedule(delegate
			{
				this.UpdateCrowns(true);
			}, 30);
			this.scheduler.RelativeSchedule(new Action(this.Finish), 30);
		}

		/// <summary>
		/// Crowns appear only when the top count is strictly ahead of at least one counted row. If
		/// all counted rows are level, every target is zero, and rows of absent players are ignored
		/// outside team mode. With tween, a sound plays if any target rose and Update does the
		/// scaling; without it, scales jump straight to the targets.
		/// </summary>
		private void UpdateCrowns(bool tween)
		{
			int num = 0;
			for (int i = 0; i < this.coinTicks.Length; i++)
			{
				num = Math.Max(num, this.coinTicks[i].Showing);
			}
			bool flag = false;
			for (int j = 0; j < this.coinTicks.Length; j++)
			{
				if (this.coinTicks[j].Showing < num)
				{
					if (!Game.Players[j])
					{
						if (!this.session.MatchSettings.TeamMode)
						{
							continue;
						}
					}
					flag = true;
				}
			}
			float[] array = new float[this.crownTargets.Length];
			for (int k = 0; k < this.crownTargets.Length; k++)
			{
				array[k] = this.crownTargets[k];
			}
			if (flag)
			{
				for (int l = 0; l < this.coinTicks.Length; l++)
				{
					this.crownTargets[l] = (float)((this.coinTicks[l].Showing == num) ? 1 : 0);
				}
			}
			else
			{
				for (int m = 0; m < this.coinTicks.Length; m++)
				{
					this.crownTargets[m] = 0f;
				}
			}
			if (tween)
			{
				bool flag2 = false;
				for (int n = 0; n < this.crownTargets.Length; n++)
				{
					if (this.crownTargets[n] > array[n])
					{
						flag2 = true;
						break;
					}
				}
				if (flag2)
				{
					Sounds.sfx_multiCrownEarned.Play(160f, 1f);
				}
			}
			else
			{
				for (int num2 = 0; num2 < this.coinTicks.Length; num2++)
				{
					this.crowns[num2].Scale = Vector2.One * this.crownTargets[num2];
				}
			}
		}

		public override void Added()
		{
			base.Added();
			// These steps freeze play under the overlay, and ReplayFinish repeats them after a
			// replay.
			this.Level.Frozen = true;
			this.Level.CancelSlowMo();
			Audio.Stop();
			ScreenEffects.Reset();
		}

		public override void Update()
		{
			base.Update();
			for (int i = 0; i < this.crowns.Length; i++)
			{
				this.crowns[i].Scale = Calc.Approach(this.crowns[i].Scale, Vector2.One * this.crownTargets[i], 0.2f);
			}
			for (int j = 0; j < this.coinTicks.Length; j++)
			{
				if (Game.Players[j] || this.session.MatchSettings.TeamMode)
				{
					this.coinTicks[j].Update();
				}
			}
			// After Finish, confirm opens the match-end pause menu if the match has a winner, or
			// otherwise starts the next round. Alt hides this overlay and plays a rewind replay.
			if (this.finished)
			{
				if (this.canReturnToMenu)
				{
					if (MenuInput.Start || MenuInput.Confirm)
					{
						this.Level.Paused = true;
						this.Level.Add(new PauseMenu(this.Level, new Vector2(160f, 200f), PauseMenu.MenuType.MatchEnd));
						return;
					}
					if (MenuInput.Alt)
					{
						this.GotoReplay();
						return;
					}
				}
				else
				{
					if (MenuInput.Start || MenuInput.Confirm)
					{
						this.session.GotoNextRound();
						return;
					}
					if (MenuInput.Alt)
					{
						this.GotoReplay();
					}
				}
			}
		}

		private void GotoReplay()
		{
			// The overlay stays hidden and inactive during the replay, and ReplayFinish is the
			// callback that restores it.
			this.Visible = (this.Active = false);
			this.Level.ReplayViewer.Watch(this.Level.ReplayRecorder, ReplayViewer.ReplayType.Rewind, new Action(this.ReplayFinish));
		}

		private void ReplayFinish()
		{
			this.Visible = (this.Active = true);
			this.Level.Frozen = true;
			this.Level.CancelSlowMo();
			Audio.Stop();
			ScreenEffects.Reset();
		}

		private void CoinTick()
		{
			// flag and flag2 let the gain and loss sounds play at most once per tick, however many
			// rows change.
			bool flag = true;
			bool flag2 = true;
			for (int i = 0; i < this.coinTicks.Length; i++)
			{
				if (this.coinTicks[i].Showing < this.session.Scores[i])
				{
					if (flag)
					{
						if (this.session.MatchSettings.Mode == MatchSettings.MatchModes.Skulls)
						{
							Sounds.sfx_multiSkullEarned.Play(160f, 1f);
						}
						else
						{
							Sounds.sfx_multiCoinEarned.Play(160f, 1f);
						}
						flag = false;
					}
					this.coinTicks[i].Add();
				}
				else if (this.coinTicks[i].Showing > this.session.Scores[i])
				{
					if (flag2)
					{
						Sounds.sfx_multiSkullNegative.Play(160f, 1f);
						flag2 = false;
					}
					this.coinTicks[i].Remove();
				}
			}
		}

		public override void Render()
		{
			Draw.Rect(0f, 0f, 320f, 240f, Color.Black * this.fadeAlpha);
			base.Render();
			for (int i = 0; i < this.coinTicks.Length; i++)
			{
				if (Game.Players[i] || this.session.MatchSettings.TeamMode)
				{
					this.coinTicks[i].Render();
				}
			}
			if (this.finished)
			{
				Draw.TextCentered(Game.Font, "A/C - CONTINUE", new Vector2(160f, 200f), Color.White);
				Draw.TextCentered(Game.Font, "RT/SHIFT - INSTANT REPLAY", new Vector2(160f, 215f), Color.White);
			}
		}

		private void Fade()
		{
			this.fadeAlpha += 0.2f;
		}

		private void Finish()
		{
			this.finished = true;
			int winner = this.session.GetWinner();
			// A winner of -1 leaves the match running. Any other value runs the session end
			// handling, and continuing then opens the match-end menu.
			if (winner != -1)
			{
				this.session.OnEnd();
				this.canReturnToMenu = true;
			}
		}
	}
}
