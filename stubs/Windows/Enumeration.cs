// Stand-in for Windows.Devices.Enumeration (WinRT device enumeration of Windows): this machine
// has no device that Windows would enumerate, so no id leads to a device and a watcher, once
// started, finds nothing and completes its enumeration.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Devices.Enumeration
{
    public enum DeviceInformationKind { Unknown, DeviceInterface, DeviceContainer, Device, DeviceInterfaceClass, AssociationEndpoint, AssociationEndpointContainer, AssociationEndpointService, DevicePanel }

    public enum DeviceWatcherStatus { Created, Started, EnumerationCompleted, Stopping, Stopped, Aborted }

    public sealed class DeviceInformation
    {
        private DeviceInformation() { }

        public string Id { get; private set; }
        public string Name { get; private set; }
        public IReadOnlyDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        public static DeviceWatcher CreateWatcher(string aqsFilter) => new DeviceWatcher();

        public static DeviceWatcher CreateWatcher(string aqsFilter, IEnumerable<string> additionalProperties, DeviceInformationKind kind) => new DeviceWatcher();

        public static Task<DeviceInformation> CreateFromIdAsync(string deviceId) => Task.FromResult<DeviceInformation>(null);

        public static Task<DeviceInformation> CreateFromIdAsync(string deviceId, IEnumerable<string> additionalProperties) => Task.FromResult<DeviceInformation>(null);
    }

    public sealed class DeviceInformationUpdate
    {
        private DeviceInformationUpdate() { }

        public string Id { get; private set; }
        public IReadOnlyDictionary<string, object> Properties { get; } = new Dictionary<string, object>();
    }

    public sealed class DeviceWatcher
    {
        internal DeviceWatcher() { }

        public DeviceWatcherStatus Status { get; private set; }

        public event TypedEventHandler<DeviceWatcher, DeviceInformation> Added;
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Updated;
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Removed;
        public event TypedEventHandler<DeviceWatcher, object> EnumerationCompleted;
        public event TypedEventHandler<DeviceWatcher, object> Stopped;

        public void Start()
        {
            Status = DeviceWatcherStatus.EnumerationCompleted;
            EnumerationCompleted?.Invoke(this, null);
        }

        public void Stop()
        {
            Status = DeviceWatcherStatus.Stopped;
            Stopped?.Invoke(this, null);
        }
    }
}
