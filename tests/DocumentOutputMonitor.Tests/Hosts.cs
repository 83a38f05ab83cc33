[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Dalrodex.DocumentOutput.Monitor.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Windows.Forms;
    using Xunit;

    /// <summary>
    /// Gives the tests their own local application data, so the monitor log, the stand-in Outlook's
    /// outbox and the saved settings are the tests' own, and starts the programs that the jobs need.
    /// </summary>
    public abstract class HostedTest : IDisposable
    {
        protected static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        protected static readonly string Home = Path.Combine(Path.GetTempPath(), "DocumentOutputMonitor.Tests-" + Process.GetCurrentProcess().Id);
        private readonly List<Process> processes = new List<Process>();

        static HostedTest()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Home, "data"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, "config"));
        }

        protected static string MonitorLog => File.Exists(Logger.MonitorLogPath) ? File.ReadAllText(Logger.MonitorLogPath) : "";

        protected static void WaitUntil(Func<bool> condition, string what)
        {
            for (int i = 0; i < 200 && !condition(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(100);
            }
            Assert.True(condition(), "Waited in vain for " + what + ". Monitor log:\n" + MonitorLog);
        }

        /// <summary>
        /// Waits until the monitor log holds the text after the given offset; returns where it ends.
        /// </summary>
        protected static int WaitForLog(string text, int from = 0)
        {
            WaitUntil(() => MonitorLog.IndexOf(text, from, StringComparison.Ordinal) >= 0, "\"" + text + "\"");
            return MonitorLog.IndexOf(text, from, StringComparison.Ordinal) + text.Length;
        }

        protected Process Start(string program, string arguments = "", string workingDirectory = null)
        {
            var startInfo = new ProcessStartInfo(program, arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                WorkingDirectory = workingDirectory ?? Folder,
            };
            Process process = Process.Start(startInfo);
            processes.Add(process);
            return process;
        }

        /// <summary>
        /// Starts the stand-in Outlook and waits until it has made its outbox.
        /// </summary>
        protected Process StartOutlook()
        {
            Process outlook = Start("mono", Path.Combine(Folder, "outlook.exe"));
            WaitUntil(() => Directory.Exists(Microsoft.Office.Interop.Outlook.Program.OutboxPath), "the outbox");
            return outlook;
        }

        /// <summary>
        /// Runs the action and gives each message box that it shows the next answer; returns the
        /// captions of the message boxes in the order that they showed.
        /// </summary>
        protected static List<string> Answer(Action action, params DialogResult[] answers)
        {
            var captions = new List<string>();
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                Form messageBox = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                if (messageBox != null && captions.Count < answers.Length)
                {
                    messageBox.DialogResult = answers[captions.Count];
                    captions.Add(messageBox.Text);
                }
            };
            timer.Start();
            action();
            timer.Dispose();
            return captions;
        }

        public virtual void Dispose()
        {
            // Outlook closes when its input ends; what doesn't is ended.
            foreach (Process process in processes.Where(p => !p.HasExited))
            {
                process.StandardInput.Close();
                if (!process.WaitForExit(2000))
                {
                    process.Kill();
                }
            }
        }
    }
}
