// Stand-in for NativeWifi (the Windows WLAN API, an OS service of Windows): one Wi-Fi adapter with
// no network and no accessory in range. Scans find nothing, connecting to a profile fails, and the
// adapter stays disconnected. Profiles set on it are kept in memory only.
using System;
using System.Collections.Generic;
using NativeWifi.Wlan;

namespace NativeWifi.Wlan
{
    /// <summary>The values of the Windows DOT11_AUTH_ALGORITHM constants.</summary>
    public enum Dot11AuthAlgorithm : uint
    {
        IEEE80211_Open = 1,
        IEEE80211_SharedKey = 2,
        WPA = 3,
        WPA_PSK = 4,
        WPA_None = 5,
        RSNA = 6,
        RSNA_PSK = 7,
        WPA3 = 8,
        WPA3_SAE = 9,
    }

    /// <summary>The values of the Windows DOT11_PHY_TYPE constants.</summary>
    public enum Dot11PhyType : uint
    {
        Unknown = 0,
        FHSS = 1,
        DSSS = 2,
        IrBaseband = 3,
        OFDM = 4,
        HRDSSS = 5,
        ERP = 6,
        HT = 7,
        VHT = 8,
        DMG = 9,
        HE = 10,
        EHT = 11,
    }

    public enum WlanInterfaceState
    {
        NotReady = 0,
        Connected = 1,
        AdHocNetworkFormed = 2,
        Disconnecting = 3,
        Disconnected = 4,
        Associating = 5,
        Discovering = 6,
        Authenticating = 7,
    }

    /// <summary>One access point (BSS) seen by the last scan.</summary>
    public struct WlanBssEntry
    {
        public string Ssid;
        public byte[] Bssid;
        public int Rssi;
        public uint LinkQuality;
        /// <summary>Centre frequency in kHz.</summary>
        public uint ChCenterFrequency;
        public Dot11PhyType PhyType;
        /// <summary>Bit 4 (0x10) is the privacy bit: the network is secured.</summary>
        public ushort CapabilityInformation;
        /// <summary>The raw information elements of the beacon or probe response.</summary>
        public byte[] InformationElements;
    }

    /// <summary>The connection an adapter holds.</summary>
    public struct WlanConnectionAttributes
    {
        public WlanInterfaceState InterfaceState;
        public string ProfileName;
        public string Ssid;
    }
}

namespace NativeWifi
{
    public class WlanClient
    {
        private static readonly WlanInterface StandInInterface = new WlanInterface(new Guid("3b1f5c2e-6a0d-4f4e-9c57-0d1e8a2b7c41"), "Wi-Fi adapter (stand-in)");

        public WlanInterface[] Interfaces => new[] { StandInInterface };

        public class WlanInterface
        {
            private readonly Dictionary<string, string> _profiles = new Dictionary<string, string>();
            private readonly object _lock = new object();

            internal WlanInterface(Guid interfaceGuid, string description)
            {
                InterfaceGuid = interfaceGuid;
                InterfaceDescription = description;
            }

            public Guid InterfaceGuid { get; }

            public string InterfaceDescription { get; }

            public WlanInterfaceState InterfaceState { get; private set; } = WlanInterfaceState.Disconnected;

            /// <summary>Throws while the adapter is not connected, as the WLAN API does.</summary>
            public WlanConnectionAttributes CurrentConnection
            {
                get
                {
                    throw new InvalidOperationException("The Wi-Fi adapter is not connected.");
                }
            }

            /// <summary>Starts a scan; nothing is in range.</summary>
            public void Scan() { }

            public WlanBssEntry[] GetNetworkBssList() => new WlanBssEntry[0];

            /// <summary>Stores a profile (WLAN profile XML) under the name given in its name element.</summary>
            public void SetProfile(string profileName, string profileXml)
            {
                lock (_lock)
                    _profiles[profileName] = profileXml;
            }

            public void DeleteProfile(string profileName)
            {
                lock (_lock)
                    _profiles.Remove(profileName);
            }

            /// <summary>Connects with a stored profile; no network is in range, so it fails.</summary>
            public bool ConnectSynchronously(string profileName, int connectTimeoutMs)
            {
                lock (_lock)
                {
                    if (!_profiles.ContainsKey(profileName))
                        throw new ArgumentException($"No profile named '{profileName}'.", nameof(profileName));
                }
                return false;
            }
        }
    }
}
