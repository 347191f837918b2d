/*
 * Runs a quest tower's waves. It opens a portal for every Spawner of the level, shows the tower
 * title (skipped on a restart), starts the round, then plays each wave: optional treasure, the
 * wave banner, the wave's steps, and a wait until every enemy is dead. After the last wave it
 * hands over to QuestComplete. The king reaper boss calls back through SpawnEnemyAt,
 * TotalEnemies and ForceCancelPortals.
 *
 * Wave data: Levels/Quest/<name>data.xml (QuestLevelData.DataPath), root <quest>:
 *   <quest>
 *     <normal>                         waves for normal mode
 *       <wave treasure="1">            treasure = chests dropped before the wave (default 0)
 *         <spawn portal="BotLeft">Slime</spawn>
 *         <spawn>Bat</spawn>           no portal: a random one, not the previous one
 *         <wait>60</wait>              frames
 *         <clear/>                     wait until every enemy is dead
 *       </wave>
 *       <wave gauntlet="20">           repeats its steps until 20 enemies were spawned
 *         <spawn>Skeleton</spawn><wait>90</wait>
 *       </wave>
 *       <wave><reaper difficulty="0"/></wave>   king reaper boss (0-4); the level's KingIntro
 *     </normal>                                  turns into it the first time
 *     <hardcore>...</hardcore>         optional, same form; normal waves are used without it
 *   </quest>
 * Enemy names are the ones QuestSpawnPortal knows (Slime, RedSlime, Bat, Crow, Skeleton, Cultist,
 * Ghost, ...). Portal names come from the "name" attribute of the level's Spawner entities; the
 * reaper uses BotLeft, BotRight, MidLeft, MidRight (and BotMidLeft, BotMidRight in tower 11).
 * Chests drop at the level's TreasureChest positions with pickups from the session's spawner.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class QuestControl : HUD
	{
		private QuestRoundLogic quest;
		private List<XmlElement> waves;
		private List<QuestSpawnPortal> portals;
		private Dictionary<string, QuestSpawnPortal> namedPortals;
		private QuestSpawnPortal lastPortal;
		private float fadeAlpha;

		public QuestControl()
			: base()
		{
			Depth = -10000;
			Position = new Vector2(160, 120);
		}

		public override void Added()
		{
			base.Added();
			quest = Level.Session.RoundLogic as QuestRoundLogic;

			QuestLevelData data = (Level.Session.MatchSettings.LevelSystem as QuestLevelSystem).QuestTowerData;
			XmlElement root = Calc.LoadXML(data.DataPath)["quest"];
			XmlElement mode = (quest.HardcoreMode ? root["hardcore"] : null) ?? root["normal"];
			waves = new List<XmlElement>();
			foreach (XmlElement wave in mode.GetElementsByTagName("wave"))
				waves.Add(wave);
			quest.TotalWaves = waves.Count;

			portals = new List<QuestSpawnPortal>();
			namedPortals = new Dictionary<string, QuestSpawnPortal>();
			foreach (XmlElement e in Level.GetXMLEntities("Spawner"))
			{
				QuestSpawnPortal portal = new QuestSpawnPortal(e.Position(), e.Nodes());
				Level.Add(portal);
				portals.Add(portal);
				if (e.HasAttr("name"))
					namedPortals[e.Attr("name")] = portal;
			}

			if (RoundLogic.Restarted)
				Add(new Coroutine(QuestSequence(true)));
			else
			{
				RoundLogic.Restarted = true;
				fadeAlpha = 0.5f;
				Add(new Coroutine(TitleSequence()));
			}
		}

		/// <summary>
		/// Enemies alive in the level plus the ones still queued in portals.
		/// </summary>
		public int TotalEnemies
		{
			get
			{
				int total = Level[GameTags.Enemy].Count;
				foreach (QuestSpawnPortal portal in portals)
					total += portal.QueuedSpawns;
				return total;
			}
		}

		public void SpawnEnemyAt(string portal, string enemy)
		{
			Spawn(namedPortals[portal], enemy);
		}

		public void ForceCancelPortals()
		{
			foreach (QuestSpawnPortal portal in portals)
				portal.ForceCancel();
		}

		private void Spawn(QuestSpawnPortal portal, string enemy)
		{
			lastPortal = portal;
			portal.AppearAndSpawn(enemy);
		}

		private QuestSpawnPortal NextPortal()
		{
			List<QuestSpawnPortal> choices = new List<QuestSpawnPortal>(portals);
			if (choices.Count > 1)
				choices.Remove(lastPortal);
			return Calc.Random.Choose(choices);
		}

		private void StartMusic()
		{
			Level.Session.SongTimer = 0;
			Music.Play(Level.Session.MatchSettings.LevelSystem.Theme.Music);
		}

		private IEnumerator TitleSequence()
		{
			Vector2 target = new Vector2(0, -50);
			yield return 30;
			StartMusic();
			yield return 30;

			Image[] images = MapButton.InitQuestStartLevelGraphics(Level.Session.MatchSettings.LevelSystem.ID.X);
			Add(images);
			OutlineText title = new OutlineText(TFGame.Font, Level.Session.MatchSettings.LevelSystem.Theme.Name);
			title.Scale = Vector2.One * 2;
			Add(title);
			OutlineText mode = new OutlineText(TFGame.Font, quest.HardcoreMode ? "HARDCORE MODE" : "NORMAL MODE");
			Color modeColor = quest.HardcoreMode ? QuestDifficultySelect.HardcoreColor : QuestDifficultySelect.NormalColor;
			Add(mode);

			Tween inTween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 40, false);
			inTween.OnUpdate = inTween.OnStart = (t) =>
			{
				foreach (Image image in images)
				{
					image.Scale = Vector2.One * MathHelper.Lerp(6f, 2f, t.Eased);
					image.Position = target;
				}
				title.Color = Color.White * t.Eased;
				title.OutlineColor = mode.OutlineColor = Color.Black * t.Eased * t.Eased;
				title.Position = Vector2.Lerp(target + new Vector2(0, 80), target + new Vector2(0, 50), t.Eased);
				mode.Color = modeColor * t.Eased;
				mode.Position = title.Position + new Vector2(0, 12);
			};
			Add(inTween);
			inTween.Start();
			yield return inTween.Wait();

			Sounds.sfx_trainingStartLevelStone.Play(160f);
			MenuInput.RumblePlayers(1, 30);
			Level.ScreenShake(20);

			while (!MenuInput.Confirm)
				yield return null;

			Sounds.sfx_trainingStartLevelOut.Play(160f);
			Tween outTween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 30, true);
			outTween.OnUpdate = (t) =>
			{
				Vector2 drop = new Vector2(0, 300 * t.Eased);
				foreach (Image image in images)
					image.Position = target + drop;
				title.Position = target + new Vector2(0, 50) + drop;
				mode.Position = title.Position + new Vector2(0, 12);
				fadeAlpha = 0.5f - t.Eased * 0.5f;
			};
			Add(outTween);
			yield return outTween.Wait();
			Remove(images);
			Remove(title, mode);

			yield return QuestSequence(false);
		}

		private IEnumerator QuestSequence(bool startMusic)
		{
			yield return 10;
			if (startMusic)
				StartMusic();
			foreach (Player player in Level.Players)
				player.Indicator.OnIntroStart(true);
			Level.Session.StartRound();
			if (Level.KingIntro)
				Level.KingIntro.GetMad();

			for (int i = 0; i < waves.Count; i++)
			{
				quest.CurrentWave = i;
				quest.BetweenWaves = true;
				SpawnTreasure(waves[i].AttrInt("treasure", 0));
				QuestWavesHUD hud = new QuestWavesHUD(i, waves.Count);
				Level.Add(hud);
				while (!hud.Finished)
					yield return null;
				quest.BetweenWaves = false;

				yield return WaveSequence(waves[i], i == waves.Count - 1);
				while (!Level.Ending && !Level.AllEnemiesDead)
					yield return null;
				if (Level.Ending)
					yield break;
				quest.GauntletCounter = null;
				yield return 60;
				if (Level.Ending)
					yield break;
			}

			Level.Ending = true;
			DarkWorldControl.DisableDangers(Level);
			Level.Add(new QuestComplete(quest));
		}

		private IEnumerator WaveSequence(XmlElement wave, bool finalWave)
		{
			int gauntlet = wave.AttrInt("gauntlet", 0);
			if (gauntlet > 0)
			{
				Level.Add(quest.GauntletCounter = new QuestGauntletCounter(gauntlet));
				quest.GauntletCounter.TweenIn();
			}

			int spawned = 0;
			do
			{
				int before = spawned;
				foreach (XmlNode node in wave.ChildNodes)
				{
					XmlElement step = node as XmlElement;
					if (step == null)
						continue;
					if (Level.Ending)
						yield break;
					switch (step.Name)
					{
						case "spawn":
							if (gauntlet > 0 && spawned >= gauntlet)
								break;
							Spawn(step.HasAttr("portal") ? namedPortals[step.Attr("portal")] : NextPortal(), step.InnerText.Trim());
							spawned++;
							break;
						case "wait":
							yield return int.Parse(step.InnerText.Trim());
							break;
						case "clear":
							while (!Level.Ending && !Level.AllEnemiesDead)
								yield return null;
							break;
						case "reaper":
							yield return ReaperSequence(step.AttrInt("difficulty", 0), finalWave);
							break;
					}
				}
				// A gauntlet without spawn steps would never reach its count.
				if (spawned == before)
					break;
			}
			while (spawned < gauntlet);
		}

		private IEnumerator ReaperSequence(int difficulty, bool finalWave)
		{
			if (Level.KingIntro && !Level.KingIntro.Transformed)
				Level.KingIntro.DoBossIntro(this, finalWave, difficulty);
			else
			{
				Music.Play("Boss");
				Level.Add(new KingReaper(this, new Vector2(160, 120), false, finalWave, difficulty));
			}

			// The intro adds the reaper only after its transformation; the wave lasts until it leaves.
			while (!Level.Ending && Level.Layers[0].GetFirst<KingReaper>() == null)
				yield return null;
			while (!Level.Ending && Level.Layers[0].GetFirst<KingReaper>() != null)
				yield return null;
			if (!finalWave && !Level.Ending)
				StartMusic();
		}

		private void SpawnTreasure(int count)
		{
			List<Vector2> positions = Level.GetXMLPositions("TreasureChest");
			positions.Shuffle();
			for (int i = 0; i < count && i < positions.Count; i++)
			{
				TreasureChest chest = new TreasureChest(positions[i], TreasureChest.Types.Normal, TreasureChest.AppearModes.Event, Level.Session.TreasureSpawner.GetTreasureSpawn(), 0);
				Level.Add(chest);
				chest.EventSpawn();
			}
		}

		public override void Render()
		{
			if (fadeAlpha > 0)
				Draw.Rect(0, 0, 320, 240, Color.Black * fadeAlpha);
			base.Render();
		}
	}
}
