/*
 * Describes one award: its gendered display names, a rating function and an optional eligibility
 * check, and resolves its icon and on-screen text. The icon key is built from Name by DataName,
 * and both ErrorCheck and GetSprite look it up first in the menu sprite data and then as an
 * "awards/" texture in the menu atlas, so ErrorCheck throws early for an icon that GetSprite would
 * fail to find. GetDrawName picks the name for the character's gender and splits it into one or
 * two upper-case lines.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
    public class AwardInfo
    {
        public int ID;
        public string Name;
        public string FemaleName;
        public string AmbiguousName;//when the gender is other
        public string Description;
        public bool HighPriority;
        public ulong WinBy;

        public bool CanTie;
        /// <summary>
        /// A null value means every player qualifies; see CheckCanAward.
        /// </summary>
        public Func<MatchSettings, int, bool> CanAward;
        public Func<MatchStats, int, ulong> Rater;

        public void ErrorCheck()
        {
            string spriteName = this.DataName;
            if (!TFGame.MenuSpriteData.Contains(spriteName))
            {
                if (!TFGame.MenuAtlas.Contains("awards/" + spriteName))
                    throw new Exception("Award icon not found: " + spriteName);
            }
        }

        public Sprite<int> GetSprite(bool locked)
        {
            Subtexture texture;
            string name;
            Subtexture texture2;
            Sprite<int> sprite;
            int current;
            if (locked)
            {
                texture = TFGame.MenuAtlas["awards/locked"];
                sprite = new Sprite<int>(texture, texture.Width, texture.Height, 0);
                sprite.Add(0, 0);
            }
            else
            {
                name = this.DataName;
                if (TFGame.MenuSpriteData.Contains(name))
                {
                    sprite = TFGame.MenuSpriteData.GetSpriteInt(name);
                }
                else
                {
                    texture2 = TFGame.MenuAtlas["awards/" + name];
                    sprite = new Sprite<int>(texture2, texture2.Width, texture2.Height, 0);
                    sprite.Add(0, 0);
                }
            }
            sprite.CenterOrigin();
            sprite.Play(0, false);
            current = 0;
            // Plays each animation in order, 0 up to TotalAnimations - 1, and stops at the last
            // one or as soon as a looping animation is playing; current is captured per call, so
            // every sprite keeps its own counter.
            sprite.OnAnimationComplete = (s) =>
            {
                if (!sprite.Looping && current < sprite.TotalAnimations - 1)
                    sprite.Play(++current, false);
            };
            return sprite;
        }

        private string DataName
        {
            get
            {
                // Name must be non-null and non-empty, since name[0] is read. Example:
                // "Sharp-Shooter?" becomes "sharpShooter".
                string name = string.Copy(this.Name);
                name = char.ToLower(name[0]) + name.Substring(1);
                name = name.Replace(" ", "");
                name = name.Replace("-", "");
                name = name.Replace("?", "");
                return name;
            }
        }

        public string[] GetDrawName(int characterIndex)
        {
            string str;
            int result;
            switch (TFGame.CharacterGender(characterIndex))
            {
                case TFGame.Genders.Male:
                default:
                    str = this.Name;
                    break;
                case TFGame.Genders.Female:
                    str = this.FemaleName == null ? this.Name : this.FemaleName;
                    break;
                case TFGame.Genders.Other:
                    if (this.AmbiguousName == null)
                        str = this.Name;
                    else
                        str = this.AmbiguousName;
                    break;
            }
            // The split search starts at index 4, so a space in the first four characters never
            // splits: "Hot Shot" (space at 3) stays one line, while "Sharp Shooter" (space at 5)
            // becomes "SHARP" and "SHOOTER".
            result = 4;
            // With three or more spaces the search starts after the first space, so the split
            // falls at the second: "A B C D" gives "A B" and "C D".
            if (str.Count(f => f == (char)32) >= 3)
                result = str.IndexOf((char)32) + 1;
            for (int i = result; i < str.Length; i++)
            {
                if (str[i] == (char)32)
                    return new string[2] { str.Substring(0, i).ToUpper(), str.Substring(i + 1).ToUpper() };
            }
            return new string[1] { str.ToUpper() };
        }

        public string[] GetArchivesName()
        {
            // Uses character 0's gender for the wording.
            return this.GetDrawName(0);
        }

        public bool CheckCanAward(MatchSettings settings, int playerIndex)
        {
            if (this.CanAward == null)
                return true;
            return this.CanAward(settings, playerIndex);
        }
    }
}
