/*
 * Tracks Outlook processes and sent mail for the monitor. Start first records every running
 * outlook.exe, then calls StartEmailTracking, then subscribes to WMI start and stop events. A
 * start adds the process to the known list and starts tracking again. An end removes a known
 * process and stops tracking for its id. Sent items whose BillingInformation has a fixed prefix go
 * to DidSendCDOEmail.
 */
namespace Dalrodex.DocumentOutput.Monitor
{
    using Microsoft.Office.Interop.Outlook;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Management;
    using System.Timers;
    partial class OutlookHandler
    {
        public delegate bool DidSendEmailDelegate(MailItem mailItem);
        /// <summary>
        /// Called only for sent items that match the prefix. Its bool result is ignored here.
        /// </summary>
        public DidSendEmailDelegate DidSendCDOEmail;

        /// <summary>
        /// Known Outlook processes of all owners, compared by Id. GetActiveOutlookProcesses
        /// replaces the whole list.
        /// </summary>
        private List<ProcessInformation> outlookProcesses = new List<ProcessInformation>();
        private Application outlookApp;

        private ManagementEventWatcher outlookStartWatcher;
        private ManagementEventWatcher outlookStopWatcher;

        private Timer outlookTimer;

        /// <summary>
        /// When true, recipients and subject are also written for each sent mail.
        /// </summary>
        public bool LogEmailDetails;

        private enum ProcessEvent { STARTED, ENDED, ALREADY_RUNNING };

        public void Start()
        {
            GetActiveOutlookProcesses(true);

            StartEmailTracking();

            outlookStartWatcher = ProcessHandler.WatchForProcessStart("outlook.exe", this.OutlookProcessStarted);
            outlookStopWatcher = ProcessHandler.WatchForProcessStop("outlook.exe", this.OutlookProcessEnded);
        }

        /// <summary>
        /// Must follow Start: the watcher fields are only assigned there.
        /// </summary>
        public void Stop() 
        {
            outlookStartWatcher.Stop();
            outlookStopWatcher.Stop();

            bool cancel = true;
            StopEmailTracking(cancel, null);
        }

        private void GetActiveOutlookProcesses(bool logProcesses = false)
        {
            // No username is passed, so processes of other users are listed as well.
            this.outlookProcesses = ProcessHandler.GetProcessesFor("outlook.exe");

            Log("############################################", true);
            Log($"No. Outlook processes: {this.outlookProcesses.Count}", true);

            foreach (ProcessInformation item in this.outlookProcesses)
            {
                Log(item.ToString(), true);

                if (logProcesses)
                {
                    LogProcess(item, ProcessEvent.ALREADY_RUNNING);
                }
            }

            Log("############################################", true);
        }

        /// <summary>
        /// The Cancel flag is never set, so sending always goes ahead.
        /// </summary>
        private void DidSendEmailEvent(object sender, ref bool Cancel)
        {
            MailItem mailItem = sender as MailItem;
            if (mailItem == null)
            {
                return;
            }

            bool IsCDOEmail = mailItem.BillingInformation != null && mailItem.BillingInformation.StartsWith("Dalrodex Document Output:");
            if (LogEmailDetails)
            {
                Log($"Did send email - CDO: {(IsCDOEmail ? "True" : "False")} - To: {mailItem.To} - Subject: {mailItem.Subject}", false);
            }
            else
            {
                Log($"Did send email - CDO: {(IsCDOEmail ? "True" : "False")}", false);
            }

            if (!IsCDOEmail || this.DidSendCDOEmail == null)
            {
                return;
            }
            DidSendCDOEmail(mailItem);
        }
        
        /// <summary>
        /// Timer Elapsed handler; it simply calls StartEmailTracking again.
        /// </summary>
        private void RetryRegisterItemSendEvent(Object source, ElapsedEventArgs e)
        {
            Log("Retrying to start e-mail tracking.", false);
            Log($"'RetryRegisterItemSendEvent' was raised at {e.SignalTime:HH:mm:ss.fff}", true);
            StartEmailTracking();
        }

        private void OutlookProcessStarted(ProcessInformation processInformation)
        {
            // The start watcher only reports the current user's processes.
            if (!this.outlookProcesses.Contains(processInformation))
            {
                // process may be already registered if started the Document Output Monitor with Outlook already running
                this.outlookProcesses.Add(processInformation);
            }

            LogProcess(processInformation, ProcessEvent.STARTED);

            StartEmailTracking();
        }

        private void OutlookProcessEnded(ProcessInformation processInformation)
        {
            // The stop watcher reports every user's processes. Only processes already in the list
            // are handled, so unknown ids are ignored.
            if (!this.outlookProcesses.Contains(processInformation))
            {
                return;
            }

            this.outlookProcesses.Remove(processInformation);

            LogProcess(processInformation, ProcessEvent.ENDED);

            // false, with the ended process's id, versus true and null from Stop.
            StopEmailTracking(false, processInformation.Id);
        }

        #region Logging methods

        /// <summary>
        /// Process events go to the monitor log by default, since consoleOnly defaults to false.
        /// </summary>
        private void LogProcess(ProcessInformation p, ProcessEvent e, bool consoleOnly = false)
        {
            string text = null;

            if (e == ProcessEvent.STARTED)
            {
                text = $"Outlook process started (pid: {p.Id}, user: {p.GetFormattedOwner()})";
            }
            else if (e == ProcessEvent.ENDED)
            {
                text = $"Outlook process ended  (pid: {p.Id})";
            }
            else if (e == ProcessEvent.ALREADY_RUNNING)
            {
                text = $"Found running Outlook process (pid: {p.Id}, user: {p.GetFormattedOwner()})";
            }

            // Reached only for an enum value that none of the branches above covers.
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            Log(text, consoleOnly);
        }

        /// <summary>
        /// Text always goes to the console. It goes to the monitor log only when consoleOnly is
        /// false.
        /// </summary>
        private void Log(string text, bool consoleOnly = false)
        {
            Console.WriteLine(text);

            if (!consoleOnly)
            {
                Logger.AddToMonitorLog(text);
            }
        }

        #endregion
    }
}
