/*
 * Finds and watches Windows processes through WMI on the local root\CIMV2 namespace. Each query is
 * a WQL string with escaped literals; every Win32_Process result becomes a ProcessInformation
 * holding id, name and owner, the owner coming from a GetOwner call. Filtering by owner happens in
 * memory after each object is read. The event watchers poll each second for a named process being
 * created or deleted, query that process again by id to learn its owner, and pass the result to a
 * callback. Callers own the returned watchers and must stop them.
 */
namespace Dalrodex.DocumentOutput.Monitor
{
    using System;
    using System.Collections.Generic;
    using System.Management;
    using System.Diagnostics;
    class ProcessHandler
    {
        /// <summary>
        /// Read once when the type initializes, so every access returns the same Process object.
        /// </summary>
        private static Process _current = Process.GetCurrentProcess();

        public static Process CurrentProcess
        {
            get
            {
                return _current;
            }
        }

        public static string CurrentUsername
        {
            get
            {
                // Environment has 2 exposed properties for getting information about the current user: 
                //   - UserName 
                //   - UserDomainName 
                // UserName returns the username that started the running process, 
                // but there is no domain returned. 
                // UserDomainName only returns the domain name.
                return Environment.UserName;
            }
        }

        public static int GetOpenProcessInstancesOfDOMonitor()
        {
            // Win32_Process.Name includes the ".exe" extension and Process.ProcessName does not,
            // so it is appended to match. The count includes the calling process itself.
            string processFullname = ProcessHandler.CurrentProcess.ProcessName + ".exe";
            return GetOpenProcessInstancesByUser(processFullname, CurrentUsername);
        }

        public static int GetOpenProcessInstancesByUser(string processName, String username)
        {
            return GetProcessesFor(processName, username).Count;
        }

        /// <summary>
        /// A null username returns processes of all owners; otherwise the owner is compared after
        /// GetOwner has run for each result.
        /// </summary>
        public static List<ProcessInformation> GetProcessesFor(String processName, String username = null)
        {
            string queryString = "Select * From Win32_Process where Name='" + EscapeWql(processName) + "'";

            return ExecuteWin32ProcessQuery(queryString, username);
        }

        /// <summary>
        /// Returns null when no process has that id, for example when it has already exited.
        /// </summary>
        private static ProcessInformation GetProcessById(String processId)
        {
            string queryString = "Select * From Win32_Process where ProcessId = '" + EscapeWql(processId) + "'";
            List<ProcessInformation> processes = ExecuteWin32ProcessQuery(queryString);

            return processes.Count > 0 ? processes[0] : null;
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped, so the backslashes added for quotes
        /// are not doubled again: a\b'c becomes a\\b\'c. Null stays null.
        /// </summary>
        private static string EscapeWql(String value)
        {
            return value == null ? null : value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Each ManagementObject is turned into a ProcessInformation while it is still undisposed.
        /// The username match uses ==, so it is case-sensitive, and a process whose owner could not
        /// be read (null) is dropped whenever a username is given.
        /// </summary>
        private static List<ProcessInformation> ExecuteWin32ProcessQuery(String query, String username = null)
        {
            List<ProcessInformation> processes = new List<ProcessInformation>();

            string queryPath = @"\\.\root\CIMV2";

            // The searcher, its results and each object are disposed, as each holds WMI handles.
            using (ManagementObjectSearcher mos = new ManagementObjectSearcher(queryPath, query))
            using (ManagementObjectCollection results = mos.Get())
            {
                foreach (ManagementObject item in results)
                {
                    using (item)
                    {
                        var process = new ProcessInformation(item);
                        if (username == null || process.OwnerUsername == username)
                        {
                            processes.Add(process);
                        }
                    }
                }
            }
            return processes;
        }

        /// <summary>
        /// Passes only the current user's processes to the handler.
        /// </summary>
        public static ManagementEventWatcher WatchForProcessStart(String processName, Action<ProcessInformation> eventHandler)
        {
            return WatchForProcessEvent(processName, eventHandler, true, true);
        }
        /// <summary>
        /// Does not filter by user, because a process that has ended usually can no longer be
        /// queried for its owner.
        /// </summary>
        public static ManagementEventWatcher WatchForProcessStop(String processName, Action<ProcessInformation> eventHandler)
        {
            return WatchForProcessEvent(processName, eventHandler, false, false);
        }

        /// <summary>
        /// WITHIN 1 makes WMI poll for matching instance events every second. The watcher is
        /// already started when it is returned.
        /// </summary>
        private static ManagementEventWatcher WatchForProcessEvent(String processName, Action<ProcessInformation> eventHandler, bool start = true, bool skipEventIfNotCurrentUser = true)
        {
            string queryString = "SELECT TargetInstance" +
                                 " FROM " + (start ? "__InstanceCreationEvent" : "__InstanceDeletionEvent") +
                                 " WITHIN 1" +
                                 " WHERE TargetInstance ISA 'Win32_Process'" +
                                 " AND TargetInstance.Name = '" + EscapeWql(processName) + "'";

            string queryPath = @"\\.\root\CIMV2";

            ManagementEventWatcher watcher = new ManagementEventWatcher(queryPath, queryString);
            watcher.EventArrived += new EventArrivedEventHandler(
                delegate (object sender, EventArrivedEventArgs e) {
                    // TargetInstance is an embedded Win32_Process snapshot taken when the event
                    // fired.
                    ManagementBaseObject targetInstance = (ManagementBaseObject)e.NewEvent.Properties["TargetInstance"].Value;
                    string name = targetInstance.Properties["Name"].Value.ToString();
                    string processId = targetInstance.Properties["ProcessId"].Value.ToString();

                    // Query again to get the owner. For deletion events the process is usually
                    // gone, so the fallback built from id and name has a null owner.
                    ProcessInformation p = GetProcessById(processId);
                    if (p == null) p = new ProcessInformation(processId, name);
                    Console.WriteLine($"****** Process {(start ? "started" : "ended")}: {p}");

                    // Compared with Environment.UserName, which carries no domain.
                    if (skipEventIfNotCurrentUser && p.OwnerUsername != CurrentUsername)
                    {
                        return;
                    }

                    // Runs on the thread that raises EventArrived, not on the thread that called
                    // Watch.
                    eventHandler.Invoke(p);
                }                
            );

            watcher.Start();

            return watcher;
        }
    }

    /// <summary>
    /// Identity is the Id string alone: Equals and GetHashCode ignore name and owner. List.Contains
    /// and List.Remove rely on this.
    /// </summary>
    internal class ProcessInformation : IEquatable<ProcessInformation>
    {
        public readonly String Id;
        public readonly String Name;
        public readonly String OwnerDomain;
        public readonly String OwnerUsername;

        public ProcessInformation(String id, String name, String ownerDomain = null, String ownerUsername = null)
        {
            Id = id;
            Name = name;
            OwnerDomain = ownerDomain;
            OwnerUsername = ownerUsername;
        }

        /// <summary>
        /// Each property is read in its own try, so a failure leaves only that field null and the
        /// rest are still filled.
        /// </summary>
        public ProcessInformation(ManagementObject mo)
        {
            try
            {
                Id = ((uint)mo.GetPropertyValue("ProcessId")).ToString();
            }
            catch (Exception e)
            {
                Console.WriteLine($"[ProcessInfomration][ERROR] {e.Message}");
            }
            try
            {
                Name = (string)mo.GetPropertyValue("Name");
            }
            catch (Exception e)
            {
                Console.WriteLine($"[ProcessInfomration][ERROR] {e.Message}");
            }

            try
            {
                String[] o = new String[2];
                // GetOwner writes its out parameters into the array: index 0 is the user, index 1
                // the domain.
                mo.InvokeMethod("GetOwner", o);

                OwnerDomain = o[1];
                OwnerUsername = o[0];
            }
            catch (Exception e)
            {
                Console.WriteLine($"[ProcessInfomration][ERROR] {e.Message}");
            }
        }

        public string GetFormattedOwner()
        {
            if (OwnerDomain == null) return OwnerUsername;

            return $"{OwnerDomain}\\{OwnerUsername}";
        }

        public override bool Equals(object obj)
        {
            // If parameter is null, return false. 
            if (Object.ReferenceEquals(obj, null))
            {
                return false;
            }

            // If parameter cannot be cast to ProcessInformation return false.
            ProcessInformation p = obj as ProcessInformation;
            if (p == null)
            {
                return false;
            }

            // Return true if the fields match: 
            return this.Equals(p);
        }

        /// <summary>
        /// Parsed from Id, so processes equal by Id get the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            return int.Parse(Id);
        }

        public bool Equals(ProcessInformation other)
        {
            // If parameter is null, return false. 
            if (Object.ReferenceEquals(other, null))
            {
                return false;
            }

            return this.Id.Equals(other.Id);
        }

        public override string ToString()
        {
            return $"[ProcessInformation] Id: {Id}; Process name: {Name}; Owner: {GetFormattedOwner()}";
        }
    }
}
