/*
 * Holds one game option and its menu metadata; the option is either on for the whole game or on
 * separately for each of four player slots. A per-player variant keeps a four-slot array, and any
 * other variant keeps a single flag. Turning a variant on, for everyone or for one player, turns
 * its linked variants off, so a group of variants excludes each other. Setting Value on a
 * per-player variant only enables slots whose TFGame.Players entry is set, and Clean and
 * EnforceAll apply that again after the player set changes. The attribute classes that follow
 * carry the same kinds of metadata the constructor takes.
 */
using System;
using System.Collections.Generic;
using Monocle;

namespace TowerFall
{
    public class Variant
    {
        public Subtexture Icon;
        public string Description;
        public Pickups[] ItemExclusions;
        public string Header;
        public string Title;
        public UnlockData.Unlocks? Unlocker;
        public bool ScrollEffect;
        public bool Hidden;
        public bool CanRandom;
        public bool TournamentRules;
        public bool TeamTournamentRules;
        public bool Unlisted;
        public bool DarkWorldDLC;
        public int CoOpValue;
        public List<Variant> Links;

        private bool value;
        /// <summary>
        /// Non-null only for per-player variants, with four entries indexed by player slot; when it
        /// is null, the single value field is used.
        /// </summary>
        private bool[] playerValues;

        public Variant(Subtexture icon, string title, string description, Pickups[] itemExclusions, bool perPlayer, string header, UnlockData.Unlocks? unlocker, bool scrollEffect, bool hidden, bool canRandom, bool tournamentRule1v1, bool tournamentRule2v2, bool unlisted, bool darkWorldDLC, int coOpValue)
        {
            this.Icon = icon;
            this.ItemExclusions = itemExclusions;
            this.Header = header;
            this.Title = title;
            this.Description = description;
            this.Unlocker = unlocker;
            this.ScrollEffect = scrollEffect;
            this.Hidden = hidden;
            this.CanRandom = canRandom;
            this.TournamentRules = tournamentRule1v1;
            this.TeamTournamentRules = tournamentRule2v2;
            this.Unlisted = unlisted;
            this.DarkWorldDLC = darkWorldDLC;
            this.CoOpValue = coOpValue;

            if (perPlayer)
                playerValues = new bool[4];

            Links = new List<Variant>();
        }
        
        /// <summary>
        /// Shown only when its unlock, if any, is earned, when it is not a scroll effect the
        /// options have turned off, and when it is not Hidden.
        /// </summary>
        public bool VisibleInMenu
        {
            get
            {
                return (!this.Unlocker.HasValue || SaveData.Instance.Unlocks[this.Unlocker.Value]) 
                    && (!ScrollEffect || !SaveData.Instance.Options.RemoveScrollEffects)
                    && !this.Hidden;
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
        /// Skips the variant itself, so a whole group can be passed to each member; duplicates are
        /// not filtered.
        /// </summary>
        public void AddLinks(params Variant[] links)
        {
            foreach (Variant variant in links)
                if (variant != this)
                    Links.Add(variant);
        }

        public bool Value
        {
            // A per-player variant reads true if any of its four slots is on.
            get
            {
                if (playerValues != null)
                {
                    for (int i = 0; i < 4; i++)
                        if (playerValues[i])
                            return true;
                    return false;
                }
                else
                    return this.value;
            }
            // On a per-player variant, true is stored only for active players and inactive slots
            // are always cleared. With players 0 and 2 active, Value = true gives {true, false,
            // true, false}.
            set
            {
                if (playerValues != null)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        if (TFGame.Players[i])
                            playerValues[i] = value;
                        else
                            playerValues[i] = false;
                    }
                }
                else
                    this.value = value;

                // Turning on clears every linked variant entirely. Only true reaches this loop and
                // links are set to false, so links that point back at each other stop after one
                // step.
                if (value && Links != null)
                {
                    foreach (Variant link in Links)
                        link.Value = false;
                }
            }
        }

        /// <summary>
        /// True when every active player has it on, and also when no player is active. A shared
        /// variant returns Value.
        /// </summary>
        public bool AllTrue
        {
            get
            {
                if (playerValues == null)
                    return this.Value;

                for (int i = 0; i < 4; i++)
                    if (TFGame.Players[i] && !playerValues[i])
                        return false;
                return true;
            }
        }

        public bool this[int playerIndex]
        {
            get
            {
                // Index -1 always reads false; a shared variant reports its single value for any
                // index.
                return playerIndex == -1 ? false : this.playerValues != null ? this.playerValues[playerIndex] : this.Value;
            }
            // A per-player write changes one slot and clears only that player's slot in linked
            // variants. A shared variant goes through Value, which clears links entirely.
            set
            {
                if (this.playerValues != null)
                {
                    this.playerValues[playerIndex] = value;
                    
                    if (value && Links != null)
                    {
                        foreach (Variant link in Links)
                            link[playerIndex] = false;
                    }
                }
                else
                    Value = value;
            }
        }

        /// <summary>
        /// Counts enabled slots for per-player variants; shared variants report TFGame.PlayerAmount
        /// whatever their value.
        /// </summary>
        public int Players
        {
            get
            {
                if (this.PerPlayer)
                {
                    int count = 0;
                    for (int i = 0; i < 4; i++)
                        if (this[i])
                            count++;
                    return count;
                }
                else
                    return TFGame.PlayerAmount;
            }
        }

        /// <summary>
        /// If the count of enabled slots still equals oldPlayers and any is on, Value = true
        /// applies it to every active player. Say both of two players had it and a third joins: 2
        /// equals 2, so all three become enabled. Slots of inactive players are then switched off.
        /// </summary>
        public void Clean(int oldPlayers)
        {
            if (this.PerPlayer)
            {
                if (Players == oldPlayers && Value)
                    Value = true;

                for (int i = 0; i < 4; i++)
                    if (!TFGame.Players[i])
                        this[i] = false;
            }
        }

        /// <summary>
        /// If anyone has it on, applies it again to all active players and clears links again; a
        /// variant that is off is left alone.
        /// </summary>
        public void EnforceAll()
        {
            if (Value)
                Value = true;
        }

        /// <summary>
        /// Lets a Variant stand directly in a condition as its Value.
        /// </summary>
        public static implicit operator bool(Variant variant)
        {
            return variant.Value;
        }
    }

    /// <summary>
    /// Attribute forms of the metadata Variant takes. Those with fields hold exclusions,
    /// description, header, unlock or co-op value, and the empty ones act as markers for the
    /// boolean flags.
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
        public PerPlayer()
        {
        }
    }

    public class Description : Attribute
    {
        public string Text;
        public Description(string text)
        {
            this.Text = text;
        }
    }

    public class Header : Attribute
    {
        public string Title;
        public Header(string title)
        {
            this.Title = title;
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
        public ScrollEffect()
        {
        }
    }

    public class Hidden : Attribute
    {
        public Hidden()
        {
        }
    }

    public class CanRandom : Attribute
    {
        public CanRandom()
        {
        }
    }

    public class TournamentRule1v1 : Attribute
    {
        public TournamentRule1v1()
        {
        }
    }

    public class TournamentRule2v2 : Attribute
    {
        public TournamentRule2v2()
        {
        }
    }

    /// <summary>
    /// Builds a System.Version from the four numbers; Variant has no matching field.
    /// </summary>
    public class NewInVersion : Attribute
    {
        public Version Version;

        public NewInVersion(int major, int minor, int build, int revision)
        {
            Version = new Version(major, minor, build, revision);
        }
    }

    public class DarkWorldDLC : Attribute
    {
        public DarkWorldDLC()
        {
        }
    }

    public class Unlisted : Attribute
    {
        public Unlisted()
        {
        }
    }

    public class CoOp : Attribute
    {
        public int Value;

        public CoOp(int value)
        {
            this.Value = value;
        }
    }
}
