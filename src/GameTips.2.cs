/*
 * Loads versus and quest tips from XML once at startup and hands them out as slides or tip
 * records. Initialize must run before any getter is called, because the lists stay null until
 * then. Versus tips are chosen by matching the saved versus-tip match counter against each tip's
 * Matches value. Quest tips rotate through a shared static index and skip co-op tips when only one
 * player is present. A tip's text is split on '|' into two lines, TextA and TextB.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace TowerFall
{
    public static class GameTips
    {
        public static List<VersusTipInfo> VersusTips { get; private set; }
        public static List<QuestTipInfo> QuestTips { get; private set; }

        // Versus
        public static SlideData GetVersusTip()
        {
            // Returns null when tips are switched off in the options.
            if (!SaveData.Instance.Options.ShowTips)
                return null;

            foreach (VersusTipInfo info in VersusTips)
            {
                // This early exit assumes the XML lists tips in ascending Matches order. A tip is
                // shown only on the exact match count; for example, a tip with Matches 3 appears
                // when the counter is 3 and never at 4.
                if (info.Matches == SaveData.Instance.Stats.VersusTipMatches)
                    return new SlideData(info.TextA, info.TextB, info.Dir, info.Image);
                // Once a tip needs more matches than the counter shows, no later tip can match, so
                // the search stops here.
                if (info.Matches > SaveData.Instance.Stats.VersusTipMatches)
                    return null;
            }
            return null;
        }

        // Quest
        static int questTipIndex = 0;
        /// <summary>
        /// questTipIndex is static and wraps with the modulo, so successive calls cycle through the
        /// list and continue where the previous call stopped.
        /// </summary>
        public static QuestTipInfo GetQuestTip()
        {
            QuestTipInfo info;
            do
            {
                info = QuestTips[questTipIndex];
                questTipIndex = (questTipIndex + 1) % QuestTips.Count;
            } while (info.Coop && TFGame.PlayerAmount == 1);
            return info;
        }

        /// <summary>
        /// The id is a position in VersusTips, not a Matches value.
        /// </summary>
        public static SlideData GetTip(int id)
        {
            return new SlideData(VersusTips[id].TextA, VersusTips[id].TextB, VersusTips[id].Dir, VersusTips[id].Image);
        }

        /// <summary>
        /// Failure is fatal at load time: a versus tip whose image is not in TFGame.MenuAtlas
        /// throws here rather than later when the tip is drawn.
        /// </summary>
        public static void Initialize()
        {
            VersusTips = new List<VersusTipInfo>();
            XmlDocument xdoc = Monocle.Calc.LoadXML("Content\\Atlas\\versusTips.xml");
            XmlElement xmlTips = xdoc["tips"];
            foreach (XmlElement tip in xmlTips.GetElementsByTagName("tip"))
            {
                VersusTipInfo info = new VersusTipInfo();
                info.Matches = Monocle.Calc.ChildInt(tip, "matches");
                // Image names in the XML are relative and get the "tips/" atlas prefix.
                info.Image = "tips/" + Monocle.Calc.ChildText(tip, "image");
                info.Dir = Monocle.Calc.ChildInt(tip, "dir");
                if (!TFGame.MenuAtlas.Contains(info.Image))
                    throw new Exception("Tip image not found: " + info.Image);

                string text = Monocle.Calc.ChildText(tip, "text");
                // Text without '|' becomes a single line with an empty second line. When text has
                // '|', anything after a second '|' is dropped.
                if (!text.Contains('|'))
                {
                    info.TextA = text;
                    info.TextB = "";
                }
                else
                {
                    string[] split = text.Split('|');
                    info.TextA = split[0];
                    info.TextB = split[1];
                }

                VersusTips.Add(info);
            }

            QuestTips = new List<QuestTipInfo>();
            XmlDocument xdoc2 = Monocle.Calc.LoadXML("Content\\Atlas\\questTips.xml");
            XmlElement xmlTips2 = xdoc2["tips"];
            foreach (XmlElement tip in xmlTips2.GetElementsByTagName("tip"))
            {
                QuestTipInfo info = new QuestTipInfo();
                // Tips without a coop child default to false, so they are shown in single-player
                // games.
                info.Coop = Monocle.Calc.ChildBool(tip, "coop", false);

                string text = Monocle.Calc.ChildText(tip, "text");
                if (!text.Contains('|'))
                {
                    info.TextA = text;
                    info.TextB = "";
                }
                else
                {
                    string[] split = text.Split('|');
                    info.TextA = split[0];
                    info.TextB = split[1];
                }
                QuestTips.Add(info);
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

        public VersusTipInfo()
        {

        }
    }

    public class QuestTipInfo
    {
        public bool Coop;
        public string TextA;
        public string TextB;

        public QuestTipInfo()
        {

        }
    }
}
