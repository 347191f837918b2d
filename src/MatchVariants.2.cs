/*
 * Builds every match variant by reflection over the public Variant fields of MatchVariants,
 * turning each field's marker attributes into the settings of a new Variant and storing it back
 * into that field. Variants in a group are then linked, so that turning one on turns the others
 * off. A Variant holds either one flag or four per-player flags. MatchVariants runs bulk
 * operations over all variants (disable, presets, tournament rules, randomize), answers queries
 * (start arrow, icons, excluded pickups), and lays out the variants menu as a seven-column grid
 * with neighbour links for navigation.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class MatchVariants
	{
		/// <summary>
		/// A Header attribute is stored on the single field it precedes, so here it belongs to
		/// NoAutobalance; BuildMenu starts a new menu section at each variant whose Header is
		/// non-empty.
		/// </summary>
		[Header("RULES")]

		[Description("DISABLES SCORE-BASED ARROW AND SHIELD ADVANTAGES")]
		[TournamentRule1v1, TournamentRuleFFA]
		public Variant NoAutobalance;
		[Description("DISABLES SCORE-BASED SHIELD ADVANTAGE")]
		public Variant WeakAutobalance;

		[Description("PREVENTS HURTING SELF OR TEAMMATES")]
		public Variant NoFriendlyFire;

		public Variant NoTimeLimit;
		[CanRandom]
		public Variant SuddenDeath;

		[CanRandom]
		[Locked(UnlockData.Unlocks.GunnStyle)]
		public Variant GunnStyle;


		[Header("TREASURE")]

		[CanRandom]
		public Variant NoTreasure;
		[CanRandom]
		public Variant MaxTreasure;
		[CanRandom]
		public Variant AlwaysBigTreasure;
		[CanRandom]
		[TournamentRule1v1]
		public Variant BottomlessTreasure;
		[CanRandom]
		public Variant BombChests;
		[CanRandom]
		[TournamentRule1v1, TournamentRuleFFA]
		public Variant SymmetricalTreasure;
		[CanRandom]
		public Variant ShowTreasureSpawns;


		[Header("ARROWS")]

		[PerPlayer]
		public Variant NoArrows;
		[CanRandom]
		[PerPlayer]
		public Variant SingleArrow;
		[CanRandom]
		[PerPlayer]
		[Exclusions(Pickups.Arrows)]
		public Variant MaxArrows;
		[CanRandom]
		[PerPlayer]
		[Description("HIDES ARROW INVENTORIES")]
		public Variant SecretArrows;

		[CanRandom]
		[PerPlayer]
		public Variant StartWithBombArrows;
		[CanRandom]
		[PerPlayer]
		public Variant StartWithLaserArrows;
		[CanRandom]
		[PerPlayer]
		public Variant StartWithBrambleArrows;
		[PerPlayer]
		public Variant StartWithDrillArrows;
		[CanRandom]
		[PerPlayer]
		[Locked(UnlockData.Unlocks.SunkenCity)]
		public Variant StartWithBoltArrows;
		[CanRandom]
		[PerPlayer]
		[Locked(UnlockData.Unlocks.TowerForge)]
		public Variant StartWithSuperBombArrows;
		[CanRandom]
		[PerPlayer]
		[Locked(UnlockData.Unlocks.Ascension)]
		public Variant StartWithFeatherArrows;
		[CanRandom]
		[PerPlayer]
		public Variant StartWithRandomArrows;
		[CanRandom]
		[PerPlayer]
		public Variant StartWithToyArrows;

		[CanRandom]
		[PerPlayer]
		public Variant NoSeekingArrows;

		[CanRandom]
		[PerPlayer]
		[Description("LASERS BOUNCE FOREVER")]
		public Variant InfiniteLasers;


		[Header("ARCHERS")]

		[CanRandom]
		[PerPlayer]
		[Exclusions(Pickups.Shield)]
		public Variant StartWithShields;
		[CanRandom]
		[PerPlayer]
		[Exclusions(Pickups.Wings)]
		public Variant StartWithWings;
		[CanRandom]
		[PerPlayer]
		[Exclusions(Pickups.Mirror)]
		public Variant StartInvisible;
		[CanRandom]
		[PerPlayer]
		[Description("ARCHERS DO NOT GIVE OFF LIGHT")]
		public Variant StealthArchers;
		[CanRandom]
		[PerPlayer]
		[Description("SEEK REVENGE FROM BEYOND THE GRAVE")]
		public Variant ReturnAsGhosts;
		[CanRandom]
		[PerPlayer]
		[Description("FIERY REVENGE - HOLD ANY BUTTON TO DELAY THE EXPLOSION")]
		public Variant ExplodingCorpses;
		[CanRandom]
		[PerPlayer]
		public Variant CorpsesDropArrows;

		[CanRandom]
		[PerPlayer]
		public Variant NoDodging;
		[CanRandom]
		[PerPlayer]
		public Variant SuperDodging;
		[CanRandom]
		[PerPlayer]
		public Variant ShowDodgeCooldown;

		[CanRandom]
		[PerPlayer]
		public Variant NoSlipping;
		[CanRandom]
		[PerPlayer]
		public Variant SlipperyFloors;

		[CanRandom]
		[PerPlayer]
		public Variant FreeAiming;
		[CanRandom]
		[PerPlayer]
		[Description("SHOOTING WITH AN EMPTY QUIVER KILLS")]
		public Variant CursedBows;
		[CanRandom]
		[PerPlayer]
		[Description("DODGING WITHOUT CATCHING AN ARROW OR STOMPING KILLS")]
		public Variant CursedDodges;
		[CanRandom]
		[PerPlayer]
		public Variant BigHeads;


		[Header("ARENA")]

		[CanRandom]
		[Exclusions(Pickups.DarkOrb, Pickups.ChaosOrb)]
		public Variant AlwaysDark;
		[CanRandom]
		[Exclusions(Pickups.TimeOrb, Pickups.ChaosOrb)]
		public Variant SlowTime;
		[CanRandom]
		[Exclusions(Pickups.LavaOrb, Pickups.ChaosOrb)]
		public Variant AlwaysLava;
		[CanRandom]
		[ScrollEffect]
		[Exclusions(Pickups.SpaceOrb, Pickups.ChaosOrb)]
		public Variant AlwaysScrolling;

		[ScrollEffect]
		[Description("JUST TRY IT")]
		public Variant OffsetWorld;

		[CanRandom]
		[Locked(UnlockData.Unlocks.PurpleArcher)]
		public Variant DarkPortals;


		[Header("POWERUPS")]

		[Description("ALLOWS ALL POWERUPS TO SPAWN ON ALL TOWERS")]
		public Variant IgnoreTowerItemSet;

		[Exclusions(Pickups.Shield)]
		public Variant NoShield;
		[Exclusions(Pickups.Wings)]
		public Variant NoWings;
		[Exclusions(Pickups.Mirror)]
		public Variant NoLookingGlass;

		[Exclusions(Pickups.Arrows)]
		public Variant NoExtraArrows;
		[Exclusions(Pickups.BombArrows)]
		public Variant NoBombArrows;
		[Exclusions(Pickups.LaserArrows)]
		public Variant NoLaserArrows;
		[Exclusions(Pickups.BrambleArrows)]
		public Variant NoBrambleArrows;
		[Exclusions(Pickups.DrillArrows)]
		public Variant NoDrillArrows;
		[Exclusions(Pickups.BoltArrows)]
		[Locked(UnlockData.Unlocks.SunkenCity)]
		public Variant NoBoltArrows;
		[Exclusions(Pickups.SuperBombArrows)]
		[Locked(UnlockData.Unlocks.TowerForge)]
		public Variant NoSuperBombArrows;
		[Exclusions(Pickups.FeatherArrows)]
		[Locked(UnlockData.Unlocks.Ascension)]
		public Variant NoFeatherArrows;

		[Exclusions(Pickups.DarkOrb, Pickups.ChaosOrb)]
		public Variant NoDarkOrb;
		[Exclusions(Pickups.TimeOrb, Pickups.ChaosOrb)]
		public Variant NoTimeOrb;
		[Exclusions(Pickups.LavaOrb, Pickups.ChaosOrb)]
		public Variant NoLavaOrb;
		[Exclusions(Pickups.SpaceOrb, Pickups.ChaosOrb)]
		[ScrollEffect]
		public Variant NoSpaceOrb;

		[Exclusions(Pickups.Bomb)]
		public Variant NoBomb;

		/// <summary>
		/// Every Variant field in the order GetFields returned them; section grouping in BuildMenu
		/// and the checking order in preset and rule methods follow this order.
		/// </summary>
		private Variant[] variants;
		/// <summary>
		/// Subset of variants marked CanRandom; Randomize shuffles this list in place, so its order
		/// changes between calls.
		/// </summary>
		private List<Variant> canRandoms;

		/// <summary>
		/// The icon key is the name with its first letter lower-cased, e.g. "NoArrows" gives
		/// "variants/noArrows"; an empty name would throw on index 0.
		/// </summary>
		public static Subtexture GetVariantIconFromName(string variantName)
		{
			return TFGame.MenuAtlas["variants/" + variantName[0].ToString().ToLower() + variantName.Substring(1)];
		}

		/// <summary>
		/// Rewritten by every constructor run with the number of Variant fields found.
		/// </summary>
		public static int Count
		{
			get;
			private set;
		}

		public MatchVariants()
		{
			canRandoms = new List<Variant>();
			FieldInfo[] fields = GetType().GetFields();
			List<Variant> list = new List<Variant>();
			foreach (FieldInfo fieldInfo in fields)
			{
				if (fieldInfo.FieldType == typeof(Variant))
				{
					// Defaults for a field without the matching attribute: no exclusions, empty
					// description and empty header, which BuildMenu treats as "no new section".
					Pickups[] itemExclusions = null;
					bool perPlayer = false;
					string description = "";
					string text = "";
					Nullable<UnlockData.Unlocks> unlocker = null;
					bool scrollEffect = false;
					bool hidden = false;
					bool canRandom = false;
					bool tournamentRule1v = false;
					bool tournamentRuleFFA = false;
					// Inherited attributes are not read; each attribute type fills its own slot,
					// and a repeated Exclusions, Description, Header or Locked leaves only the
					// last one read.
					foreach (object obj in fieldInfo.GetCustomAttributes(false))
					{
						if (obj is Exclusions)
						{
							itemExclusions = (obj as Exclusions).ItemExclusions;
						}
						else if (obj is Description)
						{
							description = (obj as Description).Text;
						}
						else if (obj is PerPlayer)
						{
							perPlayer = true;
						}
						else if (obj is Header)
						{
							text = (obj as Header).Title;
						}
						else if (obj is Locked)
						{
							unlocker = new Nullable<UnlockData.Unlocks>((obj as Locked).Unlocker);
						}
						else if (obj is ScrollEffect)
						{
							scrollEffect = true;
						}
						else if (obj is Hidden)
						{
							hidden = true;
						}
						else if (obj is CanRandom)
						{
							canRandom = true;
						}
						else if (obj is TournamentRule1v1)
						{
							tournamentRule1v = true;
						}
						else if (obj is TournamentRuleFFA)
						{
							tournamentRuleFFA = true;
						}
					}
					// Inserts a space before each capital after the first character, and j++ steps
					// past the letter just shifted right so it is not split again; "NoAutobalance"
					// becomes "No Autobalance" and then "NO AUTOBALANCE". Presets match on this
					// title.
					string title = fieldInfo.Name;
					for (int j = 1; j < title.Length; j++)
					{
						if (char.IsUpper(title[j]))
						{
							title = title.Substring(0, j) + " " + title.Substring(j);
							j++;
						}
					}
					title = title.ToUpper();
					Subtexture icon = MatchVariants.GetVariantIconFromName(fieldInfo.Name);
					Variant variant = new Variant(icon, title, description, itemExclusions, perPlayer, text, unlocker, scrollEffect, hidden, canRandom, tournamentRule1v, tournamentRuleFFA);
					// Writing the Variant into its own field is what lets the rest of the code use
					// NoTreasure, SuddenDeath and the others directly; until this runs those
					// fields are null.
					fieldInfo.SetValue(this, variant);
					list.Add(variant);
					if (canRandom)
					{
						canRandoms.Add(variant);
					}
				}
			}
			variants = list.ToArray();
			MatchVariants.Count = variants.Length;
			// Groups may overlap. NoTreasure is linked separately to the treasure-type group, to
			// SymmetricalTreasure and to ShowTreasureSpawns, so those variants exclude NoTreasure
			// but can still be combined with each other, e.g. SymmetricalTreasure with
			// MaxTreasure.
			CreateLinks(new Variant[]
			{
				NoAutobalance,
				WeakAutobalance
			});
			CreateLinks(new Variant[]
			{
				NoTimeLimit,
				SuddenDeath
			});
			CreateLinks(new Variant[]
			{
				NoTreasure,
				MaxTreasure,
				AlwaysBigTreasure,
				BottomlessTreasure,
				BombChests
			});
			CreateLinks(new Variant[]
			{
				NoTreasure,
				SymmetricalTreasure
			});
			CreateLinks(new Variant[]
			{
				NoTreasure,
				ShowTreasureSpawns
			});
			CreateLinks(new Variant[]
			{
				SingleArrow,
				MaxArrows,
				NoArrows
			});
			CreateLinks(new Variant[]
			{
				StartWithBombArrows,
				StartWithLaserArrows,
				StartWithBrambleArrows,
				StartWithDrillArrows,
				StartWithBoltArrows,
				StartWithSuperBombArrows,
				StartWithFeatherArrows,
				StartWithRandomArrows,
				StartWithToyArrows
			});
			CreateLinks(new Variant[]
			{
				SecretArrows,
				StartInvisible
			});
			CreateLinks(new Variant[]
			{
				NoDodging,
				SuperDodging
			});
			CreateLinks(new Variant[]
			{
				NoDodging,
				ShowDodgeCooldown
			});
			CreateLinks(new Variant[]
			{
				NoDodging,
				CursedDodges
			});
			CreateLinks(new Variant[]
			{
				NoSlipping,
				SlipperyFloors
			});
			CreateLinks(new Variant[]
			{
				ExplodingCorpses,
				ReturnAsGhosts
			});
			CreateLinks(new Variant[]
			{
				AlwaysScrolling,
				OffsetWorld
			});
		}

		/// <summary>
		/// Setting false never cascades through links, so this only clears flags.
		/// </summary>
		public void DisableAll()
		{
			Variant[] array = variants;
			for (int i = 0; i < array.Length; i++)
			{
				array[i].Value = false;
			}
		}

		public void Clean(int oldAmount)
		{
			Variant[] array = variants;
			for (int i = 0; i < array.Length; i++)
			{
				array[i].Clean(oldAmount);
			}
		}

		/// <summary>
		/// Saves the titles of variants whose Value is true; a per-player variant counts if any
		/// player has it, and which players had it is not stored.
		/// </summary>
		public VariantPresetData GetPreset()
		{
			List<string> list = new List<string>();
			Variant[] array = variants;
			for (int i = 0; i < array.Length; i++)
			{
				Variant variant = array[i];
				if (variant.Value)
				{
					list.Add(variant.Title);
				}
			}
			return new VariantPresetData
			{
				Variants = list.ToArray()
			};
		}

		/// <summary>
		/// Applies the preset in array order. Because a true value clears linked variants, if a
		/// preset names two linked variants the later one in the array wins. A renamed field
		/// changes its title and no longer matches older presets.
		/// </summary>
		public void ApplyPreset(VariantPresetData data)
		{
			Variant[] array = variants;
			for (int i = 0; i < array.Length; i++)
			{
				Variant variant = array[i];
				variant.Value = data.Variants.Contains(variant.Title);
			}
		}

		/// <summary>
		/// The first enabled check wins, in this fixed order (Toy is checked before Feather). An
		/// index of -1 reads false everywhere and gives Normal. randomType is used only when
		/// StartWithRandomArrows is on for this player.
		/// </summary>
		public ArrowTypes GetStartArrowType(int playerIndex, ArrowTypes randomType)
		{
			if (StartWithBombArrows[playerIndex])
			{
				return ArrowTypes.Bomb;
			}
			if (StartWithLaserArrows[playerIndex])
			{
				return ArrowTypes.Laser;
			}
			if (StartWithBrambleArrows[playerIndex])
			{
				return ArrowTypes.Bramble;
			}
			if (StartWithDrillArrows[playerIndex])
			{
				return ArrowTypes.Drill;
			}
			if (StartWithBoltArrows[playerIndex])
			{
				return ArrowTypes.Bolt;
			}
			if (StartWithSuperBombArrows[playerIndex])
			{
				return ArrowTypes.SuperBomb;
			}
			if (StartWithToyArrows[playerIndex])
			{
				return ArrowTypes.Toy;
			}
			if (StartWithFeatherArrows[playerIndex])
			{
				return ArrowTypes.Feather;
			}
			if (StartWithRandomArrows[playerIndex])
			{
				return randomType;
			}
			return ArrowTypes.Normal;
		}

		/// <summary>
		/// The parameter hides the variants field. Each member receives the whole group; AddLinks
		/// drops the member itself, so links end up symmetric.
		/// </summary>
		private void CreateLinks(params Variant[] variants)
		{
			foreach (Variant variant in variants)
			{
				variant.AddLinks(variants);
			}
		}

		/// <summary>
		/// Icons of enabled variants, in array order.
		/// </summary>
		public Subtexture[] GetIcons()
		{
			List<Subtexture> list = new List<Subtexture>();
			Variant[] array = variants;
			for (int i = 0; i < array.Length; i++)
			{
				Variant variant = array[i];
				if (variant.Value)
				{
					list.Add(variant.Icon);
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// Joins the exclusions of every enabled variant; duplicates are kept, e.g. AlwaysDark and
		/// NoDarkOrb both add DarkOrb and ChaosOrb.
		/// </summary>
		public List<Pickups> GetItemExclusions()
		{
			List<Pickups> list = new List<Pickups>();
			foreach (Variant variant in variants)
			{
				if (variant.Value && variant.ItemExclusions != null)
				{
					list.AddRange(variant.ItemExclusions);
				}
			}
			// Pickups tied to content still locked in the save data are excluded as well, and
			// SpaceOrb is excluded when the scroll-effects option is set; the Contains checks keep
			// these additions from repeating.
			if (!list.Contains(Pickups.BoltArrows) && !SaveData.Instance.Unlocks.SunkenCity)
			{
				list.Add(Pickups.BoltArrows);
			}
			if (!list.Contains(Pickups.SuperBombArrows) && !SaveData.Instance.Unlocks.TowerForge)
			{
				list.Add(Pickups.SuperBombArrows);
			}
			if (!list.Contains(Pickups.FeatherArrows) && !SaveData.Instance.Unlocks.Ascension)
			{
				list.Add(Pickups.FeatherArrows);
			}
			if (!list.Contains(Pickups.SpaceOrb) && SaveData.Instance.Options.RemoveScrollEffects)
			{
				list.Add(Pickups.SpaceOrb);
			}
			return list;
		}

		/// <summary>
		/// Only CanRandom variants are cleared; others keep their current values. Calc.PushRandom
		/// and Calc.PopRandom bracket all random use in this method.
		/// </summary>
		public void Randomize()
		{
			Calc.PushRandom();
			Variant[] array = variants;
			for (int i = 0; i < array.Length; i++)
			{
				Variant variant = array[i];
				if (variant.CanRandom)
				{
					variant.Value = false;
				}
			}
			Calc.Shuffle<Variant>(canRandoms);
			int num = Calc.Range(Calc.Random, 3, 3);
			List<Variant> list = new List<Variant>();
			// Walks the shuffled list until num variants are picked or the list runs out; a
			// candidate is skipped if it is linked to an earlier pick or hidden from the menu.
			// Values are set only after selection, and setting one true can still clear a linked
			// variant that is not CanRandom, e.g. SingleArrow clears NoArrows.
			for (int j = 0; list.Count < num && j < canRandoms.Count; j++)
			{
				Variant variant2 = canRandoms[j];
				bool flag = true;
				foreach (Variant item in list)
				{
					if (item.Links.Contains(variant2))
					{
						flag = false;
						break;
					}
				}
				if (!variant2.VisibleInMenu)
				{
					flag = false;
				}
				if (flag)
				{
					list.Add(variant2);
				}
			}
			foreach (Variant variant3 in list)
			{
				variant3.Value = true;
			}
			Calc.PopRandom();
		}

		/// <summary>
		/// Each variant is set to its 1v1 flag in array order, so any variant without the flag is
		/// turned off.
		/// </summary>
		public void TournamentRules1v1()
		{
			Variant[] array = variants;
			for (int i = 0; i < array.Length; i++)
			{
				Variant variant = array[i];
				variant.Value = variant.TournamentRule1v1;
			}
		}

		public void TournamentRulesFFA()
		{
			Variant[] array = variants;
			for (int i = 0; i < array.Length; i++)
			{
				Variant variant = array[i];
				variant.Value = variant.TournamentRuleFFA;
			}
		}

		/// <summary>
		/// Turns off variants marked ScrollEffect, the same ones VisibleInMenu hides when scroll
		/// effects are removed.
		/// </summary>
		public void DisableScrollEffects()
		{
			Variant[] array = variants;
			for (int i = 0; i < array.Length; i++)
			{
				Variant variant = array[i];
				if (variant.ScrollEffect)
				{
					variant.Value = false;
				}
			}
		}

		/// <summary>
		/// Section 0 holds the seven action items; each variant with a header opens a new section,
		/// and toggles are added only for visible variants. The returned list holds actions,
		/// headers and toggles in display order.
		/// </summary>
		public List<VariantItem> BuildMenu(MainMenu menu, out MenuItem startSelected, out float maxUICameraY)
		{
			float num = 50f;
			List<VariantItem> list = new List<VariantItem>();
			List<VariantHeader> list2 = new List<VariantHeader>();
			List<List<VariantItem>> list3 = new List<List<VariantItem>>();
			int num2 = 0;
			list3.Add(new List<VariantItem>());
			list3[0].Add(new VariantDisableAll());
			list3[0].Add(new VariantRandomize());
			list3[0].Add(new VariantTournament1v1());
			list3[0].Add(new VariantTournamentFFA());
			list3[0].Add(new VariantPreset(0));
			list3[0].Add(new VariantPreset(1));
			list3[0].Add(new VariantPreset(2));
			foreach (VariantItem item in list3[0])
			{
				list.Add(item);
			}
			Variant[] array = variants;
			for (int i = 0; i < array.Length; i++)
			{
				Variant variant = array[i];
				if (!string.IsNullOrEmpty(variant.Header))
				{
					VariantHeader item2 = new VariantHeader(variant.Header);
					list2.Add(item2);
					list.Add(item2);
					list3.Add(new List<VariantItem>());
					num2++;
				}
				if (variant.VisibleInMenu)
				{
					VariantToggle item3 = new VariantToggle(variant);
					list.Add(item3);
					list3[num2].Add(item3);
				}
			}
			// Navigation treats each section as rows of seven. Left and right run through all
			// items as one chain, crossing section boundaries.
			for (int j = 0; j < list3.Count; j++)
			{
				for (int k = 0; k < list3[j].Count; k++)
				{
					if (k > 0)
					{
						list3[j][k].LeftItem = list3[j][k - 1];
					}
					else if (j > 0)
					{
						list3[j][k].LeftItem = list3[j - 1][list3[j - 1].Count - 1];
					}
					if (k < list3[j].Count - 1)
					{
						list3[j][k].RightItem = list3[j][k + 1];
					}
					else if (j < list3.Count - 1)
					{
						list3[j][k].RightItem = list3[j + 1][0];
					}
					// From the first row, up goes to the same column in the previous section's
					// last row, clamped to its last item: with 10 items there, (10-1)/7*7 = 7,
					// column 4 gives 11, clamped to 9.
					if (k / 7 > 0)
					{
						list3[j][k].UpItem = list3[j][k - 7];
					}
					else if (j > 0)
					{
						int num3 = (list3[j - 1].Count - 1) / 7 * 7 + k % 7;
						num3 = Math.Min(num3, list3[j - 1].Count - 1);
						list3[j][k].UpItem = list3[j - 1][num3];
					}
					// Down stays in the section when a further row exists, clamped to the last
					// item: with 10 items, k=2 goes to min(9, 9) = 9. From the last row it goes to
					// the same column of the next section's first row, clamped to that section's
					// size.
					if (list3[j].Count > k / 7 * 7 + 7)
					{
						list3[j][k].DownItem = list3[j][Math.Min(k + 7, list3[j].Count - 1)];
					}
					else if (j < list3.Count - 1)
					{
						int num4 = k % 7;
						num4 = Math.Min(num4, list3[j + 1].Count - 1);
						list3[j][k].DownItem = list3[j + 1][num4];
					}
				}
			}
			// Layout starts at y 50. Each header sits at x 70 and pushes y down by 20, each new
			// row of seven adds 26, items are 26 apart starting at x 70, and each section ends
			// with 20 more. list2[l-1] is the header of section l.
			for (int l = 0; l < list3.Count; l++)
			{
				if (l > 0)
				{
					VariantHeader variantHeader = list2[l - 1];
					variantHeader.Position = new Vector2(70f, num);
					num += 20f;
				}
				for (int m = 0; m < list3[l].Count; m++)
				{
					int num5 = m % 7;
					VariantItem variantItem = list3[l][m];
					if (m != 0 && m % 7 == 0)
					{
						num += 26f;
					}
					variantItem.Position = new Vector2((float)(70 + num5 * 26), num);
				}
				num += 20f;
			}
			startSelected = list3[0][0];
			// The scroll limit is the total content height minus 240.
			maxUICameraY = num - 240f;
			return list;
		}
	}
	/// <summary>
	/// One variant setting: display data read from attributes, links to variants it excludes, and
	/// either one flag or four per-player flags.
	/// </summary>
	public class Variant
	{
		public Subtexture Icon;
		public string Description;
		public Pickups[] ItemExclusions;
		public string Header;
		public string Title;
		public Nullable<UnlockData.Unlocks> Unlocker;
		public bool ScrollEffect;
		public bool Hidden;
		public bool CanRandom;
		public bool TournamentRule1v1;
		public bool TournamentRuleFFA;
		/// <summary>
		/// Variants turned off whenever this one is turned on.
		/// </summary>
		public List<Variant> Links;
		private bool value;
		private bool[] playerValues;

		public Variant(Subtexture icon, string title, string description, Pickups[] itemExclusions, bool perPlayer, string header, Nullable<UnlockData.Unlocks> unlocker, bool scrollEffect, bool hidden, bool canRandom, bool tournamentRule1v1, bool tournamentRuleFFA)
		{
			Icon = icon;
			ItemExclusions = itemExclusions;
			Header = header;
			Title = title;
			Description = description;
			Unlocker = unlocker;
			ScrollEffect = scrollEffect;
			Hidden = hidden;
			CanRandom = canRandom;
			TournamentRule1v1 = tournamentRule1v1;
			TournamentRuleFFA = tournamentRuleFFA;
			if (perPlayer)
			{
				// Four slots indexed by player number; a non-null array is what makes the variant
				// per-player.
				playerValues = new bool[4];
			}
			Links = new List<Variant>();
		}

		public bool VisibleInMenu
		{
			get
			{
				// Hidden when its unlock is missing from the save, when it is a scroll effect and
				// scroll effects are removed, or when marked Hidden.
				return (!Unlocker.HasValue || SaveData.Instance.Unlocks[Unlocker.Value]) && (!ScrollEffect || !SaveData.Instance.Options.RemoveScrollEffects) && !Hidden;
			}
		}

		public bool PerPlayer
		{
			get
			{
				return playerValues != null;
			}
		}

		/// <summary>
		/// Skips only the variant itself; duplicates are not filtered.
		/// </summary>
		public void AddLinks(params Variant[] links)
		{
			foreach (Variant variant in links)
			{
				if (variant != this)
				{
					Links.Add(variant);
				}
			}
		}

		public bool Value
		{
			get
			{
				// A per-player variant reads as on when any of the four slots is on.
				if (playerValues != null)
				{
					for (int i = 0; i < 4; i++)
					{
						if (playerValues[i])
						{
							return true;
						}
					}
					return false;
				}
				return value;
			}
			set
			{
				// Only players present in TFGame.Players take the new value; absent slots are
				// always forced false.
				if (playerValues != null)
				{
					for (int i = 0; i < 4; i++)
					{
						if (TFGame.Players[i])
						{
							playerValues[i] = value;
						}
						else
						{
							playerValues[i] = false;
						}
					}
				}
				else
				{
					this.value = value;
				}
				// Turning on clears each linked variant completely through its own setter. Those
				// calls set false, which does not cascade, so the recursion stops after one level.
				if (value && Links != null)
				{
					foreach (Variant variant in Links)
					{
						variant.Value = false;
					}
				}
			}
		}

		/// <summary>
		/// Per-player: true when every present player has it on, including when no player is
		/// present.
		/// </summary>
		public bool AllTrue
		{
			get
			{
				if (playerValues == null)
				{
					return Value;
				}
				for (int i = 0; i < 4; i++)
				{
					if (TFGame.Players[i] && !playerValues[i])
					{
						return false;
					}
				}
				return true;
			}
		}

		public bool this[int playerIndex]
		{
			get
			{
				// Index -1 always reads false.
				if (playerIndex == -1)
				{
					return false;
				}
				if (playerValues != null)
				{
					return playerValues[playerIndex];
				}
				return Value;
			}
			set
			{
				if (playerValues != null)
				{
					// A per-player write clears only the same player's slot in linked variants; a
					// linked variant that is not per-player falls back to its Value setter and is
					// cleared completely.
					playerValues[playerIndex] = value;
					if (value && Links != null)
					{
						foreach (Variant variant in Links)
						{
							variant[playerIndex] = false;
						}
						return;
					}
				}
				else
				{
					Value = value;
				}
			}
		}

		/// <summary>
		/// Per-player: counts all four slots that are on, present or not; otherwise it reports
		/// TFGame.PlayerAmount.
		/// </summary>
		public int Players
		{
			get
			{
				if (PerPlayer)
				{
					int num = 0;
					for (int i = 0; i < 4; i++)
					{
						if (this[i])
						{
							num++;
						}
					}
					return num;
				}
				return TFGame.PlayerAmount;
			}
		}

		/// <summary>
		/// If the variant was on for as many players as oldPlayers, it is turned on again for all
		/// present players, so newcomers inherit it: on for both of two players, a third joins, and
		/// all three have it. Slots of absent players are then cleared.
		/// </summary>
		public void Clean(int oldPlayers)
		{
			if (PerPlayer)
			{
				if (Players == oldPlayers && Value)
				{
					Value = true;
				}
				for (int i = 0; i < 4; i++)
				{
					if (!TFGame.Players[i])
					{
						this[i] = false;
					}
				}
			}
		}

		/// <summary>
		/// Lets a variant stand in a condition directly; a null variant throws.
		/// </summary>
		public static implicit operator bool(Variant variant)
		{
			return variant.Value;
		}
	}
	/// <summary>
	/// Pickups named here are removed from spawns while the variant is on, through
	/// GetItemExclusions.
	/// </summary>
	public class Exclusions : Attribute
	{
		public Pickups[] ItemExclusions;

		public Exclusions(params Pickups[] exclusions)
		{
			ItemExclusions = exclusions;
		}
	}
	public class PerPlayer : Attribute
	{
	}
	public class Description : Attribute
	{
		public string Text;

		public Description(string text)
		{
			Text = text;
		}
	}
	public class Header : Attribute
	{
		public string Title;

		public Header(string title)
		{
			Title = title;
		}
	}
	public class Locked : Attribute
	{
		public UnlockData.Unlocks Unlocker;

		public Locked(UnlockData.Unlocks unlocker)
		{
			Unlocker = unlocker;
		}
	}
	public class ScrollEffect : Attribute
	{
	}
	public class Hidden : Attribute
	{
	}
	public class CanRandom : Attribute
	{
	}
	public class TournamentRule1v1 : Attribute
	{
	}
	public class TournamentRuleFFA : Attribute
	{
	}
}
