/*
 * Writes entries through the static LogWriter into a fresh temp folder, then reads back the dated
 * file. It checks that entries carry their type letter and that debug entries are kept only in
 * debug mode.
 */
using System;
using System.IO;
using MelviRix.Log;
using Xunit;

namespace MelviRix.Tests
{
    [Collection("LogWriter")]
    public class LogTests
    {
        [Fact]
        public void EntriesGoToTheDatedFileWithTheirTypeAndDebugEntriesNeedDebugMode()
        {
            // The trailing separator matters, because the expected file path below is built by
            // plain string concatenation onto dir.
            string dir = Path.Combine(Path.GetTempPath(), "wtcan-log-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            LogWriter.SetPath(dir, "Log.txt");
            LogWriter.SetSoftwareName("WT-CAN");

            LogWriter.SetMode(false);
            LogWriter.Instance.WriteDebugLog(EventLogEntryType.Information, "dropped debug entry");
            LogWriter.Instance.WriteToLog(EventLogEntryType.Warning, "plain warning");
            LogWriter.SetMode(true);
            LogWriter.Instance.WriteDebugLog(EventLogEntryType.Error, "kept debug entry");
            // Debug mode is switched back off so that tests sharing the LogWriter collection start
            // without it.
            LogWriter.SetMode(false);
            LogWriter.Instance.FinalizeLog();

            string file = dir + "WT-CAN_" + DateTime.Now.ToString("yyyy-MM-dd") + "_Log.txt";
            string text = File.ReadAllText(file);
            Assert.Contains("\tW\tplain warning", text);
            Assert.Contains("\tE\tkept debug entry", text);
            Assert.DoesNotContain("dropped debug entry", text);
        }
    }
}
