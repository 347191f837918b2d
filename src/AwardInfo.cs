/*
 * Describes one award, with its display names per gender, its win and tie flags, and delegates
 * that decide eligibility and rate each player's match stats. Icons are found by a key built from
 * Name, first in the menu sprite data and then as an "awards/" atlas image. ErrorCheck throws when
 * neither source has that key, and GetSprite builds the icon the same way. GetDrawName picks the
 * name for the archer's gender and splits it into one or two uppercase lines.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using System.Linq;
using System.Globalization;

namespace TowerFall
{
	public class AwardInfo
	{
		public int ID;
		public string Name;
		public string FemaleName;
		public string AmbiguousName;
		public bool HighPriority;
		public ulong WinBy;
		public bool CanTie;
		public bool MustWin;
		public bool MustNotWin;
		public Func<MatchSettings, int, bool> CanAward;
		public Func<MatchStats, int, ulong> Rater;

		public void ErrorCheck()
		{
			string dataName = this.DataName;

			if (!TFGame.MenuSpriteData.Contains(dataName) && !TFGame.MenuAtlas.Contains("awards/" + dataName))
				throw new Exception("Award icon not found: " + dataName);
		}

		public Sprite<int> GetSprite(bool locked)
		{
			Sprite<int> sprite;
			if (locked)
			{
				Subtexture tex = TFGame.MenuAtlas["awards/locked"];
				sprite = new Sprite<int>(tex, tex.Width, tex.Height, 0);
				sprite.Add(0, 0);
			}
			else
			{
				string dataName = this.DataName;
				if (TFGame.MenuSpriteData.Contains(dataName))
				{
					sprite = TFGame.MenuSpriteData.GetSpriteInt(dataName);
				}
				else
				{
					Subtexture tex = TFGame.MenuAtlas["awards/" + dataName];
					sprite = new Sprite<int>(tex, tex.Width, tex.Height, 0);
					sprite.Add(0, 0);
				}
			}

			sprite.CenterOrigin();
			sprite.Play(0);
			int anim = 0;
			// When a non-looping animation ends, this plays the next index until the last one;
			// anim is captured separately for each sprite.
			sprite.OnAnimationComplete = (spr) =>
			{
				if (!spr.Looping && anim < spr.TotalAnimations - 1)
					spr.Play(++anim);
			};
			return sprite;
		}

		private string DataName
		{
			get
			{
				// "Sharp-Shooter?" becomes "sharpShooter". An empty Name throws at dataName[0].
				string dataName = string.Copy(Name);
				dataName = char.ToLower(dataName[0], CultureInfo.InvariantCulture) + dataName.Substring(1);
				dataName = dataName.Replace(" ", "");
				dataName = dataName.Replace("-", "");
				dataName = dataName.Replace("?", "");
				return dataName;
			}
		}

		public string[] GetDrawName(int characterIndex, ArcherData.ArcherTypes type)
		{
			string name;
			switch (ArcherData.Get(characterIndex, type).Gender)
			{
				case TFGame.Genders.Female:
					name = FemaleName == null ? Name : FemaleName;
					break;
				case TFGame.Genders.Other:
					name = AmbiguousName == null ? Name : AmbiguousName;
					break;
				case TFGame.Genders.Male:
				default:
					name = Name;
					break;
			}
			// With fewer than three spaces, the search starts at index 4, so "Hot Shot" keeps one
			// line because its space at index 3 is skipped. Otherwise the break falls at the
			// second space, so "Tough As Nails Guy" becomes "TOUGH AS" and "NAILS GUY".
			int start = name.Count(f => f == ' ') < 3 ? 4 : name.IndexOf(' ') + 1;
			for (int i = start; i < name.Length; ++i)
			{
				if (name[i] == ' ')
				{
					return new string[]
					{
						name.Substring(0, i).ToUpper(CultureInfo.InvariantCulture),
						name.Substring(i + 1).ToUpper(CultureInfo.InvariantCulture)
					};
				}
			}
			return new string[] { name.ToUpper(CultureInfo.InvariantCulture) };
		}

		public string[] GetArchivesName()
		{
			// Uses the gender of character 0 as a Normal archer.
			return this.GetDrawName(0, ArcherData.ArcherTypes.Normal);
		}

		public bool CheckCanAward(MatchSettings settings, int playerIndex)
		{
			// A null CanAward makes every player eligible.
			if (CanAward == null)
				return true;
			return CanAward(settings, playerIndex);
		}
	}
}
