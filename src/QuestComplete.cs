/*
 * Plays the quest-victory results screen as one coroutine, which the constructor starts. The
 * sequence slides in a results panel over a darkening background and sets the level's Frozen flag.
 * It then shows each player's stats and tallies the remaining HUD gems into a row, adding a gold
 * skull when the run earns it. Finally it records the win in save data, shows the run time, waits
 * for the save to finish and opens the quest-complete pause menu. The tweens write top, bottom and
 * fadeAlpha, and Render reads them every frame to draw the fade and the black panel band.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections;
using System.Collections.Generic;
namespace TowerFall
{
  public class QuestComplete : Entity
  {
    private const int GEM_BONUS = 1000;
    /// <summary>
    /// Top and bottom stay null until Sequence creates them, so Render checks both before drawing
    /// the band between them.
    /// </summary>
    private Image top;
    private Image bottom;
    /// <summary>
    /// Opacity of the full-screen black overlay, raised from 0 to 0.6 by the first fly-in tween.
    /// </summary>
    private float fadeAlpha;
    private QuestRoundLogic quest;
    /// <summary>
    /// Captured once in the constructor, and that single value is used for both the saved hardcore
    /// record and the displayed time text.
    /// </summary>
    private long time;

    public QuestComplete(QuestRoundLogic quest)
      : base(3)
    {
      this.quest = quest;
      this.Depth = 10;
      this.Add(new Coroutine(this.Sequence()));
      this.time = quest.Time;
    }

    public override void Render()
    {
      // Covers the whole 320x240 screen whenever any fade has started.
      if (this.fadeAlpha > 0f)
        Draw.Rect(0.0f, 0.0f, 320f, 240f, Color.Black * this.fadeAlpha);
      // The band is 172 wide, centred on top.X, and runs from top.Y down to bottom.Y, so it
      // stretches as the bottom image drops from 50 to 190.
      if (this.top != null && this.bottom != null)
        Draw.Rect(this.top.X - 86f, this.top.Y, 172f, this.bottom.Y - this.top.Y, Color.Black);
      // Components are drawn after the rectangles, so the images and text appear over the overlay
      // and band.
      base.Render();
    }

    private IEnumerator Sequence()
    {
      // Keeps at most the first two active slots in index order, and every later branch assumes
      // either one or two entries.
      List<int> players = new List<int>();
      for (int i = 0; i < 4; i++)
      {
        if (TFGame.Players[i])
        {
          players.Add(i);
          if (players.Count >= 2)
            break;
        }
      }

      int totalLives = 0;
      for (int i = 0; i < 4; i++)
        totalLives += this.quest.ExtraLives[i];

      // Counts leftover extra lives across all four slots: solo needs 5, otherwise 8, so two
      // players with 3 and 4 (total 7) fall short. The gold skull also requires hardcore mode.
      bool enoughLives;
      if (TFGame.PlayerAmount == 1)
        enoughLives = totalLives >= 5;
      else
        enoughLives = totalLives >= 8;
      bool goldSkull = enoughLives && this.quest.Session.MatchSettings.QuestHardcoreMode;

      // Every panel image starts at Y 400, below the 240-high screen, and the arrow starts off to
      // the right at X 480, so none is visible until its tween runs.
      this.top = new Image(TFGame.MenuAtlas["questResults/top"]);
      this.top.CenterOrigin();
      this.top.X = 160f;
      this.top.Y = 400f;
      this.Add(this.top);

      this.bottom = new Image(TFGame.MenuAtlas["questResults/bottom"]);
      this.bottom.CenterOrigin();
      this.bottom.X = 160f;
      this.bottom.Y = 400f;
      this.Add(this.bottom);

      Image arrow = new Image(TFGame.MenuAtlas["questResults/arrow"]);
      arrow.CenterOrigin();
      arrow.X = 480f;
      arrow.Y = 40f;
      this.Add(arrow);

      Image complete = new Image(TFGame.MenuAtlas["questResults/complete"]);
      complete.CenterOrigin();
      complete.X = 160f;
      complete.Y = 400f;
      this.Add(complete);

      Music.Stop();
      yield return 50;

      // Co-op plays the team victory music, while solo plays the music of that player's chosen
      // archer and alt.
      if (players.Count > 1)
        ArcherData.Teams[0].PlayVictoryMusic();
      else
        ArcherData.Get(TFGame.Characters[players[0]], TFGame.AltSelect[players[0]]).PlayVictoryMusic();
      yield return 10;

      Sounds.sfx_complete1flyin.Play(160f, 1f);
      // Over 30 steps with cube-out easing, top moves 260→20, complete 280→40 and bottom 290→50,
      // while the overlay fades to 0.6. The 60 wait lets the tween finish and then hold.
      Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
      tween.OnUpdate = t =>
      {
        this.top.Y = MathHelper.Lerp(260f, 20f, t.Eased);
        complete.Y = MathHelper.Lerp(280f, 40f, t.Eased);
        this.bottom.Y = MathHelper.Lerp(290f, 50f, t.Eased);
        this.fadeAlpha = MathHelper.Lerp(0.0f, 0.6f, t.Eased);
      };
      this.Add(tween);
      yield return 60;

      Sounds.sfx_complete2arrow.Play(160f, 1f);
      tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 10, true);
      // The wait is only 5, so the arrow is still sliding from 480 to 160 when the level is frozen
      // and the pulse begins.
      tween.OnUpdate = t => arrow.X = MathHelper.Lerp(480f, 160f, t.Eased);
      this.Add(tween);
      yield return 5;

      (this.Scene as Level).Frozen = true;
      tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
      // Scale stays at 1 at both ends and rises by up to 0.2 × UpDown(eased) in between.
      tween.OnUpdate = t => complete.Scale = Vector2.One * (1f + 0.2f * Ease.UpDown(t.Eased));
      this.Add(tween);
      yield return 20;

      Sounds.sfx_complete3drop.Play(160f, 1f);
      tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.BounceOut, 60, true);
      // A bounce-eased drop of the bottom piece from 50 to 190, which also lengthens the black
      // band in Render.
      tween.OnUpdate = this.BottomDropUpdate;
      this.Add(tween);
      yield return 60;

      if (players.Count == 1)
      {
        // A solo player gets a centred column that slides in from the left and plays the stat
        // sounds, with no category highlighted.
        this.Add(new Coroutine(this.ShowPlayerStats(new Vector2(160f, 80f), -1, players[0], true, true, false, false, false)));
      }
      else
      {
        bool[] killsWins = new bool[2];
        bool[] deathsWins = new bool[2];
        bool[] comboWins = new bool[2];
        // Strict comparisons mean a tie wins the category for neither player: with 5 kills each,
        // both killsWins entries are false.
        for (int i = 0; i < 2; i++)
        {
          int me = players[i];
          int other = players[1 - i];
          killsWins[i] = this.quest.EnemyKills[me] > this.quest.EnemyKills[other];
          deathsWins[i] = this.quest.Deaths[me] < this.quest.Deaths[other];
          comboWins[i] = this.quest.BestCombos[me] > this.quest.BestCombos[other];
        }
        for (int i = 0; i < 2; i++)
        {
          int mine = Calc.Count<bool>(true, killsWins[i], deathsWins[i], comboWins[i]);
          int theirs = Calc.Count<bool>(true, killsWins[1 - i], deathsWins[1 - i], comboWins[1 - i]);
          // The crown goes to whoever won at least as many categories, so ties crown both players.
          // For example, if A wins kills, B wins deaths and combo is tied, the score is 1 vs 1 and
          // both get crowns.
          bool crown = mine >= theirs;
          TFGame.CoOpCrowns[players[i]] = crown;
          // Columns sit at x 125 and 195, and the first slides in from the left and the second
          // from the right. Only the first plays sounds, so each cue is heard once.
          Vector2 statsPosition = new Vector2((float) (125 + 70 * i), 80f);
          this.Add(new Coroutine(this.ShowPlayerStats(statsPosition, i == 0 ? -1 : 1, players[i], i == 0, crown, killsWins[i], deathsWins[i], comboWins[i])));
        }
      }
      // Each stats coroutine yields a total of 120, so this wait of 150 lets both finish before
      // the gems start.
      yield return 150;

      float gemY = 140f;
      int gemCount = 0;
      for (int i = 0; i < 4; i++)
        gemCount += this.quest.ExtraLives[i];

      if (gemCount > 0)
      {
        // Centres a row spaced 12 apart. With 5 gems, width 48 gives a start x of 136 and gems at
        // 136, 148 … 184.
        int width = (gemCount - 1) * 12;
        Vector2 gemStart = new Vector2((float) (160 - width / 2), gemY);
        Vector2 gemStep = Vector2.UnitX * 12f;
        int tallied = 0;
        // Tallied keeps counting across all HUDs, so gems from every player form one continuous
        // row. The sound index is clamped so that later gems repeat the last tally sound.
        foreach (QuestPlayerHUD hud in this.quest.PlayerHUDs)
        {
          if (hud == null)
            continue;
          while (hud.HasGems)
          {
            hud.TweenNextGemTo(gemStart + gemStep * (float) tallied, false);
            yield return 10;
            Sounds.sfx_complete5gemTally[Math.Min(tallied, Sounds.sfx_complete5gemTally.Length - 1)].Play(160f, 1f);
            tallied++;
            yield return 10;
          }
        }
      }

      if (goldSkull)
      {
        // The skull gets its own entity added to the scene, on layer 3 with an extreme negative
        // depth. It fades in from transparent while shrinking from 2x to 1x scale.
        Entity skullEntity = new Entity(0);
        skullEntity.LayerIndex = 3;
        skullEntity.Depth = -1000000;
        Image skull = new Image(TFGame.MenuAtlas["questResults/bigGoldSkull"]);
        skull.CenterOrigin();
        skull.Position = new Vector2(160f, gemY + 6f);
        skull.Color = Color.Transparent;
        skullEntity.Add(skull);
        this.Scene.Add<Entity>(skullEntity);
        tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 60, true);
        tween.OnUpdate = t =>
        {
          skull.Color = Color.Lerp(Color.Transparent, Color.White, t.Eased);
          skull.Scale = Vector2.One * MathHelper.Lerp(2f, 1f, t.Eased);
        };
        this.Add(tween);
        Sounds.sfx_complete5aGoldSkull.Play(160f, 1f);
        yield return 60;
      }
      yield return 30;

      // The tower record is chosen by the level system ID's X. Hardcore records the player count,
      // time and whether the lives threshold was met, while normal mode only marks the tower as
      // beaten.
      QuestTowerStats towerStats = SaveData.Instance.Quest.Towers[this.quest.Session.MatchSettings.LevelSystem.ID.X];
      if (this.quest.Session.MatchSettings.QuestHardcoreMode)
        towerStats.BeatHardcore(TFGame.PlayerAmount, this.time, enoughLives);
      else
        towerStats.BeatNormal();
      // The Saver is added right after the record changes, so the save can run while the time is
      // displayed.
      Saver saver = new Saver(false, null);
      this.Scene.Add<Saver>(saver);

      string timeString = TrialsResults.GetTimeString(this.time);
      Color timeColor = Calc.HexToColor("87AFFF");
      OutlineText timeText = new OutlineText(TFGame.Font, "TIME: " + timeString);
      timeText.Color = Color.Transparent;
      timeText.OutlineColor = Color.Transparent;
      timeText.Scale = Vector2.One * 1f;
      this.Add(timeText);
      Sounds.sfx_complete6timeTally.Play(160f, 1f);
      tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 60, true);
      // The text rises from y 180 to 170 as it fades in. The outline alpha is squared, so the
      // outline trails the fill colour.
      tween.OnUpdate = t =>
      {
        timeText.Position = Vector2.Lerp(new Vector2(160f, 180f), new Vector2(160f, 170f), t.Eased);
        timeText.Color = timeColor * t.Eased;
        timeText.OutlineColor = Color.Black * t.Eased * t.Eased;
      };
      this.Add(tween);
      yield return 60;
      yield return 120;

      // Error handling is only enabled after the time display. The loop then polls every step
      // until the save reports Finished, and only then adds the menu.
      saver.CanHandleError = true;
      while (!saver.Finished)
        yield return 0;

      this.Scene.Add<PauseMenu>(new PauseMenu(this.Scene as Level, new Vector2(160f, 210f), PauseMenu.MenuType.QuestComplete, -1));
    }

    /// <summary>
    /// Fades the win portrait to 60% over 120 while the kills, deaths and combo lines appear 30
    /// apart at y offsets 24, 34 and 44. Each line slides 20 in from the side given by addX (−1
    /// from the left, 1 from the right). A won category is tinted yellow, otherwise the line is
    /// white.
    /// </summary>
    private IEnumerator ShowPlayerStats(
      Vector2 position,
      int addX,
      int playerIndex,
      bool sounds,
      bool hasCrown,
      bool killsWin,
      bool deathsWin,
      bool comboWin)
    {
      Color winColor = Calc.HexToColor("FFEE35");
      ArcherData archer = ArcherData.Get(TFGame.Characters[playerIndex], TFGame.AltSelect[playerIndex]);

      Image portrait = new Image(archer.Portraits.Win);
      portrait.Position = position + new Vector2(0.0f, -4f);
      portrait.CenterOrigin();
      portrait.Color = Color.Transparent;
      this.Add(portrait);
      Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 120, true);
      tween.OnUpdate = t => portrait.Color = Color.White * t.Eased * 0.6f;
      this.Add(tween);
      yield return 30;

      if (sounds)
        Sounds.sfx_statscreenKills.Play(160f, 1f);
      Vector2 killsEnd = position + Vector2.UnitY * 24f;
      Vector2 killsStart = killsEnd + Vector2.UnitX * 20f * (float) addX;
      int kills = this.quest.EnemyKills[playerIndex];
      Color killsColor = killsWin ? winColor : Color.White;
      OutlineText killsText = new OutlineText(TFGame.Font, "KILLS: " + kills, killsStart, Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
      killsText.Color = Color.Transparent;
      killsText.OutlineColor = Color.Transparent;
      this.Add(killsText);
      tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
      tween.OnUpdate = t =>
      {
        killsText.Position = Vector2.Lerp(killsStart, killsEnd, t.Eased);
        killsText.Color = killsColor * t.Eased;
        killsText.OutlineColor = Color.Black * t.Eased * t.Eased;
      };
      this.Add(tween);
      yield return 30;

      if (sounds)
        Sounds.sfx_statscreenDeaths.Play(160f, 1f);
      Vector2 deathsEnd = position + Vector2.UnitY * 34f;
      Vector2 deathsStart = deathsEnd + Vector2.UnitX * 20f * (float) addX;
      int deaths = this.quest.Deaths[playerIndex];
      Color deathsColor = deathsWin ? winColor : Color.White;
      OutlineText deathsText = new OutlineText(TFGame.Font, "DEATHS: " + deaths, deathsStart, Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
      deathsText.Color = Color.Transparent;
      deathsText.OutlineColor = Color.Transparent;
      this.Add(deathsText);
      tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
      tween.OnUpdate = t =>
      {
        deathsText.Position = Vector2.Lerp(deathsStart, deathsEnd, t.Eased);
        deathsText.Color = deathsColor * t.Eased;
        deathsText.OutlineColor = Color.Black * t.Eased * t.Eased;
      };
      this.Add(tween);
      yield return 30;

      if (sounds)
        Sounds.sfx_statscreenKills.Play(160f, 1f);
      Vector2 comboEnd = position + Vector2.UnitY * 44f;
      Vector2 comboStart = comboEnd + Vector2.UnitX * 20f * (float) addX;
      int combo = this.quest.BestCombos[playerIndex];
      Color comboColor = comboWin ? winColor : Color.White;
      OutlineText comboText = new OutlineText(TFGame.Font, "COMBO: " + combo, comboStart, Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
      comboText.Color = Color.Transparent;
      comboText.OutlineColor = Color.Transparent;
      this.Add(comboText);
      tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
      tween.OnUpdate = t =>
      {
        comboText.Position = Vector2.Lerp(comboStart, comboEnd, t.Eased);
        comboText.Color = comboColor * t.Eased;
        comboText.OutlineColor = Color.Black * t.Eased * t.Eased;
      };
      this.Add(tween);
      yield return 30;
    }

    /// <summary>
    /// A named method is used instead of a lambda; the drop runs from the bottom's fly-in end
    /// position of 50 down to 190.
    /// </summary>
    private void BottomDropUpdate(Tween t)
    {
      this.bottom.Y = MathHelper.Lerp(50f, 190f, t.Eased);
    }
  }
}
