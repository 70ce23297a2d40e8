using System;

namespace ControlCenter.Helper.Pairing.Events
{
    /// <summary>
    /// EventArgs for Quick Pair DeviceAdded event.
    /// Wraps IPairableDevice so consumers don't depend on internal adapter layer.
    /// </summary>
    public class DeviceDiscoveredEventArgs : EventArgs
    {
        /// <summary>
        /// The device is stored as passed, with no null check, so handlers should not assume it is
        /// set.
        /// </summary>
        public IPairableDevice Device { get; }

        public DeviceDiscoveredEventArgs(IPairableDevice device)
        {
            Device = device;
        }
    }

    /// <summary>
    /// EventArgs for Quick Pair DeviceRemoved event.
    /// </summary>
    public class DeviceRemovedEventArgs : EventArgs
    {
        public string DeviceId { get; }

        /// <summary>
        /// The id is stored without validation; an empty or null id reaches handlers unchanged.
        /// </summary>
        public DeviceRemovedEventArgs(string deviceId)
        {
            DeviceId = deviceId;
        }
    }

    /// <summary>
    /// EventArgs for PairingStateChanged event.
    /// </summary>
    public class PairingStateChangedEventArgs : EventArgs
    {
        public PairingState OldState { get; }
        public PairingState NewState { get; }

        /// <summary>
        /// Both states are recorded even when equal, so handlers that react only to real
        /// transitions must compare them.
        /// </summary>
        public PairingStateChangedEventArgs(PairingState oldState, PairingState newState)
        {
            OldState = oldState;
            NewState = newState;
        }
    }

    /// <summary>
    /// EventArgs for NetworksAvailable event.
    /// </summary>
    public class NetworksAvailableEventArgs : EventArgs
    {
        public System.Collections.Generic.IReadOnlyList<WiFiNetworkInfo> Networks { get; }

        /// <summary>
        /// The list reference is kept as given; a list changed later by its owner is seen changed
        /// by handlers, and an empty list is passed through.
        /// </summary>
        public NetworksAvailableEventArgs(System.Collections.Generic.IReadOnlyList<WiFiNetworkInfo> networks)
        {
            Networks = networks;
        }
    }

    /// <summary>
    /// EventArgs for PairingProgress event.
    /// Emits a <see cref="PairingMessageKey"/> for UI localization.
    /// </summary>
    public class PairingProgressEventArgs : EventArgs
    {
        /// <summary>Message key for UI localization.</summary>
        public PairingMessageKey MessageKey { get; }
        /// <summary>
        /// Null means no percentage is known for this step, so the UI should show indeterminate
        /// progress rather than zero.
        /// </summary>
        public int? ProgressPercent { get; }

        public PairingProgressEventArgs(PairingMessageKey messageKey, int? progressPercent = null)
        {
            MessageKey = messageKey;
            ProgressPercent = progressPercent;
        }
    }

    /// <summary>
    /// EventArgs for PairingError event.
    /// </summary>
    public class PairingErrorEventArgs : EventArgs
    {
        public PairingFailureReason Reason { get; }
        public Exception Exception { get; }

        /// <summary>
        /// The exception is optional; a failure reason can be raised without one, so handlers must
        /// allow a null Exception.
        /// </summary>
        public PairingErrorEventArgs(PairingFailureReason reason, Exception exception = null)
        {
            Reason = reason;
            Exception = exception;
        }
    }

    /// <summary>
    /// EventArgs for ConnectionMonitorService DeviceConnected event.
    /// Wraps IPairableDevice so consumers don't depend on internal BLE types.
    /// </summary>
    public class DeviceConnectedEventArgs : EventArgs
    {
        public IPairableDevice Device { get; }
        public string IpAddress { get; }

        /// <summary>
        /// The address is stored as text without parsing or validation.
        /// </summary>
        public DeviceConnectedEventArgs(IPairableDevice device, string ipAddress)
        {
            Device = device;
            IpAddress = ipAddress;
        }
    }

    /// <summary>
    /// EventArgs for adapter availability changes across pairing transports.
    /// </summary>
    public class AdapterAvailabilityChangedEventArgs : EventArgs
    {
        /// <summary>Type of pairing transport whose availability changed.</summary>
        public PairingTransportType TransportType { get; }

        /// <summary>Whether the adapter is currently available.</summary>
        public bool IsAvailable { get; }

        /// <summary>Message key for UI localization.</summary>
        public PairingMessageKey? StatusMessageKey { get; }

        /// <summary>
        /// A null status key means no message accompanies the change, which is the default when
        /// only availability is reported.
        /// </summary>
        public AdapterAvailabilityChangedEventArgs(PairingTransportType transportType, bool isAvailable, PairingMessageKey? statusMessageKey = null)
        {
            TransportType = transportType;
            IsAvailable = isAvailable;
            StatusMessageKey = statusMessageKey;
        }
    }

    /// <summary>
    /// EventArgs for access permission state changes across pairing transports.
    /// </summary>
    public class AccessPermissionsChangedEventArgs : EventArgs
    {
        /// <summary>Type of pairing transport whose permissions changed.</summary>
        public PairingTransportType TransportType { get; }

        /// <summary>Whether the user currently has access permissions.</summary>
        public bool HasPermissions { get; }

        /// <summary>
        /// Carries the current permission state for one transport, not a delta.
        /// </summary>
        public AccessPermissionsChangedEventArgs(PairingTransportType transportType, bool hasPermissions)
        {
            TransportType = transportType;
            HasPermissions = hasPermissions;
        }
    }
}
