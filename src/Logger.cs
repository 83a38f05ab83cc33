namespace Dalrodex.DocumentOutput.Monitor
{
    using System;
    using System.IO;

    /// <summary>
    /// Writes the per-user monitor log under local application data.
    /// </summary>
    static class Logger
    {
        private static readonly object monitorLogLock = new object();

        public static string MonitorLogPath
        {
            get
            {
                string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                return Path.Combine(localAppData, "Dalrodex", "Document Output", "Monitor.log");
            }
        }

        /// <summary>
        /// Appends the text with date and time as one line. WMI and timer threads call this at once,
        /// so writes are serialized.
        /// </summary>
        public static void AddToMonitorLog(string text)
        {
            lock (monitorLogLock)
            {
                string path = MonitorLogPath;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.AppendAllText(path, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {text}{Environment.NewLine}");
            }
        }
    }
}
