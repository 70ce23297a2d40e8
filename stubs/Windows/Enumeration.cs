// Stand-in for Windows.Devices.Enumeration (WinRT), the device enumeration service of Windows: a
// plain replacement with only the members ControlCenter calls. This machine has no such service, so
// a watcher starts and stops but never enumerates a device, and no device is found by its id.
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Devices.Enumeration
{
    public enum DeviceInformationKind { Unknown, DeviceInterface, DeviceContainer, Device, DeviceInterfaceClass, AssociationEndpoint, AssociationEndpointContainer, AssociationEndpointService }

    public enum DeviceWatcherStatus { Created, Started, EnumerationCompleted, Stopping, Stopped, Aborted }

    public sealed class DeviceInformation
    {
        /// <summary>
        /// Windows makes the record of what it found; here whoever has a record (a test) makes it.
        /// </summary>
        public DeviceInformation(string id, string name, IReadOnlyDictionary<string, object> properties)
        {
            Id = id;
            Name = name;
            Properties = properties;
        }

        public string Id { get; private set; }

        public string Name { get; private set; }

        public IReadOnlyDictionary<string, object> Properties { get; private set; }

        public static DeviceWatcher CreateWatcher(string aqsFilter) => new DeviceWatcher();

        public static DeviceWatcher CreateWatcher(string aqsFilter, IEnumerable<string> additionalProperties, DeviceInformationKind kind) => new DeviceWatcher();

        /// <summary>No device is known here, so the lookup yields null.</summary>
        public static Task<DeviceInformation> CreateFromIdAsync(string deviceId) => Task.FromResult<DeviceInformation>(null);
    }

    public sealed class DeviceInformationUpdate
    {
        private DeviceInformationUpdate()
        {
        }

        public string Id { get; private set; }
    }

    public sealed class DeviceWatcher
    {
        internal DeviceWatcher()
        {
        }

        public DeviceWatcherStatus Status { get; private set; } = DeviceWatcherStatus.Created;

        public event TypedEventHandler<DeviceWatcher, DeviceInformation> Added;
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Updated;
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Removed;
        public event TypedEventHandler<DeviceWatcher, object> EnumerationCompleted;
        public event TypedEventHandler<DeviceWatcher, object> Stopped;

        public void Start()
        {
            Status = DeviceWatcherStatus.Started;
        }

        public void Stop()
        {
            Status = DeviceWatcherStatus.Stopped;
            Stopped?.Invoke(this, null);
        }
    }
}
