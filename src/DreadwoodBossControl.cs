/*
 * Runs the Dreadwood boss fight as an invisible, non-colliding controller that draws the ceiling
 * leaves and flowers and drives separate eye, tentacle, spore and background-tentacle entities
 * through coroutines. Added builds those parts from level markers and starts the intro, which
 * starts three attack loops plus watchers for miasma and death. Update reads the boss health kept
 * by the round logic; each time it falls past another third of the maximum, the attacks are
 * cancelled and a spawn phase runs, which restarts them when its enemy waves are cleared.
 * DifficultyValue rises as thresholds pass, retuning every timed wait.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TowerFall
{
	public class DreadwoodBossControl : DarkWorldBoss
	{
		private static int GetMaxHealth(int difficulty)
		{
			// For example, difficulty 1 with two players gives 20 + 4 + 8 = 32 health.
			return 20 + (difficulty * 4) + (TFGame.PlayerAmount * 4);
		}

		public DreadwoodBossControl(int difficulty) : base(Vector2.Zero, Facing.Right, 1, GetMaxHealth(difficulty), difficulty)
		{
			Collidable = false;
			AutoSpawnMidwayTreasure = false;
			ScreenWrap = false;
			// Dropping the Enemy tag also keeps the controller out of the enemy count that the
			// spawn phase waits on.
			Untag(GameTags.PlayerCollider, GameTags.Actor, GameTags.Enemy);
			DisableTarget();

			// The B ceiling stays hidden until the death sequence. Added before leaves, it sits
			// beneath it while leaves fades out.
			leavesFade = new Monocle.Image(TFGame.BossAtlas["dreadwood/ceiling" + difficulty + "B"]);
			leavesFade.JustifyOrigin(0.5f, 0f);
			leavesFade.Position = new Vector2(160f, 0f);
			leavesFade.Visible = false;
			Add(leavesFade);

			leaves = new Monocle.Image(TFGame.BossAtlas["dreadwood/ceiling" + difficulty]);
			leaves.JustifyOrigin(0.5f, 0f);
			leaves.Position = new Vector2(160f, 0f);
			Add(leaves);
		}

		private Monocle.Image leaves;
		private Monocle.Image leavesFade;
		private DarkWorldRoundLogic roundLogic;

		private List<DreadEye> eyes;
		private List<DreadTentacle> tentacles;
		private List<Monocle.Image> flowers;
		private List<DreadBGTentacle> bgTentacles;

		public override void Added()
		{
			base.Added();
			// Every health check below reads this, so the session must be running
			// DarkWorldRoundLogic.
			roundLogic = Level.Session.RoundLogic as DarkWorldRoundLogic;

			eyes = new List<DreadEye>();
			tentacles = new List<DreadTentacle>();
			foreach (System.Xml.XmlElement marker in Level.XML["Entities"].GetElementsByTagName("BossMarker"))
			{
				Vector2 pos = Calc.Position(marker);
				// Markers above y 120 become eyes. All other markers become tentacles, each also
				// given its marker's first node X.
				if (pos.Y < 120)
				{
					DreadEye dreadEye = new DreadEye(this, pos, Difficulty);
					eyes.Add(dreadEye);
					Level.Add(dreadEye);
				}
				else
				{
					DreadTentacle dreadTentacle = new DreadTentacle(this, pos, Calc.FirstNode(marker).X);
					tentacles.Add(dreadTentacle);
					Level.Add(dreadTentacle);
				}
			}

			flowers = new List<Monocle.Image>();
			foreach (System.Xml.XmlElement marker in Level.XML["Entities"].GetElementsByTagName("BossMarkerB"))
			{
				Vector2 pos = Calc.Position(marker);
				Monocle.Image image = new Monocle.Image(TFGame.BossAtlas["dreadwood/flower"]);
				image.CenterOrigin();
				image.Position = pos;
				Add(image);
				flowers.Add(image);
			}

			bgTentacles = new List<DreadBGTentacle>();
			// Four background tentacles at fixed x positions, shared by the intro, the spawn
			// phases and the death sequence.
			DreadBGTentacle dreadBGTentacle = new DreadBGTentacle(60, 60);
			bgTentacles.Add(dreadBGTentacle);
			Level.Add(dreadBGTentacle);
			dreadBGTentacle = new DreadBGTentacle(120, 50);
			bgTentacles.Add(dreadBGTentacle);
			Level.Add(dreadBGTentacle);
			dreadBGTentacle = new DreadBGTentacle(200, 50);
			bgTentacles.Add(dreadBGTentacle);
			Level.Add(dreadBGTentacle);
			dreadBGTentacle = new DreadBGTentacle(260, 60);
			bgTentacles.Add(dreadBGTentacle);
			Level.Add(dreadBGTentacle);

			Add(new Coroutine(IntroSequence()));
		}

		public bool HealthBelowThreshold
		{
			get
			{
				// Same test as Update. With max health 32: 64/3 = 21 for the first threshold, then
				// 32/3 = 10.
				return roundLogic.BossHealth <= (roundLogic.MaxBossHealth * nextHealthThreshold) / 3;
			}
		}
		/// <summary>
		/// Counts 2, 1, 0. At 0 the test becomes health &lt;= 0, which Update excludes, so at most
		/// two spawn phases occur.
		/// </summary>
		private int nextHealthThreshold = 2;
		public bool CanHurtEyes = true;

		public override void Update()
		{
			base.Update();

			// started stays false until the intro ends, so no phase can begin before the attacks
			// exist.
			if (started && roundLogic.BossHealth > 0)
			{
				if (roundLogic.BossHealth <= (roundLogic.MaxBossHealth * nextHealthThreshold) / 3)
				{
					// Decremented before the phase starts, so SpawnEnemiesSequence sees 1 in the
					// first phase and 0 in the second.
					nextHealthThreshold--;
					CancelAttacks();
					CanHurtEyes = false;
					Add(new Coroutine(SpawnEnemiesSequence()));

					if (nextHealthThreshold == 0)
					{
						SpawnMidwayTreasure();
					}
				}
			}
		}

		public float DifficultyValue
		{
			get
			{
				// Difficulty 1 gives 1.0, then 1.5 after the first phase, then 2.0 after the
				// second.
				return Difficulty + (2 - nextHealthThreshold) * 0.5f;
			}
		}

		private void CancelAttacks()
		{
			// Removing the coroutines stops the loops wherever they are. Eyes are left open here
			// and are closed by the spawn phase 15 ticks later.
			Remove(eyesSequence);
			Remove(tentaclesSequence);
			Remove(sporesSequence);
			foreach (DreadTentacle dreadTentacle in tentacles)
			{
				dreadTentacle.Retract();
			}
		}

		private Coroutine eyesSequence;
		private Coroutine sporesSequence;
		private Coroutine tentaclesSequence;
		private bool started;

		private void StartAttacks()
		{
			Add(eyesSequence = new Coroutine(EyeOpenSequence()));
			Add(sporesSequence = new Coroutine(SporeSequence()));
			Add(tentaclesSequence = new Coroutine(TentacleSequence()));
		}


		private IEnumerator IntroSequence()
		{
			yield return DoStandardIntro();
			yield return 120;

			ShakeLevel(30);
			Sounds.en_flowerbossTentacleBGShootUp.Play(160f, 1f);
			foreach (DreadBGTentacle dreadBGTentacle in bgTentacles)
			{
				dreadBGTentacle.EnterBG();
			}
			yield return 60;

			started = true;
			StartAttacks();
			Add(new Coroutine(MiasmaSequence()));
			Add(new Coroutine(DeathSequence()));

			yield break;
		}

		private IEnumerator EyeOpenSequence()
		{
			// Opens eyes one at a time in shuffled order, holds each while it is damaged, then 40
			// ticks (30 above difficulty 0), closes it and waits 30 + 60 * DifficultyValue, which
			// is 90 at value 1.
			Calc.Shuffle(eyes);
			while (roundLogic.BossHealth > 0)
			{
				foreach (DreadEye eye in eyes)
				{
					if (eye.Alive)
					{
						eye.Open();
					}

					while (eye.CurrentlyDamaged)
					{
						yield return null;
					}
					if (Difficulty == 0)
						yield return 40;
					else
						yield return 30;
					eye.Close();
					yield return (int)(30 + 60 * DifficultyValue);
				}
				// After each full pass the order is reshuffled, with the last eye of the pass
				// handed to ShuffleNotFirst.
				Calc.ShuffleNotFirst(eyes, eyes[eyes.Count - 1]);
			}
			yield break;
		}

		private IEnumerator SporeSequence()
		{
			// Works like a bag: the four lane centres are shuffled and each used once before
			// refilling. A spore's x falls in a 50-pixel span starting 25 left of its lane.
			List<int> list = new List<int>();
			for (; ; )
			{
				if (list.Count == 0)
				{
					list.Add(65);
					list.Add(115);
					list.Add(165);
					list.Add(215);
					Calc.Shuffle(list);
				}
				int num = list[0];
				list.RemoveAt(0);
				BrambleSpore value = Cache.Create<BrambleSpore>();
				value.Init(new Vector2(Calc.Range(Calc.Random, num - 25, 50), 0f));
				Level.Add(value);
				// Value 1 waits 200 ticks and value 2 waits 160.
				yield return (int)(240 - 40 * DifficultyValue);
			}
		}

		private IEnumerator TentacleSequence()
		{
			// Tentacles attack in shuffled order, 120 - 20 * DifficultyValue plus 0 to 19 ticks
			// apart, then pause 300 - 40 * DifficultyValue. At value 1 that is 100 to 119, then
			// 260.
			yield return 30;
			for (; ; )
			{
				Calc.Shuffle(tentacles);
				foreach (DreadTentacle dreadTentacle in tentacles)
				{
					dreadTentacle.Attack();
					yield return (int)(120 - 20 * DifficultyValue + Calc.Random.Next(20));
				}
				yield return (int)(300 - 40 * DifficultyValue);
			}
		}

		private IEnumerator MiasmaSequence()
		{
			// Only above difficulty 1; the miasma rises once health reaches a third of max, for
			// example 10 of 32.
			if (Difficulty > 1)
			{
				while (roundLogic.BossHealth > roundLogic.MaxBossHealth / 3)
				{
					yield return null;
				}
				Level.Add(new BottomMiasma(BottomMiasma.Modes.DreadwoodBoss));
			}
			yield break;
		}

		private IEnumerator SpawnEnemiesSequence()
		{
			yield return 15;
			foreach (DreadEye dreadEye in eyes)
			{
				dreadEye.Close();
			}

			// Waits until no SpawnerLightning remains before collecting the portals.
			while (Level.Layers[0].GetList<SpawnerLightning>().Count > 0)
				yield return null;

			// Waves index portals by position, so there must be at least as many portals as the
			// largest wave, which is three names.
			List<QuestSpawnPortal> portals = Level.Layers[0].GetList<QuestSpawnPortal>();

			yield return 45;

			Sounds.en_flowerbossTentacleBGRecede.Play(160f, 1f);
			ShakeLevel(30);
			foreach (DreadBGTentacle bg in this.bgTentacles)
			{
				bg.LeaveBG();
			}

			List<int> list = new List<int>();
			int index = 0;
			// A quick spore burst that reuses the lane bag, 6 ticks apart and 12 when the bag
			// empties. It runs while index < (1 + DifficultyValue) * 2: value 1.5 gives 5 spores.
			do
			{
				if (list.Count == 0)
				{
					list.Add(65);
					list.Add(115);
					list.Add(165);
					list.Add(215);
					Calc.Shuffle(list);
				}
				int num = list[0];
				list.RemoveAt(0);
				BrambleSpore value = Cache.Create<BrambleSpore>();
				value.Init(new Vector2(Calc.Range(Calc.Random, num - 25, 50), 0f));
				Level.Add(value);
				if (list.Count == 0)
				{
					yield return 12;
				}
				else
				{
					yield return 6;
				}
				index++;
			}
			while (index < (1 + this.DifficultyValue) * 2);
			yield return 60;

			List<List<String>> spawns = new List<List<String>>();
			// With threshold 1 (first phase) there is one wave; with 0 (second phase) there are
			// two. Any difficulty not matched by a case leaves spawns empty, so the phase goes
			// straight to restoring the tentacles.
			switch (Difficulty)
			{
				case 0:
					if (nextHealthThreshold == 1)
					{
						spawns.Add(new List<string>()
						{
							"Exploder", "Exploder"
						});
					}
					else
					{
						spawns.Add(new List<string>()
						{
							"Exploder", "Exploder", "Exploder"
						});
						spawns.Add(new List<string>()
						{
							"Exploder", "EvilCrystal"
						});
					}
					break;
				case 1:
					if (nextHealthThreshold == 1)
					{
						spawns.Add(new List<string>()
						{
							"Exploder", "Exploder", "EvilCrystal"
						});
					}
					else
					{
						spawns.Add(new List<string>()
						{
							"Exploder", "EvilCrystal"
						});
						spawns.Add(new List<string>()
						{
							"Exploder", "EvilCrystal", "EvilCrystal"
						});
					}
					break;
				case 2:
					if (nextHealthThreshold == 1)
					{
						spawns.Add(new List<string>()
						{
							"Exploder", "EvilCrystal", "EvilCrystal"
						});
					}
					else
					{
						spawns.Add(new List<string>()
						{
							"Exploder", "Exploder", "EvilCrystal"
						});
						spawns.Add(new List<string>()
						{
							"EvilCrystal", "EvilCrystal", "EvilCrystal"
						});
					}
					break;
			}

			foreach (List<String> currentSpawns in spawns)
			{
				// Each wave shuffles portals and names, sends one name to each portal 5 ticks
				// apart, then waits until no portal has queued spawns and no more than three
				// enemies are left.
				Calc.Shuffle(portals);
				Calc.Shuffle(currentSpawns);


				for (int i = 0; i < currentSpawns.Count; i++)
				{
					portals[i].AppearAndSpawn(currentSpawns[i]);
					yield return 5;
				}

				yield return 60;

				while (true)
				{
					bool wait = false;
					foreach (var portal in portals)
					{
						if (portal.QueuedSpawns > 0)
						{
							wait = true;
							break;
						}
					}

					if (Level[GameTags.Enemy].Count > 3)
						wait = true;
					
					if (wait)
						yield return null;
					else
						break;
				}
			}

			Sounds.en_flowerbossTentacleBGShootUp.Play(160f, 1f);
			ShakeLevel(30);
			foreach (DreadBGTentacle bg in this.bgTentacles)
			{
				bg.EnterBG();
			}
			yield return 60;

			// Eyes become hurtable again only after the background tentacles have returned and 60
			// ticks have passed.
			CanHurtEyes = true;
			StartAttacks();

			yield break;
		}


		private IEnumerator DeathSequence()
		{
			while (roundLogic.BossHealth > 0)
			{
				yield return null;
			}

			Level.Add(new ScreenFlash(Color.White, 2f));

			Music.Stop();

			DarkWorldBoss.MiasmaDissipate();

			CanHurtEyes = false;
			CancelAttacks();

			// Sorting by X orders the eyes left to right, so the bursts below go leftmost, third,
			// then second. At least three eyes are needed.
			eyes.Sort((a, b) => (int)(a.X - b.X));
			yield return 30;
			Sounds.en_flowerbossDeath.Play(160f, 1f);
			yield return 30;

			foreach (DreadEye eye in eyes)
			{
				eye.Open();
			}
			foreach (BrambleSpore bramble in Level.Layers[0].GetList<BrambleSpore>())
			{
				bramble.Break(false);
			}

			// Background tentacle rate eases from 1 to 0 over 20 ticks. Later tweens raise it to 4
			// over 120 ticks, then ease it back to 0 over 300 while leaves fades out.
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, null, 20, true);
			tween.OnUpdate = delegate (Tween t)
			{
				foreach (DreadBGTentacle dreadBGTentacle in bgTentacles)
				{
					dreadBGTentacle.Rate = MathHelper.Lerp(1, 0, t.Eased);
				}
			};
			Add(tween);
			DarkWorldControl.DisableDangers(Level);

			yield return 60;
			ShakeLevel(300);

			foreach (DreadEye eye in eyes)
			{
				eye.BurstPrep();
			}


			tween = Tween.Create(Tween.TweenMode.Oneshot, null, 120, true);
			tween.OnUpdate = delegate (Tween t)
			{
				foreach (DreadBGTentacle dreadBGTentacle in bgTentacles)
				{
					dreadBGTentacle.Rate = MathHelper.Lerp(0, 4, t.Eased);
				}
			};
			Add(tween);

			yield return 120;
			eyes[0].Burst();
			yield return 60;
			eyes[2].Burst();
			yield return 90;
			eyes[1].Burst();
			yield return 120;

			leavesFade.Visible = true;
			tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 300, true);
			tween.OnUpdate = delegate (Tween t)
			{
				foreach (DreadBGTentacle dreadBGTentacle in bgTentacles)
				{
					dreadBGTentacle.Rate = MathHelper.Lerp(4, 0, t.Eased);
				}
				leaves.Color = Color.White * (1f - t.Eased);
			};
			Add(tween);
			Add(new Coroutine(LoseFlowersSequence()));

			// When the level system ID has X equal to 4, BossFinished is set after 120 ticks
			// instead of 600.
			if (Level.Session.MatchSettings.LevelSystem.ID.X == 4)
			{
				yield return 120;
			}
			else
			{
				yield return 600;
			}

			roundLogic.BossFinished = true;

			yield break;
		}

		private IEnumerator LoseFlowersSequence()
		{
			// Each flower image is replaced by a DreadFlower at the same position, 30, 35 or 40
			// ticks apart in shuffled order.
			Calc.Shuffle(flowers);
			foreach (Monocle.Image flower in flowers)
			{
				Level.Add(new DreadFlower(flower.Position));
				Remove(flower);
				yield return 30 + Calc.Choose(Calc.Random, 0, 5, 10);
			}
			yield break;
		}
	}
}
