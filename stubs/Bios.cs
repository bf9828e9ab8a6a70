// Stand-in for the notebook's BIOS (a device): raises its hpqbevnt events in root\wmi and holds
// the notebook's current shape.
using System.Collections.Generic;
using System.Management;

namespace Stubs
{
    public static class Bios
    {
        private const int TransformEvent = 0x24;

        /// <summary>
        /// The current shape, numbered as MIRIVO.Cross.SystemControl.Edna.NotebookShape.
        /// </summary>
        public static int Shape { get; private set; } = 1;

        /// <summary>
        /// A transform event first takes its data as the new shape, as the hinge moved.
        /// </summary>
        public static void RaiseEvent(int eventId, int eventData)
        {
            if (eventId == TransformEvent)
            {
                Shape = eventData;
            }
            var properties = new Dictionary<string, object> { ["EventId"] = eventId, ["EventData"] = eventData };
            ManagementEventWatcher.Raise(@"root\wmi", new ManagementBaseObject("hpqbevnt", properties));
        }
    }
}
