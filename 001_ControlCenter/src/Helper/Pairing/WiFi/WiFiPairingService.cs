/*
 * Pairs access-point accessories in a fixed sequence and tracks the adapter's connection state
 * throughout. Discovery runs a background loop that scans every WLAN interface and keeps
 * DiscoveredDevices in step with the accessories whose beacons carry a recognised WAC element. A
 * pairing is PrepareForPairingAsync (stop discovery, join the accessory's open access point, scan
 * the other networks) followed by CompletePairingAsync, which PUTs the chosen network to the
 * accessory and then waits for its access point to vanish. ConnectToDeviceAsync sets the pairing
 * interface, the home profile name and the accessory address, and ReturnToHomeNetworkAsync clears
 * all three together. ReturnToHomeNetworkAsync also lowers the static count behind
 * IsWiFiPairingInProgress.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ControlCenter.Configuration;
using ControlCenter.Helper.Discovery;
using ControlCenter.Helper.Utils;
using ControlCenter.Models;
using NativeWifi;
using NativeWifi.Wlan;
using Newtonsoft.Json;

namespace ControlCenter.Helper.Pairing.WiFi
{
    /// <summary>
    /// Pairs accessories that open their own access point: finds them by the WAC information element
    /// of their beacons, connects this computer to that access point, hands the accessory the
    /// credentials of the home network over HTTP and returns to the home network. A Wi-Fi adapter
    /// that does not come back is reset with the AlraRia tool.
    /// </summary>
    public class WiFiPairingService : PairingServiceBase
    {
        /// <summary>
        /// Used both for joining the accessory's access point and for rejoining the home network;
        /// each connect blocks a pool thread for up to 20 seconds.
        /// </summary>
        private const int ConnectTimeoutMs = 20000;
        /// <summary>
        /// The Privacy bit of the 802.11 capability field; when set, the access point requires
        /// encryption, and GetSupportedAuthAlgorithms is passed that fact.
        /// </summary>
        private const int PrivacyCapabilityBit = 0x10;
        /// <summary>
        /// The one temporary profile written for an accessory's access point; it is overwritten on
        /// each connect and deleted when leaving.
        /// </summary>
        private const string AccessoryProfileName = "ControlCenter accessory setup";
        private static readonly TimeSpan HttpTimeout = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Static, so the flag reflects pairings by every instance; it is raised once per connect
        /// that found an interface and lowered once in ReturnToHomeNetworkAsync.
        /// </summary>
        private static int _pairingsInProgress;

        private readonly WlanClient _wlanClient = new WlanClient();
        /// <summary>
        /// Filled by ScanNetworksAsync and read by CompletePairingAsync to pick a frequency;
        /// guarded by _lock so a read through HomeNetworks never sees a half-filled list.
        /// </summary>
        private readonly List<WiFiNetwork> _homeNetworks = new List<WiFiNetwork>();
        private CancellationTokenSource _discoveryCts;
        /// <summary>
        /// These three are non-null only between a connect and the matching
        /// ReturnToHomeNetworkAsync; _homeProfileName stays null when the adapter was not connected
        /// beforehand.
        /// </summary>
        private WlanClient.WlanInterface _pairingInterface;
        private string _homeProfileName;
        private string _accessoryAddress;

        /// <summary>
        /// True while a pairing has moved this computer off its own network; requests to the known
        /// accessories are expected to fail then.
        /// </summary>
        public static bool IsWiFiPairingInProgress => Volatile.Read(ref _pairingsInProgress) > 0;

        public override PairingTransportType TransportType => PairingTransportType.WiFi;

        /// <summary>
        /// True when at least one WLAN interface is present, connected or not.
        /// </summary>
        public override bool IsAdapterAvailable => _wlanClient.Interfaces.Length > 0;

        public override PairingMessageKey? AdapterStatusMessageKey => IsAdapterAvailable ? null : PairingMessageKey.ErrorNoWiFiAdapter;

        /// <summary>
        /// The networks (other than accessories) that the last ScanNetworksAsync found.
        /// </summary>
        public IReadOnlyList<WiFiNetwork> HomeNetworks
        {
            // Returns a copy taken under the lock, so the caller may enumerate it while a later
            // scan refills the list.
            get { lock (_lock) return _homeNetworks.ToList(); }
        }

        #region Discovery

        public override Task StartDiscoveryAsync(CancellationToken cancellationToken = default)
        {
            // Without an adapter the listeners are told the adapter is missing, and no loop is
            // started.
            if (!IsAdapterAvailable)
            {
                App.TraceLine(TraceLevel.Warning, "[WiFi] Cannot start discovery: no Wi-Fi adapter");
                OnAdapterAvailabilityChanged(false, AdapterStatusMessageKey);
                return Task.CompletedTask;
            }
            // A second start while discovering keeps the running loop instead of starting another.
            if (State == PairingState.Discovering)
                return Task.CompletedTask;

            State = PairingState.Discovering;
            OnProgressChanged(PairingMessageKey.ProgressDiscovering);
            // Linked to the caller's token, so either that token or StopDiscoveryAsync ends the
            // loop.
            _discoveryCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            // Not awaited: the loop runs in the background and the start returns at once.
            _ = DiscoverAsync(_discoveryCts.Token);
            return Task.CompletedTask;
        }

        public override Task StopDiscoveryAsync()
        {
            _discoveryCts?.Cancel();
            _discoveryCts = null;
            // Only Discovering falls back to Idle, so stopping discovery during a connect or
            // pairing leaves that state alone.
            if (State == PairingState.Discovering)
                State = PairingState.Idle;
            return Task.CompletedTask;
        }

        private async Task DiscoverAsync(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // The scan is synchronous and runs before each wait, so the first results
                    // arrive without delay.
                    ScanForAccessories();
                    await Task.Delay(Globals.WiFiDiscoverySearchInterval, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation of the delay is the normal way out of the loop.
                    return;
                }
                catch (Exception ex)
                {
                    App.TraceLine(TraceLevel.Warning, "[WiFi] Scan for accessories failed: " + ex.Message);
                    // ContinueWith absorbs the cancellation this delay may end in, which would
                    // otherwise escape the catch block; the loop condition then sees the cancelled
                    // token and stops.
                    await Task.Delay(Globals.WiFiDiscoverySearchInterval, cancellationToken).ContinueWith(_ => { });
                }
            }
        }

        /// <summary>
        /// One scan: adds the accessories newly seen, updates the signal of the known ones and
        /// removes those no longer seen.
        /// </summary>
        private void ScanForAccessories()
        {
            // ScanNetworks already groups by UniqueId, so ToDictionary meets no duplicate keys.
            var accessories = ScanNetworks(true).ToDictionary(n => n.UniqueId);
            foreach (var network in accessories.Values)
            {
                // Matched by UniqueId, the WAC device id, so an accessory seen again keeps its
                // existing object and only its signal is updated.
                var known = DiscoveredDevices.OfType<WiFiPairableDevice>().FirstOrDefault(d => d.UniqueId == network.UniqueId);
                if (known == null)
                    OnDeviceDiscovered(new WiFiPairableDevice(network));
                else
                    known.UpdateSignalStrength(network.Rssi);
            }
            // The devices to drop are collected into a list before any is removed, so the removals
            // act on a fixed set. An accessory missing from one scan is removed and comes back as
            // a new object on the next scan that sees it.
            foreach (var gone in DiscoveredDevices.Where(d => !accessories.ContainsKey(d.UniqueId)).ToList())
                OnDeviceRemoved(gone.UniqueId);
        }

        /// <summary>
        /// Scans on every interface and groups the access points by accessory (device id) or, for
        /// other networks, by SSID.
        /// </summary>
        private List<WiFiNetwork> ScanNetworks(bool accessories)
        {
            var networks = new Dictionary<string, WiFiNetwork>();
            foreach (var wlanInterface in _wlanClient.Interfaces)
            {
                // Each interface scans in turn; the same network seen by two adapters lands in one
                // WiFiNetwork with two interface entries.
                wlanInterface.Scan();
                foreach (var bss in wlanInterface.GetNetworkBssList())
                {
                    // An entry counts as an accessory only when its WAC element parses and its
                    // model maps to a known accessory type; an unknown model is treated as an
                    // ordinary network.
                    var isAccessory = WifiInformationElementParser.TryParseWacInformationElement(bss.InformationElements, out var wac)
                                      && ControlCenterExtensions.AccessoryModelToType(wac.Model) != WiFiAccessoryType.Unknown;
                    // Entries of the other kind are skipped, as are hidden networks with an empty
                    // SSID, which could neither be grouped nor joined by name.
                    if (isAccessory != accessories || string.IsNullOrEmpty(bss.Ssid))
                        continue;

                    // Accessories are keyed by device id, so one accessory stays one entry across
                    // its access points; other networks are keyed by SSID, merging all their
                    // access points.
                    var key = isAccessory ? wac.DeviceID : bss.Ssid;
                    if (!networks.TryGetValue(key, out var network))
                    {
                        network = new WiFiNetwork
                        {
                            SSID = bss.Ssid,
                            Name = isAccessory ? wac.Name : bss.Ssid,
                            UniqueId = key,
                            IsWacAccessory = isAccessory,
                            IsSupportedAccessory = isAccessory,
                            Rssi = bss.Rssi,
                        };
                        networks.Add(key, network);
                    }
                    // The strongest sighting sets the group's signal and frequency; the Count
                    // check makes the first sighting always count. Example: sightings at -70 then
                    // -55 dBm leave -55, and at -55 then -70 it also stays -55.
                    if (bss.Rssi >= network.Rssi || network.Interfaces.Count == 0)
                    {
                        network.Rssi = bss.Rssi;
                        network.SignalQuality = bss.LinkQuality;
                        network.Frequency = bss.ChCenterFrequency;
                    }
                    // Every sighting is kept with its interface, frequency and authentication, so
                    // later steps can choose an interface or a band.
                    network.Interfaces.Add(new WiFiNetworkInterface
                    {
                        WiFiInterfaceGuid = wlanInterface.InterfaceGuid,
                        WAC = isAccessory ? new WifiNetworkWAC { UniqueId = wac.DeviceID, Model = wac.Model, Manufacturer = wac.Manufacturer } : null,
                        AuthAlgorithms = WifiInformationElementParser.GetSupportedAuthAlgorithms(bss.InformationElements,
                            (bss.CapabilityInformation & PrivacyCapabilityBit) != 0, Dot11AuthAlgorithm.IEEE80211_Open),
                        Frequency = bss.ChCenterFrequency,
                    });
                }
            }
            return networks.Values.ToList();
        }

        #endregion

        #region Connection

        /// <summary>
        /// Joins this computer to the accessory's access point and checks that the accessory
        /// answers at the gateway address.
        /// </summary>
        public override async Task<PairingResult> ConnectToDeviceAsync(IPairableDevice device, CancellationToken cancellationToken = default)
        {
            if (device is not WiFiPairableDevice wifiDevice)
                return PairingResult.Failed(PairingFailureReason.DeviceNotFound);

            // A connection still held is given up first, so each one is left exactly once.
            await ReturnToHomeNetworkAsync();
            State = PairingState.Connecting;
            OnProgressChanged(PairingMessageKey.ProgressConnecting);
            // Prefers the interface that saw the accessory, else any interface.
            _pairingInterface = _wlanClient.Interfaces.FirstOrDefault(i => i.InterfaceGuid == wifiDevice.WiFiInterfaceGuid) ?? _wlanClient.Interfaces.FirstOrDefault();
            if (_pairingInterface == null)
                return Fail(PairingFailureReason.AdapterNotAvailable);

            // Counted only once an interface is chosen, because ReturnToHomeNetworkAsync
            // decrements only when _pairingInterface is set.
            Interlocked.Increment(ref _pairingsInProgress);
            // Read before switching networks; this is the profile ReturnToHomeNetworkAsync
            // rejoins.
            _homeProfileName = GetConnectedProfileName(_pairingInterface);

            // The accessory's access point is joined as an open network, so the profile carries no
            // key.
            _pairingInterface.SetProfile(AccessoryProfileName, BuildProfileXml(AccessoryProfileName, wifiDevice.SSID, null, WiFiSecurityType.None));
            // The token only keeps the blocking connect from starting; once running, the connect
            // waits out its own timeout.
            var connected = await Task.Run(() => _pairingInterface.ConnectSynchronously(AccessoryProfileName, ConnectTimeoutMs), cancellationToken);
            if (!connected)
            {
                App.TraceLine(TraceLevel.Warning, $"[WiFi] Could not join the access point of {wifiDevice.Name}");
                await ReturnToHomeNetworkAsync();
                return Fail(PairingFailureReason.ConnectionFailed);
            }

            // The accessory runs the access point, so its address is the IPv4 gateway this
            // interface received on it.
            _accessoryAddress = GetGatewayAddress(_pairingInterface.InterfaceGuid);
            if (_accessoryAddress == null)
            {
                await ReturnToHomeNetworkAsync();
                return Fail(PairingFailureReason.GatewayAddressFailed);
            }

            // A GET of accessory-info proves that the accessory answers over HTTP before the
            // connection is reported.
            if (!await SendToAccessoryAsync(System.Net.Http.HttpMethod.Get, "accessory-info", null, cancellationToken))
            {
                await ReturnToHomeNetworkAsync();
                return Fail(PairingFailureReason.DeviceInitializationFailed);
            }

            ConnectedDevice = wifiDevice;
            State = PairingState.Connected;
            OnProgressChanged(PairingMessageKey.ProgressConnected);
            return PairingResult.Succeeded(_accessoryAddress, wifiDevice.UniqueId);
        }

        public override async Task DisconnectAsync()
        {
            // Leaving the access point comes first; the device and state are cleared whatever its
            // result.
            await ReturnToHomeNetworkAsync();
            ConnectedDevice = null;
            State = PairingState.Idle;
        }

        /// <summary>
        /// Leaves the accessory's access point and rejoins the network this computer had before.
        /// </summary>
        /// <returns>False if the adapter could not be brought back, even after a reset.</returns>
        private async Task<bool> ReturnToHomeNetworkAsync()
        {
            // The fields are taken and cleared before the first await, so a call made meanwhile
            // returns true at once and the counter is decremented only once per connection.
            var wlanInterface = _pairingInterface;
            if (wlanInterface == null)
                return true;

            _pairingInterface = null;
            _accessoryAddress = null;
            var homeProfileName = _homeProfileName;
            _homeProfileName = null;
            try
            {
                // The temporary profile is removed first, on every path that gets this far, before
                // any rejoin is tried.
                wlanInterface.DeleteProfile(AccessoryProfileName);
                // No home profile means the computer was not connected before, so leaving the
                // access point is enough.
                if (homeProfileName == null || await Task.Run(() => wlanInterface.ConnectSynchronously(homeProfileName, ConnectTimeoutMs)))
                    return true;

                App.TraceLine(TraceLevel.Warning, "[WiFi] Could not rejoin the home network, resetting the Wi-Fi adapter");
                // A reset is the last resort, and its result becomes the return value.
                return await ResetWiFiAdapterAsync(wlanInterface.InterfaceGuid);
            }
            catch (Exception ex)
            {
                App.TraceLine(TraceLevel.Warning, "[WiFi] Returning to the home network failed: " + ex.Message);
                return false;
            }
            finally
            {
                // The pairing count drops here even when the rejoin or the reset throws.
                Interlocked.Decrement(ref _pairingsInProgress);
            }
        }

        /// <summary>
        /// Disables and enables the adapter with the AlraRia tool that ships beside the program.
        /// </summary>
        private static async Task<bool> ResetWiFiAdapterAsync(Guid interfaceGuid)
        {
            // The tool must sit in the program's base directory; without it no reset is tried and
            // the adapter counts as not recovered.
            var tool = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AlraRia.exe");
            if (!File.Exists(tool))
                return false;

            // Started without a shell or window, with the interface GUID after -i; the wait runs
            // on a pool thread so no caller thread blocks.
            using (var process = Process.Start(new ProcessStartInfo(tool, $"-i {interfaceGuid}") { UseShellExecute = false, CreateNoWindow = true }))
            {
                await Task.Run(() => process.WaitForExit());
                // Exit code 0 counts as a successful reset.
                return process.ExitCode == 0;
            }
        }

        private static string GetConnectedProfileName(WlanClient.WlanInterface wlanInterface)
        {
            try
            {
                // Only a connected interface has a profile to return to; any exception while
                // reading it is treated as no profile.
                return wlanInterface.InterfaceState == WlanInterfaceState.Connected ? wlanInterface.CurrentConnection.ProfileName : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string GetGatewayAddress(Guid interfaceGuid)
        {
            // NetworkInterface ids are GUID strings on Windows; matching them with the WLAN
            // interface GUID links the two APIs.
            var networkInterface = NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(n => Guid.TryParse(n.Id, out var id) && id == interfaceGuid);
            // The first IPv4 gateway is taken; the result is null when the interface or such a
            // gateway is missing.
            return networkInterface?.GetIPProperties().GatewayAddresses
                .Select(g => g.Address)
                .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork)?.ToString();
        }

        /// <summary>
        /// The WLAN profile (XML) for a network; open networks carry no key.
        /// </summary>
        private static string BuildProfileXml(string profileName, string ssid, string password, WiFiSecurityType securityType)
        {
            // Any other value, WPA among them, gets WPA2-Personal. Example: WPA3 gives WPA3SAE
            // with AES, None gives open with no encryption.
            var (authentication, encryption) = securityType switch
            {
                WiFiSecurityType.None => ("open", "none"),
                WiFiSecurityType.WEP => ("open", "WEP"),
                WiFiSecurityType.WPA3 => ("WPA3SAE", "AES"),
                _ => ("WPA2PSK", "AES"),
            };
            // WEP uses a network key, the others a passphrase; the key is written unprotected, and
            // every value is XML-escaped so characters such as & or < in an SSID or password keep
            // the XML valid.
            var key = securityType == WiFiSecurityType.None ? "" :
                $"<sharedKey><keyType>{(securityType == WiFiSecurityType.WEP ? "networkKey" : "passPhrase")}</keyType><protected>false</protected><keyMaterial>{SecurityElement.Escape(password)}</keyMaterial></sharedKey>";
            return "<?xml version=\"1.0\"?><WLANProfile xmlns=\"http://www.microsoft.com/networking/WLAN/profile/v1\">" +
                   $"<name>{SecurityElement.Escape(profileName)}</name><SSIDConfig><SSID><name>{SecurityElement.Escape(ssid)}</name></SSID></SSIDConfig>" +
                   "<connectionType>ESS</connectionType><connectionMode>manual</connectionMode><MSM><security>" +
                   $"<authEncryption><authentication>{authentication}</authentication><encryption>{encryption}</encryption><useOneX>false</useOneX></authEncryption>{key}" +
                   "</security></MSM></WLANProfile>";
        }

        /// <summary>
        /// Sends one request to the accessory at its access point's gateway address.
        /// </summary>
        private async Task<bool> SendToAccessoryAsync(System.Net.Http.HttpMethod method, string name, object body, CancellationToken cancellationToken)
        {
            try
            {
                // A new client per request with a 10-second timeout; the URL is built from the
                // gateway address found at connect.
                using (var client = new System.Net.Http.HttpClient { Timeout = HttpTimeout })
                using (var request = new System.Net.Http.HttpRequestMessage(method, $"http://{_accessoryAddress}/obvoto/{name}"))
                {
                    // A body is sent as UTF-8 JSON; accessory-info and identify carry no content.
                    if (body != null)
                        request.Content = new System.Net.Http.StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                    using (var response = await client.SendAsync(request, cancellationToken))
                        return response.IsSuccessStatusCode;
                }
            }
            catch (Exception ex) when (ex is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
            {
                // Reached for any failure except a cancellation the caller asked for, which
                // propagates; an HttpClient timeout surfaces as a cancellation while the caller's
                // token is untouched, so it is logged here and yields false.
                App.TraceLine(TraceLevel.Warning, $"[WiFi] {method} {name} to the accessory failed: {ex.Message}");
                return false;
            }
        }

        private PairingResult Fail(PairingFailureReason reason)
        {
            // Sets Failed and raises the error before returning; the early returns for bad
            // arguments elsewhere raise nothing.
            State = PairingState.Failed;
            OnErrorOccurred(reason);
            return PairingResult.Failed(reason);
        }

        #endregion

        #region Pairing steps

        /// <summary>
        /// Lists the networks the accessory can be handed; this computer sees the same ones.
        /// </summary>
        public override Task<PairingResult> ScanNetworksAsync(CancellationToken cancellationToken = default)
        {
            // The whole scan runs synchronously on the caller's thread before the returned task is
            // made.
            State = PairingState.ScanningNetworks;
            OnProgressChanged(PairingMessageKey.ProgressScanningNetworks);
            var networks = ScanNetworks(false);
            lock (_lock)
            {
                _homeNetworks.Clear();
                _homeNetworks.AddRange(networks);
            }
            // One entry per sighting, so an SSID seen by two access points or two adapters appears
            // once for each; Is5GHz on that sighting decides the band.
            OnNetworksAvailable(networks.SelectMany(n => n.Interfaces.Select(i => new WiFiNetworkInfo(n.SSID, null, 0, n.Rssi,
                i.Is5GHz() ? WiFiBand.Band5GHz : WiFiBand.Band2_4GHz, ToSecurityType(i.AuthAlgorithms)))).ToList());
            State = PairingState.NetworksReady;
            OnProgressChanged(PairingMessageKey.ProgressNetworksFound);
            return Task.FromResult(PairingResult.Succeeded());
        }

        private static WiFiSecurityType ToSecurityType(ISet<Dot11AuthAlgorithm> algorithms)
        {
            // Strongest first, so a network offering both WPA3 and WPA2 reports WPA3. Example:
            // {RSNA_PSK, WPA3_SAE} gives WPA3, {RSNA_PSK} gives WPA, {IEEE80211_SharedKey} gives
            // WEP.
            if (algorithms.Contains(Dot11AuthAlgorithm.WPA3_SAE))
                return WiFiSecurityType.WPA3;
            if (algorithms.Overlaps(new[] { Dot11AuthAlgorithm.RSNA, Dot11AuthAlgorithm.RSNA_PSK, Dot11AuthAlgorithm.WPA, Dot11AuthAlgorithm.WPA_PSK }))
                return WiFiSecurityType.WPA;
            if (algorithms.Contains(Dot11AuthAlgorithm.IEEE80211_SharedKey))
                return WiFiSecurityType.WEP;
            return WiFiSecurityType.None;
        }

        public override async Task<PairingResult> PrepareForPairingAsync(IPairableDevice device, CancellationToken cancellationToken = default)
        {
            if (device == null)
                return PairingResult.Failed(PairingFailureReason.DeviceNotFound);

            // Discovery stops first so that none of its scans overlap the connect.
            await StopDiscoveryAsync();
            var connectResult = await ConnectToDeviceAsync(device, cancellationToken);
            if (!connectResult.Success)
                return connectResult;
            // This network scan runs while joined to the accessory's access point.
            return await ScanNetworksAsync(cancellationToken);
        }

        /// <summary>
        /// Hands the accessory the network and returns to it; success carries the accessory's
        /// UniqueId, by which it is found on the network afterwards.
        /// </summary>
        public override async Task<PairingResult> CompletePairingAsync(WiFiCredentials credentials, WiFiBandPreference preference, TimeSpan timeout, CancellationToken cancellationToken = default)
        {
            if (credentials == null)
                return PairingResult.Failed(PairingFailureReason.InvalidCredentials);
            if (ConnectedDevice == null)
                return PairingResult.Failed(PairingFailureReason.NoConnectedDevice);

            State = PairingState.SendingCredentials;
            OnProgressChanged(PairingMessageKey.ProgressSendingCredentials);
            // The band is looked up among the sightings of the chosen SSID from the last network
            // scan; with no match, or with no preference, frequency stays null.
            var interfaces = HomeNetworks.FirstOrDefault(n => n.SSID == credentials.SSID)?.Interfaces;
            var frequency = preference switch
            {
                WiFiBandPreference.Prefer5GHz => interfaces?.FirstOrDefault(i => i.Is5GHz())?.Frequency,
                WiFiBandPreference.Prefer2_4GHz => interfaces?.FirstOrDefault(i => i.Is2_4GHz())?.Frequency,
                _ => null,
            };
            // WPA, WPA2 and WPA3 all map to the accessory's WPA type. The scan frequency is in
            // kHz, so 5180000 becomes FrequencyMHz 5180, and a null frequency stays null.
            var wifiInfo = new WiFiAccessoryWiFiInfo
            {
                SSID = credentials.SSID,
                Passphrase = credentials.Password,
                SecurityType = credentials.SecurityType switch
                {
                    WiFiSecurityType.None => WiFiAccessorySecurityType.None,
                    WiFiSecurityType.WEP => WiFiAccessorySecurityType.WEP,
                    _ => WiFiAccessorySecurityType.WPA,
                },
                FrequencyMHz = (int?)(frequency / 1000),
            };
            if (!await SendToAccessoryAsync(System.Net.Http.HttpMethod.Put, "wifi-info", wifiInfo, cancellationToken))
            {
                // After a failed send the computer still returns to the home network before
                // failing.
                await ReturnToHomeNetworkAsync();
                return Fail(PairingFailureReason.CredentialsSendFailed);
            }

            State = PairingState.WaitingForConnection;
            // The wait itself leaves the accessory network.
            return await WaitForConnectionAsync(timeout, cancellationToken);
        }

        /// <summary>
        /// Returns to the home network; the accessory closes its access point once it has joined.
        /// </summary>
        public override async Task<PairingResult> WaitForConnectionAsync(TimeSpan timeout, CancellationToken cancellationToken = default)
        {
            OnProgressChanged(PairingMessageKey.ProgressWaitingForDevice);
            var device = ConnectedDevice;
            if (device == null)
                return PairingResult.Failed(PairingFailureReason.NoConnectedDevice);
            // Leaving the access point must succeed first; if even the reset fails, the pairing
            // fails with WiFiAdapterResetFailed.
            if (!await ReturnToHomeNetworkAsync())
                return Fail(PairingFailureReason.WiFiAdapterResetFailed);

            var deadline = DateTime.UtcNow + timeout;
            // The accessory counts as joined once no scan finds its UniqueId. The deadline is
            // checked only while it is still seen, and a cancelled token ends the wait with an
            // exception from the delay.
            while (ScanNetworks(true).Any(n => n.UniqueId == device.UniqueId))
            {
                if (DateTime.UtcNow > deadline)
                    return Fail(PairingFailureReason.WiFiConnectionTimeout);
                await Task.Delay(Globals.WiFiDiscoverySearchInterval, cancellationToken);
            }

            State = PairingState.Completed;
            // No address is known here, so null is passed; the UniqueId is what identifies the
            // accessory on the home network.
            OnDeviceConnected(device, null);
            OnProgressChanged(PairingMessageKey.ProgressDeviceConnected);
            return PairingResult.Succeeded(null, device.UniqueId);
        }

        /// <summary>
        /// Makes the accessory blink: joins its access point for the request and leaves again.
        /// </summary>
        public override async Task<PairingResult> IdentifyAsync(IPairableDevice device, CancellationToken cancellationToken = default)
        {
            // Recorded before stopping, so only a discovery that was running is restarted.
            var wasDiscovering = State == PairingState.Discovering;
            await StopDiscoveryAsync();
            try
            {
                var connectResult = await ConnectToDeviceAsync(device, cancellationToken);
                if (!connectResult.Success)
                    return connectResult;
                // The POST is sent while joined, and a failed one maps to Unknown.
                return await SendToAccessoryAsync(System.Net.Http.HttpMethod.Post, "identify", null, cancellationToken)
                    ? PairingResult.Succeeded()
                    : PairingResult.Failed(PairingFailureReason.Unknown);
            }
            finally
            {
                // The finally leaves the access point on every path, including a failed connect;
                // discovery restarts without the caller's token, which may already be cancelled.
                await DisconnectAsync();
                if (wasDiscovering)
                    await StartDiscoveryAsync();
            }
        }

        /// <summary>
        /// Accessories reached over their access point take no certificates.
        /// </summary>
        public override Task<PairingResult> InstallCertificatesAsync(string serverChainPem, string caCertPem, string serverKeyPem, CancellationToken cancellationToken = default)
        {
            // Succeeds without contacting the accessory.
            return Task.FromResult(PairingResult.Succeeded());
        }

        public override async Task ResetAsync()
        {
            // Discovery stops before the disconnect so that no scan overlaps the rejoin; the base
            // Reset runs last.
            await StopDiscoveryAsync();
            await DisconnectAsync();
            Reset();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Not awaited: the rejoin continues after Dispose returns.
                _discoveryCts?.Cancel();
                _ = ReturnToHomeNetworkAsync();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
