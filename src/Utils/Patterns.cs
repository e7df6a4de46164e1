/*
 * The static constructor runs once per process and loads, from the executable's appSettings, the
 * regex lists for each PatternType, plus a fixed table of display names for control ids. Parsers
 * read PatternDic by type, while the analyzer and SettingsParser look up NameDictionary; both are
 * static and shared. Any failure during loading is only printed, leaving whatever was not yet
 * built null or partial.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Configuration;
using System.Reflection;

namespace JournalAnalyzer.Utils
{
    class Patterns
    {
        public enum PatternType
        {
            Command,
            DateTime,
            ModalDialog,
            ModalDialogStartDateTime,
            ModalDialogStopDateTime,
            Settings,
            Transaction,
            PushButton
        }
        
        /// <summary>
        /// Maps raw control or button ids to readable names. It is filled after the patterns, so it
        /// stays null if pattern loading throws.
        /// </summary>
        static Dictionary<string, string> nameDictionary;

        public static Dictionary<string, string> NameDictionary
        {
            get
            {
                return nameDictionary;
            }
        }

        static Dictionary<PatternType, List<string>> patternDic;

        /// <summary>
        /// The setter lets a caller replace the whole pattern table after loading; parsers read it
        /// on every call.
        /// </summary>
        public static Dictionary<PatternType, List<string>> PatternDic
        {
            get
            {
                return patternDic;
            }

            set
            {
                patternDic = value;
            }
        }

        static Patterns()
        {
            try
            {
                //Load pattern settings from config file
                System.Configuration.Configuration cfgFile = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
                
                // OpenExeConfiguration with a path reads the .config file belonging to that
                // assembly, so the patterns come from the file beside it.
                AppSettingsSection settings = cfgFile.GetSection("appSettings") as AppSettingsSection;
                if (PatternDic == null)
                {
                    PatternDic = new Dictionary<PatternType, List<string>>();
                    // Every PatternType gets an entry, possibly an empty list; a type with no keys
                    // makes its parser return false for every line.
                    foreach (var item in Enum.GetNames(typeof(PatternType)))
                    {
                        //"Command" will return CommandRegex,CommandRegex0,CommandRegex1, etc
                        List<string> regexStrings = new List<string>();
                        // Keys are matched by prefix, so any appSettings key starting with a type
                        // name and "Regex" joins that type, in the config file's key order.
                        foreach (var key in settings.Settings.AllKeys)
                        {
                            // "Regex" keeps ModalDialogStartDateTimeRegex0 out of ModalDialog.
                            string patternStr = "^" + item + "Regex";
                            // The prefix comparison is case-sensitive, so a key spelled with
                            // different casing is not picked up.
                            Regex keyRegex = new Regex(patternStr);
                            if (keyRegex.IsMatch(key))
                            {
                                regexStrings.Add(settings.Settings[key].Value);
                            }
                        }
                        PatternDic[(PatternType)Enum.Parse(typeof(PatternType), item)] = regexStrings;
                    }
                }
                // Add throws on a repeated key, so each id may appear only once in this table.
                nameDictionary = new Dictionary<string, string>();
                nameDictionary.Add("scale", "View Scale");
                nameDictionary.Add("Control_Revit_ViewFrameDetaillevel", "Detail Level");
                nameDictionary.Add("Control_Revit_ViewFrameModelgraphicsstyle", "Visual Style");
                nameDictionary.Add("Control_Revit_ViewFrameSunPath", "Sun Path");
                nameDictionary.Add("Control_Revit_ViewFrameShadows", "Shadows");
                nameDictionary.Add("Control_Revit_ViewFrameCropregionActivity", "Crop View");
                nameDictionary.Add("Control_Revit_ViewFrameCropregionVisibility", "Crop Region Visibility");
                nameDictionary.Add("Control_Revit_ViewFrameHideisolate", "Hide/Isolate");
                nameDictionary.Add("Control_Revit_ViewFrameRevealhidden", "Reveal/Hidden Elements");


            }
            catch (Exception e)
            {
                // Only the stack trace is printed. Later parser calls then reach a null or
                // incomplete table.
                Console.WriteLine(e.StackTrace);
            }
        }
    }
}
