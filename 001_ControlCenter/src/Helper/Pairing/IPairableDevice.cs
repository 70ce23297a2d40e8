using System;
using ControlCenter.Models;

namespace ControlCenter.Helper.Pairing
{
    /// <summary>
    /// An accessory found by a pairing service, over Bluetooth LE or as a Wi-Fi access point.
    /// </summary>
    public interface IPairableDevice
    {
        string UniqueId { get; }
        string Name { get; }
        string Model { get; }
        string Manufacturer { get; }
        PairingTransportType TransportType { get; }

        /// <summary>
        /// RSSI in dBm.
        /// </summary>
        int SignalStrength { get; }
        WiFiAccessoryType AccessoryType { get; }
        bool Is5GHzSupported { get; }

        /// <summary>
        /// Raised when SignalStrength (or, for Bluetooth LE, reachability) changes.
        /// </summary>
        event EventHandler SignalChanged;
    }
}
