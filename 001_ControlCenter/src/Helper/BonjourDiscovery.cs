/*
 * Tracks network accessories by combining two sources: a Windows DNS-SD device watcher and the
 * accessories saved in the app settings. Both feed one candidate list, discoveredDevices. A ping
 * thread probes every candidate that has an IP address, promotes it to discoveredDevicesWiFi with
 * a DeviceAdded event once it answers, and removes it with DeviceRemoved after repeated failed
 * replies. The discovery thread runs the watcher in rounds, each ending at enumeration completion
 * or at the configured interval. Start must run first, since most members read configuration. Stop
 * cancels pings, ends both threads and clears both lists without raising events.
 */
using ControlCenter.Configuration;
using ControlCenter.Helper.Discovery;
using ControlCenter.Helper.Utils;
using ControlCenter.Models;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;

namespace ControlCenter.Helper
{
    /// <summary>
    /// The DNS-SD source of found accessories: a Windows device watcher finds the services, and a
    /// ping tells whether each found or saved accessory answers.
    /// </summary>
    public class BonjourDiscovery : IDeviceDiscoveryService
    {
        #region Variables

        /// <summary>
        /// Raised outside the discoveredDevicesWiFi lock, and only for a UniqueID not already in
        /// the found list; a repeated success just refreshes LastSeen.
        /// </summary>
        public event EventHandler<DeviceInfo> DeviceAdded;
        /// <summary>
        /// Raised from RemoveDevice or LTSeen expiry while discoveredDevicesWiFi is locked, so
        /// handlers run inside that lock.
        /// </summary>
        public event EventHandler<DeviceInfo> DeviceRemoved;

        /// <summary>
        /// In the background the rounds of discovery and ping run less often.
        /// </summary>
        public Frequency Frequency { get; set; }

        /// <summary>
        /// Set by Start and read by both threads and every handler without a null check, so
        /// AddKnownAccessory and the watcher callbacks depend on Start having run.
        /// </summary>
        private DeviceDiscoveryConfiguration configuration;
        private Thread discoveryBackgroundThread;
        /// <summary>
        /// Created by the discovery thread itself. It is reset at the start of each round and set
        /// by EnumerationCompleted or Stop, which ends that round's wait early.
        /// </summary>
        private ManualResetEvent discoveryBackgroundThreadStopEvent;
        private Thread pingBackgroundThread;
        /// <summary>
        /// Pings still in flight. Each one removes itself on completion so Stop can cancel what is
        /// left; the list is also its own lock.
        /// </summary>
        private List<Ping> pingDiscovery = new List<Ping>();
        /// <summary>
        /// Accessories confirmed by a successful ping and announced through DeviceAdded; keyed by
        /// UniqueID.
        /// </summary>
        private List<DeviceInfo> discoveredDevicesWiFi = new List<DeviceInfo>();
        /// <summary>
        /// Ping targets. They come from the app settings and from watcher results that pass
        /// IsDeviceSupported, with one entry per UniqueID.
        /// </summary>
        private List<DeviceInfo> discoveredDevices = new List<DeviceInfo>();
        private static Guid guidPlugAndPlaySpeedLightInterface = new Guid("E82A51E7-4F2D-43E6-BDBE-4E1305E5DCA2");
        private Windows.Devices.Enumeration.DeviceWatcher windowsDeviceEnumerationWatcher;
        /// <summary>
        /// Decides whether the ping thread starts, and whether the discovery thread instead expires
        /// found devices by LastSeen.
        /// </summary>
        private bool useDnsServiceDiscovery = true;

        #endregion

        public BonjourDiscovery()
        {
        }

        /// <summary>
        /// Called when the object is destroyed by the GC
        /// </summary>
        ~BonjourDiscovery()
        {
            // Runs Stop on the finalizer thread, which also detaches the handler from the settings
            // collection.
            Stop();
        }

        /// <summary>
        /// Start runs synchronously on the caller's thread; the task is already complete when
        /// returned.
        /// </summary>
        public Task<bool> StartAsync(DeviceDiscoveryConfiguration configuration) => Task.FromResult(Start(configuration));

        /// <summary>
        /// Runs the blocking Stop on the thread pool, since it joins the discovery thread.
        /// </summary>
        public Task StopAsync() => Task.Run(Stop);

        /// <summary>
        /// Start the discovery process with a given configuration
        /// </summary>
        /// <param name="configuration">The configuration to use</param>
        /// <returns>true on success; false otherwise</returns>
        public bool Start(DeviceDiscoveryConfiguration configuration)
        {
            // A null configuration leaves any running discovery untouched, because Stop is not
            // reached.
            if (configuration == null)
                return false;

            // Stop a previous discovery first
            Stop();

            // Stop just detached this handler, so it is attached exactly once however often Start
            // is called.
            App.AppSettings.Application_Accessories.CollectionChanged += Application_Accessories_CollectionChanged;

            // Copy the configuration
            this.configuration = configuration;

            // Update known accessories
            UpdateKnownAccessories();

            // Start the discovery thread if enabled
            if (configuration.EnableDiscovery)
            {
                // Without EnableDiscovery, the only candidates are the saved accessories seeded by
                // UpdateKnownAccessories.
                discoveryBackgroundThread = new Thread(DiscoveryThread);
                discoveryBackgroundThread.Start();
            }

            // Start the ping thread if enabled
            if (useDnsServiceDiscovery)
            {
                // The ping thread runs even when discovery is disabled, so saved accessories are
                // still probed.
                pingBackgroundThread = new Thread(PingThread);
                pingBackgroundThread.Start();
            }

            return true;
        }

        /// <summary>
        /// Stop the discovery process; blocking until it is fully stopped
        /// </summary>
        public void Stop()
        {
            App.AppSettings.Application_Accessories.CollectionChanged -= Application_Accessories_CollectionChanged;

            // Stop discovery thread
            if (discoveryBackgroundThreadStopEvent != null)
            {
                // Wakes a discovery thread blocked in WaitOne so it leaves its current round
                // before the abort.
                discoveryBackgroundThreadStopEvent.Set();
            }

            // Stop all pings
            lock (pingDiscovery)
            {
                foreach (Ping ping in pingDiscovery)
                {
                    try
                    {
                        // A cancelled ping completes with Cancelled set, which the completion
                        // handler ignores, so cancelling does not count as a timeout.
                        ping.SendAsyncCancel();
                    }
                    catch (InvalidOperationException)
                    {
                        // The ping has already completed (Mono throws where .NET returns)
                    }
                }
            }

            // Stop the background threads
            if (discoveryBackgroundThread != null)
            {
                discoveryBackgroundThread.Abort();
                // Join blocks until the discovery thread has ended; the ping thread below is not
                // joined.
                discoveryBackgroundThread.Join();
                discoveryBackgroundThread = null;
            }
            if (pingBackgroundThread != null)
            {
                pingBackgroundThread.Abort();
                pingBackgroundThread = null;
            }

            // Stop the device watcher
            StopDeviceDiscovery();

            // Release the stop event of the discovery thread
            if (discoveryBackgroundThreadStopEvent != null)
            {
                // Only reached if the discovery thread did not already close and null the event in
                // its own clean-up.
                discoveryBackgroundThreadStopEvent.Close();
                discoveryBackgroundThreadStopEvent = null;
            }

            // Clear all found devices
            lock (discoveredDevicesWiFi)
            {
                // Clearing raises no DeviceRemoved, so subscribers keep any devices they were told
                // about.
                discoveredDevicesWiFi.Clear();
            }

            // Clear all known devices
            lock (discoveredDevices)
            {
                discoveredDevices.Clear();
            }

            // Dispose all pings
            lock (pingDiscovery)
            {
                foreach (Ping ping in pingDiscovery)
                {
                    // Pings that completed already disposed themselves and left the list, so only
                    // pending ones remain here.
                    ping.Dispose();
                }

                pingDiscovery.Clear();
            }
        }

        /// <summary>
        /// Each loop pass is one discovery round. A fresh watcher is started, the thread waits, and
        /// the watcher is stopped, so every round re-reports all visible services to
        /// DeviceWatcher_Added.
        /// </summary>
        private void DiscoveryThread()
        {
            // Created signalled, but each round resets it before waiting, so the first wait still
            // blocks.
            discoveryBackgroundThreadStopEvent = new ManualResetEvent(true);

            // Worked example: with Interval at 30 seconds in foreground mode, WaitOne gets 30000
            // ms and returns at 30 s, or sooner when EnumerationCompleted or Stop sets the event.
            while(discoveryBackgroundThread.IsAlive)
            {
                if (configuration.EnableLogging && configuration.EnableVerboseLogging)
                    Trace.WriteLine("[Discovery] Starting device discovery");

                // Measure time
                DateTime dtStart = DateTime.Now;

                // Reset event and block while discovering
                discoveryBackgroundThreadStopEvent.Reset();

                // Start the Device discovery
                StartDeviceDiscovery(configuration.Types);

                // Wait until the enumeration is completed or the interval elapsed
                discoveryBackgroundThreadStopEvent.WaitOne((int)(Frequency == Frequency.Background ? configuration.BackgroundModeInterval : configuration.Interval).TotalMilliseconds);

                // Stop the device discovery
                StopDeviceDiscovery();

                // Calculate time span
                TimeSpan span = (DateTime.Now - dtStart);

                if (configuration.EnableLogging && configuration.EnableVerboseLogging)
                    Trace.WriteLine("[Discovery] Discovery finished (" + span.TotalSeconds + "s)");

                // Remove inactive accessories
                if (!useDnsServiceDiscovery)
                {
                    lock (discoveredDevicesWiFi)
                    {
                        // Iterates a copy so entries can be removed from the live list inside the
                        // loop.
                        foreach (DeviceInfo device in discoveredDevicesWiFi.ToList())
                        {
                            // Example: LastSeen 90 s ago with RemoveDeviceTimeout 60 s gives 90 s
                            // > 60 s, so the device is dropped and DeviceRemoved fires.
                            TimeSpan removeSpan = DateTime.Now - device.LastSeen;

                            // Remove if expired
                            if (removeSpan > configuration.RemoveDeviceTimeout)
                            {
                                discoveredDevicesWiFi.Remove(device);

                                if (configuration.EnableLogging)
                                    App.TraceLine(System.Diagnostics.TraceLevel.Info, "[Discovery] Device '" + device.Name + "' removed (" + removeSpan.TotalSeconds + "s)");

                                // Send notify event
                                DeviceRemoved?.Invoke(this, device);
                            }
                        }
                    }
                }
            }

            // Clean-up
            discoveryBackgroundThreadStopEvent.Close();
            // Close already releases the handle; the field is nulled so Stop and
            // EnumerationCompleted skip it.
            discoveryBackgroundThreadStopEvent.Dispose();
            discoveryBackgroundThreadStopEvent = null;
        }

        /// <summary>
        /// Each pass sends one asynchronous ping per candidate with an address, while holding
        /// discoveredDevices. It then sleeps for the foreground or background ping interval, so
        /// results are handled on completion callbacks rather than here.
        /// </summary>
        private void PingThread()
        {
            while (pingBackgroundThread.IsAlive)
            {
                // Iterate all discovered devices
                lock (discoveredDevices)
                {
                    // Iterate all devices
                    foreach (DeviceInfo deviceInfo in discoveredDevices)
                    {
                        // The device does not have an IP address
                        if (string.IsNullOrWhiteSpace(deviceInfo.IpAddress))
                            continue;

                        // Create a new ping object
                        Ping ping = new Ping();

                        // Process finished request
                        ping.PingCompleted += (object sender, PingCompletedEventArgs e) =>
                        {
                            // The ping deregisters and disposes itself first, so Stop never
                            // cancels or disposes an object that already finished.
                            lock (pingDiscovery)
                            {
                                pingDiscovery.Remove(ping);
                            }
                            ping.Dispose();

                            // Lock
                            lock (discoveredDevicesWiFi)
                            {
                                // Find device
                                DeviceInfo device = e.UserState as DeviceInfo;
                                // UserState is the same DeviceInfo passed to SendAsync, so the
                                // lookup matches the candidate to its found entry by UniqueID.
                                DeviceInfo wifiDevice = discoveredDevicesWiFi.FirstOrDefault(d => d.UniqueID == device.UniqueID);

                                // Ping failed
                                if (!e.Cancelled && (e.Error != null || (e.Reply != null && e.Reply.Status != IPStatus.Success)))
                                {
                                    // Already discovered?
                                    if (wifiDevice != null)
                                    {
                                        // Increment timeout counter
                                        device.PingTimeoutCounter++;

                                        // Debug log
                                        if (configuration.EnableLogging)
                                            App.TraceLine(System.Diagnostics.TraceLevel.Info, string.Format("[Discovery] {0} Ping timeout {1} of {2}", wifiDevice.Name, device.PingTimeoutCounter, configuration.PingMaxTimeouts));

                                        // Example with PingMaxTimeouts 3: three failed replies in
                                        // a row remove the device; any success in between resets
                                        // the counter to 0. Failures are counted only while the
                                        // device is in the found list.
                                        if (device.PingTimeoutCounter >= configuration.PingMaxTimeouts)
                                        {
                                            // Remove device
                                            RemoveDevice(device.UniqueID);
                                        }
                                    }
                                }
                                else if (!e.Cancelled)
                                {
                                    // Reset ping timeout counter
                                    device.PingTimeoutCounter = 0;

                                    // Add new device
                                    if (wifiDevice == null)
                                    {
                                        // Add device as an IP device
                                        AddDevice(deviceInfo);
                                    }
                                }
                            }
                        };

                        // Add to pings so Stop() can cancel the requests
                        lock(pingDiscovery)
                        {
                            // Registered before SendAsync so that a Stop racing with the send can
                            // still cancel it.
                            pingDiscovery.Add(ping);
                        }

                        // Make the ping request
                        try
                        {
                            // Example: a hand-entered "lamp:8080" fails to parse as an IP address,
                            // so it is cut to "lamp". An IPv6 literal parses and keeps its colons.
                            string ipAddress = deviceInfo.IpAddress;
                            // An address added by hand may carry ":port"; the ping goes to the host.
                            if (!IPAddress.TryParse(ipAddress, out _) && ipAddress.LastIndexOf(':') > 0)
                                ipAddress = ipAddress.Substring(0, ipAddress.LastIndexOf(':'));
                            // Passes the candidate as UserState, which the completion handler
                            // reads back.
                            ping.SendAsync(ipAddress, (int)configuration.PingTimeout.TotalMilliseconds, deviceInfo);
                        }
                        catch
                        {
                            // A send that throws, for example on an unresolvable host, removes the
                            // device at once without counting toward PingMaxTimeouts.
                            lock (pingDiscovery)
                            {
                                pingDiscovery.Remove(ping);
                            }
                            ping.Dispose();

                            // Remove device
                            RemoveDevice(deviceInfo.UniqueID);
                        }
                    }
                }

                // Wait for next ping intervall
                Thread.Sleep(Frequency == Frequency.Background ? configuration.BackgroundModePingInterval : configuration.PingInterval);
            }
        }

        /// <summary>
        /// Removes one found entry and announces it. The event is raised even if the entry was not
        /// in the list.
        /// </summary>
        private void RemoveDevice(DeviceInfo wifiAccessory)
        {
            // Lock
            lock (discoveredDevicesWiFi)
            {
                // Remove device
                discoveredDevicesWiFi.Remove(wifiAccessory);
                if (configuration.EnableLogging)
                    App.TraceLine(System.Diagnostics.TraceLevel.Info, "[Discovery] Device '" + wifiAccessory.Name + "' removed (not seen)");

                // Send notify event
                DeviceRemoved?.Invoke(this, wifiAccessory);
            }
        }


        /// <summary>
        /// Searches a copy by UniqueID and removes only the first match; an unknown ID does
        /// nothing. Callers such as PingThread and UpdateKnownAccessories hold discoveredDevices
        /// first, so the lock order is discoveredDevices then discoveredDevicesWiFi.
        /// </summary>
        private void RemoveDevice(string uniqueID)
        {
            // Lock
            lock (discoveredDevicesWiFi)
            {
                // Remove device
                foreach (DeviceInfo device in discoveredDevicesWiFi.ToList())
                {
                    if (device.UniqueID == uniqueID)
                    {
                        RemoveDevice(device);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Turns one watcher result into a DeviceInfo from the requested properties. Only supported
        /// results become ping candidates; nothing is announced until a ping succeeds.
        /// </summary>
        private void DeviceWatcher_Added(DeviceWatcher sender, DeviceInformation args)
        {
            // Add a new device
            DeviceInfo deviceInfo = new DeviceInfo();

            // Results without properties are dropped before any field is set.
            if (args.Properties == null)
                return;

            // Name
            deviceInfo.Name = args.Name;

            // Service Name
            if(args.Properties.ContainsKey(App.PropertySystemNameNamespace.ServiceType))
                deviceInfo.ServiceType = Convert.ToString(args.Properties[App.PropertySystemNameNamespace.ServiceType]);

            // First IP Address
            string IPAddress = "";
            // Only a non-empty string array counts. The first address wins, and it is also the
            // address later pinged.
            if (args.Properties.ContainsKey(App.PropertySystemNameNamespace.IPAddresses)
                && args.Properties[App.PropertySystemNameNamespace.IPAddresses] is string[] iPAddresses
                && iPAddresses.Length > 0)
            {
                // Use first array value
                IPAddress = iPAddresses[0];
                deviceInfo.IpAddress = IPAddress;
            }

            // Host Name
            if (args.Properties.ContainsKey(App.PropertySystemNameNamespace.HostName))
            {
                // Set Hostname
                deviceInfo.HostName = Convert.ToString(args.Properties[App.PropertySystemNameNamespace.HostName]);
                // Strips the configured local-domain suffix so HostName holds the bare name.
                deviceInfo.HostName = deviceInfo.HostName.Replace(App.PropertySystemNameNamespace.anyDotLocalSuffix, "");

                // Extract DNS suffix from IP address
                if (!String.IsNullOrEmpty(IPAddress))
                {
                    // The suffix lookup runs only when both a host name and an address were found.
                    string suffix = GetDnsSuffix(IPAddress);
                    if (!string.IsNullOrWhiteSpace(suffix))
                    {
                        deviceInfo.DNSSuffix = suffix;
                    }
                }
            }

            // Serve-Path txt entries
            if (args.Properties.ContainsKey(App.PropertySystemNameNamespace.TxtEntry))
            {
                if (args.Properties[App.PropertySystemNameNamespace.TxtEntry] is string[] txtEntries)
                {
                    foreach (string entry in txtEntries)
                    {
                        // Split key-value pairs
                        string[] keyValue = entry.Split('=');
                        // Entries whose value itself contains '=' split into more than two parts
                        // and are skipped.
                        if (keyValue != null && keyValue.Length == 2)
                        {
                            if (keyValue[0].ToLower() == "serialnumber" ||
                                keyValue[0].ToLower() == "sn"
                                )
                            {
                                string SerialNumber = keyValue[1];
                                // Example: Name "Lamp" with sn=A1 gives UniqueID "Lamp-A1". Key
                                // matching ignores case.
                                deviceInfo.UniqueID = $"{deviceInfo.Name}-{SerialNumber}";
                            }
                            else if (keyValue[0].ToLower() == "manufacturer")
                            {
                                deviceInfo.Manufacturer = keyValue[1];
                            }
                            else if (keyValue[0].ToLower() == "srcvers")
                            {
                                // A non-numeric srcvers leaves 0, which triggers the model-based
                                // device type fallback below.
                                Int32.TryParse(keyValue[1], out int firmwareRevision);
                                deviceInfo.DeviceType = firmwareRevision;
                            }
                            else if (keyValue[0].ToLower() == "model")
                            {
                                deviceInfo.Model = keyValue[1];
                            }
                        }
                    }
                }
            }

            // Device type fallback
            if (deviceInfo.DeviceType == 0)
            {
                // Provide the device type by model enum
                deviceInfo.DeviceType = (int)deviceInfo.Model.AccessoryModelToType();
            }

            // Check device support
            if (IsDeviceSupported(deviceInfo))
            {
                // Add the device
                AddKnownAccessory(deviceInfo);
            }
        }

        /// <summary>
        /// Watcher removals and updates change nothing. Accessories leave only through failed
        /// pings, settings changes, expiry or Stop.
        /// </summary>
        private void DeviceWatcher_Removed(DeviceWatcher sender, DeviceInformationUpdate args)
        {
        }

        private void DeviceWatcher_Updated(DeviceWatcher sender, DeviceInformationUpdate args)
        {
        }
        /// <summary>
        /// Setting the event ends the discovery thread's wait, so a round lasts only as long as the
        /// enumeration when that finishes before the interval.
        /// </summary>
        private void DeviceWatcher_EnumerationCompleted(DeviceWatcher sender, object args)
        {
            // Send the discovery event
            if (discoveryBackgroundThreadStopEvent != null)
            {
                discoveryBackgroundThreadStopEvent.Set();
            }

        }
        private void DeviceWatcher_Stopped(DeviceWatcher sender, object args)
        {
        }

        /// <summary>
        /// Locks the settings collection before discoveredDevices, so code that holds
        /// discoveredDevices must not wait on this collection.
        /// </summary>
        private void Application_Accessories_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Filter Update
            lock (App.AppSettings.Application_Accessories)
            {
                UpdateKnownAccessories();
            }
        }

        /// <summary>
        /// Builds an AQS filter for association endpoints with the fixed interface class GUID.
        /// Example: types "_a._tcp" and "_b._tcp" append " AND
        /// (System.Devices.Dnssd.ServiceName:~~\"_a._tcp\" OR
        /// System.Devices.Dnssd.ServiceName:~~\"_b._tcp\")", where ~~ is a contains match.
        /// </summary>
        private void StartDeviceDiscovery(List<string> types)
        {
            // Stop the previous discovery first
            StopDeviceDiscovery();

            // Build filter argument
            string deviceFilter;

            deviceFilter = $"System.Devices.DevObjectType:={(int)DeviceInformationKind.AssociationEndpoint} AND System.Devices.InterfaceClassGuid:=\"{guidPlugAndPlaySpeedLightInterface}\"";

            // A null or empty type list adds no service-name clause, so every service matching the
            // GUID is reported.
            if (types != null && types.Count > 0)
            {
                bool first = true;

                // DiscoveryTypes was specified; add "OR" clause
                deviceFilter += " AND (";

                // Filter by known types as well because of overlay networks sending services
                foreach (string type in types)
                {
                    if (!first)
                        deviceFilter += " OR ";

                    deviceFilter += "System.Devices.Dnssd.ServiceName:~~\"" + type + "\"";
                    first = false;
                }

                deviceFilter += ")";
            }

            // Create the watcher
            windowsDeviceEnumerationWatcher = DeviceInformation.CreateWatcher(deviceFilter, new[]
            {
                App.PropertySystemNameNamespace.HostName,
                App.PropertySystemNameNamespace.ServiceType,
                App.PropertySystemNameNamespace.TxtEntry,
                App.PropertySystemNameNamespace.IPAddresses,
                App.PropertySystemNameNamespace.IsEnabled,
            }, DeviceInformationKind.AssociationEndpointService);

            // Device appeared
            windowsDeviceEnumerationWatcher.Added += DeviceWatcher_Added;

            // Device disappeared
            windowsDeviceEnumerationWatcher.Removed += DeviceWatcher_Removed;

            windowsDeviceEnumerationWatcher.Updated += DeviceWatcher_Updated;

            // Send the discovery event if we are finished
            windowsDeviceEnumerationWatcher.EnumerationCompleted += DeviceWatcher_EnumerationCompleted;

            // Watcher stopped
            windowsDeviceEnumerationWatcher.Stopped += DeviceWatcher_Stopped;

            // Start the watcher
            windowsDeviceEnumerationWatcher.Start();
        }

        private void StopDeviceDiscovery()
        {
            // Stop the watcher
            if (windowsDeviceEnumerationWatcher != null)
            {
                // DeviceWatcher.Stop is valid only in these two states; in any other state the
                // watcher is just dropped.
                if (windowsDeviceEnumerationWatcher.Status == DeviceWatcherStatus.Started
                    || windowsDeviceEnumerationWatcher.Status == DeviceWatcherStatus.EnumerationCompleted)
                {
                    windowsDeviceEnumerationWatcher.Stop();
                }
                // The handlers stay attached to the old watcher; only the reference is released.
                windowsDeviceEnumerationWatcher = null;
            }
        }

        /// <summary>
        /// Check if the device is valid and supported.
        /// </summary>
        /// <param name="deviceInfo"></param>
        /// <returns></returns>
        private bool IsDeviceSupported(DeviceInfo deviceInfo)
        {
            // Called both from DeviceWatcher_Added and again by AddDevice before a device is
            // announced.
            if (deviceInfo == null)
                return false;

            // Validate device entry
            if (string.IsNullOrWhiteSpace(deviceInfo.IpAddress))
                return false;

            // Validate DeviceType
            if (deviceInfo.ServiceType == Globals.BonjourDiscoveryTypeObvoto)
            {
                // For this service type, only the two accepted manufacturer names pass, and then
                // the device type must also be valid.
                if (deviceInfo.Manufacturer != "Obvoto" && deviceInfo.Manufacturer != "Corsair")
                    return false;

                else if (!deviceInfo.HasValidDeviceType())
                    return false;
            }
            else if (string.IsNullOrEmpty(deviceInfo.Model))
            {
                // Other service types need a model, and this check comes before the substring
                // test.
                return false;
            }
            else
            {
                // Substring match: model "X200 Pro" passes with "X200" in SupportedModels. An
                // empty SupportedModels rejects every such device.
                if (!configuration.SupportedModels.Any(s => deviceInfo.Model.Contains(s)))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Adds a new device to discovered devices list.
        /// </summary>
        /// <param name="deviceInfo"></param>
        /// <returns></returns>
        private bool AddDevice(DeviceInfo deviceInfo)
        {
            // Requires a name, a UniqueID and an address, then reruns the support check, so a
            // saved accessory without a UniqueID is never announced.
            if (deviceInfo == null)
                return false;

            // Validate device entry
            if (string.IsNullOrWhiteSpace(deviceInfo.Name))
                return false;
            if (string.IsNullOrWhiteSpace(deviceInfo.UniqueID))
                return false;
            if (string.IsNullOrWhiteSpace(deviceInfo.IpAddress))
                return false;

            if (!IsDeviceSupported(deviceInfo))
                return false;

            // Lock
            lock (discoveredDevicesWiFi)
            {
                // Find matching device
                DeviceInfo knownDevice = discoveredDevicesWiFi.Find((DeviceInfo d) => {
                    return d.UniqueID == deviceInfo.UniqueID;
                });

                // Used only for log text; the user-defined name takes precedence.
                string displayName = !string.IsNullOrEmpty(deviceInfo.UserDefinedName) ? deviceInfo.UserDefinedName : deviceInfo.Name;

                // Device already known?
                if (knownDevice != null)
                {
                    // Update device
                    knownDevice.LastSeen = DateTime.Now;

                    if (configuration.EnableLogging && configuration.EnableVerboseLogging)
                        Trace.WriteLine("[Discovery] Device '" + displayName + "' updated (already known)");
                    // A known device returns true without another DeviceAdded.
                    return true;
                }

                // LastSeen is stamped here and refreshed on each repeated success, which is what
                // the expiry in DiscoveryThread measures.
                deviceInfo.LastSeen = DateTime.Now;
                discoveredDevicesWiFi.Add(deviceInfo);

                if (configuration.EnableLogging)
                    App.TraceLine(System.Diagnostics.TraceLevel.Info, "[Discovery] Device '" + displayName + "' found (new device)");
            }

            // Send notify event
            DeviceAdded?.Invoke(this, deviceInfo);

            return true;
        }

        /// <summary>
        /// Append the accessories from the app settings to the known devices.
        /// </summary>
        private void UpdateKnownAccessories()
        {
            // Lock
            lock (discoveredDevices)
            {
                // Remove not more needed accessories
                foreach (DeviceInfo device in discoveredDevices)
                {
                    // A candidate is dropped from the found list when it is no longer saved, or
                    // when its saved copy has lost its address.
                    var addedDevice = App.AppSettings.Application_Accessories.FirstOrDefault(d => d.UniqueID == device.UniqueID);
                    if (addedDevice == null || string.IsNullOrWhiteSpace(addedDevice.IpAddress))
                    {
                        // Enumerating discoveredDevices while RemoveDevice touches only
                        // discoveredDevicesWiFi keeps this loop valid.
                        RemoveDevice(device.UniqueID);
                    }
                }

                // Remove all known devices (required if a device is changed/removed)
                discoveredDevices.Clear();

                // Append the accessories from the app settings
                foreach (DeviceInfo newDevice in App.AppSettings.Application_Accessories.ToList())
                {
                    // Add
                    AddKnownAccessory(newDevice);
                }
            }
        }

        /// <summary>
        /// Add a device to the discovery routine.
        /// </summary>
        /// <param name="deviceInfo">The device information to add.</param>
        /// <returns>True if a new device was added or its IP address was updated; false if the device was already known unchanged.</returns>
        public bool AddKnownAccessory(DeviceInfo deviceInfo)
        {
            // Access the variable
            lock (discoveredDevices)
            {
                // Check if the entry is already known
                foreach (DeviceInfo knownDevice in discoveredDevices)
                {
                    // Check identifier
                    if (knownDevice.UniqueID == deviceInfo.UniqueID)
                    {
                        // Check IP
                        if (deviceInfo.IpAddress != knownDevice.IpAddress)
                        {
                            // Update IP
                            knownDevice.IpAddress = deviceInfo.IpAddress;

                            // Logging
                            if (configuration.EnableLogging)
                                App.TraceLine(System.Diagnostics.TraceLevel.Info, string.Format("[Discovery] Adding/Updating known device '{0}' with IP address '{1}'", knownDevice.HostName, knownDevice.IpAddress));

                            // Returns true only when the address changed. The existing entry is
                            // updated in place and other fields from the new object are ignored.
                            return true;
                        }

                        // Same UniqueID and same address returns false, so duplicate saved entries
                        // or repeated watcher results add nothing.
                        return false;
                    }
                }

                // Add
                discoveredDevices.Add(deviceInfo);

                // Build potential hostname
                string hostname = deviceInfo.HostName;
                // Example: HostName "lamp" with DNSSuffix "corp" logs "lamp.corp". The name is
                // built only for this log line.
                string ipAddress = deviceInfo.IpAddress;

                // Append DNS suffix
                if (!string.IsNullOrWhiteSpace(deviceInfo.DNSSuffix))
                {
                    hostname += "." + deviceInfo.DNSSuffix;
                }

                // Logging
                if (configuration.EnableLogging)
                    App.TraceLine(System.Diagnostics.TraceLevel.Info, string.Format("[Discovery] Adding/Updating known device '{0}' with IP address '{1}'", hostname, ipAddress));
            }

            // A new entry is pinged on the next ping pass, not immediately.
            return true;
        }

        /// <summary>
        /// Extract the dns suffix from an ip address.
        /// </summary>
        /// <param name="ipAddress">the targeted ip address</param>
        /// <returns>The DNS suffic</returns>
        public static string GetDnsSuffix(string ipAddress)
        {
            // A null return means no suffix, which DeviceWatcher_Added treats as leaving DNSSuffix
            // unset.
            if (string.IsNullOrWhiteSpace(ipAddress))
                return null;

            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();

            for (var i = 0; i < interfaces.Length; i++)
            {
                IPInterfaceProperties properties = interfaces[i].GetIPProperties();

                // Only interfaces that have a DNS suffix are considered, and the first matching
                // interface decides.
                if (properties != null && !string.IsNullOrWhiteSpace(properties.DnsSuffix))
                {
                    string ipv4Subnet = "";
                    foreach (var unicast in properties.UnicastAddresses)
                    {
                        if (unicast.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            // Takes the mask of the first IPv4 unicast address; an interface with
                            // only IPv6 addresses is skipped.
                            ipv4Subnet = unicast.IPv4Mask.ToString();
                            break;
                        }
                    }

                    if (!string.IsNullOrEmpty(ipv4Subnet) && properties.DhcpServerAddresses.Count > 0)
                    {
                        if (IsAddressOnSubnet(ipAddress, properties.DhcpServerAddresses[0].ToString(), ipv4Subnet))
                        {
                            return properties.DnsSuffix;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Compares the first four bytes of both addresses under the mask. Any parse failure yields
        /// false instead of an exception.
        /// </summary>
        private static bool IsAddressOnSubnet(string address, string subnet, string mask)
        {
            try
            {
                IPAddress addressIp = IPAddress.Parse(address);
                IPAddress subnetIp = IPAddress.Parse(subnet);
                IPAddress maskIp = IPAddress.Parse(mask);
                byte[] addressBytes = addressIp.GetAddressBytes();
                byte[] maskBytes = maskIp.GetAddressBytes();
                byte[] subnetBytes = subnetIp.GetAddressBytes();

                return (subnetBytes[0] & maskBytes[0]) == (addressBytes[0] & maskBytes[0])
                    && (subnetBytes[1] & maskBytes[1]) == (addressBytes[1] & maskBytes[1])
                    && (subnetBytes[2] & maskBytes[2]) == (addressBytes[2] & maskBytes[2])
                    && (subnetBytes[3] & maskBytes[3]) == (addressBytes[3] & maskBytes[3]);
            }
            catch
            {
                // A malformed address string, such as one still carrying ":port", lands here.
                return false;
            }
        }
    }
}
