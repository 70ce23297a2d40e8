using System;
using ControlCenter.Configuration;
using ControlCenter.Helper.Discovery;
using ControlCenter.Helper.Utils;
using ControlCenter.Models;

namespace ControlCenter.Helper.Pairing.WiFi
{
    /// <summary>
    /// Wraps a WiFiNetwork to implement IPairableDevice.
    /// </summary>
    public class WiFiPairableDevice : IPairableDevice
    {
        /// <summary>
        /// Raised when the device signal strength changes.
        /// </summary>
        public event EventHandler SignalChanged;

        /// <summary>
        /// Updates the signal strength and raises SignalChanged if the value changed.
        /// </summary>
        internal void UpdateSignalStrength(int rssi)
        {
            // Only a changed reading updates the min and max and raises SignalChanged. Repeating
            // the same RSSI is silent.
            if (SignalStrength != rssi)
            {
                SignalStrength = rssi;
                // The min and max both start at the construction RSSI and widen only. They never
                // shrink back.
                MinSignalStrength = Math.Min(MinSignalStrength, rssi);
                MaxSignalStrength = Math.Max(MaxSignalStrength, rssi);
                // Raised after all three values are updated, on the caller's thread.
                SignalChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public WiFiNetwork WiFiNetwork { get; }
        public Guid WiFiInterfaceGuid { get; }
        public string SSID { get; }
        public string UniqueId { get; }
        public string Name { get; }
        public string Model { get; }
        public string Manufacturer { get; }

        public PairingTransportType TransportType => PairingTransportType.WiFi;
        public int SignalStrength { get; private set; }
        public int MinSignalStrength { get; private set; }
        public int MaxSignalStrength { get; private set; }

        public WiFiAccessoryType AccessoryType { get; }

        public bool Is5GHzSupported => this.GetIs5GHzSupported();

        public WiFiPairableDevice(WiFiNetwork wifiNetwork)
        {
            WiFiNetwork = wifiNetwork ?? throw new ArgumentNullException(nameof(wifiNetwork));

            // Only the first interface is used. With none, the GUID is Guid.Empty and WAC is null,
            // so Model becomes "Unknown" and Manufacturer the default.
            var wifiInterface = wifiNetwork.Interfaces.Count > 0 ? wifiNetwork.Interfaces[0] : null;
            var wac = wifiInterface?.WAC;

            SSID = wifiNetwork.SSID;
            WiFiInterfaceGuid = wifiInterface?.WiFiInterfaceGuid ?? Guid.Empty;
            Name = wifiNetwork.Name;
            // Without a WAC id, each instance gets a fresh random GUID. The same network wrapped
            // twice then yields two different UniqueIds.
            UniqueId = GetBonjourUniqueId(wac?.UniqueId);
            Model = wac?.Model ?? "Unknown";
            Manufacturer = wac?.Manufacturer ?? "Obvoto";
            SignalStrength = wifiNetwork.Rssi;
            MinSignalStrength = SignalStrength;
            MaxSignalStrength = SignalStrength;
            // Derived from Model after the fallback, so the "Unknown" model is also mapped.
            AccessoryType = Model.AccessoryModelToType();
        }

        private static string GetBonjourUniqueId(string wacUniqueId)
        {
            // Null and empty ids both trigger a new GUID.
            if (string.IsNullOrEmpty(wacUniqueId))
                return Guid.NewGuid().ToString();
            else
                return wacUniqueId;
        }

        public override string ToString()
        {
            return $"{Name} ({Model})";
        }

        /// <summary>
        /// Equality depends on UniqueId alone. SignalStrength, Name and the wrapped network are
        /// ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is WiFiPairableDevice device && UniqueId == device.UniqueId;
        }

        public override int GetHashCode()
        {
            return UniqueId?.GetHashCode() ?? 0;
        }
    }
}
