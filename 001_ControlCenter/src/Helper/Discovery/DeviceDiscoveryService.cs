/*
 * Merges several discovery sources into one stream of accessory events. StartAsync subscribes to
 * each source's add and remove events and starts the sources in array order; StopAsync detaches
 * and stops them in the same order. An added device that passes the model filter is matched
 * against the persisted accessory list in app settings: matches are merged, refreshed and saved
 * only when something changed, and anything else is appended as new. A removal only marks a known
 * entry unavailable. StartAsync must run before any handler fires, since the handlers and
 * TraceLine read the configuration it stores.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using ControlCenter.Helper.Communication;
using ControlCenter.Helper.Utils;
using ControlCenter.Models;

namespace ControlCenter.Helper.Discovery
{
    public class DeviceDiscoveryService : IDeviceDiscoveryService
    {
        /// <summary>
        /// Serializes reads and edits of App.AppSettings.Application_Accessories across the add and
        /// remove handlers.
        /// </summary>
        private readonly object _lock = new object();
        private readonly ICommunicationConfig _communicationConfig;
        private readonly IDeviceDiscoveryService[] _services;
        /// <summary>
        /// Null until StartAsync assigns it.
        /// </summary>
        private DeviceDiscoveryConfiguration _configuration;

        public DeviceDiscoveryService(IDeviceDiscoveryService[] discoveryServices, ICommunicationConfig communicationConfig)
        {
            _services = discoveryServices;
            _communicationConfig = communicationConfig;
        }

        /// <summary>
        /// Default wiring: a USB source, then a Bonjour source, with the singleton communication
        /// config.
        /// </summary>
        public DeviceDiscoveryService() : this(new IDeviceDiscoveryService[] { new UsbDiscovery(), new BonjourDiscovery() }, CommunicationConfig.Instance.Value)
        {
        }

        public event EventHandler<DeviceInfo> DeviceAdded;
        public event EventHandler<DeviceInfo> DeviceRemoved;

        /// <summary>
        /// Stored on the shared communication config, not here; OnFrequencyChanged forwards that
        /// config's change event to every source.
        /// </summary>
        public Frequency Frequency
        {
            get => _communicationConfig.Frequency;
            set => _communicationConfig.Frequency = value;
        }

        public async Task<bool> StartAsync(DeviceDiscoveryConfiguration configuration)
        {
            _communicationConfig.FrequencyChanged += OnFrequencyChanged;
            _configuration = configuration;
            var anyStarted = false;

            // Each source is awaited before the next starts, so a source that returns false does
            // not keep later ones from starting.
            foreach (var discoveryService in _services)
            {
                discoveryService.DeviceAdded += OnDeviceAdded;
                discoveryService.DeviceRemoved += OnDeviceRemoved;

                var started = await discoveryService.StartAsync(configuration);
                // True if at least one source started, e.g. USB false and Bonjour true gives true.
                anyStarted = anyStarted || started;

                TraceLine(TraceLevel.Verbose, discoveryService.GetType().Name + ": Started discovery");
            }
            return anyStarted;
        }

        public async Task StopAsync()
        {
            // Each source is detached before it is stopped, so events it raises while stopping no
            // longer reach these handlers.
            _communicationConfig.FrequencyChanged -= OnFrequencyChanged;
            foreach (var discoveryService in _services)
            {
                discoveryService.DeviceAdded -= OnDeviceAdded;
                discoveryService.DeviceRemoved -= OnDeviceRemoved;

                await discoveryService.StopAsync();

                TraceLine(TraceLevel.Verbose, discoveryService.GetType().Name + ": Stopped discovery");
            }
        }

        private void OnDeviceAdded(object sender, DeviceInfo deviceInfo)
        {
            // Check whether device is supported
            if (!deviceInfo.IsSupported(_configuration.SupportedModels))
            {
                return;
            }

            // Check whether device is already in cache
            lock (_lock)
            {
                // An entry matches on shared connection identity or shared persistent identity;
                // more than one match means duplicate entries in settings.
                var existingArray = App.AppSettings.Application_Accessories
                    .Where(existingDevice => existingDevice.HasSameConnectionIdentity(deviceInfo, true) ||
                                             existingDevice.HasSamePersistentIdentity(deviceInfo))
                    .ToArray();

                if (existingArray.Length > 0)
                {
                    // Keeps the preferred persisted match, else the first in list order. Every
                    // other match is a duplicate that is merged into it and removed, which alone
                    // forces a save.
                    var existingDevice = existingArray.FindPreferredPersistedMatch(deviceInfo) ?? existingArray[0];
                    var duplicates = existingArray.Where(d => !ReferenceEquals(d, existingDevice)).ToArray();
                    var needsSave = duplicates.Length > 0;

                    foreach (var duplicate in duplicates)
                    {
                        TraceLine(TraceLevel.Info, sender.GetType().Name + ": Merging settings entry '" + duplicate.UniqueID + "' (serial: " + duplicate.SerialNumber + ") into '" + existingDevice.UniqueID + "' (serial: " + existingDevice.SerialNumber + ")");
                        MergeDuplicateDeviceInfo(existingDevice, duplicate);
                        App.AppSettings.Application_Accessories.Remove(duplicate);
                    }

                    // The stored entry takes over the discovered unique ID, so later lookups by
                    // that ID find it.
                    if (existingDevice.ShouldMigrateUniqueId(deviceInfo))
                    {
                        TraceLine(TraceLevel.Info, sender.GetType().Name + ": Migrating unique ID '" + existingDevice.UniqueID + "' to '" + deviceInfo.UniqueID + "'");
                        existingDevice.UniqueID = deviceInfo.UniqueID;
                        needsSave = true;
                    }

                    // The update runs on every rediscovery so connection fields stay current; |=
                    // keeps needsSave true once an earlier step set it.
                    needsSave |= UpdateExistingDevice(existingDevice, deviceInfo);

                    if (needsSave)
                    {
                        App.AppSettings.SaveSettings();
                    }

                    // Subscribers receive the stored instance, which carries the user's settings,
                    // not the discovered one; no "added" trace is written on this path.
                    DeviceAdded?.Invoke(this, existingDevice);
                    return;
                }

                // A device seen for the first time is marked available and appended; its trace and
                // event follow outside the lock.
                deviceInfo.IsAvailable = true;
                App.AppSettings.Application_Accessories.Add(deviceInfo);
            }

            TraceLine(TraceLevel.Info, sender.GetType().Name + ": Device '" + deviceInfo.Name + "' added");
            DeviceAdded?.Invoke(this, deviceInfo);
        }

        private void OnDeviceRemoved(object sender, DeviceInfo deviceInfo)
        {
            lock (_lock)
            {
                // Uses the list's Contains, so the removed instance must compare equal to a stored
                // entry or the removal is ignored.
                if (!App.AppSettings.Application_Accessories.Contains(deviceInfo))
                {
                    return;
                }
            }

            // The entry stays in the list; when it is found again, UpdateExistingDevice sees
            // IsAvailable false and reports a change.
            deviceInfo.IsAvailable = false;
            TraceLine(TraceLevel.Info, sender.GetType().Name + ": Device '" + deviceInfo.Name + "' removed");
            DeviceRemoved?.Invoke(this, deviceInfo);
        }

        private void TraceLine(TraceLevel traceLevel, string message)
        {
            // With logging off, every message is dropped; turning off only verbose logging drops
            // Verbose messages but still passes Info.
            if (!_configuration.EnableLogging)
            {
                return;
            }

            if (!_configuration.EnableVerboseLogging && traceLevel == TraceLevel.Verbose)
            {
                return;
            }

            App.TraceLine(traceLevel, message);
        }

        /// <summary>
        /// Connection fields are always overwritten; descriptive fields change only when the
        /// discovered value is meaningful. Returns true if anything differed, e.g. a changed
        /// IpAddress alone returns true.
        /// </summary>
        private static bool UpdateExistingDevice(DeviceInfo existingDevice, DeviceInfo discoveredDevice)
        {
            var changed = !existingDevice.IsAvailable ||
                          existingDevice.IpAddress != discoveredDevice.IpAddress ||
                          existingDevice.HostName != discoveredDevice.HostName ||
                          existingDevice.DevicePath != discoveredDevice.DevicePath ||
                          existingDevice.ServiceType != discoveredDevice.ServiceType;

            existingDevice.IsAvailable = true;
            existingDevice.IpAddress = discoveredDevice.IpAddress;
            existingDevice.HostName = discoveredDevice.HostName;
            existingDevice.DevicePath = discoveredDevice.DevicePath;
            existingDevice.ServiceType = discoveredDevice.ServiceType;

            // A placeholder ID is replaced only by a non-blank, non-placeholder discovered ID; a
            // real stored ID is left alone here.
            if (existingDevice.UniqueID == Configuration.Globals.AddIpPlaceholderDeviceID &&
                !string.IsNullOrWhiteSpace(discoveredDevice.UniqueID) &&
                discoveredDevice.UniqueID != Configuration.Globals.AddIpPlaceholderDeviceID)
            {
                existingDevice.UniqueID = discoveredDevice.UniqueID;
                changed = true;
            }

            // Fills the name only when the stored name is blank or the placeholder, so a real
            // stored name is never overwritten.
            if ((string.IsNullOrWhiteSpace(existingDevice.Name) || existingDevice.Name == Configuration.Globals.AddIpPlaceholderDeviceName) &&
                !string.IsNullOrWhiteSpace(discoveredDevice.Name) &&
                discoveredDevice.Name != Configuration.Globals.AddIpPlaceholderDeviceName)
            {
                existingDevice.Name = discoveredDevice.Name;
                changed = true;
            }

            // A DeviceType of zero or less counts as unknown and never overwrites a stored value.
            if (discoveredDevice.DeviceType > 0 && existingDevice.DeviceType != discoveredDevice.DeviceType)
            {
                existingDevice.DeviceType = discoveredDevice.DeviceType;
                changed = true;
            }

            // An empty discovered Model, Manufacturer or SerialNumber never clears the stored
            // value.
            if (!string.IsNullOrEmpty(discoveredDevice.Model) && existingDevice.Model != discoveredDevice.Model)
            {
                existingDevice.Model = discoveredDevice.Model;
                changed = true;
            }

            if (!string.IsNullOrEmpty(discoveredDevice.Manufacturer) && existingDevice.Manufacturer != discoveredDevice.Manufacturer)
            {
                existingDevice.Manufacturer = discoveredDevice.Manufacturer;
                changed = true;
            }

            if (!string.IsNullOrEmpty(discoveredDevice.SerialNumber) && existingDevice.SerialNumber != discoveredDevice.SerialNumber)
            {
                existingDevice.SerialNumber = discoveredDevice.SerialNumber;
                changed = true;
            }

            return changed;
        }

        /// <summary>
        /// Copies a duplicate's value only into blank or unknown target fields, so the target's own
        /// values win. IsHidden only moves toward true: if either entry is hidden, the result is
        /// hidden.
        /// </summary>
        private static void MergeDuplicateDeviceInfo(DeviceInfo target, DeviceInfo duplicate)
        {
            if (string.IsNullOrWhiteSpace(target.UserDefinedName) && !string.IsNullOrWhiteSpace(duplicate.UserDefinedName))
                target.UserDefinedName = duplicate.UserDefinedName;
            if (string.IsNullOrWhiteSpace(target.SerialNumber) && !string.IsNullOrWhiteSpace(duplicate.SerialNumber))
                target.SerialNumber = duplicate.SerialNumber;
            if (string.IsNullOrWhiteSpace(target.Model) && !string.IsNullOrWhiteSpace(duplicate.Model))
                target.Model = duplicate.Model;
            if (string.IsNullOrWhiteSpace(target.Manufacturer) && !string.IsNullOrWhiteSpace(duplicate.Manufacturer))
                target.Manufacturer = duplicate.Manufacturer;
            if (target.DeviceType <= 0 && duplicate.DeviceType > 0)
                target.DeviceType = duplicate.DeviceType;
            if (!target.IsHidden && duplicate.IsHidden)
                target.IsHidden = true;
        }

        private void OnFrequencyChanged(object sender, Frequency e)
        {
            // Pushes the new frequency to every wrapped source.
            _services.ForEach(d => d.Frequency = e);
        }
    }
}
