/*
 * Chooses the treasure for each round from weighted per-pickup rates. The constructor builds
 * TreasureRates in a fixed order: tower mask or defaults first, then the arrow shuffle, then
 * zeroing of every exclusion. AdjustTreasureRatesForSpecialArrows then rescales the entries at
 * indices 0–9 against the rest. GetTreasureSpawn makes a weighted draw over those rates, minus a
 * per-call exclusion list. GetChestSpawnsForLevel and GetPickupsForTreasureDraft call it
 * repeatedly and grow that exclusion list as they go to limit repeats. CanProvideTreasure guards
 * each draw so there is always something left to choose.
 */
using System;
using System.Collections.Generic;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
    public class TreasureSpawner
    {
        /// <summary>
        /// Per-level chance of a big chest when neither AlwaysBigTreasure nor BottomlessTreasure
        /// forces one.
        /// </summary>
        private const float BIG_CHEST_CHANCE = 0.03f;
        public const float DEFAULT_ARROW_CHANCE = 0.6f;

        /// <summary>
        /// One row per player count, indexed by PlayerAmount - 2, so the three rows cover 2, 3 and
        /// 4 players. A row's length caps the number of normal chests. Entry k is the chance of
        /// spawning chest k+1 once k chests already exist.
        /// </summary>
        public static readonly float[][] ChestChances = new float[TFGame.MaxPlayers - 1][]
		{
			new float[4] { 0.9f, 0.9f, 0.2f, 0.1f },
			new float[5] { 0.9f, 0.9f, 0.8f, 0.2f, 0.1f },
			new float[6] { 0.9f, 0.9f, DEFAULT_ARROW_CHANCE, 0.8f, 0.2f, 0.1f }
		};
        /// <summary>
        /// Base weight for each pickup, indexed by its Pickups value; a weight is relative, not a
        /// probability.
        /// </summary>
        public static readonly float[] DefaultTreasureChances = new float[]
		{
			1.0f,
			1.0f,
			1.0f,
			1.0f,
			1f,
			1f,
			1f,
			1f,
			1f,
			1f,
			0.5f,
			0.5f,
			0.5f,
			0.25f,
			0.15f,
			0.15f,
			0.15f,
			0.15f,
			0.001f,
			0.1f
		};

        /// <summary>
        /// Mask of all ones; used as a tower mask, it keeps every default rate.
        /// </summary>
        public static readonly int[] FullTreasureMask = new int[20]
        {
            1, 1, 1, 1, 1,
            1, 1, 1, 1, 1,
            1, 1, 1, 1, 1,
            1, 1, 1, 1, 1
        };

        /// <summary>
        /// Entries flagged true (indices 8 and 9) are added to Exclusions when the Dark World DLC
        /// is absent.
        /// </summary>
        public static readonly bool[] DarkWorldTreasures = new bool[20]
        {
            false, false, false, false, false,
            false, false, false, true, true,
            false, false, false, false, false,
            false, false, false, false, false
        };

        /// <summary>
        /// Session, for whom we're making a spawner.
        /// </summary>
        public Session Session { get; private set; }

        /// <summary>
        /// Rates of each Pickup spawning.
        /// </summary>
        public float[] TreasureRates { get; private set; }

        /// <summary>
        /// Pickups that shall not be spawned!
        /// </summary>
        public List<Pickups> Exclusions { get; private set; }

        /// <summary>
        /// Random generator used for treasure spawning.
        /// </summary>
        public Random Random { get; private set; }

        public TreasureSpawner(Session session, VersusTowerData versusTowerData)
            : this(session, versusTowerData.TreasureMask, versusTowerData.SpecialArrowRate, versusTowerData.ArrowShuffle)
        {
        }

        /// <summary>
        /// Order matters: exclusions are applied after the mask and the arrow shuffle, so neither
        /// can bring an excluded pickup back. The arrow rescale runs last, so it sees the final set
        /// of nonzero rates.
        /// </summary>
        public TreasureSpawner(Session session, int[] mask, float arrowChance, bool arrowShuffle)
        {
            Session = session;
            Random = new Random();
            // Starts from the variant exclusions; this list is appended to below and is read again
            // later by GetRandomArrowType and GetArrowShufflePickups.
            Exclusions = Session.MatchSettings.Variants.GetItemExclusions(Session.MatchSettings.LevelSystem.CustomTower);

            if (!GameData.DarkWorldDLC)
            {
                for (int i = 0; i < DarkWorldTreasures.Length; i++)
                    if (DarkWorldTreasures[i])
                        Exclusions.Add((Pickups) i);
            }

            if (Session.MatchSettings.Variants.IgnoreTowerItemSet)
            {
                TreasureRates = (float[]) DefaultTreasureChances.Clone();
            }
            else
            {
                TreasureRates = new float[DefaultTreasureChances.Length];
                for (int i = 0; i < TreasureRates.Length; i++)
                    TreasureRates[i] = (int) mask[i] * DefaultTreasureChances[i];
            }
            
            // Arrow shuffle zeroes indices 1–9, then re-enables at most two pickups from
            // GetArrowShufflePickups at their default weights; index 0 keeps its value.
            if (arrowShuffle || Session.MatchSettings.Variants.ArrowShuffle)
            {
                for (int i = 1; i <= 9; i++)
                    TreasureRates[i] = 0;

                List<Pickups> arrowPickups = GetArrowShufflePickups();
                foreach (Pickups pickup in arrowPickups)
                    TreasureRates[(int) pickup] = DefaultTreasureChances[(int)pickup];
            }

            foreach (Pickups exclusion in Exclusions)
                TreasureRates[(int) exclusion] = 0;

            float specialArrowChance = arrowChance;
            // Ignoring the tower item set also ignores the tower's own arrow rate in favour of
            // DEFAULT_ARROW_CHANCE.
            if (Session.MatchSettings.Variants.IgnoreTowerItemSet)
                specialArrowChance = DEFAULT_ARROW_CHANCE;
            
            AdjustTreasureRatesForSpecialArrows(TreasureRates, specialArrowChance);
        }

        /// <summary>
        /// Scales the arrow rates so that arrows make up the given share of all treasure,
        /// when both arrows and other treasure can spawn.
        /// </summary>
        public static void AdjustTreasureRatesForSpecialArrows(float[] rates, float specialArrowChance = DEFAULT_ARROW_CHANCE)
        {
            // If one of the orbs is missing, set rate of the Chaos Orb to zero
            if (rates[(int)Pickups.DarkOrb] == 0 || rates[(int)Pickups.LavaOrb] == 0 || rates[(int)Pickups.TimeOrb] == 0 || rates[(int)Pickups.SpaceOrb] == 0)
                rates[(int)Pickups.ChaosOrb] = 0;

            // The accumulators split positive rates into indices 0–9 (summed into basicRate and
            // counted) and indices above 9 (flagged only); totalRate sums both.
            float totalRate = 0;
            float basicRate = 0;
            bool specialArrows = false;
            bool basicArrows = false;
            int basicArrowAmount = 0;
            for (int i = 0; i < rates.Length; i++)
            {
                if (rates[i] > 0)
                {
                    if (i <= 9)
                    {
                        basicArrowAmount++;
                        basicRate += rates[i];
                        basicArrows = true;
                    }
                    else
                    {
                        specialArrows = true;
                    }

                    totalRate += rates[i];
                }
            }

            // Rescaling only happens when both groups have a positive rate; otherwise the weights
            // are left unchanged.
            if (specialArrows && basicArrows)
            {
                float totalWithoutSpecial = totalRate - basicRate;
                // Worked example: ten entries of 1 at indices 0–9 (basicRate 10), the rest summing
                // to 2, and chance 0.6. Then 2 / 0.4 × 0.6 = 3, so each entry becomes 1 / 10 × 3 =
                // 0.3. Indices 0–9 now hold 3 of a total of 5, which is 60%.
                float wantedSpecialRates = (totalWithoutSpecial) / (1.0f - specialArrowChance) * specialArrowChance;
                for (int i = 0; i <= 9; i++)
                    if (rates[i] > 0)
                        rates[i] = rates[i] / basicRate * wantedSpecialRates;
            }
        }

        /// <summary>
        /// Gets a list of Treasure Chests for a Level.
        /// </summary>
        /// <param name="chestPositions">A list of normal Chest Positions.</param>
        /// <param name="bigChestPositions">A list of Big Chest Positions.</param>
        public List<TreasureChest> GetChestSpawnsForLevel(List<Vector2> chestPositions, List<Vector2> bigChestPositions)
        {
            List<TreasureChest> chests = new List<TreasureChest>();

            // Both lists are shuffled in place and then consumed by RemoveAt, so the caller's
            // lists come back changed.
            Calc.Shuffle(chestPositions);
            Calc.Shuffle(bigChestPositions);

            if (Session.MatchSettings.Variants.NoTreasure)
                return chests;

            // In treasure draft, chests are placed only for the big, bottomless or bomb variants;
            // otherwise the draft supplies the treasure.
            if (Session.MatchSettings.Variants.TreasureDraft)
            {
                if (!Session.MatchSettings.Variants.AlwaysBigTreasure && !Session.MatchSettings.Variants.BottomlessTreasure && !Session.MatchSettings.Variants.BombChests)
                    return chests;
            }

            // Every remaining position gets an auto-opening bomb chest. The timers are cumulative:
            // draws of 40 then 100 give timers 40 and 140, so the chests appear one after another.
            if (Session.MatchSettings.Variants.BombChests)
            {
                int totalTime = 0;
                while (chestPositions.Count > 0)
                {
                    Vector2 position = chestPositions[0];
                    chestPositions.RemoveAt(0);

                    totalTime += Calc.Range(Random, 30, 150);
                    chests.Add(new TreasureChest(position, TreasureChest.Types.AutoOpen, TreasureChest.AppearModes.Time, Pickups.Bomb, totalTime));

                    // Positions at X 160 have no mirrored partner. A partner found in the
                    // remaining list is removed and given the same timer.
                    if (Session.MatchSettings.Variants.SymmetricalTreasure && position.X != 160)
                    {
                        Vector2 oppositePosition = WrapMath.Opposite(position);
                        if (chestPositions.Contains(oppositePosition))
                        {
                            chestPositions.Remove(oppositePosition);
                            chests.Add(new TreasureChest(oppositePosition, TreasureChest.Types.AutoOpen, TreasureChest.AppearModes.Time, Pickups.Bomb, totalTime));
                        }
                    }
                }
                return chests;
            }

            if (!Session.MatchSettings.Variants.MaxTreasure)
            {
                // Always a Big chest in bottomless treasure. Else, roll for it.
                List<Pickups> addExclusions = new List<Pickups>();
                // Bombs cannot come from a big chest except in bottomless mode.
                if (!Session.MatchSettings.Variants.BottomlessTreasure)
                    addExclusions.Add(Pickups.Bomb);

                bool canGetBigChest = Session.MatchSettings.Variants.AlwaysBigTreasure || Session.MatchSettings.Variants.BottomlessTreasure || Calc.Chance(Random, BIG_CHEST_CHANCE);
                if (bigChestPositions.Count > 0 && canGetBigChest && CanProvideTreasure(addExclusions))
                {
                    // Get 3 Rolls at Big Chest Treasure
                    List<Pickups> bigRolls = new List<Pickups>();
                    // Up to three draws; a pickup above index 9 is excluded once drawn, so those
                    // never repeat inside one big chest, while indices 0–9 can.
                    for (int i = 0; i < 3; i++)
                    {
                        if (!CanProvideTreasure(addExclusions))
                            break;
                        
                        Pickups p = GetTreasureSpawn(addExclusions);
                        if ((int) p > 9)
                            addExclusions.Add(p);
                        bigRolls.Add(p);
                    }

                    Calc.Shuffle(bigChestPositions, Random);
                    Vector2 bigChestPos = bigChestPositions[0];
                    int timer = Calc.Range(Random, 30, TFGame.PlayerAmount * 30);
                    // Bottomless chests hold only the first roll.
                    if (Session.MatchSettings.Variants.BottomlessTreasure)
                        chests.Add(new TreasureChest(bigChestPos, TreasureChest.Types.Bottomless, TreasureChest.AppearModes.Time, new Pickups[1] { bigRolls[0] }, timer));
                    else
                        chests.Add(new TreasureChest(bigChestPos, TreasureChest.Types.Large, TreasureChest.AppearModes.Time, bigRolls.ToArray(), timer));

                    // A big chest replaces all normal chests for the level.
                    return chests;
                }
            }

            if (chestPositions.Count > 0 && CanProvideTreasure())
            {
                int totalAmount = 0;
                List<Pickups> chestExclusions = new List<Pickups>();

                int wingsCount = 0;
                int mirrorCount = 0;
                int bootsCount = 0;
                // Stops when positions run out, every pickup is excluded, or the per-player-count
                // roll in CanSpawnAnotherChest fails.
                while (chestPositions.Count > 0 && CanProvideTreasure(chestExclusions) && CanSpawnAnotherChest(totalAmount))
                {
                    Vector2 chestPos = chestPositions[0];
                    chestPositions.RemoveAt(0);
                    totalAmount++;

                    // Set up the timer.
                    int timer = Calc.Range(Calc.Random, 10, TFGame.PlayerAmount * 60);
                    
                    Pickups rng = GetTreasureSpawn(chestExclusions);
                    chests.Add(new TreasureChest(chestPos, TreasureChest.Types.Normal, TreasureChest.AppearModes.Time, rng, timer));

                    // The mirrored chest copies the pickup and timer and also counts toward
                    // totalAmount, so it uses up a slot in the ChestChances row.
                    if (Session.MatchSettings.Variants.SymmetricalTreasure && chestPos.X != 160)
                    {
                        Vector2 oppositePosition = WrapMath.Opposite(chestPos);
                        if (chestPositions.Contains(oppositePosition))
                        {
                            chestPositions.Remove(oppositePosition);
                            totalAmount++;
                            chests.Add(new TreasureChest(oppositePosition, TreasureChest.Types.Normal, TreasureChest.AppearModes.Time, rng, timer));
                        }
                    }

                    if (rng == Pickups.Wings)
                    {
                        // Only one Wings per player.
                        wingsCount++;
                        // With 2 players, Wings is excluded after the second Wings chest; mirrored
                        // copies are not counted here.
                        if (wingsCount >= TFGame.PlayerAmount)
                            chestExclusions.Add(Pickups.Wings);
                    }
                    else if (rng == Pickups.Mirror)
                    {
                        // Only one Mirror per player.
                        mirrorCount++;
                        if (mirrorCount >= TFGame.PlayerAmount)
                            chestExclusions.Add(Pickups.Mirror);
                    }
                    else if (rng == Pickups.SpeedBoots)
                    {
                        // Only one pair of Boots per player.
                        bootsCount++;
                        if (bootsCount >= TFGame.PlayerAmount)
                            chestExclusions.Add(Pickups.SpeedBoots);
                    }
                    // One Orb excludes itself and the Chaos Orb
                    else if (rng == Pickups.LavaOrb || rng == Pickups.DarkOrb || rng == Pickups.TimeOrb || rng == Pickups.SpaceOrb)
                    {
                        chestExclusions.Add(rng);
                        chestExclusions.Add(Pickups.ChaosOrb);
                    }
                    // The Chaos Orb excludes all Orbs
                    else if (rng == Pickups.ChaosOrb)
                    {
                        chestExclusions.Add(Pickups.LavaOrb);
                        chestExclusions.Add(Pickups.DarkOrb);
                        chestExclusions.Add(Pickups.TimeOrb);
                        chestExclusions.Add(Pickups.SpaceOrb);
                        chestExclusions.Add(Pickups.ChaosOrb);
                    }
                }
            }
            return chests;
        }

        /// <summary>
        /// Despite its name, allowedPickups is passed to GetTreasureSpawn and CanProvideTreasure as
        /// an exclusion list, so pickups in it are never drawn. The result holds amountOfPlayers +
        /// 1 entries, or is empty if everything outside the list has zero rate.
        /// </summary>
        public List<Pickups> GetPickupsForTreasureDraft(int amountOfPlayers)
        {
            List<Pickups> pickups = new List<Pickups>();
            List<Pickups> allowedPickups = new List<Pickups>(new Pickups[]
            {
                Pickups.DarkOrb,
                Pickups.LavaOrb,
                Pickups.SpaceOrb,
                Pickups.TimeOrb,
                Pickups.ChaosOrb,
                Pickups.Bomb,
                Pickups.Shield
            });

            if (!this.CanProvideTreasure(allowedPickups))
                return pickups;

            // Shields stay excluded while the scores are even or a player has a spawn shield,
            // and otherwise at random
            allowedPickups.Remove(Pickups.Shield);
            bool mustHaveShield = false;
            bool enemyStompsOnArea = false;
            for (int p = 0; p < TFGame.MaxPlayers; p++)
            {
                if (TFGame.Players[p] && Session.GetSpawnShield(p))
                {
                    enemyStompsOnArea = true;
                    break;
                }
            }
            
            bool scoresEven = Session.GetHighestScore() == Session.GetLowestScore();
            if (!allowedPickups.Contains(Pickups.Shield) &&
                (scoresEven || enemyStompsOnArea || Calc.Chance(Random, 0.25f)))
            {
                allowedPickups.Add(Pickups.Shield);
            }

            // After a Shield is drawn it is excluded from later draws. With even teams, a second
            // Shield is appended while there is still room.
            while (pickups.Count < amountOfPlayers + 1)
            {
                Pickups pickup = GetTreasureSpawn(allowedPickups);
                pickups.Add(pickup);

                if (pickup == Pickups.Shield)
                {
                    mustHaveShield = true;
                    allowedPickups.Add(Pickups.Shield);

                    if (Session.MatchSettings.TeamMode && Session.MatchSettings.Teams.HasEvenTeams && pickups.Count < amountOfPlayers + 1)
                        pickups.Add(Pickups.Shield);
                }
                else
                {
                    // duplicateCount includes the pickup just added, so 2 means this is its second
                    // appearance.
                    int duplicateCount = 0;
                    foreach (Pickups p in pickups)
                        if (p == pickup)
                            duplicateCount++;

                    // After a second copy, or on a 25% roll, the pickup is excluded, but only if
                    // something else can still be drawn. While this check runs, Shield is excluded
                    // too, so a lone Shield does not count as an alternative before the last slot.
                    if (duplicateCount == 2 || Calc.Chance(Random, 0.25f))
                    {
                        bool addShield = !allowedPickups.Contains(Pickups.Shield) && !mustHaveShield && pickups.Count < amountOfPlayers;

                        if (addShield)
                            allowedPickups.Add(Pickups.Shield);

                        allowedPickups.Add(pickup);
                        if (!CanProvideTreasure(allowedPickups))
                            allowedPickups.Remove(pickup);

                        if (addShield)
                            allowedPickups.Remove(Pickups.Shield);
                    }

                    // With even teams, the final slot cannot be a Shield, because one Shield there
                    // would be uneven.
                    if (Session.MatchSettings.TeamMode && Session.MatchSettings.Teams.HasEvenTeams && pickups.Count == amountOfPlayers)
                    {
                        if (!allowedPickups.Contains(Pickups.Shield))
                            allowedPickups.Add(Pickups.Shield);
                    }
                }
            }

            return pickups;
        }

        /// <summary>
        /// Weighted draw: for rates [0, 2, 1] with nothing excluded, the total is 3. A roll below 2
        /// gives index 1; any other roll gives index 2.
        /// </summary>
        public Pickups GetTreasureSpawn(List<Pickups> additionalExclusions = null)
        {
            float totalRate = 0;
            for (int i = 0; i < TreasureRates.Length; i++)
                if (additionalExclusions == null || !additionalExclusions.Contains((Pickups) i))
                    totalRate += TreasureRates[i];
            float roller = Calc.NextFloat(Random, totalRate);
            float totalSoFar = 0;
            // The loop stops before the last index, which is returned as the fallback when the
            // roll passes every earlier entry, including when the total is 0; callers check
            // CanProvideTreasure first.
            for (int i = 0; i < TreasureRates.Length - 1; i++)
                if (TreasureRates[i] > 0 && (additionalExclusions == null || !additionalExclusions.Contains((Pickups) i)))
                {
                    totalSoFar += TreasureRates[i];
                    if (roller < totalSoFar)
                        return (Pickups) i;
                }

            return (Pickups) (TreasureRates.Length - 1);
        }

        /// <summary>
        /// True as soon as one pickup not in additionalExclusions has a positive rate.
        /// </summary>
        private bool CanProvideTreasure(List<Pickups> additionalExclusions = null)
        {
            for (int i = 0; i < TreasureRates.Length; i++)
                if ((additionalExclusions == null || !additionalExclusions.Contains((Pickups) i)) && TreasureRates[i] > 0)
                    return true;
            return false;
        }

        private bool CanSpawnAnotherChest(int alreadySpawnedAmount)
        {
            // Worked example: with 2 players and 2 chests already placed, the next chest has a 0.2
            // chance. The fifth chest is never allowed, and MaxTreasure fills all four slots.
            if (alreadySpawnedAmount < ChestChances[TFGame.PlayerAmount - 2].Length)
            {
                if (Session.MatchSettings.Variants.MaxTreasure)
                    return true;
                else
                    return Calc.Chance(Random, ChestChances[TFGame.PlayerAmount - 2][alreadySpawnedAmount]);
            }
            return false;
        }

        /// <summary>
        /// Collects the arrow types not excluded, adding locked types only once unlocked or with
        /// the DLC, and picks one uniformly. Normal is the result when nothing qualifies.
        /// </summary>
        public ArrowTypes GetRandomArrowType(bool includeDefaultArrows)
        {
            List<ArrowTypes> types = new List<ArrowTypes>();
            if (includeDefaultArrows  && !Exclusions.Contains(Pickups.Arrows))
                types.Add(ArrowTypes.Normal);

            if (!Exclusions.Contains(Pickups.BombArrows))
                types.Add(ArrowTypes.Bomb);

            if (!Exclusions.Contains(Pickups.LaserArrows))
                types.Add(ArrowTypes.Laser);

            if (!Exclusions.Contains(Pickups.BrambleArrows))
                types.Add(ArrowTypes.Bramble);

            if (!Exclusions.Contains(Pickups.DrillArrows))
                types.Add(ArrowTypes.Drill);

            if (SaveData.Instance.Unlocks.SunkenCity && !Exclusions.Contains(Pickups.BoltArrows))
                types.Add(ArrowTypes.Bolt);

            if (SaveData.Instance.Unlocks.TowerForge && !Exclusions.Contains(Pickups.SuperBombArrows))
                types.Add(ArrowTypes.SuperBomb);

            if (SaveData.Instance.Unlocks.Ascension && !Exclusions.Contains(Pickups.FeatherArrows))
                types.Add(ArrowTypes.Feather);

            if (GameData.DarkWorldDLC && !Exclusions.Contains(Pickups.TriggerArrows))
                types.Add(ArrowTypes.Trigger);

            if (GameData.DarkWorldDLC && !Exclusions.Contains(Pickups.PrismArrows))
                types.Add(ArrowTypes.Prism);

            if (types.Count == 0)
                return ArrowTypes.Normal;
            return Calc.Choose(Random, types);
        }

        public List<Pickups> GetArrowShufflePickups()
        {
            List<Pickups> pickups = new List<Pickups>();
            if (!Exclusions.Contains(Pickups.BombArrows))
                pickups.Add(Pickups.BombArrows);

            if (!Exclusions.Contains(Pickups.LaserArrows))
                pickups.Add(Pickups.LaserArrows);

            if (!Exclusions.Contains(Pickups.BrambleArrows))
                pickups.Add(Pickups.BrambleArrows);

            if (!Exclusions.Contains(Pickups.DrillArrows))
                pickups.Add(Pickups.DrillArrows);

            if (SaveData.Instance.Unlocks.SunkenCity && !Exclusions.Contains(Pickups.BoltArrows))
                pickups.Add(Pickups.BoltArrows);

            if (SaveData.Instance.Unlocks.TowerForge && !Exclusions.Contains(Pickups.SuperBombArrows))
                pickups.Add(Pickups.SuperBombArrows);

            if (SaveData.Instance.Unlocks.Ascension && !Exclusions.Contains(Pickups.FeatherArrows))
                pickups.Add(Pickups.FeatherArrows);

            if (GameData.DarkWorldDLC && !Exclusions.Contains(Pickups.TriggerArrows))
                pickups.Add(Pickups.TriggerArrows);

            if (GameData.DarkWorldDLC && !Exclusions.Contains(Pickups.PrismArrows))
                pickups.Add(Pickups.PrismArrows);

            // After shuffling, entries are removed from the front until at most two remain, so
            // arrow shuffle enables two random arrow pickups.
            Calc.Shuffle(pickups);
            while (pickups.Count > 2)
                pickups.RemoveAt(0);

            return pickups;
        }

        public void LogSpawnRates()
        {
            float totalRates = 0;
            for (int i = 0; i < TreasureRates.Length; i++)
                totalRates += TreasureRates[i];
            // Logs each nonzero pickup as a percentage of the summed rates; for example, 0.3 out
            // of 6 logs as 5.00%.
            for (int i = 0; i < TreasureRates.Length; i++)
                if (TreasureRates[i] > 0)
                    Engine.Instance.Commands.Log(((Pickups) i) + " - " + (TreasureRates[i] / totalRates * 100).ToString("F") + "%");
        }
    }
}
