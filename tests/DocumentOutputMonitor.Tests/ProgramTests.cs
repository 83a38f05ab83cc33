/*
 * Tests for the program as a whole and for its shared monitor log. One checks that a second
 * instance for the same user ends at once while the first keeps running. The other checks that
 * lines logged at the same time from many threads come out whole.
 */
namespace Dalrodex.DocumentOutput.Monitor.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using Xunit;

    public class ProgramTests : HostedTest
    {
        [Fact]
        public void StartsOncePerUser()
        {
            int from = MonitorLog.Length;
            Process first = Start("mono", Path.Combine(Folder, "DocumentOutputMonitor.exe"));
            WaitForLog("Waiting for Outlook to start e-mail tracking.", from);

            Process second = Start("mono", Path.Combine(Folder, "DocumentOutputMonitor.exe"));

            // The second instance must exit within 20 seconds with code 0, while the first keeps
            // running.
            Assert.True(second.WaitForExit(20000));
            Assert.Equal(0, second.ExitCode);
            Assert.False(first.HasExited);
        }

        [Fact]
        public void MonitorLogTakesOneDatedLineFromEachThread()
        {
            int from = MonitorLog.Length;

            Parallel.For(0, 50, i => Logger.AddToMonitorLog("Line " + i));

            string[] lines = MonitorLog.Substring(from).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            // Each of the 50 lines must match as a whole, so a date-time stamp must start it and
            // no text from another thread may be mixed in.
            Assert.Equal(50, lines.Count(line => Regex.IsMatch(line, @"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d Line \d+$")));
        }
    }
}
