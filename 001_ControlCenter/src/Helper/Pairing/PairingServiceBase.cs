using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ControlCenter.Helper.Pairing.Events;

namespace ControlCenter.Helper.Pairing
{
    /// <summary>
    /// Base class for pairing service implementations.
    /// Provides common functionality and event handling.
    /// </summary>
    public abstract class PairingServiceBase : IPairingService
    {
        protected readonly List<IPairableDevice> _discoveredDevices = new List<IPairableDevice>();
        protected readonly List<WiFiNetworkInfo> _availableNetworks = new List<WiFiNetworkInfo>();
        protected readonly object _lock = new object();
        private PairingState _state = PairingState.Idle;
        private IPairableDevice _connectedDevice;
        private bool _disposed;

        #region IPairingService Properties

        public abstract PairingTransportType TransportType { get; }

        public PairingState State
        {
            get { return _state; }
            protected set
            {
                // StateChanged fires only on an actual change. Setting the same state again raises
                // nothing.
                if (_state != value)
                {
                    var oldState = _state;
                    _state = value;
                    // The field is updated before the event, so handlers that read State see the
                    // new value.
                    OnStateChanged(oldState, value);
                }
            }
        }

        public IPairableDevice ConnectedDevice
        {
            get { return _connectedDevice; }
            protected set { _connectedDevice = value; }
        }

        public IReadOnlyList<IPairableDevice> DiscoveredDevices
        {
            get
            {
                lock (_lock)
                {
                    // The result is a copy taken under the lock, not a view of the live list. It
                    // does not reflect later additions and removals.
                    return _discoveredDevices.ToArray();
                }
            }
        }

        public IReadOnlyList<WiFiNetworkInfo> AvailableNetworks
        {
            get
            {
                lock (_lock)
                {
                    return _availableNetworks.ToArray();
                }
            }
        }

        /// <summary>
        /// Idle, Completed and Failed are the only resting states. Every other state counts as
        /// busy.
        /// </summary>
        public bool IsBusy => State != PairingState.Idle &&
                             State != PairingState.Completed &&
                             State != PairingState.Failed;

        #endregion

        #region IPairingService Events

        public event EventHandler<DeviceDiscoveredEventArgs> DeviceDiscovered;
        public event EventHandler<DeviceRemovedEventArgs> DeviceRemoved;
        public event EventHandler<PairingStateChangedEventArgs> StateChanged;
        public event EventHandler<NetworksAvailableEventArgs> NetworksAvailable;
        public event EventHandler<PairingProgressEventArgs> ProgressChanged;
        public event EventHandler<PairingErrorEventArgs> ErrorOccurred;
        public event EventHandler<DeviceConnectedEventArgs> DeviceConnected;

        #endregion

        #region IPairingService Methods (Abstract)

        public abstract Task StartDiscoveryAsync(CancellationToken cancellationToken = default);
        public abstract Task StopDiscoveryAsync();
        public abstract Task<PairingResult> ConnectToDeviceAsync(IPairableDevice device, CancellationToken cancellationToken = default);
        public abstract Task DisconnectAsync();
        public abstract Task<PairingResult> ScanNetworksAsync(CancellationToken cancellationToken = default);
        public abstract Task<PairingResult> WaitForConnectionAsync(TimeSpan timeout, CancellationToken cancellationToken = default);
        public abstract Task<PairingResult> IdentifyAsync(IPairableDevice device, CancellationToken cancellationToken = default);
        public abstract Task<PairingResult> InstallCertificatesAsync(string serverChainPem, string caCertPem, string serverKeyPem, CancellationToken cancellationToken = default);
        public abstract Task<PairingResult> PrepareForPairingAsync(IPairableDevice device, CancellationToken cancellationToken = default);
        public abstract Task<PairingResult> CompletePairingAsync(WiFiCredentials credentials, WiFiBandPreference preference, TimeSpan timeout, CancellationToken cancellationToken = default);
        public abstract Task ResetAsync();

        #endregion

        #region Virtual Methods

        public virtual void SuspendDiscovery() { }

        public virtual void ResumeDiscovery() { }

        #endregion

        #region Protected Event Invocation

        protected virtual void OnDeviceDiscovered(IPairableDevice device)
        {
            lock (_lock)
            {
                // Duplicates are matched by UniqueId, and the first instance seen stays in the
                // list. A later object with the same id is not stored.
                if (!_discoveredDevices.Exists(d => d.UniqueId == device.UniqueId))
                {
                    _discoveredDevices.Add(device);
                }
            }

            // Raised after the lock is released, and raised even when the device was a duplicate
            // and not added.
            DeviceDiscovered?.Invoke(this, new DeviceDiscoveredEventArgs(device));
        }

        protected virtual void OnDeviceRemoved(string deviceId)
        {
            lock (_lock)
            {
                // Removes every entry with this id. The event is raised even if nothing matched.
                _discoveredDevices.RemoveAll(d => d.UniqueId == deviceId);
            }

            DeviceRemoved?.Invoke(this, new DeviceRemovedEventArgs(deviceId));
        }

        protected virtual void OnStateChanged(PairingState oldState, PairingState newState)
        {
            StateChanged?.Invoke(this, new PairingStateChangedEventArgs(oldState, newState));
        }

        protected virtual void OnNetworksAvailable(IReadOnlyList<WiFiNetworkInfo> networks)
        {
            lock (_lock)
            {
                // Replaces the stored list instead of merging into it. An empty input clears it.
                _availableNetworks.Clear();
                _availableNetworks.AddRange(networks);
            }

            // Handlers receive the caller's list rather than the stored one. Both hold the same
            // items at this point.
            NetworksAvailable?.Invoke(this, new NetworksAvailableEventArgs(networks));
        }

        protected virtual void OnProgressChanged(PairingMessageKey messageKey, int? progressPercent = null)
        {
            ProgressChanged?.Invoke(this, new PairingProgressEventArgs(messageKey, progressPercent));
        }

        protected virtual void OnErrorOccurred(PairingFailureReason reason, Exception ex = null)
        {
            ErrorOccurred?.Invoke(this, new PairingErrorEventArgs(reason, ex));
        }

        protected virtual void OnDeviceConnected(IPairableDevice device, string ipAddress)
        {
            DeviceConnected?.Invoke(this, new DeviceConnectedEventArgs(device, ipAddress));
        }

        protected virtual void OnAdapterAvailabilityChanged(bool isAvailable, PairingMessageKey? statusMessageKey = null)
        {
            // TransportType is included so a listener subscribed to several services can tell
            // which adapter changed.
            AdapterAvailabilityChanged?.Invoke(this, new AdapterAvailabilityChangedEventArgs(TransportType, isAvailable, statusMessageKey));
        }

        protected virtual void OnAccessPermissionsChanged(bool hasPermissions)
        {
            AccessPermissionsChanged?.Invoke(this, new AccessPermissionsChangedEventArgs(TransportType, hasPermissions));
        }

        #endregion

        #region Adapter Status (Virtual with defaults)

        public virtual bool IsDiscovering => State == PairingState.Discovering;

        /// <summary>
        /// Defaults assume the adapter is present and access is granted. Transports that can lack
        /// either must override these.
        /// </summary>
        public virtual bool IsAdapterAvailable => true;

        public virtual PairingMessageKey? AdapterStatusMessageKey => null;

        public virtual bool IsIntelWiFiAdapter => false;

        public virtual bool HasAccessPermissions => true;

        public virtual Task<bool> RequestAccessPermissionsAsync() => Task.FromResult(true);

        public virtual event EventHandler<AdapterAvailabilityChangedEventArgs> AdapterAvailabilityChanged;
        public virtual event EventHandler<AccessPermissionsChangedEventArgs> AccessPermissionsChanged;

        #endregion

        #region Protected Helpers

        /// <summary>
        /// The lists and ConnectedDevice are cleared before State goes to Idle. StateChanged
        /// handlers then already see an empty service.
        /// </summary>
        protected virtual void Reset()
        {
            lock (_lock)
            {
                _discoveredDevices.Clear();
                _availableNetworks.Clear();
            }
            ConnectedDevice = null;
            State = PairingState.Idle;
        }

        protected void ValidateState(PairingState expectedState, string operation)
        {
            if (State != expectedState)
                throw new InvalidOperationException($"Cannot {operation} in state {State}. Expected state: {expectedState}");
        }

        /// <summary>
        /// Passes if State equals any listed state. An empty array always throws.
        /// </summary>
        protected void ValidateState(PairingState[] expectedStates, string operation)
        {
            foreach (var expected in expectedStates)
            {
                if (State == expected) return;
            }
            throw new InvalidOperationException($"Cannot {operation} in state {State}. Expected one of: {string.Join(", ", expectedStates)}");
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            // Cleanup has already run here, so the finalizer is skipped.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls do nothing after the first. Reset runs only when disposing is
            // true.
            if (!_disposed)
            {
                if (disposing)
                {
                    Reset();
                }
                _disposed = true;
            }
        }

        #endregion
    }
}
