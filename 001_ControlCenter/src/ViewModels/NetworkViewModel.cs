using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using ControlCenter.Helper.Discovery;
using ControlCenter.Helper.Pairing;
using JetBrains.Annotations;

namespace ControlCenter.ViewModels;

/// <summary>
/// Represents a Wi-Fi network, combining a <see cref="WiFiNetwork"/> object with a list of <see cref="WiFiNetworkInfo"/>.
/// Used by <seealso cref="WiFiAccessoryConfigViewModel"/> to show available networks in the UI.
/// </summary>
public class NetworkViewModel
{
    /// <summary>
    /// Null when the instance comes from a BLE device scan; every property checks it first and
    /// falls back to the scanned network list.
    /// </summary>
    [CanBeNull] private readonly WiFiNetwork _wifiNetwork;
    private readonly IReadOnlyList<WiFiNetworkInfo> _networks;

    public NetworkViewModel(WiFiNetwork wifiNetwork)
    {
        _wifiNetwork = wifiNetwork;
        // Empty rather than null so the count and LINQ checks below need no null guard.
        _networks = Array.Empty<WiFiNetworkInfo>();
        Source = NetworkSource.WiFiDiscovery;
    }

    public NetworkViewModel(IEnumerable<WiFiNetworkInfo> networks)
    {
        _wifiNetwork = null;
        // Copied into a list so repeated Count, Max and First calls work on one fixed snapshot.
        _networks = networks.ToList();
        Source = NetworkSource.BLEDeviceScan;
    }

    public NetworkSource Source { get; }

    /// <summary>
    /// Falls back to the first scanned entry, then to an empty string, so bindings never see null.
    /// </summary>
    public string SSID => _wifiNetwork?.SSID ?? _networks.FirstOrDefault()?.SSID ?? "";
    public string Name => _wifiNetwork?.Name ?? _networks.FirstOrDefault()?.SSID ?? "";

    public uint SignalQuality
    {
        get
        {
            if (_wifiNetwork is not null)
                return _wifiNetwork.SignalQuality;

            if (_networks.Count > 0)
            {
                var maxRSSI = _networks.Max(n => n.RSSI);
                // Maps RSSI linearly to a percentage: -100 dBm gives 0, -75 gives 50, -50 gives
                // 100; the next line clamps values outside that range.
                var quality = 2 * (maxRSSI + 100);
                return (uint)Math.Max(0, Math.Min(100, quality));
            }
            return 0;
        }
    }

    public bool IsOpen
    {
        get
        {
            // Counts as open only if every interface offers open authentication; SecurityType
            // below reports None if any one does, so the two can disagree.
            if (_wifiNetwork is not null)
                return _wifiNetwork.Interfaces.All(i => i.AuthAlgorithms.Contains(NativeWifi.Wlan.Dot11AuthAlgorithm.IEEE80211_Open));
            else if (_networks.Count > 0)
                return _networks.All(n => n.SecurityType == WiFiSecurityType.None);
            else
                return false;
        }
    }

    public WiFiSecurityType SecurityType
    {
        get
        {
            // Scanned data wins over discovery data, and only the first entry's security type is
            // used.
            if (_networks.Count > 0)
            {
                // BLE scan provides actual security info per network
                return _networks.First().SecurityType;
            }
            else if (_wifiNetwork is not null)
            {
                // WiFi discovery only has auth algorithm info
                if (_wifiNetwork.Interfaces.SelectMany(i => i.AuthAlgorithms).ToHashSet().Contains(NativeWifi.Wlan.Dot11AuthAlgorithm.IEEE80211_Open))
                {
                    // At least one of the interfaces supports an open network
                    return WiFiSecurityType.None;
                }
                // Shared-key authentication is reported as WEP; anything else falls through to
                // WPA.
                if (_wifiNetwork.Interfaces.SelectMany(i => i.AuthAlgorithms).ToHashSet().Contains(NativeWifi.Wlan.Dot11AuthAlgorithm.IEEE80211_SharedKey))
                {
                    return WiFiSecurityType.WEP;
                }
                // all networks broadcasted so far use either WPA or WPA2 (not sure if those support mixed mode or what that would look like for the auth algo)
                // To be on the safe side, we assume WPA
                return WiFiSecurityType.WPA;
            }
            else
            {
                // Reached only with no discovered network and an empty scan list.
                return WiFiSecurityType.WPA; // ideally unreachable
            }
        }
    }

    public bool Has2_4And5GHz
    {
        get
        {
            if (_wifiNetwork is not null)
                return _wifiNetwork.Has2_4And5GHz();
            else if (_networks.Count > 0)
                return _networks.Any(n => n.Band == WiFiBand.Band2_4GHz) && _networks.Any(n => n.Band == WiFiBand.Band5GHz);
            else
                return false;
        }
    }

    public bool Has2_4GHz
    {
        get
        {
            if (_wifiNetwork is not null)
                return _wifiNetwork.Interfaces.Any(i => i.Is2_4GHz());
            else
                return _networks.Any(n => n.Band == WiFiBand.Band2_4GHz);
        }
    }

    public bool Has5GHz
    {
        get
        {
            if (_wifiNetwork is not null)
                return _wifiNetwork.Interfaces.Any(i => i.Is5GHz());
            else
                return _networks.Any(n => n.Band == WiFiBand.Band5GHz);
        }
    }

    /// <summary>
    /// Null for scan-sourced instances; otherwise the first interface's GUID.
    /// </summary>
    public Guid? WiFiInterfaceGuid => _wifiNetwork?.Interfaces.FirstOrDefault()?.WiFiInterfaceGuid;

    /// <summary>
    /// Returns the underlying WiFiNetwork if created from Wi-Fi discovery.
    /// </summary>
    public WiFiNetwork? UnderlyingWiFiNetwork => _wifiNetwork;

    /// <summary>
    /// Returns the first WiFiNetworkInfo if created from BLE scan.
    /// </summary>
    public WiFiNetworkInfo? BestNetwork => _networks.FirstOrDefault();

    /// <summary>
    /// Returns all WiFiNetworkInfo entries (for BLE scan source).
    /// </summary>
    public IReadOnlyList<WiFiNetworkInfo> Networks => _networks;

    public override string ToString() => this.Name;
}
