/*
 * Builds the table of match variants (game modifiers) and answers questions about which are
 * switched on. The constructor reads the attributes on every public Variant field by reflection,
 * creates one Variant per field and stores it back into that field. It collects them in order into
 * Variants, then groups conflicting ones with CreateLinks. Later calls all walk Variants in that
 * same order: presets, random selection, pickup exclusions, tournament checks, icon lists, the
 * variant menu and its keyboard navigation, and logging. Titles made by GetVariantTitle tie
 * together field names, saved presets and the saved list of new variants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Globalization;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
    public class MatchVariants
    {
		/// <summary>
		/// Static, so it holds the length of Variants from whichever instance was built last.
		/// </summary>
		public static int Count { get; private set; }

		/// <summary>
		/// Lowercases only the first character of the name and keeps the rest, so "NoTreasure"
		/// looks up "variants/noTreasure" in the menu atlas.
		/// </summary>
		public static Subtexture GetVariantIconFromName(string variantName)
		{
			return TFGame.MenuAtlas["variants/" + variantName[0].ToString().ToLower(CultureInfo.InvariantCulture) + variantName.Substring(1)];
		}

		//Rules
		[Header("RULES")]
		[Description("DISABLES SCORE-BASED ARROW AND SHIELD ADVANTAGES"), TournamentRule1v1, TournamentRule2v2]
		public Variant NoAutobalance;
		[Description("DISABLES SCORE-BASED SHIELD ADVANTAGES")]
		public Variant WeakAutobalance;
		[Description("PREVENTS HURTING SELF OR TEAMMATES")]
		public Variant NoFriendlyFire;
		public Variant NoTimeLimit;
		/// <summary>
		/// CanRandom puts a variant into canRandoms, the only pool Randomize draws from.
		/// </summary>
		[CanRandom]
		public Variant SuddenDeath;
		[TournamentRule2v2, NewInVersion(1, 2, 0, 22), DarkWorldDLC, Description("IN TEAM DEATHMATCH MODE, RESURRECT YOUR DEAD FRIENDS")]
		public Variant TeamRevive;
		[Locked(UnlockData.Unlocks.GunnStyle), CanRandom]
		public Variant GunnStyle;

		//Treasure
		[Header("TREASURE"), CanRandom, CoOp(-1)]
		public Variant NoTreasure;
		[CanRandom]
		public Variant MaxTreasure;
		[CanRandom]
		public Variant AlwaysBigTreasure;
		[CanRandom]
		public Variant BottomlessTreasure;
		[CanRandom]
		public Variant BombChests;
		[CanRandom, TournamentRule1v1, TournamentRule2v2]
		public Variant SymmetricalTreasure;
		[CanRandom]
		public Variant ShowTreasureSpawns;
		[DarkWorldDLC, CanRandom, Description("CHOOSE YOUR TREASURE AT THE START OF EACH ROUND"), NewInVersion(1, 2, 0, 10)]
		public Variant TreasureDraft;
		
		//Arrows
		[Header("ARROWS"), PerPlayer]
		public Variant NoArrows;
		[PerPlayer, CanRandom]
		public Variant SingleArrow;
		[PerPlayer, CanRandom, Exclusions(Pickups.Arrows)]
		public Variant MaxArrows;
		[PerPlayer, CanRandom, Description("IF YOU HAVE NO ARROWS, YOU WILL GAIN ONE"), NewInVersion(1, 1, 18, 1)]
		public Variant RegeneratingArrows;
		[PerPlayer, CanRandom, Description("HIDES ARROW INVENTORIES")]
		public Variant SecretArrows;
		[PerPlayer, CanRandom]
		public Variant StartWithBombArrows;
		[PerPlayer, CanRandom]
		public Variant StartWithLaserArrows;
		[PerPlayer, CanRandom]
		public Variant StartWithBrambleArrows;
		[PerPlayer]
		public Variant StartWithDrillArrows;
		[PerPlayer, CanRandom, Locked(UnlockData.Unlocks.SunkenCity)]
		public Variant StartWithBoltArrows;
		[PerPlayer, Locked(UnlockData.Unlocks.TowerForge)]
		public Variant StartWithSuperBombArrows;
		[PerPlayer, CanRandom, Locked(UnlockData.Unlocks.Ascension)]
		public Variant StartWithFeatherArrows;
		[PerPlayer, CanRandom, DarkWorldDLC, NewInVersion(1, 2, 0, 2)]
		public Variant StartWithTriggerArrows;
		[PerPlayer, CanRandom, DarkWorldDLC, NewInVersion(1, 2, 0, 28)]
		public Variant StartWithPrismArrows;
		[PerPlayer, CanRandom]
		public Variant StartWithRandomArrows;
		[PerPlayer, CanRandom]
		public Variant StartWithToyArrows;
		[PerPlayer, CanRandom, Description("LASERS BOUNCE FOREVER")]
		public Variant InfiniteLasers;
		[PerPlayer, CanRandom, Description("DRILLS DRILL FOREVER"), NewInVersion(1, 1, 18, 1)]
		public Variant InfiniteDrills;
		[PerPlayer, CanRandom, DarkWorldDLC, NewInVersion(1, 3, 0, 43), Description("BRAMBLES STAY FOREVER")]
		public Variant InfiniteBrambles;
		[PerPlayer, CanRandom]
		public Variant NoSeekingArrows;
		[PerPlayer, CanRandom, CoOp(1), NewInVersion(1, 1, 17, 3)]
		public Variant SuperSeekingArrows;
		[PerPlayer, CanRandom, NewInVersion(1, 1, 18, 1)]
		public Variant AntiGravityArrows;

		//Archers
		[Header("ARCHERS"), PerPlayer, CanRandom, CoOp(1), Exclusions(Pickups.Shield)]
		public Variant StartWithShields;
		[PerPlayer, CanRandom, NewInVersion(1, 1, 19, 0)]
		public Variant RegeneratingShields;
		[PerPlayer, CanRandom, CoOp(1), Exclusions(Pickups.Wings)]
		public Variant StartWithWings;
		[PerPlayer, CanRandom, CoOp(1), Exclusions(Pickups.SpeedBoots), NewInVersion(1, 2, 0, 2)]
		public Variant StartWithSpeedBoots;
		[PerPlayer, CanRandom, Exclusions(Pickups.Mirror)]
		public Variant StartInvisible;
		[PerPlayer, CanRandom, Description("ARCHERS DO NOT GIVE OFF LIGHT")]
		public Variant StealthArchers;
		[PerPlayer, CanRandom, CoOp(1), DarkWorldDLC, Description("JUMP AGAIN IN THE AIR"), NewInVersion(1, 2, 0, 2)]
		public Variant DoubleJumping;
		[PerPlayer, CanRandom, CoOp(-1)]
		public Variant ExplodingCorpses;
		[PerPlayer, CanRandom, Description("HOLD SHOOT BUTTON TO EXPLODE YOUR CORPSE!"), NewInVersion(1, 1, 17, 3)]
		public Variant TriggerCorpses;
		[PerPlayer, CanRandom, Description("SEEK REVENGE FROM BEYOND THE GRAVE")]
		public Variant ReturnAsGhosts;
		[PerPlayer, CanRandom]
		public Variant CorpsesDropArrows;
		[PerPlayer, CanRandom, CoOp(-1), Description("ARROWS IN INVENTORY REDUCE MOVEMENT SPEED"), NewInVersion(1, 1, 17, 6)]
		public Variant Encumbrance;
		[PerPlayer, CanRandom, CoOp(-1), Description("ARCHERS CAN ONLY HOLD THREE ARROWS"), NewInVersion(1, 1, 18, 1)]
		public Variant SmallQuivers;
		[PerPlayer, CanRandom, DarkWorldDLC, Description("ARCHERS CAN ONLY HOLD A SINGLE ARROW"), NewInVersion(1, 2, 0, 2)]
		public Variant NoQuivers;
		[PerPlayer, CanRandom]
		public Variant NoDodging;
		[PerPlayer, CanRandom, CoOp(1)]
		public Variant SuperDodging;
		[PerPlayer, CanRandom, DarkWorldDLC, Description("DROP AN ARROW WHENEVER YOU DODGE"), NewInVersion(1, 2, 0, 2)]
		public Variant ClumsyArchers;
		[PerPlayer, CanRandom]
		public Variant ShowDodgeCooldown;
		[PerPlayer, CanRandom]
		public Variant FreeAiming;
		[PerPlayer]
		public Variant NoSlipping;
		[PerPlayer, CanRandom, CoOp(-1)]
		public Variant SlipperyFloors;

		//Curses
		[Header("CURSES"), PerPlayer, CoOp(-1), Description("SHOOTING WITH AN EMPTY QUIVER KILLS")]
		public Variant CursedBows;
		[PerPlayer, Description("DODGING WITHOUT CATCHING AN ARROW OR STOMPING KILLS")]
		public Variant CursedDodges;
		[PerPlayer, CanRandom]
		public Variant BigHeads;

		//Arena
		[Header("ARENA"), CanRandom, NewInVersion(1, 2, 0, 51), DarkWorldDLC]
		public Variant NoHazards;
		[CanRandom, Exclusions(Pickups.DarkOrb, Pickups.ChaosOrb), CoOp(-1)]
		public Variant AlwaysDark;
		[CanRandom, Exclusions(Pickups.TimeOrb, Pickups.ChaosOrb)]
		public Variant SlowTime;
		[CanRandom, Exclusions(Pickups.LavaOrb, Pickups.ChaosOrb)]
		public Variant AlwaysLava;
		/// <summary>
		/// Variants marked ScrollEffect are the ones DisableScrollEffects switches off.
		/// </summary>
		[CanRandom, ScrollEffect, Exclusions(Pickups.SpaceOrb, Pickups.ChaosOrb)]
		public Variant AlwaysScrolling;
		[ScrollEffect, Description("JUST TRY IT")]
		public Variant OffsetWorld;
		[CanRandom, Locked(UnlockData.Unlocks.PurpleArcher)]
		public Variant DarkPortals;

		//Powerups
		[Header("POWERUPS"), Description("ALLOWS ALL POWERUPS TO SPAWN ON ALL TOWERS")]
		public Variant IgnoreTowerItemSet;
		[DarkWorldDLC, NewInVersion(1, 2, 0, 30), Description("PICKS TWO RANDOM ARROW TYPES TO INCLUDE")]
		public Variant ArrowShuffle;
		/// <summary>
		/// Each of these only excludes pickups through GetItemExclusions while it is on; Unlisted
		/// keeps its icon out of GetIconsShort.
		/// </summary>
		[Exclusions(Pickups.Shield), Unlisted]
		public Variant NoShield;
		[Exclusions(Pickups.Wings), Unlisted]
		public Variant NoWings;
		[Exclusions(Pickups.SpeedBoots), Unlisted]
		public Variant NoSpeedBoots;
		[Exclusions(Pickups.Mirror), Unlisted]
		public Variant NoLookingGlass;
		[Exclusions(Pickups.Arrows), Unlisted]
		public Variant NoExtraArrows;
		[Exclusions(Pickups.BombArrows), Unlisted]
		public Variant NoBombArrows;
		[Exclusions(Pickups.LaserArrows), Unlisted]
		public Variant NoLaserArrows;
		[Exclusions(Pickups.BrambleArrows), Unlisted]
		public Variant NoBrambleArrows;
		[Exclusions(Pickups.DrillArrows), Unlisted]
		public Variant NoDrillArrows;
		[Exclusions(Pickups.BoltArrows), Unlisted, Locked(UnlockData.Unlocks.SunkenCity)]
		public Variant NoBoltArrows;
		[Exclusions(Pickups.SuperBombArrows), Unlisted, Locked(UnlockData.Unlocks.TowerForge)]
		public Variant NoSuperBombArrows;
		[Exclusions(Pickups.FeatherArrows), Unlisted, Locked(UnlockData.Unlocks.Ascension)]
		public Variant NoFeatherArrows;
		[Exclusions(Pickups.TriggerArrows), Unlisted, DarkWorldDLC]
		public Variant NoTriggerArrows;
		[Exclusions(Pickups.PrismArrows), Unlisted, DarkWorldDLC]
		public Variant NoPrismArrows;
		[Exclusions(Pickups.DarkOrb, Pickups.ChaosOrb), Unlisted]
		public Variant NoDarkOrb;
		[Exclusions(Pickups.TimeOrb, Pickups.ChaosOrb), Unlisted]
		public Variant NoTimeOrb;
		[Exclusions(Pickups.LavaOrb, Pickups.ChaosOrb), Unlisted]
		public Variant NoLavaOrb;
		[Exclusions(Pickups.SpaceOrb, Pickups.ChaosOrb), Unlisted, ScrollEffect]
		public Variant NoSpaceOrb;
		[Exclusions(Pickups.Bomb), Unlisted]
		public Variant NoBomb;
		

		/// <summary>
		/// Automatic list of variants
		/// </summary>
		public Variant[] Variants;
		/// <summary>
		/// Holds the same Variant objects as Variants, filtered to CanRandom; Randomize shuffles
		/// this list in place, so its order changes between calls.
		/// </summary>
		private List<Variant> canRandoms;
		
		/// <summary>
		/// When noPerPlayer is true, no variant is marked per-player, whatever its attributes say.
		/// </summary>
		public MatchVariants(bool noPerPlayer = false)
		{
			canRandoms = new List<Variant>();
			
			// GetFields returns public fields only, and the Variant[] field Variants fails the
			// type check below, so only the single-variant fields are processed.
			FieldInfo[] fields = GetType().GetFields();
			List<Variant> variantList = new List<Variant>();
			foreach (var field in fields)
			{
				if (field.FieldType == typeof(Variant))
				{
					Pickups[] items = null;
					bool perPlayer = false;
					string description = "";
					string header = "";
					UnlockData.Unlocks? unlocker = null;
					bool scrollEffect = false;
					bool invisible = false;
					bool canRandom = false;
					bool tournamentRule1v1 = false;
					bool tournamentRule2v2 = false;
					bool unlisted = false;
					bool darkWorldDlc = false;
					int coOpValue = 0;
                    
					// The chain uses else-if, so each attribute sets one value; a second attribute
					// of the same kind would overwrite the first.
					object[] attributes = field.GetCustomAttributes(false);
					foreach (object attribute in attributes)
					{
						if (attribute is Exclusions)
							items = (attribute as Exclusions).ItemExclusions;
						else if (attribute is Description)
							description = (attribute as Description).Text;
						else if (attribute is PerPlayer && !noPerPlayer)
							perPlayer = true;
						else if (attribute is Header)
							header = (attribute as Header).Title;
						else if (attribute is Locked)
							unlocker = (attribute as Locked).Unlocker;
						else if (attribute is ScrollEffect)
							scrollEffect = true;
						else if (attribute is Hidden)
							invisible = true;
						else if (attribute is CanRandom)
							canRandom = true;
						else if (attribute is TournamentRule1v1)
							tournamentRule1v1 = true;
						else if (attribute is TournamentRule2v2)
							tournamentRule2v2 = true;
						else if (attribute is Unlisted)
							unlisted = true;
						else if (attribute is DarkWorldDLC)
							darkWorldDlc = true;
						else if (attribute is CoOp)
							coOpValue = (attribute as CoOp).Value;
					}

					string title = GetVariantTitle(field);
                    Subtexture icon = GetVariantIconFromName(field.Name);
					
					Variant variant = new Variant(icon, title, description, items, perPlayer, header, unlocker, scrollEffect, invisible, canRandom, tournamentRule1v1, tournamentRule2v2, unlisted, darkWorldDlc, coOpValue);
					// Writes the new object into the named field. The CreateLinks calls below read
					// those fields, so they must run after this loop or they would pass nulls.
					field.SetValue(this, variant);

					variantList.Add(variant);
					if (canRandom) canRandoms.Add(variant);
				}
			}
			Variants = variantList.ToArray();
			// Set after every field is filled, so it counts all Variant fields.
			Count = Variants.Length;
			
			//Generating Links
			CreateLinks(
				NoAutobalance, WeakAutobalance
				);
			CreateLinks(
				NoTimeLimit, SuddenDeath
				);
			CreateLinks(
				TeamRevive, ExplodingCorpses
				);
			CreateLinks(
				NoTreasure, MaxTreasure, AlwaysBigTreasure, BottomlessTreasure, BombChests
				);
			CreateLinks(
				NoTreasure, SymmetricalTreasure
				);
			CreateLinks(
				NoTreasure, ShowTreasureSpawns
				);
			CreateLinks(
				TreasureDraft, NoTreasure, MaxTreasure
				);
			CreateLinks(
				SingleArrow, MaxArrows, NoArrows
				);
			CreateLinks(
				StartWithBombArrows, StartWithLaserArrows, StartWithBrambleArrows, StartWithDrillArrows, StartWithBoltArrows, StartWithSuperBombArrows, StartWithFeatherArrows, StartWithRandomArrows, StartWithToyArrows, StartWithTriggerArrows, StartWithPrismArrows
				);
			CreateLinks(
				NoSeekingArrows, SuperSeekingArrows
				);
			CreateLinks(
				SecretArrows, StartInvisible
				);
			CreateLinks(
				NoDodging, SuperDodging
				);
			CreateLinks(
				NoDodging, ShowDodgeCooldown
				);
			CreateLinks(
				NoDodging, CursedDodges
				);
			CreateLinks(
				NoDodging, ClumsyArchers
				);
			CreateLinks(
				NoSlipping, SlipperyFloors
				);
			CreateLinks(
				SmallQuivers, NoQuivers
				);
			CreateLinks(
				ExplodingCorpses, TriggerCorpses
				);
			CreateLinks(
				TriggerCorpses, ReturnAsGhosts
				);
			CreateLinks(
				AlwaysScrolling, OffsetWorld
				);
		}
		
		/// <summary>
		/// Clears every variant, including ones that are not in the menu.
		/// </summary>
		public void DisableAll()
		{
			foreach (var variant in Variants)
				variant.Value = false;
		}
		
		public void Clean(int oldAmount)
		{
			foreach (var variant in Variants)
				variant.Clean(oldAmount);
		}
		
		public void EnforceAll()
		{
			foreach (var variant in Variants)
				variant.EnforceAll();
		}

		/// <summary>
		/// A preset stores only the titles of the variants that are on, so renaming a field changes
		/// its title and old presets stop matching it.
		/// </summary>
		public VariantPresetData GetPreset()
		{
			List<string> variantTitles = new List<string>();
			foreach (Variant variant in Variants)
			{
				if (variant.Value)
				{
					variantTitles.Add(variant.Title);
				}
			}

			return new VariantPresetData()
			{
				Variants = variantTitles.ToArray()
			};
		}

		/// <summary>
		/// Returns false and changes nothing if the preset names any Dark World variant while the
		/// DLC is absent. Otherwise it sets every variant to whether its title is listed, and
		/// ignores any listed title that matches no variant.
		/// </summary>
		public bool ApplyPreset(VariantPresetData data)
		{
			if (!GameData.DarkWorldDLC)
			{
				foreach (Variant variant in Variants)
				{
					if (data.Variants.Contains(variant.Title) && variant.DarkWorldDLC)
					{
						return false;
					}
				}
			}

			foreach (Variant variant in Variants)
			{
				variant.Value = data.Variants.Contains(variant.Title);
			}

			return true;
		}

		/// <summary>
		/// True only when each variant's on/off state equals its membership in the preset; extra
		/// titles in the preset that match no variant do not count against it.
		/// </summary>
		public bool IsPresetActive(VariantPresetData data)
		{
			foreach (Variant variant in Variants)
			{
				if (variant.Value != data.Variants.Contains(variant.Title))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Checks the variants in a fixed priority order, so if a player has several start-with
		/// variants on, the first in this chain wins. For example, with both bomb and laser set for
		/// a player it returns Bomb. Random arrows apply only when no specific type is set, and
		/// Normal is the result when none is.
		/// </summary>
		public ArrowTypes GetStartArrowType(int playerIndex, ArrowTypes randomType)
		{
			if (StartWithBombArrows[playerIndex])
				return ArrowTypes.Bomb;
			else if (StartWithLaserArrows[playerIndex])
				return ArrowTypes.Laser;
			else if (StartWithBrambleArrows[playerIndex])
				return ArrowTypes.Bramble;
			else if (StartWithDrillArrows[playerIndex])
				return ArrowTypes.Drill;
			else if (StartWithBoltArrows[playerIndex])
				return ArrowTypes.Bolt;
			else if (StartWithSuperBombArrows[playerIndex])
				return ArrowTypes.SuperBomb;
			else if (StartWithToyArrows[playerIndex])
				return ArrowTypes.Toy;
			else if (StartWithFeatherArrows[playerIndex])
				return ArrowTypes.Feather;
			else if (StartWithTriggerArrows[playerIndex])
				return ArrowTypes.Trigger;
			else if (StartWithPrismArrows[playerIndex])
				return ArrowTypes.Prism;
			else if (StartWithRandomArrows[playerIndex])
				return randomType;
			return ArrowTypes.Normal;
		}

		/// <summary>
		/// Hands the whole group to every member, so each member's links include every other member
		/// and itself.
		/// </summary>
		private void CreateLinks(params Variant[] variants)
		{
			foreach (var variant in variants)
				variant.AddLinks(variants);
		}

		/// <summary>
		/// Pools the exclusions of all active variants, and adds nothing for a variant whose
		/// exclusion list is null. The list can hold duplicates: AlwaysDark and AlwaysLava together
		/// add ChaosOrb twice.
		/// </summary>
		public List<Pickups> GetItemExclusions(bool customTower)
		{
			List<Pickups> exclusions = new List<Pickups>();
			foreach (Variant variant in Variants)
				if (variant.Value && variant.ItemExclusions != null)
					exclusions.AddRange(variant.ItemExclusions);
			// Locked arrow types are excluded until their unlock is saved, except on a custom
			// tower. The Contains check only stops this method from adding its own item a second
			// time.
			if (!exclusions.Contains(Pickups.BoltArrows) && !SaveData.Instance.Unlocks.SunkenCity && !customTower)
				exclusions.Add(Pickups.BoltArrows);
			if (!exclusions.Contains(Pickups.SuperBombArrows) && !SaveData.Instance.Unlocks.TowerForge && !customTower)
				exclusions.Add(Pickups.SuperBombArrows);
			if (!exclusions.Contains(Pickups.FeatherArrows) && !SaveData.Instance.Unlocks.Ascension && !customTower)
				exclusions.Add(Pickups.FeatherArrows);
			// Dark World arrows are excluded without the DLC even on a custom tower.
			if (!exclusions.Contains(Pickups.TriggerArrows) && !GameData.DarkWorldDLC)
				exclusions.Add(Pickups.TriggerArrows);
			if (!exclusions.Contains(Pickups.PrismArrows) && !GameData.DarkWorldDLC)
				exclusions.Add(Pickups.PrismArrows);
			// The space orb is dropped when the player's options remove scroll effects, to match
			// DisableScrollEffects.
			if (!exclusions.Contains(Pickups.SpaceOrb) && SaveData.Instance.Options.RemoveScrollEffects)
				exclusions.Add(Pickups.SpaceOrb);
			return exclusions;
		}

		/// <summary>
		/// Only CanRandom variants are reset and chosen; all other variants keep their state.
		/// PushRandom here is paired with PopRandom at the end, so an early return added in between
		/// would leave the two unbalanced.
		/// </summary>
		public void Randomize()
		{
			Calc.PushRandom();

			foreach (var variant in Variants)
				if (variant.CanRandom)
					variant.Value = false;

			Calc.Shuffle(canRandoms);
			// The target count comes from Calc.Range with these arguments. The loop below can stop
			// short of it when the shuffled pool runs out of valid picks.
			int randomAmount = Calc.Range(Calc.Random, 3, 3);
			var randomized = new List<Variant>();
			int tryOffset = 0;

			// Walks the shuffled pool once. tryOffset only moves forward, so no variant is tried
			// twice and the loop ends after at most canRandoms.Count steps.
			while (randomized.Count < randomAmount && tryOffset < canRandoms.Count)
			{
				Variant variant = canRandoms[tryOffset];
				bool valid = true;
				foreach (Variant randomVariant in randomized)
				{
					// Rejects a candidate linked to one already chosen. Example: if SingleArrow
					// was picked first, MaxArrows is skipped later because SingleArrow's links
					// contain it.
					if (randomVariant.Links.Contains(variant))
					{
						valid = false;
						break;
					}
				}

				if (!variant.VisibleInMenu) valid = false;
				if (variant.DarkWorldDLC && !GameData.DarkWorldDLC) valid = false;

				if (valid)
					randomized.Add(variant);

				tryOffset++;
			}

			// Values are only set after selection ends, so the checks above see no partial
			// changes.
			foreach (Variant variant in randomized)
				variant.Value = true;

			Calc.PopRandom();
		}

		public void DisableScrollEffects()
		{
			foreach (Variant variant in Variants)
			{
				if (variant.ScrollEffect)
					variant.Value = false;
			}
		}

		public bool AnyActive
		{
			get
			{
				foreach (Variant variant in Variants)
				{
					if (variant.Value)
						return true;
				}
				return false;
			}
		}

		public Subtexture[] GetIcons(bool onlyGoldTrophy = false)
		{
			List<Subtexture> variants = new List<Subtexture>();
			bool trueTournamentRules1v1 = true;
			bool trueTournamentRules2v2 = true;
			foreach (var variant in Variants)
			{
				// The 1v1 flag survives only if every variant's Value equals its TournamentRules
				// flag, meaning exactly the tournament set is on with nothing missing and nothing
				// extra. The 2v2 check works the same way.
				if (trueTournamentRules1v1 && variant.Value != variant.TournamentRules)
					trueTournamentRules1v1 = false;
				if(trueTournamentRules2v2 && variant.Value != variant.TeamTournamentRules)
					trueTournamentRules2v2 = false;
				if (variant.Value)
					variants.Add(variant.Icon);
			}

			// With onlyGoldTrophy, an exact 2v2 rule set is also shown with the 1v1 icon. With no
			// variant on and no rule set matched, the array is empty.
			if (trueTournamentRules1v1 || (trueTournamentRules2v2 && onlyGoldTrophy))
				return new Subtexture[1] { TFGame.MenuAtlas["variants/tournamentRules1v1"] };
			else if (trueTournamentRules2v2)
				return new Subtexture[1] { TFGame.MenuAtlas["variants/tournamentRules2v2"] };
			else
				return variants.ToArray();
		}

		/// <summary>
		/// Works like GetIcons, but leaves out Unlisted variants and has no gold-trophy case.
		/// </summary>
		public Subtexture[] GetIconsShort()
		{
			List<Subtexture> variants = new List<Subtexture>();
			bool trueTournamentRules1v1 = true;
			bool trueTournamentRules2v2 = true;
			foreach (var variant in Variants)
			{
				if (trueTournamentRules1v1 && variant.Value != variant.TournamentRules)
					trueTournamentRules1v1 = false;
				if(trueTournamentRules2v2 && variant.Value != variant.TeamTournamentRules)
					trueTournamentRules2v2 = false;
				if (variant.Value && !variant.Unlisted)
					variants.Add(variant.Icon);
			}

			if (trueTournamentRules1v1)
				return new Subtexture[1] { TFGame.MenuAtlas["variants/tournamentRules1v1"] };
			else if (trueTournamentRules2v2)
				return new Subtexture[1] { TFGame.MenuAtlas["variants/tournamentRules2v2"] };
			else
				return variants.ToArray();
		}

		/// <summary>
		/// Counts the active variants with a negative co-op value; those with a value of zero are
		/// counted here and in GetCoOpPowerUps alike as nothing.
		/// </summary>
		public int GetCoOpCurses()
		{
			int n = 0;
			foreach (Variant variant in Variants)
				if (variant.Value && variant.CoOpValue < 0)
					n++;
			return n;
		}

		public int GetCoOpPowerUps()
		{
			int n = 0;
			foreach (Variant variant in Variants)
				if (variant.Value && variant.CoOpValue > 0)
					n++;
			return n;
		}
		
		/// <summary>
		/// Switches on exactly the variants flagged TournamentRules and switches off every other
		/// variant.
		/// </summary>
		public void TournamentRules()
		{
			foreach (var variant in Variants)
				variant.Value = variant.TournamentRules;
		}

		public void TeamTournamentRules()
		{
			foreach (var variant in Variants)
				variant.Value = variant.TeamTournamentRules;
		}

		/// <summary>
		/// Unlike the exact match in GetIcons, this is true for any non-empty subset of the
		/// tournament variants. It returns false as soon as one active variant is not flagged, and
		/// false when nothing is on.
		/// </summary>
		public bool IsTournamentRules
		{
			get
			{
				bool somethingOn = false;
				foreach (var variant in Variants)
					if (variant.Value)
						if (variant.TournamentRules)
							somethingOn = true;
						else
							return false;
				return somethingOn;
			}
		}

		public bool IsTeamTournamentRules
		{
			get
			{
				bool somethingOn = false;
				foreach (var variant in Variants)
					if (variant.Value)
						if (variant.TeamTournamentRules)
							somethingOn = true;
						else
							return false;
				return somethingOn;
			}
		}

		/// <summary>
		/// Row 0 holds the control buttons and row 1 the five preset slots. Every header then opens
		/// a new row, so rows from index 2 line up one-to-one with the headers list, which the
		/// positioning loop relies on.
		/// </summary>
		public List<VariantItem> BuildMenu(MainMenu menu, out MenuItem startSelected, out float maxUICameraY)
		{
			float itemY = 50;

			List<VariantItem> menuItems = new List<VariantItem>();
			List<VariantHeader> headers = new List<VariantHeader>();
			
			List<List<VariantItem>> rows = new List<List<VariantItem>>();
			List<Variant> darkWorldVariants = new List<Variant>();

			rows.Add(new List<VariantItem>());
			rows[0].Add(new VariantDisableAll());
			rows[0].Add(new VariantRandomize());
			rows[0].Add(new VariantTournament1v1());
			if (GameData.DarkWorldDLC)
				rows[0].Add(new VariantTournament2v2(true));
			rows.Add(new List<VariantItem>());
			rows[1].Add(new VariantPreset(0));
			rows[1].Add(new VariantPreset(1));
			rows[1].Add(new VariantPreset(2));
			rows[1].Add(new VariantPreset(3));
			rows[1].Add(new VariantPreset(4));
			foreach (VariantItem item in rows[0])
				menuItems.Add(item);
			foreach (VariantItem item in rows[1])
				menuItems.Add(item);

			// Starts at the preset row. The first variant carries a header, so the first toggle
			// lands in row 2; a first variant without a header would put toggles into the preset
			// row.
			int rowIndex = 1;
			foreach (Variant variant in Variants)
			{
				if (!string.IsNullOrEmpty(variant.Header))
				{
					VariantHeader header = new VariantHeader(variant.Header);
					headers.Add(header);
					menuItems.Add(header);
					rows.Add(new List<VariantItem>());
					rowIndex++;
				}

				// Without the DLC, Dark World variants are held back and appended under their own
				// header at the end, as toggles built with false.
				if (variant.DarkWorldDLC && !GameData.DarkWorldDLC)
				{
					darkWorldVariants.Add(variant);
				}
				else if (variant.VisibleInMenu)
				{
					VariantItem toggle = new VariantToggle(variant, true);
					menuItems.Add(toggle);
					rows[rowIndex].Add(toggle);
				}
			}

			if (!GameData.DarkWorldDLC)
			{
				VariantHeader header = new VariantHeader("DARK WORLD EXPANSION");
				headers.Add(header);
				menuItems.Add(header);
				rows.Add(new List<VariantItem>());
				rowIndex++;

				VariantTournament2v2 variantTournament2v2 = new VariantTournament2v2(false);
				rows[rowIndex].Add(variantTournament2v2);
				menuItems.Add(variantTournament2v2);

				foreach (Variant variant in darkWorldVariants)
				{
					if (variant.VisibleInMenu)
					{
						VariantItem toggle = new VariantToggle(variant, false);
						menuItems.Add(toggle);
						rows[rowIndex].Add(toggle);
					}
				}
			}

			// Each row wraps into lines of 7 items. Left and right step through a row and carry on
			// into the neighbouring row's last or first item. The outermost ends of the menu get
			// no link.
			for (int y = 0; y < rows.Count; y++)
			{
				for (int x = 0; x < rows[y].Count; x++)
				{
					if (x > 0)
						rows[y][x].LeftItem = rows[y][x - 1];
					else if (y > 0)
						rows[y][x].LeftItem = rows[y - 1][rows[y - 1].Count - 1];

					if (x < rows[y].Count - 1)
						rows[y][x].RightItem = rows[y][x + 1];
					else if (y < rows.Count - 1)
						rows[y][x].RightItem = rows[y + 1][0];

					// Up stays inside the row when the item is on its second line or later (x of 7
					// or more) and goes 7 back.
					if (x / 7 > 0)
						rows[y][x].UpItem = rows[y][x - 7];
					else if (y > 0)
					{
						// Otherwise it aims at the same column on the previous row's last line,
						// clamped to that row's last item. Example: with 11 items above, (10/7)*7
						// + x%7 gives 7 + x, so x = 5 gives 12, which is clamped to 10.
						int index = ((rows[y - 1].Count - 1) / 7) * 7 + x % 7;
						index = Math.Min(index, rows[y - 1].Count - 1);
						rows[y][x].UpItem = rows[y - 1][index];
					}

					// Down stays in the row if another line follows this one. Example: in an
					// 11-item row, x = 2 goes to 9 and x = 5 to min(12, 10) = 10. For x = 8, the
					// line after would start at 14, which is beyond 11, so it drops to the next
					// row.
					if (rows[y].Count > (x / 7) * 7 + 7)
						rows[y][x].DownItem = rows[y][Math.Min(x + 7, rows[y].Count - 1)];
					else if (y < rows.Count - 1)
					{
						// Enters the next row at the same column, clamped to that row's length.
						int index = x % 7;
						index = Math.Min(index, rows[y + 1].Count - 1);
						rows[y][x].DownItem = rows[y + 1][index];
					}
				}
			}

			// Position menu items
			for (int y = 0; y < rows.Count; y++)
			{
				// Rows 0 and 1 have no header; row y's header is headers[y - 2] and takes 20
				// pixels of its own height above its items.
				if (y > 1)
				{
					VariantHeader header = headers[y - 2];
					header.Position = new Vector2(70, itemY);
					itemY += 20;
				}

				for (int x = 0; x < rows[y].Count; x++)
				{
					int columnX = x % 7;

					VariantItem menuItem = rows[y][x];

					if (x != 0 && x % 7 == 0)
						itemY += 26;

					// Columns are 26 pixels apart starting at x 70, matching the 7-wide layout
					// used for navigation.
					menuItem.Position = new Vector2(70 + columnX * 26, itemY);
				}
				itemY += 20;
			}
			
			startSelected = rows[0][0];
			// Stored as itemY minus 240.
			maxUICameraY = itemY - 240;
			return menuItems;
		}

		/// <summary>
		/// Logs the title alone when AllTrue holds; otherwise it appends the 1-based numbers of the
		/// four player slots that have it on, e.g. "BIG HEADS 1 3" for slots 0 and 2.
		/// </summary>
		public void LogVariants()
		{
			foreach (Variant variant in Variants)
			{
				if (variant.Value)
				{
					if (variant.AllTrue)
					{
						Engine.Instance.Commands.Log(variant.Title);
					}
					else
					{
						string s = variant.Title;
						for (int i = 0; i < 4; i++)
							if (variant[i])
								s += " " + (i + 1).ToString();
						Engine.Instance.Commands.Log(s);
					}
				}
			}
		}

		/// <summary>
		/// Inserts a space before each capital after the first character, then uppercases the
		/// result. The extra i + 1 skips the capital that just moved right, so it is not split
		/// again. Trace: "NoTimeLimit" becomes "No TimeLimit", then "No Time Limit", then "NO TIME
		/// LIMIT".
		/// </summary>
		private static string GetVariantTitle(FieldInfo field)
		{
			string name = field.Name;
			for (int i = 1; i < name.Length; i++)
			{
				if (char.IsUpper(name[i]))
				{
					name = name.Substring(0, i) + " " + name.Substring(i);
					i = i + 1;
				}
			}
			return name.ToUpper(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Works on the shared save data, not on an instance. It first prunes saved new-variant
		/// titles that no longer match a field, then adds the titles of fields introduced after
		/// oldVersion.
		/// </summary>
		public static void CheckForNewVariants(Version oldVersion)
		{
			FieldInfo[] fields = typeof(MatchVariants).GetFields();

			for (int i = 0; i < SaveData.Instance.Unlocks.NewVariants.Count; i++)
			{
				bool exists = false;
				foreach (var field in fields)
				{
					if (field.FieldType == typeof(Variant) && GetVariantTitle(field) == SaveData.Instance.Unlocks.NewVariants[i])
					{
						exists = true;
						break;
					}
				}
				if (!exists)
				{
					SaveData.Instance.Unlocks.NewVariants.RemoveAt(i);
					// Steps back after RemoveAt so the entry that moved into slot i is still
					// checked.
					i--;
				}
			}

			foreach (var field in fields)
			{
				if (field.FieldType == typeof(Variant))
				{
					Version newInVersion = null;
					bool invisible = false;

					object[] attributes = field.GetCustomAttributes(false);
					foreach (object attribute in attributes)
					{
						if (attribute is NewInVersion)
							newInVersion = (attribute as NewInVersion).Version;
						else if (attribute is Hidden)
							invisible = true;
					}

					// The comparison is strict, so a variant whose version equals oldVersion is
					// not marked new. Hidden variants are never added, and Contains keeps each
					// title in the list once.
					if (newInVersion != null && newInVersion > oldVersion && !invisible)
					{
						string title = GetVariantTitle(field);
						if (!SaveData.Instance.Unlocks.NewVariants.Contains(title))
							SaveData.Instance.Unlocks.NewVariants.Add(title);
					}
				}
			}
		}
    }
}
