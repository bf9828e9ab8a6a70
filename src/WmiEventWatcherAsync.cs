/*
 * Wraps a ManagementEventWatcher that subscribes to a WMI event query in a namespace on the local
 * machine and forwards each arriving event to the callback given at construction. Start builds the
 * scope, connects, registers the handler and begins listening. Stop halts the watcher if Start
 * created one. Errors in Start are logged rather than thrown, so a failed start leaves no active
 * watcher.
 */
using System;
using System.Management;
using MIRIVO.Cross.Logging;

namespace MIRIVO.Bg.BiosWmiEventHandler
{
    public class WmiEventWatcherAsync
    {

        /// <summary>
        /// The defaults select the root\wmi namespace and a select-all event query; callers can
        /// override both.
        /// </summary>
        public WmiEventWatcherAsync(WmiEventProc wmiEventCallback, string nameSpace = @"root\wmi", string notificationQuery = "select * from hpqbevnt")
        {
            NameSpace = nameSpace;
            NotificationQuery = notificationQuery;
            WmiEventCallback = wmiEventCallback;
        }

        public string NameSpace { get; private set; }
        public string NotificationQuery { get; private set; }

        private ManagementEventWatcher Watcher;
        private ManagementScope Scope;

        public WmiEventProc WmiEventCallback { get; private set; }
        private void WmiEventHandler(object sender, EventArrivedEventArgs e)
        {
            // The null-conditional call drops events when no callback was supplied.
            WmiEventCallback?.Invoke(sender, e);
        }

        public void Start()
        {
            try
            {
                string machineName = "localhost";
                string path = $@"\\{machineName}\" + NameSpace;
                if (!machineName.Equals("localhost", StringComparison.OrdinalIgnoreCase))
                {
                    ConnectionOptions options = new ConnectionOptions
                    {
                        Username = "",
                        Password = "",
                        Authority = @"ntlmdomain:DOMAIN"
                    };
                    Scope = new ManagementScope(path, options);
                }
                else { Scope = new ManagementScope(path, null); }
                // Connecting before the watcher is built means a connection failure reaches the
                // catch with Watcher still null.
                Scope.Connect();
                Watcher = new ManagementEventWatcher(Scope, new EventQuery(NotificationQuery));
                Watcher.EventArrived += WmiEventHandler;
                Watcher.Start();
            }
            catch (Exception e)
            {
                BgLoggingHelper.Log($"{e}", LoggingLevel.Important);
            }
        }

        public void Stop()
        {
            // The null check covers Start failing before the watcher was assigned.
            if (Watcher != null) { Watcher.Stop(); }
        }

        public delegate void WmiEventProc(object sender, EventArrivedEventArgs e);
    }
}
