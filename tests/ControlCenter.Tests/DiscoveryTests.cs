using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using ControlCenter.Helper;
using ControlCenter.Helper.Communication;
using ControlCenter.Helper.Discovery;
using ControlCenter.Helper.Utils;
using ControlCenter.Models;
using ControlCenter.ViewModels;
using Windows.Devices.Enumeration;
using Xunit;

namespace ControlCenter.Tests
{
    /// <summary>
    /// Finding accessories: the service that joins the sources, and the DNS-SD source with its
    /// ping liveness on 127.0.0.1.
    /// </summary>
    public class DiscoveryTests
    {
        public DiscoveryTests()
        {
            // The service reads and writes the saved accessory list, so the settings must be
            // started before each test.
            AccessoryTests.StartProgramSettings();
        }

        /// <summary>
        /// The list holds only the Obvoto DNS-SD type and the supported model names. The 100 ms
        /// ping interval keeps liveness checks well inside the 20-second wait of WaitForAsync. Only
        /// the DNS-SD test passes false.
        /// </summary>
        private static DeviceDiscoveryConfiguration Configuration(bool enableDiscovery = true) => new DeviceDiscoveryConfiguration
        {
            Types = new List<string> { ControlCenter.Configuration.Globals.BonjourDiscoveryTypeObvoto },
            SupportedModels = ControlCenterExtensions.GetSupportedModels().Select(m => m.Item2.ModelName).ToList(),
            PingInterval = TimeSpan.FromMilliseconds(100),
            EnableDiscovery = enableDiscovery,
        };

        /// <summary>
        /// A fresh GUID per call keeps one test's ids, or those of an earlier run, from matching
        /// another's saved entries.
        /// </summary>
        private static string NewId() => "Discovery test " + Guid.NewGuid().ToString("N");

        private static void Forget(params string[] uniqueIds)
        {
            // The list is changed under a lock on itself, as the other tests do when they change
            // it.
            lock (App.AppSettings.Application_Accessories)
            {
                // ToList copies the matches first, so removing from the list does not change the
                // sequence being enumerated.
                foreach (var device in App.AppSettings.Application_Accessories.Where(d => uniqueIds.Contains(d.UniqueID)).ToList())
                {
                    App.AppSettings.Application_Accessories.Remove(device);
                }
            }
        }

        private static async Task<DeviceInfo> WaitForAsync(ConcurrentQueue<DeviceInfo> found, string uniqueId)
        {
            // Polls every 50 ms for up to 20 seconds. On timeout it returns null, so the caller's
            // assertion fails instead of the wait hanging. Events arrive on other threads, hence
            // the concurrent queue.
            var end = DateTime.UtcNow.AddSeconds(20);
            while (DateTime.UtcNow < end)
            {
                var device = found.FirstOrDefault(d => d.UniqueID == uniqueId);
                if (device != null)
                {
                    return device;
                }
                await Task.Delay(50);
            }
            return null;
        }

        [Fact]
        public async Task ServicePassesItsSourcesEventsOnAndKeepsOneEntryPerAccessory()
        {
            // The USB source reports false on start while the DNS-SD source reports true. The
            // service's StartAsync is still expected to return true.
            var usb = new Source();
            var dnsSd = new Source { StartResult = true };
            var service = new DeviceDiscoveryService(new IDeviceDiscoveryService[] { usb, dnsSd }, new CommunicationConfig());
            var added = new List<DeviceInfo>();
            var removed = new List<DeviceInfo>();
            service.DeviceAdded += (s, d) => added.Add(d);
            service.DeviceRemoved += (s, d) => removed.Add(d);
            // The serial doubles as the USB device's UniqueID below. That is how the USB sighting
            // carries the same accessory under another id.
            string id = NewId(), serial = Guid.NewGuid().ToString("N");
            var light = new DeviceInfo { UniqueID = id, Name = "Obvoto Key Light Air 1A2B", SerialNumber = serial, IpAddress = "127.0.0.1", ServiceType = "_elg._tcp", Manufacturer = "Obvoto", DeviceType = (int)WiFiAccessoryType.KeyLightAir };
            try
            {
                Assert.True(await service.StartAsync(Configuration()));
                Assert.True(usb.IsStarted && dnsSd.IsStarted);

                dnsSd.Add(light);
                // The service passes on the very object it was given, marks it available and saves
                // it in the settings list.
                Assert.Same(light, added.Single());
                Assert.True(light.IsAvailable);
                Assert.Contains(light, App.AppSettings.Application_Accessories);

                // The same accessory by USB: the saved entry is passed on, with the USB connection.
                usb.Add(new DeviceInfo { UniqueID = serial, Name = "Obvoto Key Light Air", SerialNumber = serial, DevicePath = "/dev/hidraw-test", ServiceType = UsbDiscovery.UsbServiceType, Manufacturer = "Obvoto", DeviceType = (int)WiFiAccessoryType.KeyLightAir });
                Assert.Equal(2, added.Count);
                Assert.Same(light, added[1]);
                Assert.Equal("/dev/hidraw-test", light.DevicePath);
                Assert.Single(App.AppSettings.Application_Accessories, d => d.SerialNumber == serial);

                // Not made by a known manufacturer: not passed on.
                dnsSd.Add(new DeviceInfo { UniqueID = NewId(), Name = "Other light", IpAddress = "127.0.0.1", ServiceType = "_elg._tcp", Manufacturer = "Other", DeviceType = (int)WiFiAccessoryType.KeyLightAir });
                Assert.Equal(2, added.Count);

                // Removal is passed on with the same object, which is then marked unavailable.
                dnsSd.Remove(light);
                Assert.Same(light, removed.Single());
                Assert.False(light.IsAvailable);

                await service.StopAsync();
                Assert.False(usb.IsStarted || dnsSd.IsStarted);
                // After StopAsync a source's removal is no longer passed on, so the removed list
                // still has one entry.
                dnsSd.Remove(light);
                Assert.Single(removed);
            }
            finally
            {
                // Both ids are removed: the DNS-SD one and the serial that the USB sighting used
                // as its id.
                Forget(id, serial);
            }
        }

        [Fact]
        public async Task TwoUsbAccessoriesWithoutSerialNumberAreSavedApart()
        {
            // Only the DNS-SD flag is set here, but the single source reports success, so the
            // service starts.
            var usb = new Source { StartResult = true };
            var service = new DeviceDiscoveryService(new IDeviceDiscoveryService[] { usb }, new CommunicationConfig());
            var added = new List<DeviceInfo>();
            service.DeviceAdded += (s, d) => added.Add(d);
            string first = "/dev/hidraw-test-" + Guid.NewGuid().ToString("N"), second = "/dev/hidraw-test-" + Guid.NewGuid().ToString("N");
            // UniqueID and SerialNumber are blank, so only DevicePath tells the two devices apart.
            DeviceInfo Light(string devicePath) => new DeviceInfo { UniqueID = "", Name = "Obvoto Key Light Air", SerialNumber = "", DevicePath = devicePath, ServiceType = UsbDiscovery.UsbServiceType, Manufacturer = "Obvoto", DeviceType = (int)WiFiAccessoryType.KeyLightAir };
            try
            {
                Assert.True(await service.StartAsync(Configuration()));

                // A device that reports no serial number has a blank id: the second one is not the first.
                usb.Add(Light(first));
                usb.Add(Light(second));
                // Both are passed on in order and saved as separate entries, one per path, rather
                // than the second being merged into the first.
                Assert.Equal(new[] { first, second }, added.Select(d => d.DevicePath));
                Assert.Single(App.AppSettings.Application_Accessories, d => d.DevicePath == first);
                Assert.Single(App.AppSettings.Application_Accessories, d => d.DevicePath == second);
            }
            finally
            {
                await service.StopAsync();
                // Cleanup goes by DevicePath because these entries have blank ids that Forget
                // could not match.
                lock (App.AppSettings.Application_Accessories)
                {
                    foreach (var device in App.AppSettings.Application_Accessories.Where(d => d.DevicePath == first || d.DevicePath == second).ToList())
                    {
                        App.AppSettings.Application_Accessories.Remove(device);
                    }
                }
            }
        }

        [Fact]
        public async Task DefaultSourcesFindASavedAccessoryThatAnswersPing()
        {
            string id = NewId();
            // The accessory exists only as a saved entry with address and port. The default
            // sources are expected to report this same object and mark it available.
            var saved = new DeviceInfo { UniqueID = id, Name = "Obvoto Key Light Air 1A2B", Model = "Obvoto Key Light Air", IpAddress = "127.0.0.1:9123" };
            lock (App.AppSettings.Application_Accessories)
            {
                App.AppSettings.Application_Accessories.Add(saved);
            }
            // The parameterless constructor uses the service's built-in sources, not test sources.
            var service = new DeviceDiscoveryService();
            var added = new ConcurrentQueue<DeviceInfo>();
            service.DeviceAdded += (s, d) => added.Enqueue(d);
            try
            {
                Assert.True(await service.StartAsync(Configuration()));
                Assert.Same(saved, await WaitForAsync(added, id));
                Assert.True(saved.IsAvailable);
            }
            finally
            {
                await service.StopAsync();
                Forget(id);
            }
        }

        [Fact]
        public async Task TwoStandInsAddedByIpAddressAreFoundAsTwoAfterARestart()
        {
            // This sets up the settings and string tables that MainViewModel needs.
            AppTestSetup.InitializeApp();
            using var first = AppTestSetup.StartAccessory();
            using var second = AppTestSetup.StartAccessory();
            var viewModel = new MainViewModel();
            var addresses = new[] { "127.0.0.1:" + first.Port, "127.0.0.1:" + second.Port };
            var ids = new string[2];
            for (int i = 0; i < 2; i++)
            {
                // A failed add leaves a null id, and the waits below then fail.
                ids[i] = (await viewModel.AddDeviceByIpAsync(addresses[i]))?.UniqueID;
            }
            // The view model is stopped first, so the fresh service below finds the two
            // accessories only from what was saved.
            await viewModel.StopAsync();

            var service = new DeviceDiscoveryService();
            var added = new ConcurrentQueue<DeviceInfo>();
            service.DeviceAdded += (s, d) => added.Enqueue(d);
            try
            {
                Assert.True(await service.StartAsync(Configuration()));
                Assert.Equal(addresses[0], (await WaitForAsync(added, ids[0]))?.IpAddress);
                Assert.Equal(addresses[1], (await WaitForAsync(added, ids[1]))?.IpAddress);
                // Exactly two saved entries carry these ids. The restart did not add duplicates or
                // merge the two into one.
                Assert.Equal(2, App.AppSettings.Application_Accessories.Count(d => ids.Contains(d.UniqueID)));
            }
            finally
            {
                await service.StopAsync();
                Forget(ids);
            }
        }

        [Fact]
        public async Task DnsSdRecordIsReadFromItsTxtEntries()
        {
            var discovery = new BonjourDiscovery();
            var added = new ConcurrentQueue<DeviceInfo>();
            discovery.DeviceAdded += (s, d) => added.Enqueue(d);
            // DeviceWatcher_Added is private, so it is called by reflection with a null sender and
            // a DeviceInformation built from the property dictionary below.
            var deviceWatcherAdded = typeof(BonjourDiscovery).GetMethod("DeviceWatcher_Added", BindingFlags.Instance | BindingFlags.NonPublic);
            string name = NewId();

            void Found(string serviceName, params string[] txt) => deviceWatcherAdded.Invoke(discovery, new object[]
            {
                null,
                new DeviceInformation(name, name, new Dictionary<string, object>
                {
                    [App.PropertySystemNameNamespace.ServiceType] = serviceName,
                    [App.PropertySystemNameNamespace.IPAddresses] = new[] { "127.0.0.1", "::1" },
                    [App.PropertySystemNameNamespace.HostName] = "key-light-air-1a2b.local",
                    [App.PropertySystemNameNamespace.TxtEntry] = txt,
                }),
            });

            try
            {
                Assert.True(await discovery.StartAsync(Configuration(enableDiscovery: false)));

                // A type that no accessory type backs, and a model that is not supported.
                Found("_elg._tcp", "sn=BAD1", "manufacturer=Obvoto", "srcvers=999", "md=x");
                // This record's service type is backed by no accessory type, so it must not be
                // reported.
                Found("_other._tcp", "sn=BAD2", "model=Other Light");
                // The serial comes under an upper-case "SN" key, an unrelated "id" key is
                // included, and "pv=1=2" holds a second '='. The record must still be read.
                Found("_elg._tcp", "id=AA:BB", "SN=CW01", "manufacturer=Obvoto", "srcvers=200", "model=Obvoto Key Light Air", "pv=1=2");

                // The reported UniqueID is the record's name, a hyphen and the serial.
                var device = await WaitForAsync(added, name + "-CW01");
                Assert.NotNull(device);
                Assert.Equal(name, device.Name);
                // The first of the two addresses, the IPv4 one, is used. The host name loses its
                // ".local" suffix, and the device type is taken from the model.
                Assert.Equal("127.0.0.1", device.IpAddress);
                Assert.Equal("key-light-air-1a2b", device.HostName);
                Assert.Equal("_elg._tcp", device.ServiceType);
                Assert.Equal("Obvoto", device.Manufacturer);
                Assert.Equal("Obvoto Key Light Air", device.Model);
                Assert.Equal((int)WiFiAccessoryType.KeyLightAir, device.DeviceType);

                // The wait gives the rejected records time to show up if they were wrongly
                // reported, before the negative check.
                await Task.Delay(300);
                Assert.DoesNotContain(added, d => d.UniqueID == name + "-BAD1" || d.UniqueID == name + "-BAD2");
            }
            finally
            {
                await discovery.StopAsync();
            }
        }

        /// <summary>
        /// A discovery source that finds what a test hands it.
        /// </summary>
        private sealed class Source : IDeviceDiscoveryService
        {
            /// <summary>
            /// These events are raised only by Add and Remove, on the calling thread.
            /// </summary>
            public event EventHandler<DeviceInfo> DeviceAdded;
            public event EventHandler<DeviceInfo> DeviceRemoved;

            public Frequency Frequency { get; set; }
            /// <summary>
            /// StartAsync returns this value, while IsStarted becomes true either way.
            /// </summary>
            public bool StartResult { get; set; }
            public bool IsStarted { get; private set; }

            public Task<bool> StartAsync(DeviceDiscoveryConfiguration configuration)
            {
                IsStarted = true;
                return Task.FromResult(StartResult);
            }

            public Task StopAsync()
            {
                IsStarted = false;
                return Task.CompletedTask;
            }

            /// <summary>
            /// The event is raised on the test's thread, and the tests assert right after the call.
            /// </summary>
            public void Add(DeviceInfo deviceInfo) => DeviceAdded?.Invoke(this, deviceInfo);
            public void Remove(DeviceInfo deviceInfo) => DeviceRemoved?.Invoke(this, deviceInfo);
        }
    }
}
