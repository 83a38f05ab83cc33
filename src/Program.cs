/*
 * Shows the main window only when exactly one monitor process runs for the current user, which is
 * this one. Any further launch by that user exits without showing anything.
 */
namespace Dalrodex.DocumentOutput.Monitor
{
    using System;
    using System.Windows.Forms;

    static class Program
    {

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            int openProcesses = ProcessHandler.GetOpenProcessInstancesOfDOMonitor();

            if (openProcesses == 1)
            {
                Application.Run(new MainForm());
            }
        }
    }
}
