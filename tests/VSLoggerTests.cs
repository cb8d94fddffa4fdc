/*
 * Tests VSLogger against the "General" log file that the test App.config names, and against the
 * fixed report folder. The first test calls every logging method once and matches the whole file,
 * line for line, including each caller's file and line number. The second runs every connector
 * over a small CSV and looks for their entries. The third checks that a new CSV report starts with
 * the header and keeps each line in order. It also checks that a "VS.7.CSV" file present
 * beforehand is left as "VS7.CSV" with its content.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

using Vertical.Wave.Applications.VoiceServer.Outbound.CampaignClient.Plugin;
using Vertical.Wave.Applications.VoiceServer.VSLog.RollingFlatFileListener;

using Xunit;

namespace Tests
{
    public class VSLoggerTests
    {
        // The "General" file that App.config names, in the test folder.
        private const string Log = "tests.log";

        // The fixed report folder that VSLogger.WriteToCSV names.
        private const string ReportFolder = @"c:\Program Files\TALDAREN\VoiceServer\VSLog\";

        /// <summary>
        /// The compiler fills in the caller's line number, so the test learns its own line without
        /// hard-coding it.
        /// </summary>
        private static int Here([CallerLineNumber] int line = 0)
        {
            return line;
        }

        [Fact]
        public void EachMethod_ReachesTheConfiguredLogWithTimeSeverityCategoryMessageAndTheCallersFileAndLine()
        {
            // The log is deleted first, so the file holds only this test's entries.
            File.Delete(Log);
            VSLogger logThis = new VSLogger();
            // Each logging call sits one line below the previous one, so entry i is expected at
            // line + 1 + i. A line added between the calls breaks the expectation.
            int line = Here();
            logThis.Critical("critical {0}", 1);
            logThis.Error("error {0} {1}", 2, "b");
            logThis.Error("error with exception", new InvalidOperationException("boom"));
            logThis.Warn("warn {0}", 3);
            logThis.Info("info {0}", 4);
            logThis.Verbose("verbose {0}", 5);
            logThis.Enter("Caller", "None");
            logThis.Enter("Caller", "One", 6);
            logThis.Enter("Caller", "Many", new object[] { 7, "a", true });
            logThis.Exit("Caller", "None");
            logThis.Exit("Caller", "Result", 8);

            string[] entries =
            {
                "Critical General: critical 1",
                "Error General: error 2 b",
                "Error General: error with exception\r\n\t\t\t\tSystem.InvalidOperationException: boom",
                "Warning General: warn 3",
                "Information General: info 4",
                "Verbose General: verbose 5",
                "Start General: Entering: Class: Caller Method: None()",
                "Start General: Entering: Class: Caller Method: One(6)",
                "Start General: Entering: Class: Caller Method: Many(7, a, True)",
                "Stop General: Exiting: Class: Caller Method: None()",
                "Stop General: Exiting: Class: Caller Method: Result(): 8"
            };
            // Each entry must read as a millisecond timestamp, the escaped text, and a bracketed
            // path ending in VSLoggerTests.cs with its line, followed by a newline. The exception
            // entry continues after a CRLF and four tabs.
            string expected = string.Concat(entries.Select((entry, i) => @"\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} " + Regex.Escape(entry)
                + @" \[[^\]]*VSLoggerTests\.cs:" + (line + 1 + i) + @"\]" + Regex.Escape(Environment.NewLine)));
            // Anchoring at both ends means no other text may appear, and the entries must come in
            // exactly this order.
            Assert.Matches(new Regex("^" + expected + "$"), File.ReadAllText(Log));
        }

        [Fact]
        public void ConnectorEntries_ReachTheLogWithTheirFileAndLine()
        {
            File.Delete(Log);
            // Every connector reads the same two-column file, so each one writes column and
            // call-list entries.
            foreach (ConnectorPlugin plugin in Host.Plugins)
            {
                string file = Host.Csv("ID,Mobile", "1,555");
                plugin.GetConnectorColumns(Host.Connector("Path=" + file));
                plugin.GetCallListData(Host.Connector("Path=" + file, "PhoneNumber=Mobile"), Host.Columns("ID"), false);
            }

            string log = File.ReadAllText(Log);
            // The bracketed file name proves that the caller's file and line come from the
            // connector's own source.
            Assert.Matches(@"Start General: Entering: Class: CSVConnector Method: GetCallListData\(\) \[[^\]]*CSVConnector\.cs:\d+\]", log);
            Assert.Matches(@"Information General: CSVConnector : first line, csvColumnString = ID,Mobile \[[^\]]*CSVConnector\.cs:\d+\]", log);
            // The two spaces after the comma are part of the logged text. No file name is checked
            // here.
            Assert.Matches(@"Information General: CSVConnector : next line,  csvColumnString = 1,555 \[", log);
            Assert.Matches(@"Information General: CSVRConnector : GetConnectorColumns = ID,Mobile \[[^\]]*CSVRConnector\.cs:\d+\]", log);
            Assert.Matches(@"Stop General: Exiting: Class: ISConnector Method: GetCallListData\(\) \[[^\]]*ISConnector\.cs:\d+\]", log);
        }

        [Fact]
        public void WriteToCSV_StartsANewReportWithTheHeaderOnceThenEachLine_RenamingAnOlderReport()
        {
            Directory.CreateDirectory(ReportFolder);
            // The report and its renamed target are removed, and an older "VS.7.CSV" is planted,
            // so the first write has to start a new report.
            File.Delete(ReportFolder + "VS.CSV");
            File.Delete(Path.Combine(ReportFolder, "VS7.CSV"));
            File.WriteAllText(Path.Combine(ReportFolder, "VS.7.CSV"), "older");
            VSLogger.FileHeader = "ID,Result";

            VSLogger logThis = new VSLogger();
            // The arguments are filled into the line the way a format string is.
            logThis.WriteToCSV("1,{0}", "answered");
            logThis.WriteToCSV("2,busy");

            // The header appears once, ahead of the two lines, and each line ends with the
            // platform newline.
            Assert.Equal("ID,Result\n1,answered\n2,busy\n".Replace("\n", Environment.NewLine), File.ReadAllText(ReportFolder + "VS.CSV"));
            Assert.Equal("older", File.ReadAllText(Path.Combine(ReportFolder, "VS7.CSV")));
            Assert.False(File.Exists(Path.Combine(ReportFolder, "VS.7.CSV")));
        }
    }
}
