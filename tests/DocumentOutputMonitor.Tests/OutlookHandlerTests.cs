/*
 * Tests for OutlookHandler against a test Outlook process that takes one message per line on
 * standard input. Each line is split on pipes into recipient, subject and a third field. The
 * handler's DidSendCDOEmail is replaced so that the subjects it reports are recorded. The tests
 * wait for the handler's log lines: an Outlook that starts later, one that is already running, one
 * that ends, and a process named outlook.exe that can't be reached.
 */
namespace Dalrodex.DocumentOutput.Monitor.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using Xunit;

    public class OutlookHandlerTests : HostedTest
    {
        private readonly OutlookHandler handler = new OutlookHandler();
        private readonly List<string> reported = new List<string>();
        private int from = MonitorLog.Length;

        public OutlookHandlerTests()
        {
            // Returning true accepts each report, and the subject is recorded so the test can see
            // which messages were reported.
            handler.DidSendCDOEmail = mailItem => { reported.Add(mailItem.Subject); return true; };
        }

        [Fact]
        public void TracksOutlookFromItsStartToItsEnd()
        {
            handler.Start();
            Process outlook = StartOutlook();
            from = WaitForLog($"Outlook process started (pid: {outlook.Id}, user: ", from);
            from = WaitForLog("E-mail tracking started.", from);

            outlook.StandardInput.WriteLine("x@example.com|Hello|");
            from = WaitForLog("Did send email - CDO: False" + Environment.NewLine, from);
            // Closing standard input is how the test ends Outlook. The process end and the end of
            // tracking are then expected in the log.
            outlook.StandardInput.Close();

            // The two spaces before "(pid" belong to the expected text and must match exactly.
            from = WaitForLog($"Outlook process ended  (pid: {outlook.Id})", from);
            WaitForLog($"E-mail tracking stopped (pid: {outlook.Id}).", from);
        }

        [Fact]
        public void TracksOutlookThatRunsAlready()
        {
            // Outlook is started before the handler, so the handler has to find it as a running
            // process.
            Process outlook = StartOutlook();
            handler.Start();
            from = WaitForLog($"Found running Outlook process (pid: {outlook.Id}, user: ", from);
            WaitForLog("E-mail tracking started.", from);
        }

        [Fact]
        public void LogsEachSentEmailAndReportsDocumentOutputOnes()
        {
            handler.LogEmailDetails = true;
            Process outlook = StartOutlook();
            handler.Start();
            from = WaitForLog("E-mail tracking started.", from);

            outlook.StandardInput.WriteLine("customer@example.com|Invoice 1001|Dalrodex Document Output: SALES-INV-1001");
            // Only the exact-case marker counts: this lower-case variant is expected to log CDO:
            // False and not be reported.
            outlook.StandardInput.WriteLine("x@example.com|Hello|dalrodex document output: lower case");

            from = WaitForLog("Did send email - CDO: True - To: customer@example.com - Subject: Invoice 1001", from);
            WaitForLog("Did send email - CDO: False - To: x@example.com - Subject: Hello", from);
            Assert.Equal(new[] { "Invoice 1001" }, reported);
        }

        [Fact]
        public void RetriesUntilOutlookCanBeReached()
        {
            string notOutlook = Path.Combine(Home, "outlook.exe");
            // A copy of sleep named outlook.exe runs as a process with that name that can't be
            // reached, so two retries are awaited.
            File.Copy("/bin/sleep", notOutlook, true);
            handler.Start();
            Process sleep = Start(notOutlook, "60");
            from = WaitForLog($"Outlook process started (pid: {sleep.Id}, user: ", from);
            from = WaitForLog("Retrying to start e-mail tracking.", from);
            from = WaitForLog("Retrying to start e-mail tracking.", from);

            StartOutlook();

            WaitForLog("E-mail tracking started.", from);
        }

        public override void Dispose()
        {
            // Stopping the handler keeps its tracking from outliving the test.
            handler.Stop();
            base.Dispose();
        }
    }
}
