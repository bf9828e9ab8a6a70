// Stand-in for WMI (System.Management), which does not exist off Windows: this machine has the
// namespace root\wmi, and a started watcher receives each event raised there of its query's class.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ConnectionOptions
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string Authority { get; set; }
    }

    public class ManagementScope
    {
        private const string MachineNamespace = @"root\wmi";

        /// <summary>
        /// The path is \\machine\namespace.
        /// </summary>
        public ManagementScope(string path, ConnectionOptions options)
        {
            // The options are ignored in this stub, whereas System.Management uses their
            // credentials when connecting.
            NameSpace = path.Substring(path.IndexOf('\\', 2) + 1);
        }

        internal string NameSpace { get; }

        public void Connect()
        {
            if (!NameSpace.Equals(MachineNamespace, StringComparison.OrdinalIgnoreCase))
            {
                // This stub throws InvalidOperationException, whereas System.Management throws
                // ManagementException for a namespace that does not exist.
                throw new InvalidOperationException($"Invalid namespace {NameSpace}");
            }
        }
    }

    public class EventQuery
    {
        public EventQuery(string query)
        {
            // Only the class named after "from" is kept, so in this stub a where clause filters
            // nothing, unlike WMI.
            ClassName = Regex.Match(query, @"\bfrom\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;
        }

        internal string ClassName { get; }
    }

    public class PropertyData
    {
        public object Value { get; internal set; }
    }

    public class ManagementBaseObject
    {
        internal ManagementBaseObject(string className, IDictionary<string, object> properties)
        {
            ClassName = className;
            foreach (var property in properties)
            {
                Properties[property.Key] = new PropertyData { Value = property.Value };
            }
        }

        internal string ClassName { get; }
        public Dictionary<string, PropertyData> Properties { get; } = new Dictionary<string, PropertyData>(StringComparer.OrdinalIgnoreCase);
    }

    public class EventArrivedEventArgs : EventArgs
    {
        public ManagementBaseObject NewEvent { get; internal set; }
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class ManagementEventWatcher
    {
        private static readonly List<ManagementEventWatcher> Started = new List<ManagementEventWatcher>();
        private readonly ManagementScope scope;
        private readonly EventQuery query;

        public ManagementEventWatcher(ManagementScope scope, EventQuery query)
        {
            this.scope = scope;
            this.query = query;
        }

        public event EventArrivedEventHandler EventArrived;

        public void Start()
        {
            lock (Started)
            {
                Started.Add(this);
            }
        }

        public void Stop()
        {
            lock (Started)
            {
                Started.Remove(this);
            }
        }

        /// <summary>
        /// Delivers the event to each started watcher of its namespace and class.
        /// </summary>
        internal static void Raise(string nameSpace, ManagementBaseObject newEvent)
        {
            ManagementEventWatcher[] watchers;
            lock (Started)
            {
                watchers = Started.FindAll(w => w.scope.NameSpace.Equals(nameSpace, StringComparison.OrdinalIgnoreCase)
                    && w.query.ClassName.Equals(newEvent.ClassName, StringComparison.OrdinalIgnoreCase)).ToArray();
            }
            foreach (var watcher in watchers)
            {
                watcher.EventArrived?.Invoke(watcher, new EventArrivedEventArgs { NewEvent = newEvent });
            }
        }
    }
}
