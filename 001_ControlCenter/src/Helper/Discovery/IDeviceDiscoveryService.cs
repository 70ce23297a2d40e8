using System;
using System.Threading.Tasks;
using ControlCenter.Models;

namespace ControlCenter.Helper.Discovery
{
    /// <summary>
    /// A source of found accessories (DNS-SD, USB), and the service that joins them.
    /// </summary>
    public interface IDeviceDiscoveryService
    {
        event EventHandler<DeviceInfo> DeviceAdded;
        event EventHandler<DeviceInfo> DeviceRemoved;

        Frequency Frequency { get; set; }

        /// <summary>
        /// True when the discovery runs.
        /// </summary>
        Task<bool> StartAsync(DeviceDiscoveryConfiguration configuration);

        Task StopAsync();
    }
}
