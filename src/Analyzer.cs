/*
 * Builds a timeline of user actions from a journal text file within a time window. A caller sets
 * StartTime and StopTime and then calls CaptureMetaData. That call clears earlier results and,
 * when the window is not empty, scans a copy of the journal line by line through the static
 * parsers, appending each finished command, setting or push-button change to WayPoints. Timestamp
 * lines move a running clock, and that clock stamps the non-timestamp lines that follow, so each
 * waypoint's times come from the nearest in-window timestamp above it. The WaypointData types
 * below carry the results, each reporting its kind through GetWaypointType.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using JournalAnalyzer.Utils;
namespace JournalAnalyzer
{
    /// <summary>
    /// Holds one journal path and the analysis window. Both window ends start at DateTime.MinValue,
    /// so they must be set before CaptureMetaData or the window is empty and nothing is captured.
    /// </summary>
    public class Analyzer
    {
        enum ReadingMode
        {
            None,
            PushButton
        }

        DateTime m_startTime;
        DateTime m_stopTime;
        /// <summary>
        /// Pending waypoint used only by analyze; CaptureMetaData resets it to null before each
        /// run.
        /// </summary>
        WaypointData m_currentWaypoint;
        /// <summary>
        /// Results of the last run. The same list instance is returned by WayPoints and is cleared
        /// at the start of every run, so a caller holding it sees it emptied and refilled.
        /// </summary>
        List<WaypointData> m_wayPoints;
        /// <summary>
        /// Path of the journal. The file itself is never opened; it is read through a copy whose
        /// path is this one with copy.txt appended.
        /// </summary>
        string m_journal;

        /// <summary>
        /// Compared with parsed journal times by plain DateTime comparison, which ignores
        /// DateTimeKind, so it must be on the same clock as the journal's timestamps.
        /// </summary>
        public DateTime StartTime
        {
            get
            {
                return m_startTime;
            }
            set
            {
                m_startTime = value;
            }
        }

        public DateTime StopTime
        {
            get
            {
                return m_stopTime;
            }
            set
            {
                m_stopTime = value;
            }   
        }

        public List<WaypointData> WayPoints
        {
            get
            {
                return m_wayPoints;
            }   
        }
        
        /// <summary>
        /// Only stores the path; no file access happens until CaptureMetaData.
        /// </summary>
        public Analyzer(string filePath)
        {
            m_wayPoints = new List<WaypointData>();
            m_journal = filePath;
        }

        public void CaptureMetaData()
        {
            //Reset data
            m_currentWaypoint = null;
            m_wayPoints.Clear();

            // A window whose StartTime is equal to or later than StopTime counts as empty, so the
            // caller is left with the cleared list.
            if (m_startTime < m_stopTime)
            {
                analyzeCMDAndSettings();
            }

        }

        /// <summary>
        /// Wraps CommandParser: returns a CommandData with both times at DateTime.MinValue for a
        /// matching line, or null otherwise, and the caller stamps the times. Used by analyze.
        /// </summary>
        WaypointData ParseString(string journalLine)
        {
            WaypointData result = null;

            string id, description = "";
            if (CommandParser.TryParse(journalLine, out id, out description))
            {
                result = new CommandData(id,DateTime.MinValue,DateTime.MinValue,description);
                return result;
            }

            return result;
        }

        /// <summary>
        /// Same CommandParser wrapping as ParseString, used by analyzeCMDAndSettings, which
        /// overwrites StartTime at once and sets StopTime only when the command is closed.
        /// </summary>
        WaypointData ParseCommands(string journalLine)
        {
            WaypointData result = null;

            string id, description = "";
            if (CommandParser.TryParse(journalLine, out id, out description))
            {
                result = new CommandData(id, DateTime.MinValue, DateTime.MinValue, description);
                return result;
            }

            return result;
        }

        /// <summary>
        /// Returns a ControlSettingData when the matched line carried a non-empty ID and a plain
        /// SettingData otherwise. Both have MinValue times for the caller to set, and the result is
        /// null when no settings pattern matches.
        /// </summary>
        WaypointData ParseSettings(string journalLine)
        {
            WaypointData result = null;

            string name, value,id;
            if (SettingsParser.TryParse(journalLine, out name,out value,out id))
            {
                if (string.IsNullOrEmpty(id))
                {
                    result = new SettingData(name,value);
                }
                else
                {
                    result = new ControlSettingData(id,name,value);
                }
                return result;
            }

            return result;
        }

        /// <summary>
        /// True only for a CommandData whose Id equals the fixed cancel id; null or any other
        /// waypoint type gives false.
        /// </summary>
        bool isCancelCommand(WaypointData data)
        {
            CommandData result = data as CommandData;
            if (result != null)
            {
                return (result.Id == "ID_CANCEL_EDITOR");
            }

            return false;
        }
        
        /// <summary>
        /// Analyze pattern in the journal using predefined Regex patterns 
        /// </summary>
        void analyzeCMDAndSettings()
        {
            // The copy is deleted first because File.Copy without overwrite throws when the target
            // already exists.
            string filePath = m_journal+"copy.txt";

            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
            //Store the mode of the analysis, push button mode is almost separated with modeless mode.
            Stack<ReadingMode> mode = new Stack<ReadingMode>();
            //Use Stack to track the command data, as the structure of journals is a multi-threading structure
            //when there are sub-commands called inside another command.
            Stack<WaypointData> commandStack = new Stack<WaypointData>();

            // From here on all reading goes through the copy, and the copy is deleted again after
            // the loop.
            File.Copy(m_journal, filePath);
            using (var reader = new JournalReader(filePath))
            {
                string line = null;
                // Clock used to stamp waypoints; it advances only on timestamp lines inside the
                // window.
                DateTime currentTime = m_startTime;
                String line2analyze = "";

                String pushButtonName = "";
                // Raw line counters that include every continuation piece, so the six-line limit
                // below counts raw lines, not joined statements.
                int pushBtnLineNo = 0;
                int lineNumber = 0;

                WaypointData command = null;
                WaypointData setting = null;
                // At most one push-button setting waits here for its transaction.
                WaypointData currentWaypoint = null;

                // Stays false until the first timestamp inside the window, so non-timestamp lines
                // before it are dropped.
                bool startTimeCaptured = false;
                while ((line = reader.ReadLine()) != null)
                {
                    lineNumber++;
                    //Shall we join this line with another line
                    if (line.EndsWith("_"))
                    {
                        // A trailing underscore marks a continued line. The underscore is dropped
                        // and the text buffered, so "ab_" followed by "cd" is analysed once as
                        // "abcd" when the line without an underscore arrives.
                        line2analyze += line.Remove(line.Length - 1);
                    }
                    else
                    {
                        line2analyze += line;
                        DateTime timeValue;
                        DateTimeParser.TimeType timeType;
                        //Detect timestamp first, and analyze this line.
                        if (DateTimeParser.TryParse(line2analyze, out timeValue, out timeType))
                        {
                            //Ignore lines if it's not in time range.
                            if (timeValue < m_startTime)
                            {
                                //Clean the string buffer
                                line2analyze = "";
                                // An early timestamp discards its own line but does not reset
                                // startTimeCaptured, so non-timestamp lines after it are still
                                // parsed with the last in-window time.
                                continue;
                            }

                            if (timeValue > m_stopTime)
                            {
                                // Reading ends at the first timestamp after StopTime, so any later
                                // timestamp is never seen; a timestamp equal to StopTime still
                                // counts as inside.
                                break;
                            }
                            else
                            {
                                // A timestamp line goes no further than here: it only moves the
                                // clock and is not passed to the other parsers.
                                startTimeCaptured = true;
                                currentTime = timeValue;
                            }

                        }
                        //Ignore lines until we get a timestamp
                        else if (!startTimeCaptured)
                        {
                            //Clean the string buffer
                            line2analyze = "";
                            continue;
                        }
                        else
                        {
                            // Parsers are tried in the order push button, transaction, command,
                            // setting, so a line matching several is taken by the first. The id
                            // variable is shared by the first two.
                            string id;
                            //"PushButton" will flood jrn
                            //Try to separate PushButton with others
                            if (PushButtonParser.TryParse(line2analyze, out id))
                            {
                                mode.Push(ReadingMode.PushButton);
                                pushButtonName = id;
                                pushBtnLineNo = lineNumber;

                                // The raw button id is used unless NameDictionary holds a display
                                // name for it. A new push button replaces any earlier one still
                                // waiting for its transaction.
                                string name = pushButtonName;
                                if (Patterns.NameDictionary.ContainsKey(pushButtonName))
                                {
                                    name = Patterns.NameDictionary[pushButtonName];
                                }
                                // The value is left empty here and filled from the following
                                // transaction; the setting starts at the current clock.
                                currentWaypoint = new SettingData(name, "");
                                currentWaypoint.StartTime = currentTime;

                            }
                            else if (TransactionParser.TryParse(line2analyze,out id))
                            {

                                if (currentWaypoint != null && lineNumber-pushBtnLineNo <=6)
                                {
                                    // currentWaypoint is only ever assigned a SettingData, so the
                                    // cast below always succeeds.
                                    currentWaypoint.StopTime = currentTime;
                                    (currentWaypoint as SettingData).CurrentValue = id;
                                    // Recorded once: cleared, so a second transaction within
                                    // the 6 lines finds no pending setting.
                                    m_wayPoints.Add(currentWaypoint);
                                    currentWaypoint = null;
                                }
                                else
                                {
                                    currentWaypoint = null;
                                }

                            }
                            else if ((command = ParseCommands(line2analyze)) != null)
                            {
                                // A command starts at the clock of the line where it appears.
                                command.StartTime = currentTime;
                                // The stack holds at most one command, because a push happens only
                                // when it is empty or right after its top is popped. A command
                                // with the same id as the open one is dropped, so repeats extend
                                // the open command; a new id closes the open command at the
                                // current time and opens the new one.
                                if (commandStack.Count > 0)
                                {
                                    // The stack holds only ParseCommands results, which are
                                    // CommandData, so both casts succeed.
                                    CommandData comStackTop = commandStack.Peek() as CommandData;
                                    CommandData currentCom = command as CommandData;
                                    if (comStackTop.Id != currentCom.Id)
                                    {
                                        commandStack.Peek().StopTime = currentTime;
                                        // Commands reach WayPoints only when closed, while
                                        // settings are added at once, so the list is in completion
                                        // order. Command A at 10:00, a setting at 10:01 and
                                        // command B at 10:02 put the setting first, then A.
                                        m_wayPoints.Add(commandStack.Pop());
                                        commandStack.Push(command);
                                    }
                                }
                                else
                                {
                                    commandStack.Push(command);
                                }
                            }
                            else if ((setting = ParseSettings(line2analyze)) != null)
                            {
                                // Settings are instantaneous: start and stop both equal the clock,
                                // and they are recorded immediately.
                                setting.StartTime = currentTime;
                                setting.StopTime = currentTime;
                                m_wayPoints.Add(setting);
                            }

                        }

                        //Empty the buffer
                        line2analyze = "";
                    }
                }
            }
            // If stack not empty, set the stop time to end of session
            while (commandStack.Count != 0)
            {
                // The open command is closed at StopTime itself, not at the last timestamp that
                // was read.
                commandStack.Peek().StopTime = m_stopTime;
                m_wayPoints.Add(commandStack.Pop());
              
            }

            // The using block has already closed the reader, so the copy is no longer held open
            // when it is deleted here.
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

        }
        /// <summary>
        /// Alternative pass that treats each timestamp as the end of the previous waypoint. The
        /// last command line seen between two timestamps becomes the pending waypoint, and the next
        /// timestamp closes it with the earlier clock as start and itself as stop. It keeps the
        /// pending item in the m_currentWaypoint field and prints each closed waypoint to the
        /// console.
        /// </summary>
        void analyze()
        {
            string filePath = m_journal + "copy.txt";

            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

            File.Copy(m_journal, filePath);
            using (var reader = new JournalReader(filePath))
            {
                string line = null;
                DateTime currentTime = m_startTime;
                // Latest dialog-start timestamp. It is updated before the window check, so a
                // dialog opened before StartTime keeps its real opening time.
                DateTime dlgStart = currentTime;
                // Lines are parsed raw here, without joining underscore continuations.
                while ((line = reader.ReadLine()) != null)
                {
                    DateTime timeValue;
                    DateTimeParser.TimeType timeType;
                    if (DateTimeParser.TryParse(line, out timeValue, out timeType))
                    {
                        if (timeType == DateTimeParser.TimeType.DialogStart)
                        {
                            dlgStart = timeValue;

                        }
                        //Ignore lines below time range
                        if (timeValue < m_startTime)
                        {
                            // Early timestamps are skipped without touching the pending waypoint
                            // or the clock.
                            continue;
                        }

                        //Skip rest of the lines
                        //since it's not in time range this time.
                        if (timeValue > m_stopTime)
                        {
                            break;
                        }

                        //We have jumped to another time sheet
                        //Last command is done
                        if (m_currentWaypoint != null)
                        {

                            // Example: a command line after 10:00:05 followed by a timestamp of
                            // 10:00:09 gives StartTime 10:00:05 and StopTime 10:00:09. A command
                            // read before the window is closed at the first in-window timestamp
                            // with StartTime as its start, because the clock begins there.
                            m_currentWaypoint.StartTime = currentTime;
                            m_currentWaypoint.StopTime = timeValue;

                            // A dialog closed by a dialog-stop timestamp is timed from the last
                            // dialog-start timestamp instead of the previous timestamp.
                            if (m_currentWaypoint.GetWaypointType() == WaypointType.Dialog)
                            {
                                if (timeType == DateTimeParser.TimeType.DialogStop)
                                {
                                    m_currentWaypoint.StartTime = dlgStart;
                                }
                            }
                            Console.WriteLine(m_currentWaypoint.ToString());
                            m_wayPoints.Add(m_currentWaypoint);
                            m_currentWaypoint = null;

                        }
                        // The clock moves only after the pending waypoint has been closed with its
                        // old value.
                        currentTime = timeValue;
                    }
                    else
                    {
                        // Non-timestamp lines are parsed even before the window. Only the latest
                        // matching line before a timestamp is kept, replacing any earlier pending
                        // one.
                        WaypointData data = ParseString(line);
                        if (data != null)
                        {
                            m_currentWaypoint = data;
                        }
                    }

                }
            }
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

        }
    }

    /// <summary>
    /// Kind reported by each WaypointData subclass; ControlSettingData reports Setting through its
    /// base.
    /// </summary>
    public enum WaypointType
    {
        Command,
        Dialog,
        Setting
    }

    /// <summary>
    /// The JrnTransaction constructor never assigns Others; only the TransactionType setter can.
    /// </summary>
    public enum JrnTransactionType
    {
        LoadFamily,
        ChangeType,
        ChangeElementAttributes,
        NormalCommand,
        Others,
    }
    /// <summary>
    /// A named journal transaction with its time. Its kind is derived from the name at construction
    /// and can be overridden through TransactionType.
    /// </summary>
    public class JrnTransaction
    {
        string m_name;
        DateTime m_timeStamp;
        JrnTransactionType m_transactionType;

        public JrnTransaction(string name, DateTime timeStamp)
        {
            m_name = name;
            m_timeStamp = timeStamp;
            setName(m_name);
        }
        public string Name
        {
            get
            {
                return m_name;
            }
        }
        public DateTime TimeStamp
        {
            get
            {
                return m_timeStamp;
            }
        }

        public JrnTransactionType TransactionType
        {
            get
            {
                return m_transactionType;
            }
            set
            {
                m_transactionType = value;
            }
        }

        /// <summary>
        /// Exact, case-sensitive match on three names; any other name, including empty or null,
        /// gives NormalCommand. For example, "Load Family" gives LoadFamily while "load family"
        /// gives NormalCommand.
        /// </summary>
        void setName(string name)
        {
            m_name = name;
            switch (name)
            {
                case "Modify element attributes":
                    m_transactionType = JrnTransactionType.ChangeElementAttributes;
                    break;
                case "Change Type":
                    m_transactionType = JrnTransactionType.ChangeType;
                    break;
                case "Load Family":
                    m_transactionType = JrnTransactionType.LoadFamily;
                    break;
                default:
                    m_transactionType = JrnTransactionType.NormalCommand;
                    break;
            }
        }
    }

    /// <summary>
    /// Base of every waypoint: a start and a stop time, both DateTime.MinValue until set, plus a
    /// kind from GetWaypointType.
    /// </summary>
    public abstract class WaypointData
    {
        DateTime m_startTime;
        DateTime m_stopTime;

        public WaypointData()
        {
            m_startTime = DateTime.MinValue;
            m_stopTime = DateTime.MinValue;
        }

        public WaypointData(DateTime start, DateTime stop)
        {
            m_startTime = start;
            m_stopTime = stop;
        }
        public DateTime StartTime
        {
            get
            {
                return m_startTime;
            }
            set
            {
                m_startTime = value;
            }
        }

        public DateTime StopTime
        {
            get
            {
                return m_stopTime;
            }
            set
            {
                m_stopTime = value;
            }

        }
        public abstract WaypointType GetWaypointType();

        /// <summary>
        /// Prints type, start and stop, each time in full and then again as its time of day;
        /// subclasses append their own lines after this.
        /// </summary>
        public override string ToString()
        {
            string result = string.Format("Type: {0}\nStartTime: {1} {2}\nStopTime: {3} {4}\n", GetWaypointType().ToString(),
                                          m_startTime.ToString(), m_startTime.TimeOfDay.ToString(), m_stopTime.ToString(), m_stopTime.TimeOfDay.ToString());
            return result;
        }
    }

    /// <summary>
    /// A journal command identified by Id. The description appears only in ToString, and
    /// TTransaction starts null.
    /// </summary>
    public class CommandData : WaypointData
    {
        string m_id;
        string m_description;
        JrnTransaction m_jrnTransaction;

        public string Id
        {
            get
            {
                return m_id;
            }
            set
            {
                m_id = value;
            }
        }

        public CommandData(string id, DateTime start, DateTime stop, string description="") : base(start,stop)
        {
            m_id = id;
            m_description = description;
            m_jrnTransaction = null;
        }

        public JrnTransaction TTransaction
        {
            get
            {
                return m_jrnTransaction;
            }
            set
            {
                m_jrnTransaction = value;
            }
        }

        public override WaypointType GetWaypointType()
        {
            return WaypointType.Command;
        }

        public override string ToString()
        {
            string result = string.Format("CommandID: {0}\nDescription: {1}\n", m_id, m_description);
            return base.ToString()+result;
        }

    }

    /// <summary>
    /// A modal dialog with a title and id. Width and Height stay 0 unless set, and it keeps the
    /// base ToString, so title and id are not printed.
    /// </summary>
    public class DialogData : WaypointData
    {
        string m_title;
        string m_id;
        int m_width;
        int m_height;

        public DialogData(string title, string id, DateTime start, DateTime stop) : base(start,stop)
        {
            m_title = title;
            m_id = id;
        }

        public int Width
        {
            get
            {
                return m_width;
            }
            set
            {
                m_width = value;
            }
        }

        public int Height
        {
            get
            {
                return m_height;
            }
            set
            {
                m_height = value;
            }
        }

        public string Title
        {
            get
            {
                return m_title;
            }
            set
            {
                m_title = value;
            }
        }

        public string Id
        {
            get
            {
                return m_id;
            }
            set
            {
                m_id = value;
            }
        }

        public override WaypointType GetWaypointType()
        {
            return WaypointType.Dialog;
        }

    }

    /// <summary>
    /// A named setting with its new value; ToString prints that value under the label NewValue.
    /// </summary>
    public class SettingData : WaypointData
    {
        string m_name;
        string m_currentValue;

        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }

        public string CurrentValue
        {
            get
            {
                return m_currentValue;
            }
            set
            {
                m_currentValue = value;
            }
        }

        /// <summary>
        /// CurrentValue defaults to empty. Push-button settings start this way and get their value
        /// from the following transaction, and both times stay MinValue until set.
        /// </summary>
        public SettingData(string name, string newVal="")
        {
            m_name = name;
            m_currentValue = newVal;
        }

        public override WaypointType GetWaypointType()
        {
            return WaypointType.Setting;
        }

        public override string ToString()
        {
            string result = string.Format("Name: {0}\nNewValue: {1}\n", m_name, m_currentValue);
            return base.ToString()+result;

        }

    }

    /// <summary>
    /// A setting tied to a control id. It reports WaypointType.Setting, and its inherited ToString
    /// leaves out the Id.
    /// </summary>
    public class ControlSettingData : SettingData
    {
        string m_id;

        public string Id
        {
            get
            {
                return m_id;
            }
            set
            {
                m_id = value;
            }
        }
        public ControlSettingData(string id, string name, string newVal="") : base(name,newVal)
        {
            m_id = id;
        }
    }
}
