using System;
using JournalAnalyzer;

// Usage: dotnet run --project example -- <journal> <start> <stop>
// Prints the waypoints of the journal between start and stop (ISO times such as 2016-12-13T10:00:00).
var analyzer = new Analyzer(args[0]);
analyzer.StartTime = DateTime.Parse(args[1]);
analyzer.StopTime = DateTime.Parse(args[2]);
analyzer.CaptureMetaData();
foreach (var wayPoint in analyzer.WayPoints)
{
    Console.WriteLine(wayPoint.ToString());
}
