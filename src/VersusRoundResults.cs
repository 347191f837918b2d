/*
 * Between-round versus scoreboard. It freezes the level, darkens it and shows one row per player
 * (or per team) with a skull for each point, faded places up to the goal and a crown for the side
 * alone in the lead. The round's events are then played in order, each adding or taking a point or
 * moving the crowns with its sound. Afterwards confirm starts the next round, or, when the match is
 * won, brings in the match results (back returns here from there); alt rewinds the instant replay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class VersusRoundResults : HUD
	{
		private const int ROW_SEP = 20;
		private const int TWEEN_TIME = 30;
		private const int EVENT_TIME = 20;
		private const float MAX_FADE = 0.8f;

		private class Row
		{
			public float Y;
			public string Label;
			public Color Color;
			public int Showing;
			public float[] Scales;
			public float[] TargetScales;
			public bool Crown;
			public float CrownScale;
		}

		private Session session;
		private List<EventLog> events;
		private Row[] rows;
		private Sprite<int> icon;
		private Subtexture crown;
		private int iconSep;
		private float iconsX;
		private float fade;
		private bool finished;
		private bool tweenedOut;
		private bool tweening;
		private VersusMatchResults matchResults;

		public VersusRoundResults(Session session, List<EventLog> events)
		{
			this.session = session;
			this.events = events;
			icon = DeathSkull.GetSprite();
			crown = TFGame.Atlas["versus/crown"];
			iconSep = icon.Width + 2;
			int goal = session.MatchSettings.GoalScore;
			iconsX = 160 - goal * iconSep / 2 + iconSep / 2 + 12;

			rows = new Row[session.Scores.Length];
			int count = 0;
			for (int i = 0; i < rows.Length; i++)
				if (session.MatchSettings.TeamMode || TFGame.Players[i])
					count++;
			int highest = 0;
			for (int i = 0; i < rows.Length; i++)
			{
				if (!session.MatchSettings.TeamMode && !TFGame.Players[i])
					continue;
				Row row = new Row();
				row.Showing = session.OldScores[i];
				row.Scales = new float[Math.Max(goal, row.Showing) + events.Count];
				row.TargetScales = new float[row.Scales.Length];
				for (int j = 0; j < row.Showing; j++)
					row.Scales[j] = row.TargetScales[j] = 1f;
				if (session.MatchSettings.TeamMode)
				{
					row.Label = i == 0 ? "BLUE" : "RED";
					row.Color = ArcherData.Teams[i].ColorA;
				}
				else
				{
					row.Label = "P" + (i + 1);
					row.Color = ArcherData.GetColorA(i);
				}
				rows[i] = row;
				highest = Math.Max(highest, row.Showing);
			}

			// Rows top to bottom in index order; the crown of the round start goes to a side alone
			// in the lead.
			int k = 0;
			int leaders = 0;
			foreach (Row row in rows)
			{
				if (row == null)
					continue;
				row.Y = 120 - (count - 1) * ROW_SEP / 2f + ROW_SEP * k++;
				if (row.Showing == highest)
					leaders++;
			}
			foreach (Row row in rows)
				if (row != null && leaders == 1 && row.Showing == highest && highest > 0)
					row.Crown = true;
			foreach (Row row in rows)
				if (row != null)
					row.CrownScale = row.Crown ? 1f : 0f;

			Add(new Coroutine(Sequence()));
		}

		public override void Added()
		{
			base.Added();
			Level.Frozen = true;
			Level.CancelSlowMo();
		}

		private IEnumerator Sequence()
		{
			while (fade < MAX_FADE)
			{
				fade = Math.Min(MAX_FADE, fade + 0.05f * Engine.TimeMult);
				yield return null;
			}
			yield return 10;
			foreach (EventLog e in events)
				yield return e.Sequence(this);
			yield return EVENT_TIME;

			if (session.GetWinner() != -1)
			{
				session.OnEnd();
				yield return TWEEN_TIME;
				matchResults = new VersusMatchResults(session, this);
				Level.Add(matchResults);
				TweenOut();
				matchResults.TweenIn();
			}
			finished = true;
		}

		public IEnumerator GainPoint(int scoreIndex)
		{
			Row row = rows[scoreIndex];
			row.Scales[row.Showing] = 1.4f;
			row.TargetScales[row.Showing] = 1f;
			row.Showing++;
			Sounds.sfx_multiSkullEarned.Play(160f);
			yield return EVENT_TIME;
		}

		public IEnumerator LosePoint(int scoreIndex)
		{
			Row row = rows[scoreIndex];
			if (row.Showing > 0)
			{
				row.Showing--;
				row.TargetScales[row.Showing] = 0f;
			}
			Sounds.sfx_multiSkullNegative.Play(160f);
			yield return EVENT_TIME;
		}

		public IEnumerator SetCrowns(bool[] hasCrown)
		{
			bool gained = false;
			for (int i = 0; i < rows.Length; i++)
			{
				if (rows[i] == null)
					continue;
				gained |= hasCrown[i] && !rows[i].Crown;
				rows[i].Crown = hasCrown[i];
			}
			if (gained)
				Sounds.sfx_multiCrownEarned.Play(160f);
			yield return EVENT_TIME;
		}

		public void TweenIn()
		{
			Slide(0f, false);
		}

		public void TweenOut()
		{
			Slide(-240f, true);
		}

		private void Slide(float toY, bool outOfView)
		{
			tweening = true;
			tweenedOut = outOfView;
			float fromY = Y;
			Tween.Set(this, TWEEN_TIME, Ease.CubeInOut, (t) => Y = MathHelper.Lerp(fromY, toY, t.Eased)).OnComplete = (t) => tweening = false;
		}

		public override void Update()
		{
			base.Update();
			foreach (Row row in rows)
			{
				if (row == null)
					continue;
				for (int j = 0; j < row.Scales.Length; j++)
					row.Scales[j] = Calc.Approach(row.Scales[j], row.TargetScales[j], 0.05f * Engine.TimeMult);
				row.CrownScale = Calc.Approach(row.CrownScale, row.Crown ? 1f : 0f, 0.1f * Engine.TimeMult);
			}

			if (!finished || tweenedOut || tweening)
				return;
			if (MenuInput.Alt && Level.ReplayRecorder != null && Level.ReplayRecorder.Data != null)
				GotoReplay();
			else if (MenuInput.ConfirmOrStart)
			{
				if (matchResults != null)
				{
					TweenOut();
					matchResults.TweenIn();
				}
				else
					session.GotoNextRound();
			}
		}

		private void GotoReplay()
		{
			Visible = Active = false;
			Level.ReplayViewer.Watch(Level.ReplayRecorder, ReplayViewer.ReplayType.Rewind, ReplayFinish);
		}

		private void ReplayFinish()
		{
			Visible = Active = true;
			Level.Frozen = true;
			Level.CancelSlowMo();
		}

		public override void Render()
		{
			Draw.Rect(0f, 0f, 320f, 240f, Color.Black * fade);
			int goal = session.MatchSettings.GoalScore;
			foreach (Row row in rows)
			{
				if (row == null)
					continue;
				Vector2 at = Position + new Vector2(iconsX, row.Y);
				Draw.OutlineTextJustify(TFGame.Font, row.Label, at + new Vector2(-iconSep, 0f), row.Color, Color.Black, new Vector2(1f, 0.5f));
				int places = goal;
				for (int j = 0; j < row.Scales.Length; j++)
				{
					icon.Position = at + Vector2.UnitX * iconSep * j;
					if (row.Scales[j] > 0f)
					{
						icon.Scale = Vector2.One * row.Scales[j];
						icon.Color = Color.White;
						icon.DrawOutline();
						icon.Render();
						places = Math.Max(places, j + 1);
					}
					else if (j < goal)
					{
						icon.Scale = Vector2.One;
						icon.Color = Color.White * 0.25f;
						icon.Render();
					}
				}
				if (row.CrownScale > 0f)
					Draw.TextureCentered(crown, at + Vector2.UnitX * (iconSep * places + 4), Color.White, row.CrownScale);
			}

			if (finished && !tweenedOut && !tweening)
			{
				string next = matchResults != null ? "CONFIRM - MATCH RESULTS" : "CONFIRM - CONTINUE";
				Draw.OutlineTextCentered(TFGame.Font, next, new Vector2(160f, 200f), Color.White);
				if (Level.ReplayRecorder != null && Level.ReplayRecorder.Data != null)
					Draw.OutlineTextCentered(TFGame.Font, "ALT - INSTANT REPLAY", new Vector2(160f, 215f), Color.White);
			}
			base.Render();
		}
	}
}
