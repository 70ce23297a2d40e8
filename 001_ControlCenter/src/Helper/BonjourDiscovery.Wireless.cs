using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using NativeWifi;
using ControlCenter.Models;
using ControlCenter.Properties;
using ControlCenter.Configuration;

namespace ControlCenter.Helper
{
    public delegate void BonjourDiscoveryUpdateDelegate(object sender, List<WiFiAccessoryModel> wifiAccessories);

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

        public Wlan.Dot11AuthAlgorithm AuthAlgorithm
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
        /// Open authentication until a scan reports otherwise.
        /// </summary>
        private Wlan.Dot11AuthAlgorithm m_authAlgorithm = Wlan.Dot11AuthAlgorithm.IEEE80211_Open;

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

    public class AppleInformationElement
    {
        public string DeviceID
        {
            get => m_deviceID;
            set => m_deviceID = value;
        }

        public string Name
        {
            get => m_name;
            set => m_name = value;
        }

        public string Manufacturer
        {
            get => m_manufacturer;
            set => m_manufacturer = value;
        }

        public string Model
        {
            get => m_model;
            set => m_model =  value;
        }

        public AppleInformationElementFlags Flags
        {
            get => m_flags;
            set => m_flags = value;
        }

        private string m_deviceID;

        private string m_name;

        private string m_manufacturer;

        private string m_model;

        private AppleInformationElementFlags m_flags;
    }

    /// <summary>
    /// Bit positions match the capability bits advertised by the accessory; bits 0 to 5 have no
    /// named value, so raw values may carry unnamed bits.
    /// </summary>
    [Flags]
    public enum AppleInformationElementFlags
    {
        /// <summary>
        /// Values must stay single shifted bits so they can be combined and tested with HasFlag or
        /// masks.
        /// </summary>
        SupportsHomeKitAccessoryProtocolV1              = (1 << 6),
        Reserved7                                       = (1 << 7),
        Supports5GHzWiFiNetwork                         = (1 << 8),
        Supports2point4GHzWiFiNetwork                   = (1 << 9),
        Reserved6                                       = (1 << 10),
        Reserved5                                       = (1 << 11),
        ProvidesInternetAccess                          = (1 << 12),
        SupportsCarPlayOverWireless                     = (1 << 13),
        Reserved4                                       = (1 << 14),
        SupportsAirPrint                                = (1 << 15),
        WPSIsActiveOnTheAccessory                       = (1 << 16),
        SupportsWPS                                     = (1 << 17),
        Reserved3                                       = (1 << 18),
        Reserved2                                       = (1 << 19),
        Reserved1                                       = (1 << 20),
        SupportsMFiConfigurationV1                      = (1 << 21),
        AccessoryIsNotConfigured                        = (1 << 22),
        SupportsAirPlay                                 = (1 << 23),
        }
}
