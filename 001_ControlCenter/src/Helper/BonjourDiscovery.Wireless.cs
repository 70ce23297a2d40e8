/*
 * Declares a callback signature that passes the raising object and a list of WiFiAccessoryModel
 * entries to handlers. It also declares a plain holder for an information element's device ID,
 * name, manufacturer, model and flag bits, and the flag enum those bits are read as. The holder
 * does no parsing or validation. Its properties simply wrap private fields that start null, and
 * Flags starts at zero. Flag values are meant to be tested bit by bit rather than compared as a
 * whole.
 */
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

        /// <summary>
        /// Starts at 0, which matches no named member, so HasFlag on any member returns false until
        /// a value is assigned.
        /// </summary>
        private AppleInformationElementFlags m_flags;
    }

    /// <summary>
    /// Each member is a single bit, from bit 6 (0x40) to bit 23 (0x800000), and bits 0 through 5
    /// have no name. For example, 0x300 has bits 8 and 9 set and prints as Supports5GHzWiFiNetwork,
    /// Supports2point4GHzWiFiNetwork.
    /// </summary>
    [Flags]
    public enum AppleInformationElementFlags
    {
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
