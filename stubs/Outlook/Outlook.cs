// Stand-in for Outlook and its interop assembly Microsoft.Office.Interop.Outlook, which can't run
// here. outlook.exe "sends" each mail typed into it by dropping it into its outbox; Application
// raises ItemSend for each mail found there. Only the members that the monitor calls exist.
namespace Microsoft.Office.Interop.Outlook
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading;

    public delegate void ApplicationEvents_11_ItemSendEventHandler(object Item, ref bool Cancel);

    public class MailItem
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string BillingInformation { get; set; }
    }

    public class Application
    {
        private readonly Timer outboxTimer;

        public event ApplicationEvents_11_ItemSendEventHandler ItemSend;

        /// <summary>
        /// Attaches to the running outlook.exe; throws as COM does when Outlook isn't running.
        /// </summary>
        public Application()
        {
            if (!Directory.Exists(Program.OutboxPath))
            {
                throw new COMException("Outlook is not running (no outbox at " + Program.OutboxPath + ").");
            }
            outboxTimer = new Timer(SendFromOutbox, null, 200, Timeout.Infinite);
        }

        private void SendFromOutbox(object state)
        {
            try
            {
                // Mails wait in the outbox until somebody listens to ItemSend.
                ApplicationEvents_11_ItemSendEventHandler itemSend = ItemSend;
                string[] files = itemSend == null ? new string[0] : Directory.GetFiles(Program.OutboxPath, "*.mail");
                foreach (string file in files.OrderBy(f => f, StringComparer.Ordinal))
                {
                    string[] fields = File.ReadAllLines(file);
                    MailItem mailItem = new MailItem { To = fields[0], Subject = fields[1], BillingInformation = fields[2] };
                    bool cancel = false;
                    itemSend(mailItem, ref cancel);
                    File.Delete(file);
                }
            }
            catch (IOException)
            {
                // Outlook ended and its outbox went with it.
            }
            outboxTimer.Change(200, Timeout.Infinite);
        }
    }

    public static class Program
    {
        public static string OutboxPath
        {
            get
            {
                string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                return Path.Combine(localAppData, "Outlook", "Outbox");
            }
        }

        /// <summary>
        /// Sends each line of standard input, To|Subject|BillingInformation, until the input ends.
        /// </summary>
        public static void Main()
        {
            Directory.CreateDirectory(OutboxPath);
            Console.WriteLine("Outlook stand-in: type To|Subject|BillingInformation, one mail a line.");

            string line;
            for (long number = 0; (line = Console.ReadLine()) != null; number++)
            {
                string[] fields = line.Split(new[] { '|' }, 3);
                Array.Resize(ref fields, 3);
                string name = Path.Combine(OutboxPath, $"{DateTime.UtcNow.Ticks:D20}-{number:D6}");
                File.WriteAllLines(name + ".tmp", fields);
                File.Move(name + ".tmp", name + ".mail");
                Console.WriteLine("Sent: " + line);
            }

            // Outlook closes: the monitor gets a moment to take what is left in the outbox.
            for (int i = 0; i < 20 && Directory.GetFiles(OutboxPath, "*.mail").Length > 0; i++)
            {
                Thread.Sleep(100);
            }
            Directory.Delete(OutboxPath, true);
        }
    }
}
