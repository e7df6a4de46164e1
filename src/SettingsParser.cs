/*
 * Matches a settings line against the Settings regex list and returns the ID, Name and NewValue
 * groups of the first pattern that matches exactly once.
 */
using System.Text.RegularExpressions;
namespace JournalAnalyzer
{
    class SettingsParser
    {
        public static bool TryParse(string s, out string name, out string newvalue, out string id)
        {



            // The out values stay null when nothing matches; after a match, absent groups give
            // empty strings.
            name = null;
            newvalue = null;
            id = null;

            foreach(var pattern in Utils.Patterns.PatternDic[Utils.Patterns.PatternType.Settings])
            {
                Regex rgx = new Regex(pattern);
                MatchCollection matchCollection = rgx.Matches(s);
                if (matchCollection.Count == 1)
                {
                    Match result = matchCollection[0];
                    GroupCollection groups = result.Groups;
                    id = groups["ID"].Value;
                    name = groups["Name"].Value;

                    // A blank Name is replaced by NameDictionary's display name for the ID when
                    // one exists and stays empty otherwise; for example, ID scale with no Name
                    // becomes View Scale.
                    if (string.IsNullOrEmpty(name))
                    {
                        if (Utils.Patterns.NameDictionary.ContainsKey(id))
                        {
                            name = Utils.Patterns.NameDictionary[id];
                        }
                    }
                    newvalue = groups["NewValue"].Value;
                    return true;
                }
            }

            return false;
        }


    }
}
