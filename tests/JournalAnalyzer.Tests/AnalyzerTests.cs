/*
 * These xUnit tests run the analyzer over short journal texts and check the waypoints it collects
 * between a start and a stop time. At builds times on one fixed day. Run writes the lines to a
 * temporary file, sets the window, calls CaptureMetaData and returns WayPoints. The tests cover
 * how long commands last, how settings are named, which push-button transaction is picked up,
 * filtering by the time window, repeated runs and the transaction type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JournalAnalyzer;
using Xunit;

public class AnalyzerTests
{
    static DateTime At(string time) => DateTime.Parse("2016-12-13T" + time);

    // Writes the journal lines to a temporary file and runs the analyzer over the given window.
    static List<WaypointData> Run(string start, string stop, params string[] lines)
    {
        // The finally block deletes the file even when the analyzer throws, and it runs only after
        // WayPoints has been read for the return.
        string journal = Path.GetTempFileName();
        try
        {
            File.WriteAllLines(journal, lines);
            var analyzer = new Analyzer(journal) { StartTime = At(start), StopTime = At(stop) };
            analyzer.CaptureMetaData();
            return analyzer.WayPoints;
        }
        finally
        {
            File.Delete(journal);
        }
    }

    [Fact]
    public void CommandsCloseAtTheNextOtherCommandOrAtStopTime()
    {
        // The repeated wall command after the 'H stamp is expected neither to add a third command
        // nor to end the second one, so that command lasts until the 11:00 stop time.
        var commands = Run("09:00:00", "11:00:00",
            "'E 13-Dec-2016 10:00:00.000;   0:< ",
            "Jrn.Command \"Menu\" , \"Open an existing project , 57601 , ID_FILE_OPEN\"",
            "' 0:< 'C 13-Dec-2016 10:01:00.000; ",
            "Jrn.Command \"Ribbon\" , \"Create a wall , ID_OBJECTS_WALL\"",
            "'H 13-Dec-2016 10:02:00.000;",
            "Jrn.Command \"Ribbon\" , \"Create a wall , ID_OBJECTS_WALL\"").Cast<CommandData>().ToList();

        Assert.Equal(new[] { "ID_FILE_OPEN", "ID_OBJECTS_WALL" }, commands.Select(c => c.Id));
        Assert.Equal((At("10:00:00"), At("10:01:00")), (commands[0].StartTime, commands[0].StopTime));
        Assert.Equal((At("10:01:00"), At("11:00:00")), (commands[1].StartTime, commands[1].StopTime));
        // The description is the text before the first comma of the command's second string.
        Assert.Contains("Description: Open an existing project\n", commands[0].ToString());
    }

    [Fact]
    public void SettingsAreNamedFromTheTableOrThePattern()
    {
        // The ComboBox call spans three lines joined by trailing underscores. Its id "scale" is
        // expected to become the name "View Scale", while the Data line is named from its own
        // first string.
        var settings = Run("09:00:00", "11:00:00",
            "'E 13-Dec-2016 10:00:00.000;   0:< ",
            "Jrn.ComboBox \"Modal , New Project , Dialog_NewProject\" _",
            "         , \"scale\" _",
            "         , \"SelEndOk\" , \"1 : 50\"",
            "Jrn.Data \"WorksetConfig\" , \"Custom\", 0").Cast<SettingData>().ToList();

        Assert.Equal(2, settings.Count);
        var control = Assert.IsType<ControlSettingData>(settings[0]);
        Assert.Equal(("scale", "View Scale", "1 : 50"), (control.Id, control.Name, control.CurrentValue));
        Assert.IsType<SettingData>(settings[1]);
        Assert.Equal(("WorksetConfig", "Custom"), (settings[1].Name, settings[1].CurrentValue));
        // Settings are points in time: both start and stop equal the 10:00 stamp.
        Assert.All(settings, s => Assert.Equal((At("10:00:00"), At("10:00:00")), (s.StartTime, s.StopTime)));
    }

    [Fact]
    public void PushButtonTakesTheFirstTransactionWithinSixLines()
    {
        const string button = "Jrn.PushButton \"ToolBar , {}{} , Dialog_ViewFrame\" , \"Shadows, Control_Revit_ViewFrameShadows\"";
        string[] fiveLines = Enumerable.Repeat("' 1:< other work", 5).ToArray();
        // Only the first of the two transactions after the first button counts. The second
        // button's transaction falls on the sixth line after it and is taken; the third button's
        // falls on the seventh and is not.
        var lines = new List<string>
        {
            "'E 13-Dec-2016 10:00:06.000;   0:< ",
            button,
            "Jrn.Data \"Transaction Successful\" , \"Shadows On\"",
            "Jrn.Data \"Transaction Successful\" , \"Second\"",
            button,
        };
        lines.AddRange(fiveLines);
        lines.Add("Jrn.Data \"Transaction Successful\" , \"Sixth Line\"");
        lines.Add(button);
        lines.AddRange(fiveLines);
        lines.Add("' 1:< other work");
        lines.Add("Jrn.Data \"Transaction Successful\" , \"Seventh Line\"");

        var settings = Run("09:30:00", "11:00:00", lines.ToArray()).Cast<SettingData>().ToList();

        Assert.Equal(new[] { "Shadows On", "Sixth Line" }, settings.Select(s => s.CurrentValue));
        // The name comes from the button's second string, before its comma.
        Assert.All(settings, s => Assert.Equal("Shadows", s.Name));
    }

    [Fact]
    public void OnlyTheWindowIsReadAndEachRunReplacesTheLast()
    {
        string journal = Path.GetTempFileName();
        // Only the wall command lies inside the window. ID_AFTER_END is stamped 10:30, yet it is
        // expected to be dropped because it comes after a stamp past the stop time.
        File.WriteAllLines(journal, new[]
        {
            "Jrn.Command \"Ribbon\" , \"Before any time , ID_BEFORE\"",
            "'E 13-Dec-2016 09:00:00.000;   0:< ",
            "Jrn.Command \"Ribbon\" , \"Before the window , ID_EARLY\"",
            "'E 13-Dec-2016 10:00:00.000;   0:< ",
            "Jrn.Command \"Ribbon\" , \"Create a wall , ID_OBJECTS_WALL\"",
            "'E 13-Dec-2016 12:00:00.000;   0:< ",
            "Jrn.Command \"Ribbon\" , \"After the window , ID_LATE\"",
            "'E 13-Dec-2016 10:30:00.000;   0:< ",
            "Jrn.Command \"Ribbon\" , \"After the end , ID_AFTER_END\"",
        });
        var analyzer = new Analyzer(journal) { StartTime = At("09:30:00"), StopTime = At("11:00:00") };

        analyzer.CaptureMetaData();
        // A second run must still leave a single waypoint, not two.
        analyzer.CaptureMetaData();
        var command = Assert.IsType<CommandData>(Assert.Single(analyzer.WayPoints));
        Assert.Equal("ID_OBJECTS_WALL", command.Id);

        // With the journal gone, reading it would throw.
        File.Delete(journal);
        // With the start after the stop the window is empty, so no waypoints must come back and
        // the deleted file must not be opened.
        analyzer.StartTime = At("11:00:00");
        analyzer.StopTime = At("09:30:00");
        analyzer.CaptureMetaData();
        Assert.Empty(analyzer.WayPoints);
    }

    [Fact]
    public void TransactionTypeFollowsTheName()
    {
        // The name "Load Family" gives LoadFamily; a name such as "Wall" gives NormalCommand.
        Assert.Equal(JrnTransactionType.LoadFamily, new JrnTransaction("Load Family", DateTime.Now).TransactionType);
        Assert.Equal(JrnTransactionType.NormalCommand, new JrnTransaction("Wall", DateTime.Now).TransactionType);
    }
}
