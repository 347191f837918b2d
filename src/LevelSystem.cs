using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public abstract partial class LevelSystem
	{
		public Point ID { get; protected set; }
		public TowerTheme Theme { get; protected set; }
		public bool ShowControls { get; protected set; }
		public bool ShowTriggerControls { get; protected set; }

		public abstract XmlElement GetNextRoundLevel(MatchSettings matchSettings, int roundIndex, out int randomSeed);

		public virtual bool Procedural
		{
			get { return false; }
		}

		public virtual bool CustomTower
		{
			get { return false; }
		}

		public VersusTowerData GetVerusTowerData()
		{
			VersusLevelSystem versus = this as VersusLevelSystem;
			return versus != null ? versus.VersusTowerData : null;
		}

		/// <summary>
		/// Towers without their own treasure set draw from every pickup.
		/// </summary>
		public virtual TreasureSpawner GetTreasureSpawner(Session session)
		{
			return new TreasureSpawner(session, TreasureSpawner.FullTreasureMask, TreasureSpawner.DEFAULT_ARROW_CHANCE, false);
		}

		public virtual Background GetBackground(Level level)
		{
			return Theme.BackgroundData != null ? new Background(level, Theme.BackgroundData) : null;
		}

		public virtual Background GetForeground(Level level)
		{
			return Theme.ForegroundData != null ? new Background(level, Theme.ForegroundData) : null;
		}

		public virtual TilesetData GetTileset()
		{
			return GameData.Tilesets[Theme.Tileset];
		}

		public virtual TilesetData GetBGTileset()
		{
			return GameData.Tilesets[Theme.BGTileset];
		}

		public virtual void PlayVersusMusic(bool overtime)
		{
			if (!overtime)
				Music.Play(Theme.Music);
			else if (Theme.World == TowerTheme.Worlds.Dark)
				Music.Play("DarkBoss");
			else
				Music.Play("Boss");
		}

		public virtual void StopVersusMusic()
		{
			Music.Stop();
		}

		/// <summary>
		/// Music follows the master volume by itself; only towers with their own track override this.
		/// </summary>
		public virtual void OnMusicVolumeChange()
		{
		}

		/// <summary>
		/// Built-in towers load nothing of their own; custom towers free their textures and sounds.
		/// </summary>
		public virtual void Dispose()
		{
		}

        public static readonly float[][] ChestChances = new float[][]
        {
            new float[] { 0.8f, 0.9f, 0.2f, 0.1f },
            new float[] { 0.8f, 0.9f, 0.9f, 0.2f, 0.1f },
            new float[] { 0.8f, 0.9f, 0.6f, 0.8f, 0.2f, 0.1f },
        };

        public static readonly float[] TreasureChances = new float[]
        {
            1.0f,
            1.0f,
            1.0f,
            1.0f,
            1.0f,
            1.0f,
            1.0f,
            1.0f,

            0.6f,
            0.6f,
            0.4f,

            0.15f,
            0.15f,
            0.15f,
            0.15f,
            0.01f,

            0.1f,
        };

        private const float BIG_CHEST_CHANCE = 0.03f;

        public List<TreasureChest> GetTreasureSpawns(
            MatchSettings matchSettings,
            List<Vector2> spawns,
            Vector2? bigChest)
        {
            VersusTowerData towerData = GetVerusTowerData();
            List<TreasureChest> list = new List<TreasureChest>();
            if (matchSettings.Variants.NoTreasure)
                return list;
            List<Pickups> exclusions = matchSettings.Variants.GetItemExclusions(CustomTower);
            Calc.PushRandom();
            if (matchSettings.Variants.BombChests)
            {
                int time = 0;
                while (spawns.Count > 0)
                {
                    Vector2 pos = spawns[0];
                    spawns.RemoveAt(0);
                    time += Calc.Range(Calc.Random, 30, 150);
                    list.Add(new TreasureChest(
                        pos,
                        TreasureChest.Types.AutoOpen,
                        TreasureChest.AppearModes.Time,
                        Pickups.Bomb,
                        time
                        ));

                    if (matchSettings.Variants.SymmetricalTreasure && pos.X != 160f)
                    {
                        Vector2 op = WrapMath.Opposite(pos);
                        if (spawns.Contains(op))
                        {
                            spawns.Remove(op);
                            list.Add(new TreasureChest(
                                op,
                                TreasureChest.Types.AutoOpen,
                                TreasureChest.AppearModes.Time,
                                Pickups.Bomb,
                                time
                                ));
                        }
                    }
                }
            }
            else if (!TrySpawnBigChest(towerData, matchSettings, exclusions, bigChest, list))
                SpawnChestsNormally(towerData, matchSettings, exclusions, spawns, list);
            Calc.PopRandom();
            return list;
        }

        private bool TrySpawnBigChest(
            VersusTowerData towerData,
            MatchSettings matchSettings,
            List<Pickups> exclusions,
            Vector2? bigChest,
            List<TreasureChest> chests)
        {
            if (!matchSettings.Variants.MaxTreasure)
            {
                List<Pickups> exclude = new List<Pickups>(exclusions);
                // Don't allow Bomb spawns in big chests
                if (!matchSettings.Variants.BottomlessTreasure)
                    exclude.Add(Pickups.Bomb);

                bool wouldSpawn = matchSettings.Variants.AlwaysBigTreasure || matchSettings.Variants.BottomlessTreasure || Calc.Chance(Calc.Random, BIG_CHEST_CHANCE);
                if (bigChest.HasValue)
                {
                    if (wouldSpawn && CanSpawnTreasure(towerData, matchSettings, exclude))
                    {
                        // special big boy chest
                        List<Pickups> content = new List<Pickups>();
                        for (int i = 0; i < 3; i++)
                        {
                            if (!CanSpawnTreasure(towerData, matchSettings, exclude))
                                break;
                            Pickups pick = GetTreasureSpawn(towerData, matchSettings, exclude);
                            if (pick >= Pickups.Arrows)
                                exclude.Add(pick);
                            content.Add(pick);
                        }

                        if (matchSettings.Variants.BottomlessTreasure)
                        {
                            chests.Add(new TreasureChest(
                                bigChest.Value,
                                TreasureChest.Types.Bottomless,
                                TreasureChest.AppearModes.Time,
                                new Pickups[] { content[0] },
                                Calc.Range(Calc.Random, 30, TFGame.PlayerAmount*30)
                                ));
                        }
                        else
                        {
                            chests.Add(new TreasureChest(
                                bigChest.Value,
                                TreasureChest.Types.Large,
                                TreasureChest.AppearModes.Time,
                                content.ToArray(),
                                Calc.Range(Calc.Random, 30, TFGame.PlayerAmount * 30)
                                ));
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        private void SpawnChestsNormally(
            VersusTowerData towerData,
            MatchSettings matchSettings,
            List<Pickups> exclusions,
            List<Vector2> spawns,
            List<TreasureChest> chests)
        {
            if (spawns.Count > 0 && CanSpawnTreasure(towerData, matchSettings, exclusions))
            {
                int n = 0;
                while (spawns.Count > 0 && (matchSettings.Variants.MaxTreasure || CanSpawnChest(n)))
                {
                    Vector2 pos = spawns[0];
                    spawns.RemoveAt(0);

                    n++;
                    int time = Calc.Range(Calc.Random, 10, TFGame.PlayerAmount * 60);
                    Pickups type = GetTreasureSpawn(towerData, matchSettings, exclusions);
                    chests.Add(new TreasureChest(
                        pos,
                        TreasureChest.Types.Normal,
                        TreasureChest.AppearModes.Time,
                        type,
                        time));

                    if (matchSettings.Variants.SymmetricalTreasure && pos.X != 160f)
                    {
                        Vector2 op = WrapMath.Opposite(pos);
                        if (spawns.Contains(op))
                        {
                            spawns.Remove(op);
                            n++;
                            chests.Add(new TreasureChest(
                                op,
                                TreasureChest.Types.Normal,
                                TreasureChest.AppearModes.Time,
                                type,
                                time
                                ));
                        }
                    }
                }
            }
        }

        private bool CanSpawnTreasure(
            VersusTowerData towerData,
            MatchSettings settings,
            List<Pickups> exclusions)
        {
            float[] ratios = GetActualTreasureRates(towerData, settings);
            for (int i = 0; i < ratios.Length; i++)
            {
                if (ratios[i] > 0 && !exclusions.Contains((Pickups)i))
                    return true;
            }
            return false;
        }

        private bool CanSpawnChest(int chestNumber)
        {
            return chestNumber < ChestChances[TFGame.PlayerAmount - 2].Length && Calc.Chance(Calc.Random, ChestChances[TFGame.PlayerAmount - 2][chestNumber]);
        }

		public static Pickups GetTreasureSpawn(
            VersusTowerData towerData,
            MatchSettings settings,
            List<Pickups> exclusions)
        {
            float[] ratios = GetActualTreasureRates(towerData, settings);
            float total = 0;
            for (int i = 0; i < ratios.Length; i++)
            {
                if (!exclusions.Contains((Pickups)i))
                    total += ratios[i];
            }

            float value = Calc.NextFloat(Calc.Random, total);
            float v2 = 0;
            for (int i = 0; i < towerData.TreasureRates.Length - 1; i++)
            {
                if (ratios[i] > 0 && !exclusions.Contains((Pickups)i))
                {
                    v2 += ratios[i];
                    if (value < v2)
                        return (Pickups)i;
                }
            }
            return (Pickups)ratios.Length-1;
        }

        public static float[] GetActualTreasureRates(VersusTowerData towerData, MatchSettings settings)
        {
            if (settings.Variants.IgnoreTowerItemSet)
                return TreasureChances;
            return towerData.TreasureRates;
        }
    }
}
