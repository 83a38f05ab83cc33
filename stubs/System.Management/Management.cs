// Stand-in for WMI's Win32_Process class on Linux, in place of System.Management, whose Mono build
// only throws. It reads the processes from /proc and understands the WQL that ProcessHandler sends.
// Only the members that the monitor calls exist.
namespace System.Management
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading;

    public class PropertyData
    {
        public object Value { get; internal set; }
    }

    public class ManagementBaseObject : Component
    {
        public Dictionary<string, PropertyData> Properties { get; } = new Dictionary<string, PropertyData>(StringComparer.OrdinalIgnoreCase);

        internal ManagementBaseObject With(string name, object value)
        {
            Properties[name] = new PropertyData { Value = value };
            return this;
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        public object GetPropertyValue(string propertyName)
        {
            // An unknown property throws KeyNotFoundException here, whereas System.Management's
            // GetPropertyValue throws a ManagementException.
            return Properties[propertyName].Value;
        }

        // Only GetOwner exists: the user goes to args[0] and the domain to args[1].
        public object InvokeMethod(string methodName, object[] args)
        {
            if (methodName != "GetOwner")
            {
                throw new ArgumentException("Method not found: " + methodName);
            }
            string uid = File.ReadAllLines($"/proc/{GetPropertyValue("ProcessId")}/status")
                .First(l => l.StartsWith("Uid:")).Split(new[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries)[1];
            args[0] = File.ReadAllLines("/etc/passwd").Select(l => l.Split(':'))
                .Where(f => f.Length > 2 && f[2] == uid).Select(f => f[0]).DefaultIfEmpty(uid).First();
            // The domain is always this process's own user domain, whichever process is asked
            // about; WMI's GetOwner returns the owning account's domain.
            args[1] = Environment.UserDomainName;
            // Always returns 0, success; if /proc or /etc/passwd can't be read this throws instead
            // of returning WMI's nonzero status.
            return 0u;
        }

        // Name is the file name that Windows shows: for a program that Mono runs, its .exe.
        internal static List<ManagementObject> GetProcesses()
        {
            List<ManagementObject> processes = new List<ManagementObject>();
            foreach (string dir in Directory.GetDirectories("/proc"))
            {
                uint pid;
                if (!uint.TryParse(Path.GetFileName(dir), out pid)) continue;
                try
                {
                    string[] words = File.ReadAllText(dir + "/cmdline").Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
                    string name = words.Length == 0 ? File.ReadAllText(dir + "/comm").Trim() : Path.GetFileName(words[0]);
                    if (name == "mono" || name == "mono-sgen")
                    {
                        name = words.Skip(1).Where(w => w.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)).Select(Path.GetFileName).FirstOrDefault() ?? name;
                    }
                    // Each process carries only ProcessId and Name, and so does every event's
                    // TargetInstance, unlike WMI's Win32_Process instances, which hold all of the
                    // class's properties.
                    processes.Add((ManagementObject)new ManagementObject().With("ProcessId", pid).With("Name", name));
                }
                catch (IOException)
                {
                    // The process ended while it was read.
                }
            }
            return processes;
        }

        // Literals are compared without regard to case, as WQL does.
        internal static List<ManagementObject> GetProcesses(string property, string literal)
        {
            return GetProcesses().Where(p => string.Equals(p.GetPropertyValue(property).ToString(), literal, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        // Reads the literal compared with the property and undoes WQL's backslash escapes.
        internal static string GetLiteral(string query, string property)
        {
            Match match = Regex.Match(query, property + @"\s*=\s*'((?:[^'\\]|\\.)*)'", RegexOptions.IgnoreCase);
            if (!match.Success)
            {
                throw new ArgumentException("Invalid query: " + query);
            }
            return Regex.Replace(match.Groups[1].Value, @"\\(.)", "$1");
        }
    }

    // Holds no handles, as the processes are read from /proc.
    public class ManagementObjectCollection : List<ManagementObject>, IDisposable
    {
        internal ManagementObjectCollection(IEnumerable<ManagementObject> processes) : base(processes) { }

        public void Dispose() { }
    }

    public class ManagementObjectSearcher : Component
    {
        private readonly string queryString;

        /// <summary>
        /// The scope is ignored here, as it is in ManagementEventWatcher, unlike System.Management,
        /// which connects to the given WMI namespace.
        /// </summary>
        public ManagementObjectSearcher(string scope, string queryString)
        {
            this.queryString = queryString;
        }

        // Select * From Win32_Process where Name='…' or where ProcessId = '…'.
        public ManagementObjectCollection Get()
        {
            string property = Regex.IsMatch(queryString, @"\bwhere\s+ProcessId\b", RegexOptions.IgnoreCase) ? "ProcessId" : "Name";
            return new ManagementObjectCollection(ManagementObject.GetProcesses(property, ManagementObject.GetLiteral(queryString, property)));
        }
    }

    public class EventArrivedEventArgs : EventArgs
    {
        public ManagementBaseObject NewEvent { get; internal set; }
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    // Polls every WITHIN seconds for processes of the query's name that appeared
    // (__InstanceCreationEvent) or went away (__InstanceDeletionEvent) since the last poll.
    public class ManagementEventWatcher
    {
        private readonly object pollLock = new object();
        private readonly string name;
        private readonly bool creation;
        private readonly int interval;
        private Timer pollTimer;
        private Dictionary<uint, ManagementObject> known;

        public event EventArrivedEventHandler EventArrived;

        public ManagementEventWatcher(string scope, string query)
        {
            name = ManagementObject.GetLiteral(query, @"TargetInstance\.Name");
            creation = Regex.IsMatch(query, @"\bFROM\s+__InstanceCreationEvent\b", RegexOptions.IgnoreCase);
            Match within = Regex.Match(query, @"\bWITHIN\s+(\d+)", RegexOptions.IgnoreCase);
            interval = 1000 * (within.Success ? int.Parse(within.Groups[1].Value) : 1);
        }

        public void Start()
        {
            lock (pollLock)
            {
                known = Snapshot();
                pollTimer = new Timer(Poll, null, interval, Timeout.Infinite);
            }
        }

        public void Stop()
        {
            lock (pollLock)
            {
                pollTimer?.Dispose();
                pollTimer = null;
            }
        }

        private Dictionary<uint, ManagementObject> Snapshot()
        {
            return ManagementObject.GetProcesses("Name", name).ToDictionary(p => (uint)p.GetPropertyValue("ProcessId"));
        }

        private void Poll(object state)
        {
            lock (pollLock)
            {
                if (pollTimer == null) return;

                Dictionary<uint, ManagementObject> current = Snapshot();
                Dictionary<uint, ManagementObject> from = creation ? current : known;
                Dictionary<uint, ManagementObject> to = creation ? known : current;
                known = current;
                foreach (ManagementObject process in from.Where(p => !to.ContainsKey(p.Key)).Select(p => p.Value))
                {
                    ManagementBaseObject newEvent = new ManagementBaseObject().With("TargetInstance", process);
                    EventArrived?.Invoke(this, new EventArrivedEventArgs { NewEvent = newEvent });
                }
                pollTimer.Change(interval, Timeout.Infinite);
            }
        }
    }
}
