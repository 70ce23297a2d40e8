using System;
using System.Collections.Generic;
using System.Linq;
using ControlCenter.Helper.Utils;
using NativeWifi.Wlan;

namespace ControlCenter.Helper.Discovery
{
    /// <summary>
    /// Equality and hashing use only UniqueId, so two scans of the same network with different
    /// signal or name count as equal in sets and dictionaries.
    /// </summary>
    public class WiFiNetwork : IEquatable<WiFiNetwork>
    {
        public string SSID
        {
            get => m_ssid;
            set => m_ssid = value;
        }

        public Dot11AuthAlgorithm AuthAlgorithm
        {
            get => m_authAlgorithm;
            set => m_authAlgorithm = value;
        }

        /// <summary>
        /// Public field, null unless filled in for an accessory network.
        /// </summary>
        public WifiNetworkWAC WAC;

        public bool IsWacAccessory
        {
            get => m_isWacAccessory;
            set => m_isWacAccessory = value;
        }

        public bool IsSupportedAccessory
        {
            get => m_isSupportedAccessory;
            set => m_isSupportedAccessory = value;
        }

        /// <summary>
        /// Must be set before the object goes into a hash-based collection, since GetHashCode
        /// throws on a null UniqueId.
        /// </summary>
        public string UniqueId
        {
            get => m_uniqueId;
            set => m_uniqueId = value;
        }

        public string Name
        {
            get => m_name;
            set => m_name = value;
        }

        public Guid WiFiInterfaceGuid
        {
            get => m_wiFiInterfaceGuid;
            set => m_wiFiInterfaceGuid = value;
        }

        public uint SignalQuality
        {
            get => m_signalQuality;
            set => m_signalQuality = value;
        }

        public DateTime LastSeen
        {
            get => m_lastSeen;
            set => m_lastSeen = value;
        }

        public uint Frequency
        {
            get => m_frequency;
            set => m_frequency = value;
        }

        /// <summary>
        /// The strongest signal of the network in dBm, over all interfaces that see it.
        /// </summary>
        public int Rssi { get; set; }

        /// <summary>
        /// One entry for each Wi-Fi interface (and band) that sees the network.
        /// </summary>
        public List<WiFiNetworkInterface> Interfaces { get; } = new List<WiFiNetworkInterface>();

        public bool Has2_4And5GHz() => Interfaces.Any(i => i.Is2_4GHz()) && Interfaces.Any(i => i.Is5GHz());

        /// <summary>
        /// Open authentication until a scan reports otherwise.
        /// </summary>
        private Dot11AuthAlgorithm m_authAlgorithm = Dot11AuthAlgorithm.IEEE80211_Open;

        private string m_ssid;

        private bool m_isWacAccessory;

        private bool m_isSupportedAccessory;

        private string m_uniqueId;

        private string m_name;

        /// <summary>
        /// Guid.Empty means no Wi-Fi interface has been recorded.
        /// </summary>
        private Guid m_wiFiInterfaceGuid = Guid.Empty;

        private uint m_signalQuality;

        private uint m_frequency;

        /// <summary>
        /// Stamped with local time at construction, so a new entry counts as freshly seen.
        /// </summary>
        private DateTime m_lastSeen = DateTime.Now;

        public override string ToString()
        {
            // May return null when Name was never set.
            return Name;
        }

        public bool Equals(WiFiNetwork wiFiNetwork)
        {
            if (wiFiNetwork == null)
            {
                return false;
            }

            // Two networks with both UniqueId null compare equal.
            return (this.UniqueId == wiFiNetwork.UniqueId);
        }

        public override bool Equals(object wiFiNetwork)
        {
            return Equals(wiFiNetwork as WiFiNetwork);
        }

        public override int GetHashCode()
        {
            return UniqueId.GetHashCode();
        }
    }

    public class WifiNetworkWAC
    {
        /// <summary>
        /// The accessory's device id from its WAC information element.
        /// </summary>
        public string UniqueId { get; set; }

        public string Manufacturer
        {
            get => m_manufacturer;
            set => m_manufacturer = value;
        }


        public string Model
        {
            get => m_model;
            set => m_model = value;
        }

        private string m_manufacturer;

        private string m_model;
    }

    /// <summary>
    /// A Wi-Fi network as one interface sees it.
    /// </summary>
    public class WiFiNetworkInterface
    {
        public Guid WiFiInterfaceGuid { get; set; }

        /// <summary>
        /// Null unless the network is an accessory's access point.
        /// </summary>
        public WifiNetworkWAC WAC { get; set; }

        public ISet<Dot11AuthAlgorithm> AuthAlgorithms { get; set; } = new HashSet<Dot11AuthAlgorithm>();

        /// <summary>
        /// Centre frequency in kHz.
        /// </summary>
        public uint Frequency { get; set; }

        public bool Is2_4GHz() => ControlCenterExtensions.Is2_4GHz(Frequency);

        public bool Is5GHz() => ControlCenterExtensions.Is5GHz(Frequency);
    }
}
