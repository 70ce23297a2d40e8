using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using ControlCenter.Configuration;
using ControlCenter.Helper.Utils;
using ControlCenter.Models;
using HidSharp;

namespace ControlCenter.Helper.Discovery
{
    /// <summary>
    /// Finds the accessories attached by USB: each HID device whose product id is the
    /// <see cref="UsbProductIdAttribute"/> of an accessory type. The list is read at start and again
    /// whenever the system's device list changes.
    /// </summary>
    public class UsbDiscovery : IDeviceDiscoveryService
    {
        public const string UsbServiceType = "_elg._usb";

        private readonly object _lock = new object();
        private readonly Dictionary<string, DeviceInfo> _devices = new Dictionary<string, DeviceInfo>(StringComparer.OrdinalIgnoreCase);
        private DeviceDiscoveryConfiguration _configuration;
        private bool _started;

        public event EventHandler<DeviceInfo> DeviceAdded;
        public event EventHandler<DeviceInfo> DeviceRemoved;

        /// <summary>
        /// The device list tells of every change itself, so the frequency changes nothing here.
        /// </summary>
        public Frequency Frequency { get; set; }

        public Task<bool> StartAsync(DeviceDiscoveryConfiguration configuration)
        {
            lock (_lock)
            {
                _configuration = configuration;
                if (!_started)
                {
                    _started = true;
                    DeviceList.Local.Changed += DeviceList_Changed;
                }
            }

            Update();
            return Task.FromResult(true);
        }

        public Task StopAsync()
        {
            lock (_lock)
            {
                if (_started)
                {
                    _started = false;
                    DeviceList.Local.Changed -= DeviceList_Changed;
                }
                _devices.Clear();
            }
            return Task.CompletedTask;
        }

        private void DeviceList_Changed(object sender, DeviceListChangedEventArgs e)
        {
            Update();
        }

        /// <summary>
        /// Raises DeviceAdded for each accessory that came and DeviceRemoved for each that went.
        /// </summary>
        private void Update()
        {
            var added = new List<DeviceInfo>();
            var removed = new List<DeviceInfo>();

            lock (_lock)
            {
                if (!_started)
                {
                    return;
                }

                var productTypes = ControlCenterExtensions.GetEnumValuesWithAttribute<WiFiAccessoryType, UsbProductIdAttribute>()
                    .ToDictionary(t => (int)t.Item2.ProductId, t => t.Item1);
                var present = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                foreach (HidDevice device in DeviceList.Local.GetHidDevices())
                {
                    if (!productTypes.TryGetValue(device.ProductID, out WiFiAccessoryType type))
                    {
                        continue;
                    }

                    present.Add(device.DevicePath);
                    if (_devices.ContainsKey(device.DevicePath))
                    {
                        continue;
                    }

                    DeviceInfo deviceInfo = CreateDeviceInfo(device, type);
                    if (deviceInfo != null)
                    {
                        _devices[device.DevicePath] = deviceInfo;
                        added.Add(deviceInfo);
                    }
                }

                foreach (string devicePath in _devices.Keys.Where(p => !present.Contains(p)).ToList())
                {
                    removed.Add(_devices[devicePath]);
                    _devices.Remove(devicePath);
                }
            }

            foreach (DeviceInfo deviceInfo in added)
            {
                Trace("Device '" + deviceInfo.Name + "' found at " + deviceInfo.DevicePath);
                DeviceAdded?.Invoke(this, deviceInfo);
            }

            foreach (DeviceInfo deviceInfo in removed)
            {
                Trace("Device '" + deviceInfo.Name + "' detached");
                // The saved entry stands for the accessory once it has been added, so that is the
                // one that goes.
                DeviceInfo saved = App.AppSettings.Application_Accessories.FirstOrDefault(d => d.HasSameDevicePath(deviceInfo.DevicePath));
                DeviceRemoved?.Invoke(this, saved ?? deviceInfo);
            }
        }

        /// <summary>
        /// Names the accessory from the strings the device reports: model and serial number, the
        /// serial number as its id. Null when the device cannot be asked.
        /// </summary>
        private DeviceInfo CreateDeviceInfo(HidDevice device, WiFiAccessoryType type)
        {
            try
            {
                string model = device.GetProductName();
                string serialNumber = device.GetSerialNumber();
                string name = ControlCenterExtensions.GenerateDeviceName(model, serialNumber);

                return new DeviceInfo
                {
                    Name = name,
                    UniqueID = ControlCenterExtensions.GenerateDeviceUniqueId(name, null, serialNumber),
                    SerialNumber = serialNumber,
                    Model = model,
                    Manufacturer = ControlCenterExtensions.ParseManufacturer(model) ?? device.GetManufacturer(),
                    DeviceType = (int)type,
                    DevicePath = device.DevicePath,
                    ServiceType = UsbServiceType,
                };
            }
            catch (Exception e)
            {
                Trace("Cannot read " + device.DevicePath + ": " + e.Message);
                return null;
            }
        }

        private void Trace(string message)
        {
            if (_configuration?.EnableLogging == true)
            {
                App.TraceLine(TraceLevel.Info, "[USB Discovery] " + message);
            }
        }
    }
}
