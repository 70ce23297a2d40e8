/*
 * Holds discovery settings as plain get/set properties over private fields, with defaults of a
 * 3-second interval, a 10-second removal timeout, a 1-second ping timeout, a 2-second ping
 * interval, three maximum ping timeouts, and logging, verbose logging and discovery all switched
 * on. Types and SupportedModels have no default list and stay null until assigned. No setter
 * checks its value.
 */
using System;
using System.Collections.Generic;
using ControlCenter.Properties;

namespace ControlCenter.Helper
{
    public class BonjourDiscoveryConfiguration
    {
        /// <summary>
        /// The getter returns the stored list itself, so items a caller adds or removes are seen by
        /// every later reader.
        /// </summary>
        public List<string> Types
        {
            get => m_types;
            set => m_types = value;
        }

        public TimeSpan Interval
        {
            get => m_interval;
            set => m_interval = value;
        }

        public TimeSpan RemoveDeviceTimeout
        {
            get => m_removeDeviceTimeout;
            set => m_removeDeviceTimeout = value;
        }

        public TimeSpan PingTimeout
        {
            get => m_pingTimeout;
            set => m_pingTimeout = value;
        }

        public TimeSpan PingInterval
        {
            get => m_pingInterval;
            set => m_pingInterval = value;
        }

        /// <summary>
        /// Any int is accepted here, including zero or negative values.
        /// </summary>
        public int PingMaxTimeouts
        {
            get => m_pingMaxTimeouts;
            set => m_pingMaxTimeouts = value;
        }

        public List<string> SupportedModels
        {
            get => m_supportedModels;
            set => m_supportedModels = value;
        }

        public bool EnableLogging
        {
            get => m_enableLogging;
            set => m_enableLogging = value;
        }

        public bool EnableVerboseLogging
        {
            get => m_enableVerboseLogging;
            set => m_enableVerboseLogging = value;
        }

        public bool EnableDiscovery
        {
            get => m_enableDiscovery;
            set => m_enableDiscovery = value;
        }

        private List<string> m_types;

        private TimeSpan m_interval     = TimeSpan.FromSeconds(3d); // 3 seconds.

        /// <summary>
        /// Totals 10 seconds, which is three full default Intervals (9 seconds) plus 1 second.
        /// </summary>
        private TimeSpan m_removeDeviceTimeout = TimeSpan.FromSeconds(9d) + TimeSpan.FromSeconds(1); // 9 seconds + 1 second.

        private TimeSpan m_pingTimeout  = TimeSpan.FromSeconds(1d); // 1 seconds.

        private TimeSpan m_pingInterval = TimeSpan.FromSeconds(2d); // 2 seconds.

        private int m_pingMaxTimeouts   = 3;

        private List<string> m_supportedModels;

        private bool m_enableLogging    = true;

        private bool m_enableVerboseLogging = true;

        private bool m_enableDiscovery = true;
    }
}
