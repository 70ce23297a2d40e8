/*
 * Holds the timing, filtering and logging settings passed to discovery StartAsync. Every property
 * has a default except the two string lists, so a caller can override only the values it needs.
 */
using System;
using System.Collections.Generic;

namespace ControlCenter.Helper.Discovery
{
    public class DeviceDiscoveryConfiguration
    {
        public TimeSpan Interval { get; set; } = TimeSpan.FromSeconds(3);

        public TimeSpan BackgroundModeInterval { get; set; } = TimeSpan.FromSeconds(15);

        /// <summary>
        /// Evaluates to ten seconds in total.
        /// </summary>
        public TimeSpan RemoveDeviceTimeout { get; set; } = TimeSpan.FromSeconds(9) + TimeSpan.FromSeconds(1);

        /// <summary>
        /// No initializer, so this stays null unless the caller assigns it.
        /// </summary>
        public List<string> Types { get; set; }

        public List<string> SupportedModels { get; set; }

        public TimeSpan PingTimeout { get; set; } = TimeSpan.FromSeconds(1);

        public TimeSpan PingInterval { get; set; } = TimeSpan.FromSeconds(2);

        public TimeSpan BackgroundModePingInterval { get; set; } = TimeSpan.FromSeconds(15);

        public int PingMaxTimeouts { get; set; } = 3;

        public bool EnableLogging { get; set; } = true;

        public bool EnableVerboseLogging { get; set; } = true;

        public bool EnableDiscovery { get; set; } = true;

        public bool IsNewDiscoveryModeActive { get; set; } = true;
    }
}
