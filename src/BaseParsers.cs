/*
 * Static matchers that test one journal line against the regex lists held in Patterns.PatternDic
 * for each pattern type. Each TryParse walks its list in loaded order, accepts the first pattern
 * that matches exactly once in the line and copies named groups into its out values, returning
 * false when no pattern qualifies. DateTimeParser also classifies a found timestamp as a dialog
 * start or stop, using two further lists.
 */
using System;
using System.Text.RegularExpressions;
using JournalAnalyzer.Utils;
namespace JournalAnalyzer
{
    class DateTimeParser
    {
        public enum TimeType
        {
            NormalTime,
            DialogStart,
            DialogStop,
        }

        /// <summary>
        /// The Time group goes through DateTime.TryParse, which follows the current culture. A
        /// pattern whose Time text does not parse is passed over for the next one, and result is
        /// DateTime.MinValue whenever false is returned.
        /// </summary>
        public static bool TryParse(string s, out DateTime result, out TimeType timeType)
        {
            timeType = TimeType.NormalTime;
            result = DateTime.MinValue;
            foreach(var pattern in Patterns.PatternDic[Patterns.PatternType.DateTime])
            {

                Regex rgx = new Regex(pattern);
                MatchCollection matchCollection = rgx.Matches(s);
                // A line where this pattern matches twice counts as no match for it, and the next
                // pattern is tried.
                if (matchCollection.Count == 1)
                {
                    Match match = matchCollection[0];
                    GroupCollection groups = match.Groups;
                    if (DateTime.TryParse(groups["Time"].Value, out result))
                    {
                        // The stop check runs after the start check, so a line matching both lists
                        // ends as DialogStop; these lists are consulted only after a time has been
                        // parsed.
                        foreach(var startPT in Patterns.PatternDic[Patterns.PatternType.ModalDialogStartDateTime])
                        {
                            Regex rgx2 = new Regex(startPT);
                            if (rgx2.IsMatch(s))
                            {
                                timeType = TimeType.DialogStart;
                                break;
                            }
                        }

                        foreach(var stopPT in Patterns.PatternDic[Patterns.PatternType.ModalDialogStopDateTime])
                        {
                            Regex rgx3 = new Regex(stopPT);
                            if (rgx3.IsMatch(s))
                            {
                                timeType = TimeType.DialogStop;
                                break;
                            }
                        }
                        return true;
                    }

                }
            }
            return false;
        }


    }

    class PushButtonParser
    {
        /// <summary>
        /// Returns the ID group as the button id; a pattern without that group gives an empty name
        /// while still returning true.
        /// </summary>
        public static bool TryParse(string s, out string name)
        {
            name = "";
            foreach (var pattern in Patterns.PatternDic[Patterns.PatternType.PushButton])
            {
                Regex rgx = new Regex(pattern);
                MatchCollection matchCollection = rgx.Matches(s);
                if (matchCollection.Count == 1)
                {
                    Match result = matchCollection[0];
                    GroupCollection groups = result.Groups;
                    name = groups["ID"].Value;
                    return true;
                }
            }

            return false;
        }
    }

    class TransactionParser
    {
        /// <summary>
        /// Returns the Name group; the analyzer stores it as the pending button's new value.
        /// </summary>
        public static bool TryParse(string s, out string name)
        {
            name = "";
            foreach (var pattern in Patterns.PatternDic[Patterns.PatternType.Transaction])
            {
                Regex rgx = new Regex(pattern);
                MatchCollection matchCollection = rgx.Matches(s);
                if (matchCollection.Count == 1)
                {
                    Match result = matchCollection[0];
                    GroupCollection groups = result.Groups;
                    name = groups["Name"].Value;
                    return true;
                }
            }

            return false;
        }
    }
    class CommandParser
    {
        /// <summary>
        /// Fills ID and Description from named groups; a pattern without a Description group leaves
        /// it empty.
        /// </summary>
        public static bool TryParse(string s, out string commandId, out string commandDescription)
        {
            commandId = "";
            commandDescription = "";

            foreach (var pattern in Patterns.PatternDic[Patterns.PatternType.Command])
            {

                Regex rgx = new Regex(pattern);
                MatchCollection matchCollection = rgx.Matches(s);
                if (matchCollection.Count == 1)
                {
                    Match result = matchCollection[0];
                    GroupCollection groups = result.Groups;
                    commandId = groups["ID"].Value;
                    commandDescription = groups["Description"].Value;
                    return true;
                }
            }
            return false;
        }
    }

    class DialogParser
    {
        /// <summary>
        /// Reads Title and ID from the ModalDialog list with the same exactly-once rule.
        /// </summary>
        public static bool TryParse(string s, out string dlgTitle, out string dlgID)
        {
            dlgTitle = "";
            dlgID = "";

            foreach (var pattern in Patterns.PatternDic[Patterns.PatternType.ModalDialog])
            {
                Regex rgx = new Regex(pattern);
                MatchCollection matchCollection = rgx.Matches(s);
                if (matchCollection.Count == 1)
                {
                    Match result = matchCollection[0];
                    GroupCollection groups = result.Groups;
                    dlgTitle = groups["Title"].Value;
                    dlgID = groups["ID"].Value;
                    return true;
                }
            }
            return false;

        }
    }


}
