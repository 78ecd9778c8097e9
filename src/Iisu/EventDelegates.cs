/*
 * Delegate types giving the listener signatures for device and system events. Each is tagged
 * through an Event attribute with a dotted name whose prefix matches its enclosing class.
 */
namespace Iisu
{
    using System.Diagnostics.CodeAnalysis;

    [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "Sub classes are utils for EventDelegates")]
    public static class EventDelegates
    {
        [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "Sub classes are utils for EventDelegates")]
        public static class Device
        {
            [Event("DEVICE.DataFrame")]
            public delegate void DataFrame(string name, uint frameId);

            [Event("DEVICE.Status")]
            public delegate void Status(string name, DeviceStatus status);
        }
     
        [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "Sub classes are utils for EventDelegates")]
        public static class System
        {
            [Event("SYSTEM.Error")]
            public delegate void Error(string name, global::Iisu.Error error, bool isFatal);

            /// <summary>
            /// parameters arrives as an untyped object array, so a listener casts each element
            /// itself.
            /// </summary>
            [Event("SYSTEM.Event")]
            public delegate void Event(string name, string eventName, object[] parameters);

        }
    }
}
