/*
 * Loads versus and quest tips from XML in Initialize, then hands them out. Versus tips are keyed
 * to the match count in the saved stats, and quest tips rotate through a static cycle. Initialize
 * must run before any getter, since the lists are null until then.
 */
using System;
using Microsoft.Xna.Framework;
using System.IO;
using System.Xml;
using Monocle;
using System.Collections.Generic;
using System.Linq;

namespace TowerFall
{
	public static class GameTips
	{
		public static List<VersusTipInfo> VersusTips { get; private set; }
		public static List<QuestTipInfo> QuestTips { get; private set; }
		private static int questTipIndex;

		public static SlideData GetVersusTip()
		{
			if (!SaveData.Instance.Options.ShowTips)
				return null;
			// Walks the tips in file order and stops at the first whose Matches reaches the saved
			// count, so the early exit assumes the file lists Matches in ascending order. For
			// example, with tips at 0, 2 and 5 and a count of 3, the walk reaches 5 and returns
			// null.
			foreach (VersusTipInfo tip in VersusTips)
			{
				if (tip.Matches == SaveData.Instance.Stats.VersusTipMatches)
					return new SlideData(tip.TextA, tip.TextB, tip.Dir, new string[]{tip.Image});
				if (tip.Matches > SaveData.Instance.Stats.VersusTipMatches)
					return null;
			}
			return null;
		}

		public static QuestTipInfo GetQuestTip()
		{
			QuestTipInfo tip;
			// The index advances before the Coop test, so with one player coop tips are stepped
			// over, and the next call resumes after the tip returned.
			do
			{
				tip = QuestTips[questTipIndex];
				questTipIndex = (questTipIndex + 1) % QuestTips.Count;
			}
			while (tip.Coop && TFGame.PlayerAmount == 1);
			return tip;
		}

		public static SlideData GetTip(int id)
		{
			// Picks a versus tip by list position, ignoring ShowTips and Matches.
			return new SlideData(VersusTips[id].TextA, VersusTips[id].TextB, VersusTips[id].Dir, new string[] { VersusTips[id].Image });
		}

		public static void Initialize()
		{
			VersusTips = new List<VersusTipInfo>();
			XmlDocument doc = Calc.LoadXML(Path.Combine(Calc.LOADPATH, "Atlas", "GameData", "versusTips.xml"));
			XmlElement tips = doc["tips"];
			XmlElement element;
			VersusTipInfo tip;
			string text;
			string[] textParts;
			QuestTipInfo qtip;

			foreach (XmlElement e in tips.GetElementsByTagName("tip"))
			{
				element = e;
				tip = new VersusTipInfo();

				tip.Matches = element.ChildInt("matches");
				tip.Image = "tips/" + element.ChildText("image");
				tip.Dir = element.ChildInt("dir");
				tip.DarkWorldDLC = element.ChildBool("darkWorld", false);
				// Every tip image must exist in the menu atlas; otherwise loading stops with an
				// exception.
				if (!TFGame.MenuAtlas.Contains(tip.Image))
					throw new Exception("Tip image not found: " + tip.Image);

				text = element.ChildText("text");
				// Text is split at '|' into two lines, e.g. "A|B" gives "A" and "B". Text after a
				// second '|' is dropped, and without any '|' TextB is empty.
				if (!text.Contains('|'))
				{
					tip.TextA = text;
					tip.TextB = "";
				}
				else
				{
					textParts = text.Split('|');
					tip.TextA = textParts[0];
					tip.TextB = textParts[1];
				}

				VersusTips.Add(tip);
			}

			QuestTips = new List<QuestTipInfo>();
			doc = Calc.LoadXML(Path.Combine(Calc.LOADPATH, "Atlas", "GameData", "questTips.xml"));
			tips = doc["tips"];
			foreach (XmlElement e in tips.GetElementsByTagName("tip"))
			{
				element = e;
				qtip = new QuestTipInfo();

				qtip.Coop = element.ChildBool("coop", false);
				text = element.ChildText("text");

				if (!text.Contains('|'))
				{
					qtip.TextA = text;
					qtip.TextB = "";
				}
				else
				{
					textParts = text.Split('|');
					qtip.TextA = textParts[0];
					qtip.TextB = textParts[1];
				}

				QuestTips.Add(qtip);
			}
		}
	}

	public class VersusTipInfo
	{
		public int Matches;
		public string TextA;
		public string TextB;
		public int Dir;
		public string Image;
		public bool DarkWorldDLC;
	}

	public class QuestTipInfo
	{
		public bool Coop;
		public string TextA;
		public string TextB;
	}
}
