/*
 * Integration tests that run MainForm and a test Outlook against a NAV web service URL on a port
 * of their own. One test starts a NAVWebService.exe under mono and checks the single log entry it
 * writes. The other leaves the port unused and expects a logged failure, after which tracking goes
 * on. from is an offset into MonitorLog that each WaitForLog result moves forward.
 */
namespace Dalrodex.DocumentOutput.Monitor.Tests
{
    using Dalrodex.DocumentOutput.Monitor.Properties;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using Xunit;

    public class NAVWebServiceTests : HostedTest
    {
        /// <summary>
        /// Port 0 lets the OS choose a free loopback port. The listener is stopped again so the
        /// port can be used by the services under test.
        /// </summary>
        private readonly int port = FreePort();
        private int from = MonitorLog.Length;
        private MainForm form;

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Starts the monitor's window, pointed at NAV on the port, and Outlook.
        /// </summary>
        private Process StartMonitorAndOutlook()
        {
            // The URL is set before the form is built so that the form uses this test's port.
            Settings.Default.Dalrodex_DocumentOutput_OutlookTest_NAVWebService_EMailLog = $"http://localhost:{port}/DynamicsNAV/WS/CRONUS/Codeunit/DocOutputMailLog";
            form = new MainForm();
            form.Show();
            Process outlook = StartOutlook();
            from = WaitForLog("E-mail tracking started.", from);
            return outlook;
        }

        [Fact]
        public void DocumentOutputEmailsReachNAV()
        {
            string navFolder = Directory.CreateDirectory(Path.Combine(Home, "nav" + port)).FullName;
            Start("mono", Path.Combine(Folder, "NAVWebService.exe") + $" http://localhost:{port}/", navFolder);
            // A successful TCP connect shows that the service listens. A SocketException means it
            // doesn't yet, so WaitUntil keeps trying.
            WaitUntil(() => { try { new TcpClient("localhost", port).Close(); return true; } catch (SocketException) { return false; } }, "NAV");
            Process outlook = StartMonitorAndOutlook();

            // This message has no Document Output marker, so it must add no entry; Single below
            // fails if two lines were written.
            outlook.StandardInput.WriteLine("x@example.com|Hello|");
            outlook.StandardInput.WriteLine("customer@example.com|Invoice 1001|Dalrodex Document Output: SALES-INV-1001");

            WaitForLog("E-mail log entry created in NAV", from);
            string[] entry = File.ReadAllLines(Path.Combine(navFolder, "EMailLog.txt")).Single().Split('\t');
            // The second tab-separated field is left out of the comparison. The other fields are
            // the number 1, the marker text, the recipient and the subject.
            Assert.Equal(new[] { "1", "Dalrodex Document Output: SALES-INV-1001", "customer@example.com", "Invoice 1001" }, entry.Where((field, i) => i != 1));
        }

        [Fact]
        public void UnreachableNAVIsLoggedAndTrackingGoesOn()
        {
            Process outlook = StartMonitorAndOutlook();

            outlook.StandardInput.WriteLine("customer@example.com|Invoice 1001|Dalrodex Document Output: SALES-INV-1001");
            // Nothing listens on the port, so creating the entry fails and the error is logged.
            from = WaitForLog("E-mail log entry could not be created in NAV: ", from);
            // A later message still reaching the log shows that the failure didn't stop tracking.
            outlook.StandardInput.WriteLine("x@example.com|Hello|");

            WaitForLog("Did send email - CDO: False", from);
        }

        public override void Dispose()
        {
            // The null check covers a test that fails before StartMonitorAndOutlook has built the
            // form.
            form?.Close();
            base.Dispose();
        }
    }
}
