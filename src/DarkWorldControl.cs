/*
 * Drives one Dark World round as a HUD entity. Added picks the intro coroutine from the round
 * index, and each path leads into LevelSequence, which plays the intro, builds the spawn portals,
 * and then runs either timed enemy waves or a wait for the boss. After that it opens the exit
 * portal, zooms in on it, and hands player and arrow state to the session before the next round
 * starts. The coroutines and Update share enemyDelayCounter: a wave sets it after each spawn and
 * waits for it to reach zero, and Update drains it at a rate that depends on player deaths and
 * enemy pressure. fadeAlpha is the opacity of a full-screen black overlay that the sequences tween
 * and Render draws.
 */
using Monocle;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;

namespace TowerFall {
	public class DarkWorldControl : HUD {
		/// <summary>
		/// This class only reads this flag. It gates the exit-portal wait and makes Update drain
		/// enemyDelayCounter at full speed.
		/// </summary>
		public bool PlayerEnteredPortal;
		/// <summary>
		/// The exit portal, created in LevelSequence once the level's fight is over.
		/// </summary>
		public DarkWorldPortal Portal;

		/// <summary>
		/// Opacity of the black overlay drawn in Render: 0.5 behind the match title, 1 between
		/// rounds, 0 during play.
		/// </summary>
		private float fadeAlpha;
		private Image shield;
		/// <summary>
		/// Countdown shared between the spawning coroutines, which set it and wait for it to reach
		/// zero, and Update, which drains it.
		/// </summary>
		private float enemyDelayCounter;
		/// <summary>
		/// Scales wave time budgets up and spawn delays down as more players join.
		/// </summary>
		private float playerMultiplier;
		private float difficultyDelayMultiplier;
		private bool bossMode;
		private List<QuestSpawnPortal> allPortals;
		private List<QuestSpawnPortal> groundPortals;
		private List<QuestSpawnPortal> airPortals;
		private List<QuestSpawnPortal> nodePortals;
		private List<Vector2> treasurePositions;
		/// <summary>
		/// Boss-level treasure kept until BossMidwayTreasureSignal spawns it.
		/// </summary>
		private List<Pickups> midwayTreasure;

		public DarkWorldControl()
			: base() {
			// Depth -10000 and a position at the centre of the 320x240 area covered in Render.
			Depth = -10000;
			Position = new Vector2(160, 120);
		}

		public override void Added() {
			base.Added();
			// One player gives 1.0, two give 1.1, and four give 1.3.
			playerMultiplier = 1 + 0.1f * (TFGame.PlayerAmount - 1);
			// Each step of the difficulty enum value cuts spawn delays by 40%, so a value of 0
			// gives 1.0 and a value of 1 gives 0.6.
			difficultyDelayMultiplier = 1 - 0.4f * (int)Level.Session.MatchSettings.DarkWorldDifficulty;

			DarkWorldLevelSystem darkWorld = Level.Session.MatchSettings.LevelSystem as DarkWorldLevelSystem;

			var levelData = darkWorld.GetLevelData(Level.Session.MatchSettings.DarkWorldDifficulty, Level.Session.RoundIndex);
			// Boss levels spawn their boss at once and keep the treasure for the midway signal
			// instead of a wave.
			if (levelData.LevelMode == DarkWorldTowerData.LevelData.BossModes.Boss)
			{
				bossMode = true;
				// Unlike LevelSequence, this indexes the treasure table directly by player count
				// without falling back to lower entries.
				var treasure = levelData.TreasureData[TFGame.PlayerAmount - 1];
				if (Level.Session.MatchSettings.Variants.NoTreasure.Value)
					treasure.Clear();
				DoBossLevelSetup(levelData.BossID, treasure);
			}

			// Round 0 shows the full title screen once; after a restart, RoundLogic.Restarted is
			// already set and the title is skipped. Later rounds fade in from full black.
			if (Level.Session.RoundIndex == 0) {
				if (RoundLogic.Restarted) {
					fadeAlpha = 0;
					Add(new Coroutine(StartMatchSkipSequence()));
				}
				else {
					fadeAlpha = 0.5f;
					RoundLogic.Restarted = true;
					Add(new Coroutine(StartMatchSequence()));
				}
			}
			else {
				fadeAlpha = 1;
				Add(new Coroutine(StartLevelSequence()));
			}
		}

		public override void Update() {
			// Once a player is in the exit portal, the counter drains at the normal rate and times
			// the 360-count wait in LevelSequence. Otherwise, a cleared level ends the delay at
			// once so the next spawn comes right away. Failing that, the drain slows as GetWaitAdd
			// grows: an add of 10 gives waitMult 2, halving the drain speed.
			if (enemyDelayCounter > 0) {
				if (PlayerEnteredPortal) {
					enemyDelayCounter -= Engine.TimeMult;
				}
				else {
					if (LevelIsCleared(allPortals)) {
						enemyDelayCounter = 0;
					}
					else {
						float waitMult = 1f + 0.1f * GetWaitAdd();
						enemyDelayCounter -= Engine.TimeMult / waitMult;
					}
				}
			}

			base.Update();
		}

		/// <summary>
		/// Sums a penalty for dead players and the difficulty weight of every living enemy. For
		/// example, 4 players with 2 alive add 6, and living enemies weighing 1.5 and 1 add 2 more
		/// once truncated, giving 8.
		/// </summary>
		private int GetWaitAdd() {
			int add = 0;
			int livingPlayers = Level.LivingPlayers;
			switch (TFGame.PlayerAmount) {
				case 1:
					break;
				case 2:
					if (livingPlayers < 2)
						add += 6;
					break;
				case 3:
					if (livingPlayers < 2)
						add += 8;
					else if (livingPlayers < 3)
						add += 4;
					break;
				case 4:
					if (livingPlayers < 2)
						add += 10;
					else if (livingPlayers < 3)
						add += 6;
					else if (livingPlayers < 4)
						add += 3;
					break;
			}
			// The weights are summed as a float and truncated only once, so fractional weights can
			// add up before the cast.
			float enemyCount = 0;
			foreach (Enemy enemy in Level[GameTags.Enemy]) {
				if (enemy.Alive)
					enemyCount += enemy.DarkWorldDifficulty;
			}
			add += (int)enemyCount;
			return add;
		}

		private IEnumerator StartMatchSequence() {
			// init title
			// do "PRESS ANY BUTTON TO START" screen
			TriggerArrowScreen triggerScreen = null;
			// The trigger-arrow screen blocks the rest of the title until it reports Finished.
			if (Level.Session.MatchSettings.LevelSystem.ShowTriggerControls) {
				if (TriggerArrowScreen.ShouldShow) {
					triggerScreen = new TriggerArrowScreen();
					Level.Add(triggerScreen);
					while (!triggerScreen.Finished)
						yield return null;
				}
			}

			Vector2 imageTarget = new Vector2(0, -50);
			int levelIndex = Level.Session.MatchSettings.LevelSystem.ID.X;

			// title stuff
			Image[] images;
			OutlineText title;
			OutlineText difficulty;
			Color diffColor = Color.Transparent;

			// wait a bit
			yield return 30;

			// start playing music now
			StartMusic();

			// wait a bit
			yield return 30;

			// setup title
			images = MapButton.InitDarkWorldStartLevelGraphics(levelIndex);
			Add(images);
			title = new OutlineText(TFGame.Font, Level.Session.MatchSettings.LevelSystem.Theme.Name);
			title.Scale = Vector2.One * 2;
			title.Color = Color.Transparent;
			title.OutlineColor = Color.Transparent;
			Add(title);
			if (Level.Session.MatchSettings.DarkWorldDifficulty == DarkWorldDifficulties.Hardcore) {
				difficulty = new OutlineText(TFGame.Font, "HARDCORE MODE");
				diffColor = QuestDifficultySelect.HardcoreColor;
			}
			else if (Level.Session.MatchSettings.DarkWorldDifficulty == DarkWorldDifficulties.Legendary) {
				difficulty = new OutlineText(TFGame.Font, "LEGENDARY MODE");
				diffColor = QuestDifficultySelect.LegendaryColor;
			}
			else {
				difficulty = new OutlineText(TFGame.Font, "NORMAL MODE");
				diffColor = QuestDifficultySelect.NormalColor;
			}
			difficulty.Color = Color.Transparent;
			difficulty.OutlineColor = Color.Transparent;
			Add(difficulty);

			// Picks the tilt direction, +10 or -10 degrees, that the title images rotate out of.
			int choice = Calc.Choose(Calc.Random, 1, -1);
			// start popping onto screen in a circle
			Tween startInTween = Tween.Create(Tween.TweenMode.Oneshot, 
				Ease.CubeIn, 10, start: false);
			// Assigning OnStart as well as OnUpdate puts the images in their starting pose (scale
			// 6, tilted, offset) as soon as the tween starts, before its first update.
			startInTween.OnUpdate = startInTween.OnStart = (t) => {
				foreach (Image image in images) {
					image.Scale = Vector2.One * MathHelper.Lerp(6f, 2f, t.Eased);
					image.Rotation = MathHelper.Lerp(MathHelper.ToRadians(10) * choice, 0f, t.Eased);
					image.Position = Vector2.Lerp(imageTarget + new Vector2(5, -20), imageTarget, t.Eased);
				}
				
			};
			Add(startInTween);
			startInTween.Start();

			// start title fade in from outline
			Tween titleFadeInTween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 60, start: true);
			titleFadeInTween.OnUpdate = (t) => {
				title.Color = Color.White * t.Eased;
				// Cubing the eased value makes the outline appear later than the fill, so the text
				// fades in from its colour rather than from a black outline.
				title.OutlineColor = Color.Black * t.Eased * t.Eased * t.Eased;
				title.Position = Vector2.Lerp(imageTarget + new Vector2(0, 80), imageTarget + new Vector2(0, 50), t.Eased);
				if (difficulty != null) {
					difficulty.Color = diffColor * t.Eased;
					difficulty.OutlineColor = Color.Black * t.Eased * t.Eased * t.Eased;
					difficulty.Position = Vector2.Lerp(imageTarget + new Vector2(0, 92), imageTarget + new Vector2(0, 62), t.Eased);
				}
			};
			Add(titleFadeInTween);

			// wait for them to finish appearing
			yield return startInTween.Wait();

			// add a little bounce to signify completion
			Sounds.sfx_trainingStartLevelStone.Play(160f);
			MenuInput.RumblePlayers(1, 30);
			Level.ScreenShake(20);

			// wait for title to appear
			yield return titleFadeInTween.Wait();

			// wait for confirm button
			while (!MenuInput.Confirm) yield return null;

			// pop the title off the screen
			Sounds.sfx_trainingStartLevelOut.Play(160f);
			Vector2 endTarget = imageTarget + new Vector2(0, 350 - 120);

			// tween them off screen
			Tween startOutTween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 30, start: true);
			startOutTween.OnUpdate = (t) => {
				foreach (Image image in images) {
					image.Position = Vector2.Lerp(imageTarget, endTarget, t.Eased);
				}
				title.Position = Vector2.Lerp(imageTarget + new Vector2(0, 50), endTarget + new Vector2(0, 50), t.Eased);
				if (difficulty != null)
					difficulty.Position = Vector2.Lerp(imageTarget + new Vector2(0, 62), endTarget + new Vector2(0, 62), t.Eased);
				// As the title slides down, the overlay fades from 0.5 to 0, revealing the level.
				fadeAlpha = 0.5f - t.Eased * 0.5f;
			};
			Add(startOutTween);

			// wait for out tween
			yield return startOutTween.Wait();

			// start level
			yield return StartMatchSkipSequence();
		}

		/// <summary>
		/// The short path for a restarted first round, also used as the tail of the full title
		/// sequence. It starts music and switch blocks, begins the session round, then runs the
		/// level.
		/// </summary>
		private IEnumerator StartMatchSkipSequence() {
			// go back to levelplayer playing
			yield return 10;
			StartMusic();
			StartLevel();
			Level.Session.StartRound();
			yield return LevelSequence();
		}

		private IEnumerator StartLevelSequence() {
			// Later rounds enter with fadeAlpha at 1 and fade it to 0 over 30 while the level
			// starts.
			Tween inTween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 30, start: true);
			inTween.OnUpdate = (t) => {
				fadeAlpha = 1 - t.Eased;
			};
			Add(inTween);

			yield return 30;
			
			StartMusic();
			StartLevel();
			Level.Session.StartRound();
			yield return LevelSequence();
		}

		private void StartLevel() {
			// Only the first SwitchBlockControl on layer 0 is activated; levels without one skip
			// this.
			SwitchBlockControl switcher = Level.Layers[0].GetFirst<SwitchBlockControl>();
			if (switcher != null) switcher.Active = true;
		}

		private void StartMusic() {
			// Boss levels skip the theme music here; LevelSequence plays "DarkBoss" once the
			// portals are built.
			if (!bossMode) {
				Level.Session.SongTimer = 0;
				Music.Play(Level.Session.MatchSettings.LevelSystem.Theme.Music);
			}
		}

		// runs the intro, the level itself and the exit portal, then moves on to the next round
		private IEnumerator LevelSequence() {
			DarkWorldLevelSystem darkWorld = Level.Session.MatchSettings.LevelSystem as DarkWorldLevelSystem;
			DarkWorldTowerData.LevelData levelData = darkWorld.GetLevelData(Level.Session.MatchSettings.DarkWorldDifficulty, Level.Session.RoundIndex);
			DarkWorldHUD hud;

			// intro
			if (levelData.LevelMode == DarkWorldTowerData.LevelData.BossModes.Boss)
				yield return BossIntroSequence(levelData.BossID);
			else
				yield return LevelIntroSequence();

			// treasure
			List<Pickups> treasure = null;
			// Steps down from the entry for the current player count to the nearest non-null
			// treasure list. For example, with 3 players and only entry 0 filled, index 2 falls to
			// 0.
			int treasureIndex = TFGame.PlayerAmount - 1;
			while (treasureIndex > 0 && levelData.TreasureData[treasureIndex] == null)
				treasureIndex--;
			treasure = levelData.TreasureData[treasureIndex];
			// Clearing empties the list held by the level data itself, not a copy.
			if (Level.Session.MatchSettings.Variants.NoTreasure.Value)
				treasure.Clear();
			treasurePositions = Level.GetXMLPositions("TreasureChest");

			// portals
			allPortals = new List<QuestSpawnPortal>();
			nodePortals = new List<QuestSpawnPortal>();
			groundPortals = new List<QuestSpawnPortal>();
			airPortals = new List<QuestSpawnPortal>();
			// Every Spawner in the level XML becomes a portal. Portals with nodes also go in
			// nodePortals, and each portal is sorted into ground or air.
			foreach (XmlElement element in Level.XML["Entities"].GetElementsByTagName("Spawner")) {
				QuestSpawnPortal spawnPortal = new QuestSpawnPortal(Calc.Position(element), Calc.Nodes(element, false));
				Level.Add(spawnPortal);
				allPortals.Add(spawnPortal);
				if (spawnPortal.Nodes.Length > 0)
					nodePortals.Add(spawnPortal);
				// A portal counts as ground when a 4x4 box 13 pixels below its centre hits a
				// solid, or when the point 16 pixels below hits a jump-through.
				if (Level.CollideCheck(new Rectangle((int)spawnPortal.X - 2, (int)(spawnPortal.Y + 13), 4, 4), GameTags.Solid)
					|| Level.CollideCheck(spawnPortal.Position + Vector2.UnitY * 16, GameTags.JumpThru))
					groundPortals.Add(spawnPortal);
				else
					airPortals.Add(spawnPortal);
			}

			if (bossMode)
				Music.Play("DarkBoss");

			yield return 30;

			if (Level.Session.MatchSettings.Variants.AlwaysDark.Value)
				Level.OrbLogic.StartDark();

			yield return 30;

			// play the level
			if (levelData.LevelMode == DarkWorldTowerData.LevelData.BossModes.Boss)
				yield return BossLevelSequence(darkWorld, levelData, treasure);
			else
				yield return NormalLevelSequence(darkWorld, levelData, treasure);

			// Level.Ending may have been set while the fight ran; the rest of the sequence is then
			// skipped.
			if (Level.Ending)
				yield break;

			if (Level.Session.MatchSettings.Variants.AlwaysDark.Value) {
				yield return 30;
				Level.OrbLogic.EndDark();
			}

			// last level completes the quest
			if (levelData.FinalLevel && !Level.Ending) {
				Level.Ending = true;
				hud = Level.Layers[3].GetFirst<DarkWorldHUD>();
				if (hud != null)
					hud.TweenOut();
				Level.Add(new DarkWorldComplete(Level.Session));
				yield break;
			}

			// open the exit portal
			Vector2 portalPosition = Level.GetXMLFirstPosition("EndlessPortal");
			Portal = new DarkWorldPortal(portalPosition);
			Level.Add(Portal);
			hud = Level.Layers[3].GetFirst<DarkWorldHUD>();
			if (hud != null)
				hud.TweenBossOut();

			// Waits for a player to enter the portal. The 360-count that follows lets the others
			// join, and it ends early if Level.Players becomes empty.
			while (!PlayerEnteredPortal)
				yield return null;

			enemyDelayCounter = 360;
			while (Level.Players.Count > 0 && enemyDelayCounter > 0)
				yield return null;

			Portal.CanDrawGO = false;
			// The flag is checked again and Ending is set here so the exit runs only once.
			if (PlayerEnteredPortal && !Level.Ending) {
				Level.Ending = true;

				yield return 30;

				// zoom into the portal
				Sounds.sfx_darkWorldPortalEnter02.Play(160f);
				// Setting the camera origin and position to the portal makes the zoom from 1 to 3
				// centre on it.
				Level.Camera.Origin = Portal.Position;
				Level.Camera.Position = Level.Camera.Origin;
				Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeInOut, 40, true);
				tween.OnUpdate = (t) => {
					Level.Camera.Zoom = MathHelper.Lerp(1, 3, t.Eased);
				};
				Add(tween);
				hud = Level.Layers[3].GetFirst<DarkWorldHUD>();
				if (hud != null)
					hud.TweenOut();
				// On the second-to-last level the music stops here.
				if ((Level.Session.MatchSettings.LevelSystem as DarkWorldLevelSystem).IsSecondLastLevel(Level.Session))
					Music.Stop();

				yield return 30;

				Portal.Close();

				yield return 30;

				// fade out
				tween = Tween.Create(Tween.TweenMode.Oneshot, null, 30, true);
				tween.OnUpdate = (t) => {
					// This reads the captured tween rather than t, which is the same object, so
					// the overlay goes from 0 to 1.
					fadeAlpha = tween.Eased;
				};
				Add(tween);

				yield return 30;

				// The order matters: each player's exit is recorded first, then collectible
				// non-laser arrows left in the level are handed out, the level is marked complete,
				// and the next round starts.
				foreach (Player player in Level.Players)
					Level.Session.DarkWorldState.OnPlayerExitLevel(player);
				if (Level[GameTags.Arrow].Count > 0) {
					List<ArrowTypes> arrows = new List<ArrowTypes>();
					foreach (Arrow arrow in Level[GameTags.Arrow]) {
						if (arrow.IsCollectible && arrow.ArrowType != ArrowTypes.Laser)
							arrows.Add(arrow.ArrowType);
					}
					Level.Session.DarkWorldState.DistributeArrows(arrows);
				}
				Level.Session.DarkWorldState.OnLevelComplete();
				Level.Session.GotoNextRound();
			}
		}

		private IEnumerator NormalLevelSequence(DarkWorldLevelSystem darkWorld, DarkWorldTowerData.LevelData levelData, List<Pickups> treasure) {
			// treasure appears halfway through the waves
			int waves = levelData.Waves / 2;

			for (int i = 0; i < levelData.Waves; i++) {
				// get base difficulty
				int diff = levelData.Difficulty + i;
				WeightedList<DarkWorldTowerData.EnemyData> enemies = levelData.GetWeightedEnemies(diff);

				// Each wave's spawn budget is TimeBase + TimeAdd * diff, scaled by player count.
				// For example, a TimeBase of 100, TimeAdd of 20 and diff of 3 give 160; with 2
				// players that becomes (int)(160 * 1.1) = 176.
				int timer = darkWorld.DarkWorldTowerData.TimeBase + darkWorld.DarkWorldTowerData.TimeAdd * diff;
				timer = (int)(timer * playerMultiplier);
				if (i == waves && treasure.Count > 0) {
					// This local names the shared field list, so shuffling and RemoveAt consume
					// positions that BossMidwayTreasureSignal would also use. Chests spawn 20
					// apart until treasure or positions run out.
					List<Vector2> treasurePositions = this.treasurePositions;
					Calc.Shuffle(treasurePositions, new Random());
					foreach (Pickups t in treasure) {
						if (treasurePositions.Count == 0)
							break;
						TreasureChest chest = new TreasureChest(treasurePositions[0], TreasureChest.Types.Normal, TreasureChest.AppearModes.Event, t, 0);
						Level.Add(chest);
						chest.EventSpawn();
						treasurePositions.RemoveAt(0);
						yield return 20;
					}
				}

				// start making a ton of enemies
				QuestSpawnPortal portal = null;
				List<QuestSpawnPortal> portals;
				// Each spawn subtracts its Delay from the budget; the wave ends once the budget
				// reaches zero or below.
				while (timer > 0) {
					// get enemy + delay
					DarkWorldTowerData.EnemyData data = enemies.GetChoice();
					timer -= data.Delay;

					// get available portals
					switch (data.Type) {
						case DarkWorldTowerData.PortalTypes.All:
							portals = allPortals;
							break;
						case DarkWorldTowerData.PortalTypes.Ground:
							portals = groundPortals;
							break;
						case DarkWorldTowerData.PortalTypes.Air:
							portals = airPortals;
							break;
						case DarkWorldTowerData.PortalTypes.Nodes:
							portals = nodePortals;
							break;
						default:
							portals = allPortals;
							break;
					}

					// don't repeat the same portal twice in a row
					if (portal != null && portals.Contains(portal) && portals.Count > 1) {
						portals.Remove(portal);
						Calc.Shuffle(portals);
						QuestSpawnPortal next = portals[0];
						portals.Add(portal);
						portal = next;
					}
					else {
						Calc.Shuffle(portals);
						portal = portals[0];
					}

					// appear + add enemies
					portal.AppearAndSpawn(data.Enemy);

					// increase delay
					enemyDelayCounter = (data.Delay / playerMultiplier);
					enemyDelayCounter *= levelData.DelayMultiplier;
					enemyDelayCounter *= difficultyDelayMultiplier;

					while (enemyDelayCounter > 0)
						yield return null;

					if (Level.Ending)
						yield break;
				}

				// give the player a little time to kill the enemies
				for (int j = 0; j < 24; j++) {
					if (!LevelIsCleared(allPortals))
						yield return 10;
				}
			}

			// after last wave, wait for enemies to be cleared
			while (!LevelIsCleared(allPortals))
				yield return null;

			// next level
			Level.Add(new ScreenFlash(Color.White, 2));
			Sounds.sfx_devTimeFinalDummy.Play(X);
			// Sensor blocks and brambles are switched off so the cleared level is harmless while
			// the exit portal opens.
			DisableDangers(Level);

			// delay a little
			yield return 60;
		}

		/// <summary>
		/// Stores the treasure for the midway signal and adds the boss for the ID (0 to 3) with the
		/// numeric difficulty. Any other ID adds no boss.
		/// </summary>
		private void DoBossLevelSetup(int bossID, List<Pickups> treasure) {
			midwayTreasure = treasure;
			int difficulty = (int)Level.Session.MatchSettings.DarkWorldDifficulty;
			switch (bossID) {
				case 0:
					Level.Add(new AmaranthBoss(difficulty));
					break;
				case 1:
					Level.Add(new DreadwoodBossControl(difficulty));
					break;
				case 2:
					Level.Add(new CyclopsEye(difficulty));
					break;
				case 3:
					Level.Add(new CataclysmEye(difficulty));
					break;
			}
		}

		private IEnumerator BossLevelSequence(DarkWorldLevelSystem darkWorld, DarkWorldTowerData.LevelData levelData, List<Pickups> treasure) {
			// wait for round to finish
			while (!((DarkWorldRoundLogic)Level.Session.RoundLogic).BossFinished)
				yield return null;
		}

		private IEnumerator LevelIntroSequence() {
			string text;

			Vector2 shieldStart = new Vector2(-240, 0);
			Vector2 shieldEnd = new Vector2(240, 0);

			// The shield sprite matches the difficulty, and any difficulty not listed uses the
			// plain shield.
			switch (Level.Session.MatchSettings.DarkWorldDifficulty) {
				default:
					shield = new Image(TFGame.Atlas["quest/shield"]);
					break;
				case DarkWorldDifficulties.Hardcore:
					shield = new Image(TFGame.Atlas["quest/shieldHardcore"]);
					break;
				case DarkWorldDifficulties.Legendary:
					shield = new Image(TFGame.Atlas["quest/shieldLegendary"]);
					break;
			}

			shield.Position = shieldStart;
			shield.CenterOrigin();
			Add(shield);

			text = "LEVEL " + (Level.Session.RoundIndex + 1);

			// The round number is shown one-based, so round index 0 appears as LEVEL 1.
			OutlineText roundText = new OutlineText(TFGame.Font, text, new Vector2(0, -10), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
			roundText.Scale = Vector2.One * 2;
			roundText.Color = Calc.HexToColor("F878F8");
			roundText.OutlineOffset = 2;
			Add(roundText);

			foreach (Player player in Level.Players)
				player.Indicator.OnIntroStart(true);

			// variants icons
			Subtexture[] icons = MainMenu.DarkWorldMatchSettings.Variants.GetIconsShort();
			// Variant icons animate on their own coroutine, alongside the shield intro.
			if (icons.Length > 0)
				Add(new Coroutine(VariantsIntroSequence(icons)));

			yield return 30;

			Sounds.sfx_darkWorldStartLevel.Play(160);
			Tween shieldIn = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
			shieldIn.OnUpdate = (t) => {
				shield.Position = Vector2.Lerp(shieldStart, Vector2.Zero, t.Eased);
				shield.Rotation = MathHelper.Lerp(-MathHelper.ToRadians(20), 0, t.Eased);
			};
			Add(shieldIn);

			yield return 30;

			OutlineText fightText = new OutlineText(TFGame.Font, "FIGHT!!", new Vector2(0, 10), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
			fightText.Color = Calc.HexToColor("F83800");
			fightText.OutlineColor = Color.Black;
			fightText.OutlineOffset = 2;
			Add(fightText);

			Tween fightInTween = Tween.Create(Tween.TweenMode.Oneshot, null, 10, true);
			fightInTween.OnUpdate = (t) => {
				fightText.Scale = Vector2.One * MathHelper.Lerp(8, 2, t.Eased);
			};
			Add(fightInTween);

			yield return 10;

			// shield pulls out
			Tween shieldBack = Tween.Create(Tween.TweenMode.Oneshot, Ease.BackOut, 20, true);
			shieldBack.OnUpdate = (t) => {
				shield.Scale = Vector2.One * MathHelper.Lerp(1, 2, t.Eased);
			};
			Add(shieldBack);

			yield return 60;

			// The shield exits to the right while the level and fight texts slide up and down off
			// screen. After 20 they are removed and shield is cleared.
			Tween shieldOut = Tween.Create(Tween.TweenMode.Persist, Ease.CubeIn, 20, true);
			shieldOut.OnUpdate = (t) => {
				shield.Position = Vector2.Lerp(Vector2.Zero, shieldEnd, t.Eased);
				shield.Rotation = MathHelper.Lerp(0, -MathHelper.ToRadians(20), t.Eased);
				roundText.Position = Vector2.Lerp(new Vector2(0, -10), new Vector2(0, -140), t.Eased);
				fightText.Position = Vector2.Lerp(new Vector2(0, 10), new Vector2(0, 140), t.Eased);
			};
			Add(shieldOut);

			yield return 20;

			Remove(shield);
			Remove(roundText);
			Remove(fightText);
			shield = null;
		}

		/// <summary>
		/// Matches LevelIntroSequence, except a boss title entity replaces the level and fight
		/// texts and the final wait is longer.
		/// </summary>
		private IEnumerator BossIntroSequence(int bossID) {
			Vector2 shieldStart = new Vector2(-240, 0);
			Vector2 shieldEnd = new Vector2(240, 0);

			switch (Level.Session.MatchSettings.DarkWorldDifficulty) {
				default:
					shield = new Image(TFGame.Atlas["quest/shield"]);
					break;
				case DarkWorldDifficulties.Hardcore:
					shield = new Image(TFGame.Atlas["quest/shieldHardcore"]);
					break;
				case DarkWorldDifficulties.Legendary:
					shield = new Image(TFGame.Atlas["quest/shieldLegendary"]);
					break;
			}

			shield.Position = shieldStart;
			shield.CenterOrigin();
			Add(shield);

			Level.Add(new DarkWorldBossTitle(bossID));

			foreach (Player player in Level.Players)
				player.Indicator.OnIntroStart(true);

			// variants icons
			Subtexture[] icons = MainMenu.DarkWorldMatchSettings.Variants.GetIconsShort();
			if (icons.Length > 0)
				Add(new Coroutine(VariantsIntroSequence(icons)));

			yield return 30;

			Sounds.sfx_darkWorldStartLevel.Play(160);
			Tween shieldIn = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
			shieldIn.OnUpdate = (t) => {
				shield.Position = Vector2.Lerp(shieldStart, Vector2.Zero, t.Eased);
				shield.Rotation = MathHelper.Lerp(-MathHelper.ToRadians(20), 0, t.Eased);
			};
			Add(shieldIn);

			yield return 40;

			// shield pulls out
			Tween shieldBack = Tween.Create(Tween.TweenMode.Oneshot, Ease.BackOut, 20, true);
			shieldBack.OnUpdate = (t) => {
				shield.Scale = Vector2.One * MathHelper.Lerp(1, 2, t.Eased);
			};
			Add(shieldBack);

			yield return 60;

			Tween shieldOut = Tween.Create(Tween.TweenMode.Persist, Ease.CubeIn, 20, true);
			shieldOut.OnUpdate = (t) => {
				shield.Position = Vector2.Lerp(Vector2.Zero, shieldEnd, t.Eased);
				shield.Rotation = MathHelper.Lerp(0, -MathHelper.ToRadians(20), t.Eased);
			};
			Add(shieldOut);

			yield return 80;

			Remove(shield);
			shield = null;
		}

		private IEnumerator VariantsIntroSequence(Subtexture[] variants)
		{
			yield return 5;

			// Icons are laid out in rows of at most 14, spaced 18 apart, and each row is centred.
			// For example, 16 icons put row 0 at xOffset -(13 * 18) / 2 = -117 and row 1's two
			// icons at -9 and 9.
			int rowLength = 14;
			int rowMax = 18;

			Vector2 startPos = new Vector2(0, 120 - 50);
			Vector2[] iconPos = new Vector2[variants.Length];
			OutlineImage[] icons = new OutlineImage[variants.Length];

			// calculate positions
			for (int i = 0; i < variants.Length; i++)
			{
				int x = i % rowLength;
				int y = i / rowLength;
				int rowVariants = Math.Min(rowLength, variants.Length - y * rowLength) - 1;
				float xOffset = -((rowVariants * rowMax) / 2);
				iconPos[i] = startPos + new Vector2(xOffset + (x * rowMax), y * rowMax);
			}

			// Each icon is added one per yield and scales from 0 to 1 with a back-out ease.
			for (int i = 0; i < variants.Length; i++)
			{
				yield return 0;

				OutlineImage image = new OutlineImage(variants[i]);
				Action<Tween> iconLerp = (Tween t) => {
					image.Scale = Vector2.One * t.Eased;
				};
				image.CenterOrigin();
				image.Position = iconPos[i];
				image.Scale = Vector2.Zero;
				Add(image);
				icons[i] = image;

				Tween iconTween = Tween.Create(Tween.TweenMode.Oneshot, Ease.BackOut, 12, true);
				iconTween.OnUpdate = iconLerp;
				Add(iconTween);
			}

			// After 120, the icons shrink back to scale 0 one per yield.
			yield return 120;

			for (int i = 0; i < variants.Length; i++)
			{
				OutlineImage image = icons[i];
				Action<Tween> iconLerp = (Tween t) => {
					image.Scale = Vector2.One * (1f -t.Eased);
				};
				Tween iconTween = Tween.Create(Tween.TweenMode.Oneshot, Ease.BackIn, 8, true);
				iconTween.OnUpdate = iconLerp;
				Add(iconTween);

				yield return 0;
			}
		}

		/// <summary>
		/// Staggers one chest per treasure pickup at 20, 40, 60 and so on through alarms, using
		/// shuffled positions from the shared list. It stops early if positions run out. Setting
		/// midwayTreasure to null makes later calls do nothing.
		/// </summary>
		public void BossMidwayTreasureSignal() {
			if (midwayTreasure != null && midwayTreasure.Count > 0) {
				List<Vector2> treasurePositions = this.treasurePositions;
				Calc.Shuffle(treasurePositions, new Random());
				int timer = 20;
				foreach (Pickups t in midwayTreasure) {
					if (treasurePositions.Count == 0)
						break;

					// pos and t are captured per iteration, so each alarm spawns its own chest at
					// its own spot.
					Vector2 pos = treasurePositions[0];
					Alarm.Set(this, timer, () => {
						TreasureChest chest = new TreasureChest(pos, TreasureChest.Types.Normal, TreasureChest.AppearModes.Event, t, 0);
						Level.Add(chest);
						chest.EventSpawn();
					}, Alarm.AlarmMode.Oneshot);

					treasurePositions.RemoveAt(0);
					timer += 20;
				}

				midwayTreasure = null;
			}
		}

		/// <summary>
		/// A level counts as cleared only when no enemy entities exist and none of the given
		/// portals has spawns still queued.
		/// </summary>
		private bool LevelIsCleared(List<QuestSpawnPortal> portals) {
			if (Level[GameTags.Enemy].Count == 0) {
				foreach (QuestSpawnPortal portal in portals)
					if (portal.QueuedSpawns > 0)
						return false;
				return true;
			}
			return false;
		}

		public override void Render() {
			// The overlay is drawn before base.Render, so this entity's own components draw above
			// the black.
			if (fadeAlpha > 0)
				Draw.Rect(0, 0, 320, 240, Color.Black * fadeAlpha);
			base.Render();
		}

		/// <summary>
		/// Static so it can be called with any level; it stops all sensor blocks on layer 0 from
		/// sensing and removes every bramble without sound.
		/// </summary>
		public static void DisableDangers(Level level) {
			foreach (SensorBlock block in level.Layers[0].GetList<SensorBlock>()) {
				block.CanSense = false;
			}
			foreach (Brambles bramble in level[GameTags.Brambles]) {
				bramble.TweenOutNoSound();
			}
		}
	}
}
