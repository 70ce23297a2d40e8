/*
 * Runs one Bluetooth LE pairing session with a device. It tracks whether the system adapter is
 * usable, lists advertising devices that match a manufacturer ID, and connects over GATT. It then
 * installs generated certificates, collects the Wi-Fi networks the device reports, writes Wi-Fi
 * credentials and waits for the device to report the outcome. Callers run PrepareForPairingAsync
 * (stop discovery, connect, subscribe to IP indications, certificates, network scan) and then
 * CompletePairingAsync (connection option, credentials, wait), and the inherited State property
 * gates each step. GATT event handlers run on callback threads and pass values to waiting methods
 * through TaskCompletionSource fields and the cached _lastObservedState and _lastIpAddress, so a
 * value that arrives before a wait starts is not lost. The _lock object guards the
 * discovered-device and network lists that the advertisement, timer and indication callbacks
 * touch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Foundation.Metadata;
using Windows.Storage.Streams;

namespace ControlCenter.Helper.Pairing.BLE
{
	public partial class BLEPairingService : PairingServiceBase
	{
		/// <summary>
		/// Non-null only while discovery runs; every stop path here removes both handlers before
		/// Stop and sets it to null, and IdentifyAsync reads null as a sign that a connect stopped
		/// discovery.
		/// </summary>
		private BluetoothLEAdvertisementWatcher _watcher;
		private BluetoothLEDevice _bleDevice;
		private GattSession _gattSession;
		/// <summary>
		/// Completed by OnConnectionStatusChanged when the link drops; while it is null,
		/// LinkLostTask never completes, so the waits simply do not react to link loss.
		/// </summary>
		private TaskCompletionSource<bool> _linkLostTcs;

		// GATT Service and Characteristics
		private GattDeviceService _gattService;
		/// <summary>
		/// Filled by UUID in ConnectToDeviceAsync. Each user checks for null first: a missing scan,
		/// credential, state or identify characteristic gives CharacteristicsNotInitialized, a
		/// missing connect option gives false and a missing IP characteristic gives an empty IP.
		/// </summary>
		private GattCharacteristic _stateChar;
		private GattCharacteristic _wifiScanResultsChar;
		private GattCharacteristic _wifiCredentialChar;
		private GattCharacteristic _wifiIpAddressChar;
		private GattCharacteristic _wifiConnectOptionChar;
		private GattCharacteristic _identifyChar;

		// Discovery
		private CancellationTokenSource _discoveryCts;

		// Scan results accumulation
		private TaskCompletionSource<List<WiFiNetworkInfo>> _scanResultsTcs;
		/// <summary>
		/// Holds one entry per kept scan indication until the frame with the last-result bit
		/// arrives; cleared at the start of each scan and in ResetAsync, and guarded by _lock
		/// because indications arrive on GATT callback threads.
		/// </summary>
		private readonly List<WiFiNetworkInfo> _pendingScanResults = new List<WiFiNetworkInfo>();

		// IP address indication handling
		private TaskCompletionSource<string> _ipAddressTcs;
		/// <summary>
		/// Set only after SubscribeToIpAddressIndicationsAsync writes the descriptor successfully;
		/// when it is false, WaitForIpAddressIndicationAsync falls back to reading the
		/// characteristic.
		/// </summary>
		private bool _isIpAddressSubscribed;
		/// <summary>
		/// Last non-zero address from an indication, so a wait that starts after the indication can
		/// return at once. It is cleared before credentials are sent, so an address from an earlier
		/// attempt is not taken as success.
		/// </summary>
		private string _lastIpAddress;

		// State notification handling
		private TaskCompletionSource<BLEPairingManagerState> _stateTcs;
		/// <summary>
		/// Guards _lastObservedState and the publishing of _stateTcs together, so a terminal state
		/// that arrives while a wait registers is seen either through the cache or through the
		/// completion source.
		/// </summary>
		private readonly object _stateNotificationLock = new object();
		/// <summary>
		/// Most recent STATE value, from a notification or a direct read after a timeout; a
		/// terminal value here completes a wait that starts late.
		/// </summary>
		private BLEPairingManagerState? _lastObservedState;
		/// <summary>
		/// True only when the STATE descriptor write succeeded; WaitForConnectionAsync needs it
		/// before it picks the notification path.
		/// </summary>
		private bool _isStateNotificationSubscribed;

		// Track last reported device state (persists after session ends)
		public BLEPairingManagerState? LastReportedDeviceState { get; private set; }
		/// <summary>
		/// ReceivedIpAddress and LostLink are reset only at the start of PrepareForPairingAsync and
		/// are set by the IP and connection-status handlers, so they still describe the last
		/// attempt after a disconnect.
		/// </summary>
		public bool ReceivedIpAddress { get; private set; }
		public bool LostLink { get; private set; }

		/// <summary>
		/// Written by ParseWiFiScanResult from bit 0x80 of the second frame byte and read right
		/// after by the scan indication handler. It is written before the frame is validated, so a
		/// last frame of at least two bytes ends the scan even when its network is rejected.
		/// </summary>
		private bool _isLastScanResult;

		// Cleanup timer
		private Timer _cleanupTimer;
		/// <summary>
		/// Period of the stale-device sweep; with the 15 s DeviceTimeout a silent device leaves the
		/// list between 15 and 18 s after it was last seen.
		/// </summary>
		private static readonly TimeSpan CleanupInterval = TimeSpan.FromSeconds(3);

		// Bluetooth adapter availability
		private BluetoothAdapter _bluetoothAdapter;
		/// <summary>
		/// Its StateChanged event drives UpdateAdapterStatus; it is null when the adapter returns
		/// no radio, and in that case the adapter is assumed available.
		/// </summary>
		private Windows.Devices.Radios.Radio _bluetoothRadio;
		/// <summary>
		/// _isAdapterAvailable and _adapterStatusMessageKey are always written together, and the
		/// key is null only while the adapter counts as available.
		/// </summary>
		private bool _isAdapterAvailable;
		private PairingMessageKey? _adapterStatusMessageKey;
		/// <summary>
		/// Enumeration watcher for adapter arrival, removal and updates; it is created once under
		/// _adapterWatcherLock, and each of its events starts RefreshAdapterStateAsync.
		/// </summary>
		private Windows.Devices.Enumeration.DeviceWatcher _adapterDeviceWatcher;
		private readonly object _adapterWatcherLock = new object();
		/// <summary>
		/// Lets only one RefreshAdapterStateAsync run at a time, so a burst of watcher events
		/// re-reads the adapter one refresh after another instead of writing the adapter fields
		/// concurrently.
		/// </summary>
		private readonly SemaphoreSlim _adapterRefreshLock = new SemaphoreSlim(1, 1);
		/// <summary>
		/// With four attempts, a refresh waits at most three times, 1.5 s in total, before it gives
		/// up on a transient error.
		/// </summary>
		private static readonly TimeSpan AdapterRefreshRetryDelay = TimeSpan.FromMilliseconds(500);
		/// <summary>
		/// HRESULT that the refresh treats as transient, along with any message containing "Element
		/// not found".
		/// </summary>
		private const int AdapterRefreshElementNotFoundHResult = -2147023728;
		private const int AdapterRefreshMaxAttempts = 4;
		private const int ErrorCancelledHResult = -2147023673;

		public override PairingTransportType TransportType => PairingTransportType.BLE;

		public override bool IsAdapterAvailable => _isAdapterAvailable;

		public override PairingMessageKey? AdapterStatusMessageKey => _adapterStatusMessageKey;

		/// <summary>
		/// The currently connected BLE device, or null if not connected.
		/// </summary>
		public BLEPairableDevice ConnectedBLEDevice => ConnectedDevice as BLEPairableDevice;

		/// <summary>
		/// Device timeout - devices not seen within this period are removed.
		/// </summary>
		private static readonly TimeSpan DeviceTimeout = TimeSpan.FromSeconds(15);

		/// <summary>
		/// Initializes the Bluetooth adapter and checks for availability.
		/// Must be called before StartDiscoveryAsync.
		/// </summary>
		public async Task InitializeBluetoothAdapterAsync()
		{
			// The adapter is usable only if it supports both LE and LE secure connections. Every
			// outcome that completes without an exception starts the adapter device watcher, so a
			// later adapter arrival or change can update availability through
			// RefreshAdapterStateAsync.
			try
			{
				App.TraceLine(System.Diagnostics.TraceLevel.Info, "[BLE] Initializing Bluetooth adapter...");
				_bluetoothAdapter = await BluetoothAdapter.GetDefaultAsync();

				if (_bluetoothAdapter == null)
				{
					_isAdapterAvailable = false;
					_adapterStatusMessageKey = PairingMessageKey.ErrorNoAdapter;
					App.TraceLine(System.Diagnostics.TraceLevel.Warning, "[BLE] No Bluetooth adapter found");
					OnAdapterAvailabilityChanged(false, _adapterStatusMessageKey);
					StartAdapterDeviceWatcher();
					return;
				}

				// Check if adapter supports BLE
				if (!_bluetoothAdapter.IsLowEnergySupported || !_bluetoothAdapter.AreLowEnergySecureConnectionsSupported)
				{
					_isAdapterAvailable = false;
					_adapterStatusMessageKey = PairingMessageKey.ErrorNoAdapter;
					App.TraceLine(System.Diagnostics.TraceLevel.Warning, "[BLE] Bluetooth adapter does not support BLE");
					OnAdapterAvailabilityChanged(false, _adapterStatusMessageKey);
					StartAdapterDeviceWatcher();
					return;
				}

				// Reached only for an adapter that supports LE; LogAdapterDetailsAsync catches its
				// own failures, so logging cannot stop initialization.
				await LogAdapterDetailsAsync(_bluetoothAdapter);

				// Get radio to monitor state changes
				_bluetoothRadio = await _bluetoothAdapter.GetRadioAsync();

				// With a radio, availability follows the radio state from now on through
				// StateChanged; without one the adapter is simply taken as available.
				if (_bluetoothRadio != null)
				{
					_bluetoothRadio.StateChanged += OnBluetoothRadioStateChanged;
					UpdateAdapterStatus(_bluetoothRadio.State);
				}
				else
				{
					// Couldn't get radio (permission issue?), assume adapter is available
					_isAdapterAvailable = true;
					_adapterStatusMessageKey = null;
					App.TraceLine(System.Diagnostics.TraceLevel.Info, "[BLE] Bluetooth adapter available (no radio access)");
					OnAdapterAvailabilityChanged(true, null);
					StartAdapterDeviceWatcher();
				}

				// Reached on both radio branches; when the else branch has already started the
				// watcher, this call returns at once because the watcher field is set.
				StartAdapterDeviceWatcher();
			}
			catch (Exception ex)
			{
				// Any exception marks the adapter unavailable with ErrorGeneral and raises the
				// availability event; if the failure comes before the watcher start calls above,
				// the adapter watcher is not started.
				_isAdapterAvailable = false;
				_adapterStatusMessageKey = PairingMessageKey.ErrorGeneral;
				App.TraceLine(System.Diagnostics.TraceLevel.Error, "[BLE] Failed to initialize Bluetooth adapter: " + ex.Message);
				OnAdapterAvailabilityChanged(false, _adapterStatusMessageKey);
			}
		}

		/// <summary>
		/// Only logs. IsExtendedAdvertisingSupported is read only when ApiInformation reports the
		/// property on this system; otherwise "unknown" is logged, so the property is never touched
		/// where it does not exist.
		/// </summary>
		private static async Task LogAdapterDetailsAsync(BluetoothAdapter adapter)
		{
			try
			{
				var adapterInfo = await Windows.Devices.Enumeration.DeviceInformation.CreateFromIdAsync(adapter.DeviceId);
				string extendedAdvertising = ApiInformation.IsPropertyPresent(
					typeof(BluetoothAdapter).FullName, nameof(BluetoothAdapter.IsExtendedAdvertisingSupported))
					? adapter.IsExtendedAdvertisingSupported.ToString()
					: "unknown";

				// The address is formatted as 12 hex digits, the full 48-bit Bluetooth address.
				App.TraceLine(System.Diagnostics.TraceLevel.Info,
					$"[BLE] Adapter: '{adapterInfo?.Name}', Address={adapter.BluetoothAddress:X12}, " +
					$"CentralRole={adapter.IsCentralRoleSupported}, ExtendedAdvertising={extendedAdvertising}");
			}
			catch (Exception ex)
			{
				App.TraceLine(System.Diagnostics.TraceLevel.Warning,
					$"[BLE] Failed to read adapter details: 0x{ex.HResult:X8} {ex.Message}");
			}
		}

		private void OnBluetoothRadioStateChanged(Windows.Devices.Radios.Radio sender, object args)
		{
			// Raised by the radio on its own thread; the new state goes through the same status
			// logic used at startup and on refresh.
			App.TraceLine(System.Diagnostics.TraceLevel.Info, $"[BLE] Bluetooth radio state changed: {sender.State}");
			UpdateAdapterStatus(sender.State);
		}

		private void UpdateAdapterStatus(Windows.Devices.Radios.RadioState state)
		{
			// Captured so that, while the radio is on, the availability event is raised only on a
			// real change.
			var wasAvailable = _isAdapterAvailable;

			switch (state)
			{
				case Windows.Devices.Radios.RadioState.On:
					_isAdapterAvailable = true;
					_adapterStatusMessageKey = null;
					break;

				case Windows.Devices.Radios.RadioState.Off:
				case Windows.Devices.Radios.RadioState.Disabled:
					_isAdapterAvailable = false;
					_adapterStatusMessageKey = PairingMessageKey.ErrorAdapterDisabled;
					App.TraceLine(System.Diagnostics.TraceLevel.Info, $"[BLE] Bluetooth radio state: {state}");
					// Reset state if we were in the middle of an operation
					if (State != PairingState.Idle)
					{
						App.TraceLine(System.Diagnostics.TraceLevel.Info, $"[BLE] Resetting state from {State} to Idle due to radio state change");
						// An active pairing step cannot continue without the radio, so the GATT
						// resources and connected device are dropped and State returns to Idle.
						CleanupBleResources();
						ConnectedDevice = null;
						State = PairingState.Idle;
					}
					break;

				// Any other radio state, such as Unknown, also counts as unavailable.
				default:
					_isAdapterAvailable = false;
					_adapterStatusMessageKey = PairingMessageKey.ErrorAdapterDisabled;
					App.TraceLine(System.Diagnostics.TraceLevel.Warning, $"[BLE] Unknown Bluetooth radio state: {state}");
					break;
			}

			App.TraceLine(System.Diagnostics.TraceLevel.Info, $"[BLE] Adapter available: {_isAdapterAvailable}, Status: {_adapterStatusMessageKey}");

			// The event fires when availability changes and on every non-On state, even when the
			// adapter is already unavailable; a repeated On is not reported. Example: starting
			// unavailable, the states Off, Off, On, On raise the event three times.
			if (wasAvailable != _isAdapterAvailable || state != Windows.Devices.Radios.RadioState.On)
			{
				OnAdapterAvailabilityChanged(_isAdapterAvailable, _adapterStatusMessageKey);
			}
		}

		/// <summary>
		/// Starts scanning for MelviTix BLE devices.
		/// Devices are added to DiscoveredDevices as they are found.
		/// </summary>
		public override async Task StartDiscoveryAsync(CancellationToken cancellationToken = default)
		{
			// Initializes the adapter on first use. An unavailable adapter returns quietly without
			// changing State, while a busy State throws InvalidOperationException; only Idle or
			// Failed may start discovery.
			App.TraceLine(System.Diagnostics.TraceLevel.Info, $"[BLE] StartDiscoveryAsync called, current state: {State}");

			// Initialize Bluetooth adapter if not done yet
			if (_bluetoothAdapter == null)
			{
				await InitializeBluetoothAdapterAsync();
			}

			// Check if adapter is available
			if (!_isAdapterAvailable)
			{
				App.TraceLine(System.Diagnostics.TraceLevel.Warning, $"[BLE] Cannot start discovery: {_adapterStatusMessageKey}");
				return;
			}

			if (State != PairingState.Idle && State != PairingState.Failed)
			{
				App.TraceLine(System.Diagnostics.TraceLevel.Warning, $"[BLE] Cannot start discovery in state {State}");
				throw new InvalidOperationException($"Cannot start discovery in state {State}");
			}

			// Clear previous discoveries
			lock (_lock)
			{
				// Clearing under _lock keeps the advertisement and cleanup callbacks from reading
				// the list while it changes; each discovery session starts empty, including the
				// restart done by IdentifyAsync.
				_discoveredDevices.Clear();
				App.TraceLine(System.Diagnostics.TraceLevel.Info, "[BLE] Cleared discovered devices list");
			}

			// State must be Discovering before the watcher starts, because OnAdvertisementReceived
			// and CleanupStaleDevices ignore everything in any other state.
			State = PairingState.Discovering;
			OnProgressChanged(PairingMessageKey.ProgressDiscovering);

			// Linked to the caller token; ScanNetworksAsync later cancels this source and replaces
			// it.
			_discoveryCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

			// Start BLE advertisement watcher with manufacturer data filter for MelviTix devices
			App.TraceLine(System.Diagnostics.TraceLevel.Info, "[BLE] Creating BluetoothLEAdvertisementWatcher...");
			_watcher = new BluetoothLEAdvertisementWatcher
			{
				// Active scanning to also receive scan response data (device name)
				ScanningMode = BluetoothLEScanningMode.Active
			};

			// Filter for MelviTix devices
			App.TraceLine(System.Diagnostics.TraceLevel.Info, $"[BLE] Setting manufacturer filter for CompanyId: 0x{BLEPairableDevice.ObvotoManufacturerId:X4}");
			var manufacturerFilter = new BluetoothLEManufacturerData
			{
				CompanyId = BLEPairableDevice.ObvotoManufacturerId
			};
			// Only advertisements whose manufacturer data carry this company ID pass the system
			// filter; TryCreateFromAdvertisement then decides for each advertisement that passes.
			_watcher.AdvertisementFilter.Advertisement.ManufacturerData.Add(manufacturerFilter);

			// The handlers are attached before Start, so neither an early advertisement nor a stop
			// event is missed.
			_watcher.Received += OnAdvertisementReceived;
			_watcher.Stopped += OnWatcherStopped;

			// Start cleanup timer to remove devices that are no longer visible
			_cleanupTimer = new Timer(CleanupStaleDevices, null, CleanupInterval, CleanupInterval);

			App.TraceLine(System.Diagnostics.TraceLevel.Info, "[BLE] Starting BLE watcher...");
			_watcher.Start();
			App.TraceLine(System.Diagnostics.TraceLevel.Info, $"[BLE] BLE watcher started, status: {_watcher.Status}");
			// Nothing in this method waits; the awaited completed task lets the async override
			// finish synchronously after Start.
			await Task.CompletedTask;
		}

		/// <summary>
		/// Stops the ongoing device discovery.
		/// </summary>
		public override async Task StopDiscoveryAsync()
		{
			// The handlers are removed before Stop, so the Stopped event caused by this deliberate
			// stop does not reach OnWatcherStopped.
			if (_watcher != null)
			{
				_watcher.Received -= OnAdvertisementReceived;
				_watcher.Stopped -= OnWatcherStopped;
				_watcher.Stop();
				_watcher = null;
			}


			if (_cleanupTimer != null)
			{
				_cleanupTimer.Dispose();
				_cleanupTimer = null;
			}

			// If we're still in discovering state, move back to idle/failed
			if (State == PairingState.Discovering)
			{
				// Ending discovery with nothing found counts as Failed; with at least one device,
				// State returns to Idle.
				State = DiscoveredDevices.Count > 0 ? PairingState.Idle : PairingState.Failed;
			}

			await Task.CompletedTask;
		}

		/// <summary>
		/// Runs on the watcher's callback thread for every advertisement that passes the
		/// manufacturer filter.
		/// </summary>
		private void OnAdvertisementReceived(
			BluetoothLEAdvertisementWatcher sender,
			BluetoothLEAdvertisementReceivedEventArgs args)
		{
			// Only process if we're still in discovery mode
			if (State != PairingState.Discovering)
				return;

			// Any exception while reading or matching is logged and the advertisement dropped, so
			// one bad packet does not end discovery.
			try
			{
				// Log all received advertisements for debugging
				var localName = args.Advertisement.LocalName ?? "(no name)";
				var bluetoothAddress = args.BluetoothAddress.ToString("X12");
				var rssi = args.RawSignalStrengthInDBm;
				var manufacturerDataInfo = new StringBuilder();
				foreach (var mfgData in args.Advertisement.ManufacturerData)
				{
					manufacturerDataInfo.Append($"[CompanyId=0x{mfgData.CompanyId:X4}");
					if (mfgData.Data != null && mfgData.Data.Length > 0)
					{
						var dataBytes = mfgData.Data.ToArray();
						manufacturerDataInfo.Append($", Data={BitConverter.ToString(dataBytes)}");
					}
					manufacturerDataInfo.Append("] ");
				}

				App.TraceLine(System.Diagnostics.TraceLevel.Verbose,
					$"[BLE] Advertisement: Name='{localName}', Addr={bluetoothAddress}, RSSI={rssi}dBm, MfgData={manufacturerDataInfo}");

				// Try to create a MelviTix device from this advertisement
				if (!BLEPairableDevice.TryCreateFromAdvertisement(args, out var device))
				{
					return;
				}

				// Check if we already have this device
				BLEPairableDevice existingDevice = null;
				// Devices are matched by Bluetooth address, not by name, so a device that changes
				// its advertised name stays a single list entry.
				lock (_lock)
				{
					existingDevice = _discoveredDevices
						.OfType<BLEPairableDevice>()
						.FirstOrDefault(d => d.BluetoothAddress == device.BluetoothAddress);
				}

				// A new address goes to OnDeviceDiscovered; a known one gets UpdateLastSeen with
				// the new RSSI, and the stale sweep compares LastSeen against DeviceTimeout.
				if (existingDevice == null)
				{
					// New device found
					OnDeviceDiscovered(device);
					App.TraceLine(System.Diagnostics.TraceLevel.Info, $"[BLE] Device added to list: {device.Name} ({device.BluetoothAddressString})");
				}
				else
				{
					// Update RSSI for existing device
					existingDevice.UpdateLastSeen(rssi);
					App.TraceLine(System.Diagnostics.TraceLevel.Verbose, $"[BLE] Device already in list, updated LastSeen: {device.Name}");
				}
			}
			catch (Exception ex)
			{
				App.TraceLine(System.Diagnostics.TraceLevel.Warning, "[BLE] Error processing advertisement: " + ex.Message);
			}
		}

		private void OnWatcherStopped(
			BluetoothLEAdvertisementWatcher sender,
			BluetoothLEAdvertisementWatcherStoppedEventArgs args)
		{
			App.TraceLine(System.Diagnostics.TraceLevel.Info, $"[BLE] Watcher stopped, Error: {args.Error}");
			// A stop that reports Success needs no handling. RadioNotAvailable clears the adapter
			// and radio fields, so the next StartDiscoveryAsync initializes the adapter again; any
			// other error is raised as an Unknown failure.
			if (args.Error != BluetoothError.Success)
			{
				if (args.Error == BluetoothError.RadioNotAvailable)
				{
					_isAdapterAvailable = false;
					_adapterStatusMessageKey = PairingMessageKey.ErrorNoBluetoothAdapter;
					_bluetoothAdapter = null;
					_bluetoothRadio = null;
					App.TraceLine(System.Diagnostics.TraceLevel.Warning, "[BLE] Bluetooth radio not available - adapter missing or disabled");
					OnAdapterAvailabilityChanged(false, _adapterStatusMessageKey);
				}
				else
				{
					OnErrorOccurred(PairingFailureReason.Unknown);
				}
			}
		}

		private void StartAdapterDeviceWatcher()
		{
			// The null check under the lock means repeated calls, such as the two in
			// InitializeBluetoothAdapterAsync, create and start the watcher only once.
			lock (_adapterWatcherLock)
			{
				if (_adapterDeviceWatcher != null)
				{
					return;
				}

				// The selector matches Bluetooth adapter device interfaces, so an adapter's
				// arrival, removal and property changes all reach the handlers below.
				var selector = BluetoothAdapter.GetDeviceSelector();
				_adapterDeviceWatcher = Windows.Devices.Enumeration.DeviceInformation.CreateWatcher(selector);
				_adapterDeviceWatcher.Added += OnAdapterDeviceChanged;
				_adapterDeviceWatcher.Removed += OnAdapterDeviceUpdated;
				_adapterDeviceWatcher.Updated += OnAdapterDeviceUpdated;
				_adapterDeviceWatcher.Start();
			}
		}

		private void OnAdapterDeviceChanged(Windows.Devices.Enumeration.DeviceWatcher sender, Windows.Devices.Enumeration.DeviceInformation args)
		{
			// The task is discarded, so RefreshAdapterStateAsync must handle its own errors; its
			// catch block does this for the adapter and radio calls.
			_ = RefreshAdapterStateAsync("DeviceWatcherChanged");
		}

		private void OnAdapterDeviceUpdated(Windows.Devices.Enumeration.DeviceWatcher sender, Windows.Devices.Enumeration.DeviceInformationUpdate args)
		{
			_ = RefreshAdapterStateAsync("DeviceWatcherUpdated");
		}

		private async Task RefreshAdapterStateAsync(string reason)
		{
			// Re-reads the default adapter and radio, and retries only element-not-found failures.
			// Example: failure, failure, success waits 500 ms twice and then applies the radio
			// state; four transient failures end with ErrorGeneral after 1.5 s of delays.
			await _adapterRefreshLock.WaitAsync();
			try
			{
				for (var attempt = 1; attempt <= AdapterRefreshMaxAttempts; attempt++)
				{
					try
					{
						// Assigns the field directly, so a refresh can replace the adapter that
						// InitializeBluetoothAdapterAsync found, or set it to null.
						_bluetoothAdapter = await BluetoothAdapter.GetDefaultAsync();

						if (_bluetoothAdapter == null)
						{
							_isAdapterAvailable = false;
							_adapterStatusMessageKey = PairingMessageKey.ErrorNoAdapter;
							App.TraceLine(System.Diagnostics.TraceLevel.Info, $"[BLE] Adapter refresh ({reason}): no adapter");
							OnAdapterAvailabilityChanged(false, _adapterStatusMessageKey);
							return;
						}

						_bluetoothRadio = await _bluetoothAdapter.GetRadioAsync();

						if (_bluetoothRadio != null)
						{
							// UpdateAdapterStatus also resets an active pairing when the radio is
							// off or disabled.
							UpdateAdapterStatus(_bluetoothRadio.State);
						}
						else
						{
							_isAdapterAvailable = true;
							_adapterStatusMessageKey = null;
							App.TraceLine(System.Diagnostics.TraceLevel.Info, $"[BLE] Adapter refresh ({reason}): adapter available (no radio access)");
							OnAdapterAvailabilityChanged(true, null);
						}

						// A successful read ends the loop; the loop repeats only through the
						// continue in the catch block.
						return;
					}
					catch (Exception ex)
					{
						var isTransientElementMissing = IsTransientAdapterRefreshException(ex);
						// Retries while attempts remain; on the last attempt a transient error
						// falls through to the failure branch, where it is logged at Info instead
						// of Warning.
						if (isTransientElementMissing && attempt < AdapterRefreshMaxAttempts)
						{
							App.TraceLine(System.Diagnostics.TraceLevel.Info,
								$"[BLE] Adapter refresh ({reason}) transient '{ex.Message}', retrying in {AdapterRefreshRetryDelay.TotalMilliseconds:0}ms (attempt {attempt}/{AdapterRefreshMaxAttempts})");
							await Task.Delay(AdapterRefreshRetryDelay);
							continue;
						}

						_isAdapterAvailable = false;
						_adapterStatusMessageKey = PairingMessageKey.ErrorGeneral;
						var level = isTransientElementMissing
							? System.Diagnostics.TraceLevel.Info
							: System.Diagnostics.TraceLevel.Warning;
						App.TraceLine(level, $"[BLE] Adapter refresh ({reason}) failed: {ex.Message}");
						OnAdapterAvailabilityChanged(false, _adapterStatusMessageKey);
						return;
					}
				}
			}
			finally
			{
				// Released in finally, so an early return or an exception never blocks later
				// refreshes.
				_adapterRefreshLock.Release();
			}
		}

		private static bool IsTransientAdapterRefreshException(Exception ex)
		{
			// Either test alone is enough; the message test ignores case.
			return ex.HResult == AdapterRefreshElementNotFoundHResult || ex.Message.IndexOf("Element not found", StringComparison.OrdinalIgnoreCase) >= 0;
		}

		/// <summary>
		/// Timer callback on a thread-pool thread. It does nothing outside discovery, so a tick
		/// that fires after a connect has changed State removes nothing.
		/// </summary>
		private void CleanupStaleDevices(object state)
		{
			if (State != PairingState.Discovering)
				return;

			// Example: with DeviceTimeout at 15 s, a device last seen 16 s ago is removed, while
			// one seen exactly 15 s ago stays until a later tick.
			var now = DateTimeOffset.UtcNow;
			List<BLEPairableDevice> staleDevices;

			lock (_lock)
			{
				// Stale devices are chosen under _lock but removed outside it, so OnDeviceRemoved
				// is never called while this method holds the list lock.
				staleDevices = _discoveredDevices
					.OfType<BLEPairableDevice>()
					.Where(d => (now - d.LastSeen) > DeviceTimeout)
					.ToList();
			}

			foreach (var device in staleDevices)
			{
				App.TraceLine(System.Diagnostics.TraceLevel.Info, $"[BLE] Removing stale device: {device.Name} (not seen for {DeviceTimeout.TotalSeconds}s)");
				OnDeviceRemoved(device.UniqueId);
			}
		}

		/// <summary>
		/// Connects to a specific device and subscribes to notifications.
		/// </summary>
		public override async Task<PairingResult> ConnectToDeviceAsync(
			IPairableDevice device,
			CancellationToken cancellationToken = default)
		{
			// Anything other than a BLE device fails at once, without touching the watcher or
			// State.
			if (device is not BLEPairableDevice bleDevice)
			{
				return PairingResult.Failed(PairingFailureReason.ConnectionFailed);
			}

			// Check if already connected to this device
			if (ConnectedDevice != null &&
				ConnectedDevice.UniqueId == device.UniqueId &&
				_gattService != null &&
				_stateChar != null)
			{
				// Reusing a session needs the same device id plus the pairing service and STATE
				// characteristic. Discovery is still stopped and State set to Connected, so
				// callers see the same outcome as after a fresh connect.
				App.TraceLine(System.Diagnostics.TraceLevel.Info, $"[BLE] Already connected to {device.Name}, skipping reconnection");
				// Stop watcher since we're already connected
				if (_watcher != null)
				{
					_watcher.Received -= OnAdvertisementReceived;
					_watcher.Stopped -= OnWatcherStopped;
					_watcher.Stop();
					_watcher = null;
				}
				if (_cleanupTimer != null)
				{
					_cleanupTimer.Dispose();
					_cleanupTimer = null;
				}
				State = PairingState.Connected;
				return PairingResult.Succeeded();
			}

			OnProgressChanged(PairingMessageKey.ProgressConnecting);

			// Stop watcher during connection
			if (_watcher != null)
			{
				// Discovery must stop before the connect; this repeats the StopDiscoveryAsync
				// teardown without its State change, because State becomes Connecting next.
				_watcher.Received -= OnAdvertisementReceived;
				_watcher.Stopped -= OnWatcherStopped;
				_watcher.Stop();
				_watcher = null;
			}

			// Stop cleanup timer during connection
			if (_cleanupTimer != null)
			{
				_cleanupTimer.Dispose();
				_cleanupTimer = null;
			}

			// State becomes Connecting before CleanupBleResources runs, and that cleanup runs
			// before any new handle is assigned to the fields below.
			State = PairingState.Connecting;

			// Cleanup any previous connection
			CleanupBleResources();

			try
			{
				App.TraceLine(System.Diagnostics.TraceLevel.Info, $"[BLE] Connecting to device {bleDevice.Name}...");

				// Get BluetoothLEDevice from address
				_bleDevice = await BluetoothLEDevice.FromBluetoothAddressAsync(bleDevice.BluetoothAddress);
				// A null device means the address could not be resolved. This failure and the next
				// two set Failed but do not restart discovery; only the exception path does that.
				if (_bleDevice == null)
				{
					App.TraceLine(System.Diagnostics.TraceLevel.Warning, "[BLE] Failed to get BluetoothLEDevice");
					State = PairingState.Failed;
					return PairingResult.Failed(PairingFailureReason.ConnectionFailed);
				}

				App.TraceLine(System.Diagnostics.TraceLevel.Info, $"[BLE] Connection status: {_bleDevice.ConnectionStatus}");
				App.TraceLine(System.Diagnostics.TraceLevel.Info, $"[BLE] Available services: {_bleDevice.GattServices.Count}");
				// From here on, a dropped link reaches OnConnectionStatusChanged, which drives the
				// link-lost hand-over during the wait for connection.
				_bleDevice.ConnectionStatusChanged += OnConnectionStatusChanged;

				// Create GATT session for GATT operations
				App.TraceLine(System.Diagnostics.TraceLevel.Info, "[BLE] Creating GATT session...");
				_gattSession = await GattSession.FromDeviceIdAsync(_bleDevice.BluetoothDeviceId);
				if (_gattSession == null)
				{
					App.TraceLine(System.Diagnostics.TraceLevel.Warning, "[BLE] Failed to create GATT session");
					State = PairingState.Failed;
					return PairingResult.Failed(PairingFailureReason.ConnectionFailed);
				}

				// Get pairing service
				App.TraceLine(System.Diagnostics.TraceLevel.Info, $"[BLE] Discovering Pairing Service: {BLEConstants.ServiceUuid}...");
				// The service is looked up by the pairing UUID, and only the first matching
				// service is used.
				var serviceResult = await _bleDevice.GetGattServicesForUuidAsync(BLEConstants.ServiceUuid);

				if (serviceResult.Status != GattCommunicationStatus.Success || serviceResult.Services.Count == 0)
				{
					App.TraceLine(System.Diagnostics.TraceLevel.Warning, $"[BLE] Pairing service not found on device");
					State = PairingState.Failed;
					return PairingResult.Failed(PairingFailureReason.CharacteristicsNotInitialized);
				}

				_gattService = serviceResult.Services[0];
				App.TraceLine(System.Diagnostics.TraceLevel.Info, $"[BLE] Found Pairing Service: {_gattService.Uuid}");

				// Discover characteristics
				App.TraceLine(System.Diagnostics.TraceLevel.Info, "[BLE] Discovering characteristics...");
				var characteristicsResult = await _gattService.GetCharacteristicsAsync();

			if (characteristicsResult.Status != GattCommunicationStatus.Success)
			{
				App.TraceLine(System.Diagnostics.TraceLevel.Warning, $"[BLE] Failed to get characteristics: {characteristicsResult.Status}");
				State = PairingState.Failed;
				return PairingResult.Failed(PairingFailureReason.CharacteristicsNotInitialized);
			}

			// Store characteristics
			foreach (var characteristic in characteristicsResult.Characteristics)
			{
				// The upper-case string is used only in the log line; matching compares the Guid
				// values below. An unknown UUID is ignored, and a repeated one replaces the
				// earlier match.
				var uuid = characteristic.Uuid.ToString().ToUpperInvariant();
				App.TraceLine(System.Diagnostics.TraceLevel.Info, $"[BLE]   Found characteristic: {uuid}");

				if (characteristic.Uuid == BLEConstants.StateCharUuid)
					_stateChar = characteristic;
				else if (characteristic.Uuid == BLEConstants.WiFiScanResultsCharUuid)
					_wifiScanResultsChar = characteristic;
				else if (characteristic.Uuid == BLEConstants.WiFiCredentialCharUuid)
					_wifiCredentialChar = characteristic;
				else if (characteristic.Uuid == BLEConstants.WiFiIpAddressCharUuid)
					_wifiIpAddressChar = characteristic;
				else if (characteristic.Uuid == BLEConstants.WiFiConnectOptionCharUuid)
					_wifiConnectOptionChar = characteristic;
				else if (characteristic.Uuid == BLEConstants.RemoteIdentifyCharUuid)
					_identifyChar = characteristic;
			}

			// Subscribe to WiFi Scan Results indications
			if (_wifiScanResultsChar != null)
			{
				App.TraceLine(System.Diagnostics.TraceLevel.Info, "[BLE] Subscribing to WiFi Scan Results indications...");
				// The handler is attached before the descriptor write, so an indication that
				// arrives right after the write is not lost. A failed write only logs and the
				// connect still succeeds, leaving ScanNetworksAsync to time out if no results
				// come.
				_wifiScanResultsChar.ValueChanged += OnWiFiScanResultsValueChanged;

				var descriptorResult = await _wifiScanResultsChar
					.WriteClientCharacteristicConfigurationDescriptorAsync(
						GattClientCharacteristicConfigurationDescriptorValue.Indicate);

				if (descriptorResult != GattCommunicationStatus.Success)
				{
					App.TraceLine(System.Diagnostics.TraceLevel.Warning, $"[BLE] Failed to subscribe to scan results: {descriptorResult}");
				}
				else
				{
					App.TraceLine(System.Diagnostics.TraceLevel.Info, "[BLE] Successfully subscribed to WiFi Scan Results");
				}
			}
			else
			{
				App.TraceLine(System.Diagnostics.TraceLevel.Warning, "[BLE] WiFi Scan Results characteristic not found");
			}

			// Subscribe to STATE notifications if supported (desktop app v1.0.4 / firmware >= 1.1.5)
			await SubscribeToStateNotificationsAsync();

			// Store state and move to DeviceConnected (not NetworksReady until scan completes)
			ConnectedDevice = bleDevice;
			// ConnectedDevice is assigned only after the GATT setup above has succeeded.
			State = PairingState.Connected;
			OnProgressChanged(PairingMessageKey.ProgressConnected);

			App.TraceLine(System.Diagnostics.TraceLevel.Info, $"[BLE] Connected to {bleDevice.Name}");
			return PairingResult.Succeeded();
		}
		catch (OperationCanceledException)
		{
			// Cancellation sets Failed and does not restart discovery.
			State = PairingState.Failed;
			return PairingResult.Failed(PairingFailureReason.Cancelled);
		}
		catch (Exception ex)
		{
			App.TraceLine(System.Diagnostics.TraceLevel.Warning, "[BLE] Failed to connect: " + ex.Message);
			State = PairingState.Failed;

			// Restart watcher to continue showing devices after connection failure
			App.TraceLine(System.Diagnostics.TraceLevel.Info, "[BLE] Restarting BLE watcher after connection failure");
			// Only an exception restarts the watcher and cleanup timer. State stays Failed, so
			// OnAdvertisementReceived and CleanupStaleDevices ignore events until State is
			// Discovering again, as IdentifyAsync arranges.
			_watcher = new BluetoothLEAdvertisementWatcher
			{
				// Active scanning to also receive scan response data (device name)
				ScanningMode = BluetoothLEScanningMode.Active
			};

			// Filter for MelviTix devices
			var manufacturerFilter = new BluetoothLEManufacturerData
			{
				CompanyId = BLEPairableDevice.ObvotoManufacturerId
			};
			_watcher.AdvertisementFilter.Advertisement.ManufacturerData.Add(manufacturerFilter);

			_watcher.Received += OnAdvertisementReceived;
			_watcher.Stopped += OnWatcherStopped;
			_watcher.Start();

			// Restart cleanup timer
			_cleanupTimer = new Timer(CleanupStaleDevices, null, CleanupInterval, CleanupInterval);

			return PairingResult.Failed(PairingFailureReason.ConnectionFailed);
		}
	}

		private void OnConnectionStatusChanged(BluetoothLEDevice sender, object args)
		{
			// Any status other than Connected counts as a lost link.
			if (sender.ConnectionStatus == BluetoothConnectionStatus.Connected)
				return;

			// The Bluetooth link closed while we were connected. If this happens
			// right after we handed our network over, the device processes that
			// hand-over by dropping the BLE link, so give way to network discovery.
			App.TraceLine(System.Diagnostics.TraceLevel.Warning,
				$"[BLE] Bluetooth link to {sender.Name} lost, state: {State}");
			// LostLink stays true after the session ends. Completing _linkLostTcs wakes whichever
			// wait is racing LinkLostTask, and TrySetResult lets repeated disconnect events pass
			// without error.
			LostLink = true;
			_linkLostTcs?.TrySetResult(true);
		}

		/// <summary>
		/// Falls back to a task that never completes, so Task.WhenAny then waits only for its other
		/// tasks. Each read can build a new task, which is why callers read it once into a local
		/// and compare against that local.
		/// </summary>
		private Task LinkLostTask => _linkLostTcs?.Task ?? Task.Delay(Timeout.Infinite);

		public override async Task DisconnectAsync()
		{
			// Leaves the discovered-device and network lists as they are; ResetAsync clears those
			// too.
			CleanupBleResources();
			ConnectedDevice = null;
			State = PairingState.Idle;
			await Task.CompletedTask;
		}

		/// <summary>
		/// Resets the pairing service to idle state, clearing all cached data.
		/// Use this when starting a fresh pairing session to ensure no stale data is used.
		/// </summary>
		public override async Task ResetAsync()
		{
			App.TraceLine(System.Diagnostics.TraceLevel.Info, "[BLE] Resetting pairing service");
			// Disconnects first, then clears the network list and scan buffer under _lock and
			// cancels any pending completion sources, so their waiters wake instead of running to
			// their timeouts.
			await DisconnectAsync();

			// Clear cached data specific to BLE
			lock (_lock)
			{
				_availableNetworks.Clear();
				_pendingScanResults.Clear();
			}

			// Reset state tracking
			_ipAddressTcs?.TrySetCanceled();
			_ipAddressTcs = null;
			_stateTcs?.TrySetCanceled();
			_stateTcs = null;
			// Clearing the caches means a wait that starts later cannot complete from a state or
			// IP seen in the old session.
			_lastObservedState = null;
			_lastIpAddress = null;

			App.TraceLine(System.Diagnostics.TraceLevel.Info, "[BLE] Pairing service reset complete");
		}

		/// <summary>
		/// Resets state for retry attempt after credentials have been sent.
		/// Unlike ResetAsync, this preserves the network list and device connection.
		/// Used when the device reports an error and user clicks Retry.
		/// </summary>
		public void ResetForRetry()
		{
			// Unlike ResetAsync, this keeps the GATT session, the network list and the
			// subscriptions, so the user can choose a network again and CompletePairingAsync can
			// send new credentials.
			App.TraceLine(System.Diagnostics.TraceLevel.Info, "[BLE] Resetting state for retry");

			// Reset state tracking for new attempt
			_ipAddressTcs?.TrySetCanceled();
			_ipAddressTcs = null;
			_stateTcs?.TrySetCanceled();
			_stateTcs = null;
			_lastObservedState = null;
			_lastIpAddress = null;

			// Reset to NetworksReady so user can select a network again
			// Only if we still have a valid connection and networks
			if (ConnectedDevice != null && _availableNetworks.Count > 0)
			{
				// NetworksReady is the state SendCredentialsAsync validates for. Without a device
				// or networks the session counts as gone and State drops to Idle, so the caller
				// must prepare again.
				State = PairingState.NetworksReady;
				App.TraceLine(System.Diagnostics.TraceLevel.Info, "[BLE] State reset to NetworksReady for retry");
			}
			else
			{
				// Connection was lost, need to go back to Idle
				State = PairingState.Idle;
				App.TraceLine(System.Diagnostics.TraceLevel.Info, "[BLE] State reset to Idle (no connected device or networks)");
			}
		}

		/// <summary>
		/// Scans for available WiFi networks using the device.
		/// </summary>
		public override async Task<PairingResult> ScanNetworksAsync(
			CancellationToken cancellationToken = default)
		{
			// ValidateState sits outside the try, so whatever it throws for a wrong state reaches
			// the caller instead of becoming a failed result.
			ValidateState(PairingState.Connected, "scan networks");

			// State moves to ScanningNetworks before the characteristic check, so a missing
			// characteristic ends in Failed rather than leaving State at Connected.
			State = PairingState.ScanningNetworks;
			OnProgressChanged(PairingMessageKey.ProgressScanningNetworks);

			if (_wifiScanResultsChar == null)
			{
				App.TraceLine(System.Diagnostics.TraceLevel.Warning, "[BLE] WiFi Scan Results characteristic not initialized");
				State = PairingState.Failed;
				return PairingResult.Failed(PairingFailureReason.CharacteristicsNotInitialized);
			}

			try
			{
				// Always clear previous results before starting new scan
				_scanResultsTcs = new TaskCompletionSource<List<WiFiNetworkInfo>>();
				_pendingScanResults.Clear();

				// Cancel any existing scan first
				_discoveryCts?.Cancel();
				_discoveryCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

				// Wait for indications
				var timeoutTask = Task.Delay(BLEConstants.ScanTimeoutMs, cancellationToken);
				var completedTask = await Task.WhenAny(_scanResultsTcs.Task, timeoutTask);

				if (completedTask == timeoutTask)
				{
					App.TraceLine(System.Diagnostics.TraceLevel.Warning, "[BLE] Network scan timed out");
					State = PairingState.Failed;
					return PairingResult.Failed(PairingFailureReason.NetworkScanFailed);
				}

			cancellationToken.ThrowIfCancellationRequested();

			// The task has already completed, so this await only unwraps the list.
			var networks = await _scanResultsTcs.Task;

			App.TraceLine(System.Diagnostics.TraceLevel.Info, $"[BLE] Network scan completed: {networks.Count} networks found");

			App.TraceLine(System.Diagnostics.TraceLevel.Info, $"[BLE] Done scanning networks, received {networks.Count} networks");

			foreach (var network in networks)
			{
				App.TraceLine(System.Diagnostics.TraceLevel.Info, $"[BLE] Network: {network.SSID} ({network.MacAddress}) - Ch:{network.Channel}, RSSI:{network.RSSI}dBm, Band:{network.Band}, Security:{network.SecurityType}");
			}

			// The networks are published through OnNetworksAvailable before State becomes
			// NetworksReady.
			OnNetworksAvailable(networks);
			State = PairingState.NetworksReady;
			OnProgressChanged(PairingMessageKey.ProgressNetworksFound);

			return PairingResult.Succeeded();
		}
		catch (OperationCanceledException)
		{
			State = PairingState.Failed;
			return PairingResult.Failed(PairingFailureReason.Cancelled);
		}
		catch (Exception ex)
		{
			App.TraceLine(System.Diagnostics.TraceLevel.Warning, "[BLE] Failed to scan networks: " + ex.Message);
			State = PairingState.Failed;
			return PairingResult.Failed(PairingFailureReason.ConnectionFailed);
		}
	}

		/// <summary>
		/// Handles WiFi Scan Result indications from the device.
		/// </summary>
		private void OnWiFiScanResultsValueChanged(
			GattCharacteristic sender,
			GattValueChangedEventArgs args)
		{
			// Each indication carries one network. Open networks are parsed but not kept, and the
			// last-result check runs after every frame, whether or not the frame produced a kept
			// network.
			try
			{
				var data = args.CharacteristicValue.ToArray();

				var network = ParseWiFiScanResult(data);
				if (network != null)
				{
					if (network.SecurityType == WiFiSecurityType.None)
					{
						App.TraceLine(System.Diagnostics.TraceLevel.Verbose, $"[BLE] Ignoring open network during BLE scan: {network.SSID}");
					}
					else
					{
						lock (_lock)
						{
							_pendingScanResults.Add(network);
						}
					}
				}

			// Check if this is the last result
			if (_isLastScanResult)
				{
					List<WiFiNetworkInfo> snapshot;
					lock (_lock)
					{
						// The waiting scan receives a copy taken under _lock, so the Clear at the
						// next scan cannot empty the list it was given.
						snapshot = new List<WiFiNetworkInfo>(_pendingScanResults);
					}
					// TrySetResult ignores a source that has already completed, so repeated last
					// frames do no harm; the null-conditional covers indications that arrive
					// before any scan has started.
					_scanResultsTcs?.TrySetResult(snapshot);
				}
			}
			catch (Exception ex)
			{
				App.TraceLine(System.Diagnostics.TraceLevel.Warning, "Error parsing WiFi scan result: " + ex.Message);
			}
		}

		/// <summary>
		/// Parses a WiFi scan result from the device.
		/// </summary>
		private WiFiNetworkInfo ParseWiFiScanResult(byte[] data)
		{
			// Fewer than two bytes cannot carry the length and flag bytes, so the frame is dropped
			// without touching _isLastScanResult.
			if (data == null || data.Length < 2)
				return null;

			// Data: lengthWithFlag (1) + flag (1) + BSSID (6) + Ch (2) + RSSI (2) + Band (2) + SecType (2) + SSIDLen (2) + SSID (N) + CRC (2)

			int lengthWithFlag = data[0];
			int flag = data[1];

			// The top bit of the flag byte marks the final result of the scan, and it is recorded
			// before any further validation.
			_isLastScanResult = (flag & 0x80) != 0;
			flag &= 0x7F;

			// The first byte is the frame length and must fit in the buffer; 18 is the fixed
			// header of length, flag, BSSID and five 2-byte fields (2 + 6 + 10).
			if (data.Length < lengthWithFlag || lengthWithFlag < 18)
				return null;

		int pos = 2;

			// BSSID (6 bytes)
			var bssidBytes = new byte[6];
			Array.Copy(data, pos, bssidBytes, 0, 6);
			pos += 6;

			// Channel (2 bytes, Little Endian)
			ushort channel = BitConverter.ToUInt16(data, pos);
			pos += 2;

			// RSSI (2 bytes, Little Endian, signed)
			short rssi = BitConverter.ToInt16(data, pos);
			pos += 2;

			// Band (2 bytes, Little Endian)
			ushort band = BitConverter.ToUInt16(data, pos);
			pos += 2;

			// Security Type (2 bytes, Little Endian)
			ushort securityTypeValue = BitConverter.ToUInt16(data, pos);
			pos += 2;

			// SSID Length (2 bytes, Little Endian)
			ushort ssidLength = BitConverter.ToUInt16(data, pos);
			pos += 2;

			// The SSID must respect the SSID length limit and leave room for the two CRC bytes.
			// Example: a 24-byte frame with SSID length 4 has pos 18, and 18 + 4 = 22 is not above
			// 24 - 2, so the SSID is bytes 18 to 21 and the CRC is bytes 22 and 23.
			if (ssidLength > BLEConstants.MaxSsidLength || pos + ssidLength > data.Length - 2)
				return null;

		// SSID
		var ssidBytes = new byte[ssidLength];
		Array.Copy(data, pos, ssidBytes, 0, ssidLength);
			// The bytes are decoded as UTF-8; invalid sequences become replacement characters
			// instead of causing a failure.
			string ssid = Encoding.UTF8.GetString(ssidBytes);
			pos += ssidLength;

		// CRC (2 bytes) - verify but don't fail on mismatch as data is still usable
		ushort receivedCrc = BitConverter.ToUInt16(data, pos);
		// The CRC covers everything after the length and flag bytes up to the end of the SSID,
		// which in the example is 20 bytes starting at offset 2.
		ushort calculatedCrc = CRC16.Calculate(data, 2, pos - 2);
		if (receivedCrc != calculatedCrc)
		{
			App.TraceLine(System.Diagnostics.TraceLevel.Warning, $"CRC mismatch for WiFi scan result: {ssid}");
		}

			// Convert BSSID to string format
			string bssidString = string.Join(":", bssidBytes.Select(b => b.ToString("X2")));

			// Convert security type
			WiFiSecurityType securityType = MapBLESecurityType((BLEWiFiSecurityType)securityTypeValue);

			// A band value of 0 means 2.4 GHz, and any other value is treated as 5 GHz.
			return new WiFiNetworkInfo(
				ssid,
				bssidString,
				channel,
				rssi,
				band == 0 ? WiFiBand.Band2_4GHz : WiFiBand.Band5GHz,
				securityType);
		}

	/// <summary>
	/// Checks the certificate installation state on the connected device.
	/// </summary>
	public async Task<CertificateInstallState> CheckCertificateStateAsync(
		CancellationToken cancellationToken = default)
	{
		// Null means either no connection or missing certificate characteristics;
		// EnsureCertificatesInstalledFromDataAsync treats null as not installed and goes on to
		// install.
		if (_gattService == null)
		{
			App.TraceLine(System.Diagnostics.TraceLevel.Warning, "[BLE] Cannot check certificate state - not connected");
			return null;
		}

		// A new installer wraps the current pairing service on every call, so nothing is cached
		// between calls.
		var installer = new BLECertificateInstaller(_gattService);
		if (!await installer.InitializeAsync())
		{
			App.TraceLine(System.Diagnostics.TraceLevel.Warning, "[BLE] Certificate characteristics not available");
			return null;
		}

		return await installer.CheckInstallStateAsync(cancellationToken);
	}

	/// <summary>
	/// Installs certificates on the connected device from certificate data.
	/// </summary>
	public async Task<bool> InstallCertificatesFromDataAsync(
		string serverCertData,
		string caCertData,
		string tlsKeyData,
		CancellationToken cancellationToken = default)
	{
		if (_gattService == null)
		{
			App.TraceLine(System.Diagnostics.TraceLevel.Warning, "[BLE] Cannot install certificates - not connected");
			return false;
		}

		OnProgressChanged(PairingMessageKey.ProgressInstallingCertificates);

		var installer = new BLECertificateInstaller(_gattService);
		if (!await installer.InitializeAsync())
		{
			App.TraceLine(System.Diagnostics.TraceLevel.Warning, "[BLE] Failed to initialize certificate installer");
			return false;
		}

		return await installer.InstallAllCertificatesFromDataAsync(
			serverCertData,
			caCertData,
			tlsKeyData,
			cancellationToken);
	}

	/// <summary>
	/// Checks certificate state and installs certificates if needed.
	/// </summary>
	public async Task<bool> EnsureCertificatesInstalledFromDataAsync(
		string serverCertData,
		string caCertData,
		string tlsKeyData,
		CancellationToken cancellationToken = default)
	{
		App.TraceLine(System.Diagnostics.TraceLevel.Info, "[BLE] Checking certificate installation state...");

		// First check if certificates are already installed
		var state = await CheckCertificateStateAsync(cancellationToken);

		// Only a non-null state reporting AllInstalled skips installation; any other outcome,
		// including a failed check, leads to a full install attempt.
		if (state != null && state.AllInstalled)
		{
			App.TraceLine(System.Diagnostics.TraceLevel.Info, "[BLE] All certificates already installed");
			return true;
		}

		App.TraceLine(System.Diagnostics.TraceLevel.Info, $"[BLE] Certificate state: {state}");

		// Need to install certificates
		return await InstallCertificatesFromDataAsync(
			serverCertData,
			caCertData,
			tlsKeyData,
			cancellationToken);
	}

	/// <summary>
	/// Sends WiFi credentials to the device and waits for confirmation.
	/// </summary>
	private async Task<PairingResult> SendCredentialsAsync(
		WiFiCredentials credentials,
		CancellationToken cancellationToken = default)
	{
		// Private step of CompletePairingAsync. The null and characteristic checks set Failed
		// before ValidateState runs, so those two failures do not depend on the current state.
		if (credentials == null)
		{
			App.TraceLine(System.Diagnostics.TraceLevel.Warning, "[BLE] SendCredentialsAsync called with null credentials");
			State = PairingState.Failed;
			return PairingResult.Failed(PairingFailureReason.InvalidCredentials);
		}

		if (_wifiCredentialChar == null)
		{
			App.TraceLine(System.Diagnostics.TraceLevel.Warning, "[BLE] WiFi credential characteristic not initialized");
			State = PairingState.Failed;
			return PairingResult.Failed(PairingFailureReason.CharacteristicsNotInitialized);
		}

		ValidateState(PairingState.NetworksReady, "send credentials");

		// The caches are cleared before the write, so a STATE or IP value left from an earlier
		// attempt cannot complete the coming wait; new values must arrive after these credentials.
		lock (_stateNotificationLock)
		{
			_lastObservedState = null;
		}
		_lastIpAddress = null;

		State = PairingState.SendingCredentials;
		OnProgressChanged(PairingMessageKey.ProgressSendingCredentials);

		try
		{
			// An empty payload is how BuildCredentialPayload signals an SSID or password that is
			// too long. A null SSID or password makes UTF-8 encoding throw, and the catch below
			// reports that as CredentialsSendFailed.
			var payload = BuildCredentialPayload(credentials);

			if (payload.Length == 0)
			{
				App.TraceLine(System.Diagnostics.TraceLevel.Warning, "[BLE] Failed to build credential payload - credentials may be too long or invalid");
				State = PairingState.Failed;
				return PairingResult.Failed(PairingFailureReason.InvalidCredentials);
			}

			var writeStatus = await _wifiCredentialChar.WriteValueAsync(payload.AsBuffer());

			if (writeStatus != GattCommunicationStatus.Success)
			{
				App.TraceLine(System.Diagnostics.TraceLevel.Warning, $"[BLE] Failed to write WiFi credentials to device: {writeStatus}");
				// Passes to the device entry whether the write status was Unreachable, and does
				// nothing when no BLE device is connected.
				ConnectedBLEDevice?.SetUnreachable(writeStatus == GattCommunicationStatus.Unreachable);
				State = PairingState.Failed;
				return PairingResult.Failed(PairingFailureReason.CredentialsSendFailed);
			}

			// A successful write only means the device accepted the bytes; WaitForConnectionAsync
			// requires this WaitingForConnection state and decides the real outcome.
			State = PairingState.WaitingForConnection;
			OnProgressChanged(PairingMessageKey.ProgressWaitingForDevice);

			return PairingResult.Succeeded();
		}
		catch (Exception ex)
		{
			App.TraceLine(System.Diagnostics.TraceLevel.Warning, $"[BLE] Failed to send WiFi credentials: 0x{ex.HResult:X8} {ex.Message}");
			State = PairingState.Failed;
			return PairingResult.Failed(PairingFailureReason.CredentialsSendFailed);
		}
	}

	/// <summary>
	/// Sets the WiFi connection option on the device to use the specific BSSID.
	/// </summary>
	public async Task<bool> SetWiFiConnectionOptionAsync(
		BLEWiFiConnectionMethod connectionMethod,
		CancellationToken cancellationToken = default)
	{
		// Returns false instead of failing the pairing; CompletePairingAsync ignores the result,
		// so a device without this characteristic still receives credentials.
		if (_wifiConnectOptionChar == null)
		{
			App.TraceLine(System.Diagnostics.TraceLevel.Warning, "[BLE] WiFi connection option characteristic not available on this device");
			return false;
		}

		try
		{
			App.TraceLine(System.Diagnostics.TraceLevel.Info, $"[BLE] Setting WiFi connection option to: {connectionMethod}");
			// The method is written as one byte, the enum value cast to 8 bits.
			var writeStatus = await _wifiConnectOptionChar.WriteValueAsync(new byte[] { (byte)connectionMethod }.AsBuffer());

			if (writeStatus != GattCommunicationStatus.Success)
			{
				App.TraceLine(System.Diagnostics.TraceLevel.Warning, $"[BLE] Failed to set WiFi connection option: {writeStatus}");
				return false;
			}

			App.TraceLine(System.Diagnostics.TraceLevel.Info, "[BLE] WiFi connection option set successfully");
			return true;
		}
		catch (Exception ex)
		{
			App.TraceLine(System.Diagnostics.TraceLevel.Warning, "[BLE] Error setting WiFi connection option: " + ex.Message);
			return false;
		}
	}

	private static BLEWiFiConnectionMethod MapBandPreferenceToConnectionMethod(WiFiBandPreference preference)
	{
		// Any preference other than the two explicit bands falls back to BestRssi.
		return preference switch
		{
			WiFiBandPreference.Prefer2_4GHz => BLEWiFiConnectionMethod.Prefer2_4GHz,
			WiFiBandPreference.Prefer5GHz => BLEWiFiConnectionMethod.Prefer5GHz,
			_ => BLEWiFiConnectionMethod.BestRssi
		};
	}

		private byte[] BuildCredentialPayload(WiFiCredentials credentials)
		{
			// The limits apply to encoded byte counts, not characters, so an SSID with multibyte
			// characters can exceed the limit with fewer characters.
			var ssidBytes = Encoding.UTF8.GetBytes(credentials.SSID);
			var passwordBytes = Encoding.UTF8.GetBytes(credentials.Password);

			if (ssidBytes.Length > BLEConstants.MaxSsidLength)
			{
				App.TraceLine(System.Diagnostics.TraceLevel.Warning, $"[BLE] SSID too long: {ssidBytes.Length} bytes (max 32)");
				return Array.Empty<byte>();
			}

			if (passwordBytes.Length > BLEConstants.MaxPasswordLength)
			{
				App.TraceLine(System.Diagnostics.TraceLevel.Warning, $"[BLE] Password too long: {passwordBytes.Length} bytes (max 63)");
				return Array.Empty<byte>();
			}

			// Payload format: SecurityType (2) + SSIDLength (2) + PasswordLength (2) + SSID + Password + CRC (2)

			var payload = new byte[6 + ssidBytes.Length + passwordBytes.Length];
			// Example: SSID Home (4 bytes) and an 8-byte password give 18 bytes before the CRC;
			// with the two CRC bytes of the format that is 20, and the result is 21 bytes with a
			// first byte of 21.
			int pos = 0;

			// Security Type (2 bytes, Little Endian)
			var deviceSecurityType = MapToDeviceSecurityType(credentials.SecurityType);
			// Each 16-bit field is written low byte first, so an SSID length of 4 becomes 04 00.
			payload[pos++] = (byte)(deviceSecurityType & 0xFF);
			payload[pos++] = (byte)((deviceSecurityType >> 8) & 0xFF);

			// SSID Length (2 bytes, Little Endian)
			payload[pos++] = (byte)(ssidBytes.Length & 0xFF);
			payload[pos++] = (byte)((ssidBytes.Length >> 8) & 0xFF);

			// Password Length (2 bytes, Little Endian)
			payload[pos++] = (byte)(passwordBytes.Length & 0xFF);
			payload[pos++] = (byte)((passwordBytes.Length >> 8) & 0xFF);

			// SSID
			Array.Copy(ssidBytes, 0, payload, pos, ssidBytes.Length);
			pos += ssidBytes.Length;

			// Password
			Array.Copy(passwordBytes, 0, payload, pos, passwordBytes.Length);

		// Add CRC
			var payloadWithCrc = CRC16.AppendCrc(payload);

			// Add overall length byte (length includes the length byte itself)
			var result = new byte[payloadWithCrc.Length + 1];
			// The length byte counts itself, and the cast to byte keeps only the low 8 bits of the
			// total.
			result[0] = (byte)(payloadWithCrc.Length + 1);
			Array.Copy(payloadWithCrc, 0, result, 1, payloadWithCrc.Length);

			App.TraceLine(System.Diagnostics.TraceLevel.Info, $"[BLE] WiFi credential payload: length={result.Length}, first byte (len)={result[0]}");
			return result;
		}

		/// <summary>
		/// Waits for the device to connect to the WiFi network.
		/// After WiFiConnected, waits for IP address indication before returning.
		/// </summary>
		public override async Task<PairingResult> WaitForConnectionAsync(
			TimeSpan timeout,
			CancellationToken cancellationToken = default)
		{
			// ValidateState sits outside the try, so a wrong state throws to the caller.
			// Everything else ends as a PairingResult: cancellation becomes Cancelled, and any
			// other exception, including a failed state read, becomes WiFiConnectionFailed.
			ValidateState(PairingState.WaitingForConnection, "wait for connection");

			OnProgressChanged(PairingMessageKey.ProgressWaitingForDevice);

			try
			{
				// Check if STATE characteristic supports notifications or indications
				if (_stateChar == null)
				{
					App.TraceLine(System.Diagnostics.TraceLevel.Warning, "[BLE] State characteristic not initialized");
					State = PairingState.Failed;
					return PairingResult.Failed(PairingFailureReason.CharacteristicsNotInitialized);
				}

				// Both flags are checked, but the notification path also needs a successful
				// subscription, and SubscribeToStateNotificationsAsync subscribes only when
				// Indicate is offered; otherwise the IP-address path is taken.
				var stateSupportsNotify = _stateChar.CharacteristicProperties.HasFlag(GattCharacteristicProperties.Indicate) || _stateChar.CharacteristicProperties.HasFlag(GattCharacteristicProperties.Notify);
				App.TraceLine(System.Diagnostics.TraceLevel.Info, $"[BLE] STATE characteristic properties: {_stateChar.CharacteristicProperties}, supportsNotifications={stateSupportsNotify}, subscribed={_isStateNotificationSubscribed}");

				if (stateSupportsNotify && _isStateNotificationSubscribed)
				{
					// Firmware >= 1.1.5: wait for terminal STATE via notifications
					return await WaitForConnectionViaStateNotificationsAsync(timeout, cancellationToken);
				}
				else
				{
					// Older firmware fallback: wait for IP address indication
					return await WaitForConnectionViaIpAddressAsync(timeout, cancellationToken);
				}
			}
			catch (OperationCanceledException)
			{
				State = PairingState.Failed;
				return PairingResult.Failed(PairingFailureReason.Cancelled);
			}
			catch (Exception ex)
			{
				App.TraceLine(System.Diagnostics.TraceLevel.Warning, $"[BLE] Waiting for WiFi connection failed: 0x{ex.HResult:X8} {ex.Message}");
				State = PairingState.Failed;
				return PairingResult.Failed(PairingFailureReason.WiFiConnectionFailed);
			}
		}

		/// <summary>
		/// Hands over to network discovery once the Bluetooth link is lost while
		/// we are part way through the hand-over. The device drops the link as it
		/// takes over the hand-over, so the pairing has effectively succeeded;
		/// the caller finds the device on the network next instead of expecting an
		/// IP back over Bluetooth.
		/// </summary>
		private PairingResult HandOverToNetworkDiscovery()
		{
			// Reports success with whatever IP is cached, which may be null, and does not raise
			// OnDeviceConnected.
			App.TraceLine(System.Diagnostics.TraceLevel.Info,
				$"[BLE] Bluetooth link closed after sending credentials, waiting for the device on the network (IP: '{_lastIpAddress}')");
			State = PairingState.Completed;
			return PairingResult.Succeeded(_lastIpAddress);
		}

		/// <summary>
		/// Waits for terminal STATE notification (firmware >= 1.1.5).
		/// </summary>
		private async Task<PairingResult> WaitForConnectionViaStateNotificationsAsync(
			TimeSpan timeout,
			CancellationToken cancellationToken)
		{
			App.TraceLine(System.Diagnostics.TraceLevel.Info, "[BLE] Waiting for connection via STATE notifications (firmware >= 1.1.5)");

			// RunContinuationsAsynchronously keeps the awaiting code from running inline on the
			// GATT callback thread that completes the source.
			var stateTcs = new TaskCompletionSource<BLEPairingManagerState>(TaskCreationOptions.RunContinuationsAsynchronously);

			lock (_stateNotificationLock)
			{
				// Publishing the source and checking the cache under one lock closes a gap:
				// OnStateValueChanged either updated the cache before this check, or it finds this
				// source already published and completes it.
				_stateTcs = stateTcs;

				// Check if we already missed a terminal state
				if (_lastObservedState.HasValue && IsTerminalState(_lastObservedState.Value))
				{
					stateTcs.TrySetResult(_lastObservedState.Value);
				}
			}

			try
			{
				App.TraceLine(System.Diagnostics.TraceLevel.Info, $"[BLE] Waiting for STATE notification (timeout: {timeout.TotalSeconds}s)...");

				var timeoutTask = Task.Delay(timeout, cancellationToken);
				// Read once into a local, because LinkLostTask can build a new task on each read
				// and the comparison below must use the same instance.
				var linkLostTask = LinkLostTask;
				var completedTask = await Task.WhenAny(stateTcs.Task, timeoutTask, linkLostTask);
				// Checked before the branches because a cancelled token also completes
				// timeoutTask; without this, cancellation would be handled as a timeout.
				cancellationToken.ThrowIfCancellationRequested();

				if (completedTask == linkLostTask)
				{
					return HandOverToNetworkDiscovery();
				}

				if (completedTask == timeoutTask)
				{
					App.TraceLine(System.Diagnostics.TraceLevel.Warning, $"[BLE] STATE notification wait timed out after {timeout.TotalSeconds}s, reading state directly...");
					// After a timeout the STATE characteristic is read once, so a missed
					// notification can still end in success or in a specific error.
					return await HandleConnectionTimeoutAsync();
				}

				var terminalState = await stateTcs.Task;
				App.TraceLine(System.Diagnostics.TraceLevel.Info, $"[BLE] Received terminal STATE notification: {terminalState} ({(byte)terminalState})");

				// Wait for IP address indication (some firmware may send it after WiFiConnected)
				if (terminalState == BLEPairingManagerState.WiFiConnected)
				{
					App.TraceLine(System.Diagnostics.TraceLevel.Info, "[BLE] WiFiConnected received, waiting for IP address indication...");
					string ipAddress;
					try
					{
						// The full timeout is passed again, so the whole wait can last about twice
						// the timeout, plus the read retries in ReadIpAddressAsync.
						ipAddress = await WaitForIpAddressIndicationAsync(timeout, cancellationToken);
					}
					catch (Exception ipEx) when (ipEx is not OperationCanceledException)
					{
						App.TraceLine(System.Diagnostics.TraceLevel.Warning, $"[BLE] Reading the IP address failed after WiFiConnected: 0x{ipEx.HResult:X8} {ipEx.Message}");
						// The device received the credentials before the link dropped, so
						// the pairing itself has succeeded. A failure to read the IP
						// address over BLE does not mean the device is unreachable; the
						// app will find it on the network via the expected device name.
						ipAddress = _lastIpAddress ?? string.Empty;
					}
					App.TraceLine(System.Diagnostics.TraceLevel.Info, $"[BLE] IP address result: '{ipAddress}'");

					// Completed is set before the device check and is replaced by Failed if no
					// device remains.
					State = PairingState.Completed;

					if (ConnectedDevice == null)
					{
						App.TraceLine(System.Diagnostics.TraceLevel.Error, "[BLE] ConnectedDevice is null after WiFiConnected");
						State = PairingState.Failed;
						return PairingResult.Failed(PairingFailureReason.NoConnectedDevice);
					}

					// Raises the connected event with the address, which is empty when neither an
					// indication nor a read produced one.
					OnDeviceConnected(ConnectedDevice, ipAddress);
					App.TraceLine(System.Diagnostics.TraceLevel.Info, $"[BLE] Device connected with IP: {ipAddress}");
					OnProgressChanged(PairingMessageKey.ProgressDeviceConnected);

					return PairingResult.Succeeded(ipAddress);
				}

				// Terminal error state
				if ((byte)terminalState >= 100)
				{
					// Values of 100 and above are device errors; MapDeviceError turns the known
					// ones into specific reasons and the rest into Unknown.
					var failureReason = MapDeviceError(terminalState);
					App.TraceLine(System.Diagnostics.TraceLevel.Warning, $"[BLE] Device reported error via STATE notification: {terminalState} ({(byte)terminalState}) -> {failureReason}");
					State = PairingState.Failed;
					return PairingResult.Failed(failureReason);
				}

				// Unexpected terminal state
				App.TraceLine(System.Diagnostics.TraceLevel.Error, $"[BLE] Unexpected terminal STATE notification: {terminalState} ({(byte)terminalState})");
				State = PairingState.Failed;
				return PairingResult.Failed(PairingFailureReason.WiFiConnectionFailed);
			}
			finally
			{
				lock (_stateNotificationLock)
				{
					// Clears the shared field only if it still points to this wait's source, so a
					// newer wait registered in the meantime keeps its own.
					if (_stateTcs == stateTcs)
					{
						_stateTcs = null;
					}
				}
			}
		}

		/// <summary>
		/// Waits for connection via IP address indication (older firmware fallback).
		/// Falls back to reading the device state if indication doesn't arrive within timeout.
		/// </summary>
		private async Task<PairingResult> WaitForConnectionViaIpAddressAsync(
			TimeSpan timeout,
			CancellationToken cancellationToken)
		{
			App.TraceLine(System.Diagnostics.TraceLevel.Info, "[BLE] Waiting for connection via IP address indication (older firmware)");

			// Create TaskCompletionSource for IP address indication
			_ipAddressTcs = new TaskCompletionSource<string>();

			// If we already have a cached IP address, use it directly
			if (!string.IsNullOrEmpty(_lastIpAddress))
			{
				// An address cached since the credentials were sent completes the wait at once,
				// before any subscription work.
				_ipAddressTcs.TrySetResult(_lastIpAddress);
			}

			// PrepareForPairingAsync normally subscribed already; otherwise the subscription is
			// tried here, and if it fails the timeout and the state read decide the outcome.
			if (_isIpAddressSubscribed)
			{
				App.TraceLine(System.Diagnostics.TraceLevel.Info, "[BLE] Already subscribed to IP address indications");
			}
			else if (_wifiIpAddressChar != null)
			{
				// Subscribe to indications
				_wifiIpAddressChar.ValueChanged += OnWiFiIpAddressValueChanged;

				var ipDescriptorResult = await _wifiIpAddressChar
					.WriteClientCharacteristicConfigurationDescriptorAsync(
						GattClientCharacteristicConfigurationDescriptorValue.Indicate);

				if (ipDescriptorResult != GattCommunicationStatus.Success)
				{
					App.TraceLine(System.Diagnostics.TraceLevel.Warning, $"[BLE] Failed to subscribe to IP address notifications: {ipDescriptorResult}");
				}
			}
			else
			{
				App.TraceLine(System.Diagnostics.TraceLevel.Warning, "[BLE] WiFi IP address characteristic not available - will poll state instead");
			}

			// Wait for either IP address indication or timeout
			var timeoutTask = Task.Delay(timeout, cancellationToken);
			// Read once into a local for the same reason as in the STATE wait: the comparison
			// below needs the instance WhenAny received.
			var linkLostTask = LinkLostTask;
			var completedTask = await Task.WhenAny(_ipAddressTcs.Task, timeoutTask, linkLostTask);
			// Checked before the timeout branch, so a cancelled token is not taken for a timeout.
			cancellationToken.ThrowIfCancellationRequested();

			if (completedTask == linkLostTask)
			{
				return HandOverToNetworkDiscovery();
			}

			if (completedTask == timeoutTask)
			{
				App.TraceLine(System.Diagnostics.TraceLevel.Warning, $"[BLE] WiFi connection wait timed out after {timeout.TotalSeconds}s, checking device state...");
				// The state read after a timeout can still report success, but that success
				// carries no IP address.
				return await HandleConnectionTimeoutAsync();
			}

			// IP address received via indication - connection successful
			var ipAddress = await _ipAddressTcs.Task;
			State = PairingState.Completed;

			if (ConnectedDevice == null)
			{
				State = PairingState.Failed;
				return PairingResult.Failed(PairingFailureReason.NoConnectedDevice);
			}

			OnDeviceConnected(ConnectedDevice, ipAddress);
			App.TraceLine(System.Diagnostics.TraceLevel.Info, $"[BLE] Device connected with IP: {ipAddress}");
			OnProgressChanged(PairingMessageKey.ProgressDeviceConnected);

			return PairingResult.Succeeded(ipAddress);
		}

		/// <summary>
		/// Handles connection wait timeout by reading the device state directly.
		/// </summary>
		private async Task<PairingResult> HandleConnectionTimeoutAsync()
		{
			// Called only from the two wait paths after their timeout, with _stateChar already
			// checked. An empty read value makes GetByte throw, which WaitForConnectionAsync
			// reports as WiFiConnectionFailed.
			var stateReadResult = await _stateChar.ReadValueAsync();
			if (stateReadResult.Status == GattCommunicationStatus.Success)
			{
				var stateValue = stateReadResult.Value.GetByte(0);
				var currentState = (BLEPairingManagerState)stateValue;

				// Remember the observed state so the WiFi detail page can detect
				// stalled states like WiFiScanning/WiFiCredentialReceived even if
				// a STATE notification was missed.
				lock (_stateNotificationLock)
				{
					_lastObservedState = currentState;
				}
				LastReportedDeviceState = currentState;

				App.TraceLine(System.Diagnostics.TraceLevel.Info, $"[BLE] Device state after timeout: {currentState} ({stateValue})");

				// If device says we're connected, return success
				if (currentState == BLEPairingManagerState.WiFiConnected)
				{
					// Success from a direct read carries no IP address and does not raise
					// OnDeviceConnected, unlike the notification and indication paths.
					State = PairingState.Completed;
					OnProgressChanged(PairingMessageKey.ProgressDeviceConnected);
					return PairingResult.Succeeded();
				}
				// Check for error states
				else if ((byte)currentState >= 100)
				{
					var failureReason = MapDeviceError(currentState);
					App.TraceLine(System.Diagnostics.TraceLevel.Warning, $"[BLE] Device reported error state after timeout: {currentState} ({stateValue}) -> {failureReason}");
					State = PairingState.Failed;
					return PairingResult.Failed(failureReason);
				}
				// Device stuck in WiFiScanning/WiFiCredentialReceived after the
				// timeout typically means the WiFi connection failed (wrong password
				// or network unreachable) and the device is waiting for a retry.
				else if (currentState == BLEPairingManagerState.WiFiScanning ||
						 currentState == BLEPairingManagerState.WiFiCredentialReceived)
				{
					App.TraceLine(System.Diagnostics.TraceLevel.Warning, $"[BLE] Device stuck in state after timeout: {currentState} ({stateValue}) - WiFi connection failed (possibly wrong password or network unreachable)");
					State = PairingState.Failed;
					return PairingResult.Failed(PairingFailureReason.WiFiConnectionFailed);
				}
			}
			else
			{
				App.TraceLine(System.Diagnostics.TraceLevel.Error, $"[BLE] Failed to read device state after timeout: {stateReadResult.Status}");
			}

			// Device did not report a connection - genuine timeout
			App.TraceLine(System.Diagnostics.TraceLevel.Warning, "[BLE] WiFi connection timed out - device did not connect");
			// Any other state, or a failed read, ends as WiFiConnectionTimeout. Example:
			// WiFiScanning gives WiFiConnectionFailed, while a read failure gives
			// WiFiConnectionTimeout.
			State = PairingState.Failed;
			return PairingResult.Failed(PairingFailureReason.WiFiConnectionTimeout);
		}

		/// <summary>
		/// Handles STATE characteristic notification indications (firmware >= 1.1.5).
		/// </summary>
		private void OnStateValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
		{
			// Only the first byte of the value is used, and an empty value is ignored. Every state
			// updates the cache and LastReportedDeviceState, but only terminal states complete a
			// pending wait.
			try
			{
				if (args.CharacteristicValue.Length < 1)
					return;

				var stateByte = args.CharacteristicValue.GetByte(0);
				var state = (BLEPairingManagerState)stateByte;

				lock (_stateNotificationLock)
				{
					_lastObservedState = state;
				}

				// Surface the device's current state for BLEWiFiDetailPage so it can
				// react to device-side errors (e.g. wrong password) without waiting
				// for the overall pairing timeout.
				LastReportedDeviceState = state;

				App.TraceLine(System.Diagnostics.TraceLevel.Info, $"[BLE] STATE notification received: {state} ({(byte)state})");

				if (IsTerminalState(state))
				{
					// Read outside the lock; if no wait is registered yet, the cached state
					// written above lets the next wait pick it up.
					_stateTcs?.TrySetResult(state);
				}
			}
			catch (Exception ex)
			{
				App.TraceLine(System.Diagnostics.TraceLevel.Warning, "[BLE] Error parsing STATE notification: " + ex.Message);
			}
		}

		private static bool IsTerminalState(BLEPairingManagerState state)
		{
			// WiFiConnected, or any value of 100 and above; every other state keeps the wait
			// going.
			return state == BLEPairingManagerState.WiFiConnected || (byte)state >= 100;
		}

		/// <summary>
		/// Subscribes to STATE characteristic indications if supported by firmware.
		/// </summary>
		private async Task SubscribeToStateNotificationsAsync()
		{
			// Called during connect. Any failure only logs and leaves
			// _isStateNotificationSubscribed false, which sends WaitForConnectionAsync down the
			// IP-address path.
			if (_stateChar == null)
			{
				App.TraceLine(System.Diagnostics.TraceLevel.Warning, "[BLE] STATE characteristic not available");
				return;
			}

			if (!_stateChar.CharacteristicProperties.HasFlag(GattCharacteristicProperties.Indicate))
			{
				App.TraceLine(System.Diagnostics.TraceLevel.Info, $"[BLE] STATE characteristic does not support indications on this device (firmware < 1.1.5)");
				return;
			}

			try
			{
				// The handler is attached before the descriptor write, and it stays attached if
				// the write fails.
				_stateChar.ValueChanged += OnStateValueChanged;

				var descriptorResult = await _stateChar
					.WriteClientCharacteristicConfigurationDescriptorAsync(
						GattClientCharacteristicConfigurationDescriptorValue.Indicate);

				if (descriptorResult != GattCommunicationStatus.Success)
				{
					App.TraceLine(System.Diagnostics.TraceLevel.Warning, $"[BLE] Failed to subscribe to STATE indications: {descriptorResult}");
					return;
				}

				_isStateNotificationSubscribed = true;
				App.TraceLine(System.Diagnostics.TraceLevel.Info, "[BLE] Successfully subscribed to STATE indications");
			}
			catch (Exception ex)
			{
				App.TraceLine(System.Diagnostics.TraceLevel.Warning, "[BLE] Error subscribing to STATE indications: " + ex.Message);
			}
		}


		/// <summary>
		/// Step 2 of PrepareForPairingAsync; subscribing before credentials are sent means an IP
		/// indication that arrives during the wait is captured in _lastIpAddress.
		/// </summary>
		private async Task SubscribeToIpAddressIndicationsAsync()
		{
			if (_wifiIpAddressChar == null)
			{
				App.TraceLine(System.Diagnostics.TraceLevel.Warning, "[BLE] WiFi IP address characteristic not available");
				return;
			}

			try
			{
				_wifiIpAddressChar.ValueChanged += OnWiFiIpAddressValueChanged;

				var descriptorResult = await _wifiIpAddressChar
					.WriteClientCharacteristicConfigurationDescriptorAsync(
						GattClientCharacteristicConfigurationDescriptorValue.Indicate);

				if (descriptorResult != GattCommunicationStatus.Success)
				{
					App.TraceLine(System.Diagnostics.TraceLevel.Warning, $"[BLE] Failed to subscribe to IP address notifications: {descriptorResult}");
					return;
				}

				_isIpAddressSubscribed = true;
				App.TraceLine(System.Diagnostics.TraceLevel.Info, "[BLE] Successfully subscribed to WiFi IP address indications");
			}
			catch (Exception ex)
			{
				App.TraceLine(System.Diagnostics.TraceLevel.Warning, "Error subscribing to IP address indications: " + ex.Message);
			}
		}

		private void OnWiFiIpAddressValueChanged(
			GattCharacteristic sender,
			GattValueChangedEventArgs args)
		{
			try
			{
				// The first four bytes form an IPv4 address in order; for example 192, 168, 1, 20
				// gives 192.168.1.20. Shorter values are ignored and any extra bytes are not read.
				if (args.CharacteristicValue.Length >= 4)
				{
					var ipBytes = args.CharacteristicValue.ToArray(0, 4);

					// Check if it's not all zeros (not connected)
					if (ipBytes.All(b => b == 0))
						return;

					var ipAddress = $"{ipBytes[0]}.{ipBytes[1]}.{ipBytes[2]}.{ipBytes[3]}";
					App.TraceLine(System.Diagnostics.TraceLevel.Info, $"[BLE] IP address indication received: {ipAddress}");
					// The address is cached before the source is completed, so a wait that starts
					// later still finds it.
					_lastIpAddress = ipAddress;
					ReceivedIpAddress = true;

					_ipAddressTcs?.TrySetResult(ipAddress);
				}
			}
			catch (Exception ex)
			{
				App.TraceLine(System.Diagnostics.TraceLevel.Warning, "Error parsing IP address: " + ex.Message);
			}
		}

		/// <summary>
		/// Never fails for lack of an address: a cached value returns at once, no subscription or a
		/// timeout falls back to ReadIpAddressAsync, and link loss returns an empty string.
		/// </summary>
		private async Task<string> WaitForIpAddressIndicationAsync(TimeSpan remainingTimeout, CancellationToken cancellationToken)
		{
			// Check if we already received IP address via indication
			if (!string.IsNullOrEmpty(_lastIpAddress))
			{
				return _lastIpAddress;
			}

			if (!_isIpAddressSubscribed)
			{
				App.TraceLine(System.Diagnostics.TraceLevel.Warning, "[BLE] Not subscribed to IP address indications, falling back to polling");
				return await ReadIpAddressAsync();
			}

			var ipAddressTcs = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
			// Published before the second cache check, so an indication that lands between the
			// first check and this assignment is caught by that check.
			_ipAddressTcs = ipAddressTcs;

			try
			{
				// Double-check in case IP address was received while setting up TCS
				if (!string.IsNullOrEmpty(_lastIpAddress))
				{
					return _lastIpAddress;
				}

				var timeoutTask = Task.Delay(remainingTimeout, cancellationToken);
				var linkLostTask = LinkLostTask;
				var completedTask = await Task.WhenAny(ipAddressTcs.Task, timeoutTask, linkLostTask);
				// Same order as the STATE wait: cancellation is checked before the timeout branch,
				// so it is not mistaken for a timeout.
				cancellationToken.ThrowIfCancellationRequested();

				if (completedTask == linkLostTask)
				{
					App.TraceLine(System.Diagnostics.TraceLevel.Warning, "[BLE] Bluetooth link closed before the IP address arrived");
					return string.Empty;
				}

				if (completedTask == timeoutTask)
				{
					App.TraceLine(System.Diagnostics.TraceLevel.Warning, "[BLE] IP address indication timed out, falling back to polling");
					return await ReadIpAddressAsync();
				}

				// IP address was received via indication
				return await ipAddressTcs.Task;
			}
			finally
			{
				// Only this wait's source is cleared, so a newer one set in the meantime survives.
				if (_ipAddressTcs == ipAddressTcs)
				{
					_ipAddressTcs = null;
				}
			}
		}

		private async Task<string> ReadIpAddressAsync()
		{
			if (_wifiIpAddressChar == null)
			{
				App.TraceLine(System.Diagnostics.TraceLevel.Warning, "[BLE] WiFi IP address characteristic not available");
				return string.Empty;
			}

		// Fallback: read the IP address value with retries
		// The device may need a moment to populate the IP address characteristic after connecting
		const int maxRetries = 5;
		const int retryDelayMs = 500;

		// Up to five reads, 500 ms apart, so at most 2 s of delays; an all-zero value, a value
		// shorter than four bytes or a failed read counts as not ready. Example: zeros on attempts
		// 1 and 2 and an address on attempt 3 returns after two delays.
		for (int attempt = 1; attempt <= maxRetries; attempt++)
		{
			try
			{
				var readResult = await _wifiIpAddressChar.ReadValueAsync();

				if (readResult.Status == GattCommunicationStatus.Success && readResult.Value.Length >= 4)
				{
					var ipBytes = readResult.Value.ToArray(0, 4);

					// Check if it's not the default empty value (all zeros means not connected)
					if (ipBytes[0] != 0 || ipBytes[1] != 0 || ipBytes[2] != 0 || ipBytes[3] != 0)
					{
						return $"{ipBytes[0]}.{ipBytes[1]}.{ipBytes[2]}.{ipBytes[3]}";
					}
				}
			}
			catch (Exception ex)
			{
				App.TraceLine(System.Diagnostics.TraceLevel.Warning, $"[BLE] Error reading IP address (attempt {attempt}/{maxRetries}): {ex.Message}");
			}

			if (attempt < maxRetries)
			{
				App.TraceLine(System.Diagnostics.TraceLevel.Info, $"[BLE] IP not ready, retrying in {retryDelayMs}ms (attempt {attempt}/{maxRetries})...");
				await Task.Delay(retryDelayMs);
			}
		}

		App.TraceLine(System.Diagnostics.TraceLevel.Warning, "[BLE] Could not read IP address after retries");
		return string.Empty;
	}

	/// <summary>
	/// Sends the identify command to the device via BLE.
	/// </summary>
	public override async Task<PairingResult> IdentifyAsync(
		IPairableDevice device,
		CancellationToken cancellationToken = default)
	{
		// Remembered so that a connect made only to identify can be undone, and discovery resumed,
		// in finally.
		bool wasDiscovering = State == PairingState.Discovering;
		bool didConnectForIdentify = false;

		try
		{
			if (device == null)
			{
				return PairingResult.Failed(PairingFailureReason.DeviceNotFound);
			}

			// Connect so we can use the BLE characteristic
			if (ConnectedDevice == null || ConnectedDevice.UniqueId != device.UniqueId)
			{
				// Connecting to a device other than the current one replaces the current session,
				// and finally then disconnects, so the earlier connection is not restored.
				didConnectForIdentify = true;
				var connectResult = await ConnectToDeviceAsync(device, cancellationToken);
				if (!connectResult.Success)
				{
					return PairingResult.Failed(PairingFailureReason.ConnectionFailed);
				}
			}

			if (_identifyChar == null)
			{
				return PairingResult.Failed(PairingFailureReason.CharacteristicsNotInitialized);
			}

			App.TraceLine(System.Diagnostics.TraceLevel.Info, "[BLE] Sending identify command...");
			// The identify characteristic receives the single byte 1.
			var writeStatus = await _identifyChar.WriteValueAsync(new byte[] { 1 }.AsBuffer());
			if (writeStatus != GattCommunicationStatus.Success)
			{
				App.TraceLine(System.Diagnostics.TraceLevel.Warning, $"[BLE] Failed to send identify command: {writeStatus}");
				return PairingResult.Failed(PairingFailureReason.Unknown);
			}

			App.TraceLine(System.Diagnostics.TraceLevel.Info, "[BLE] Identify command sent successfully");
			return PairingResult.Succeeded();
		}
		catch (Exception ex)
		{
			App.TraceLine(System.Diagnostics.TraceLevel.Warning, $"[BLE] Error sending identify command: {ex.Message}");
			return PairingResult.Failed(PairingFailureReason.Unknown);
		}
		finally
		{
			// Runs on every exit after a connect attempt, including a failed connect.
			if (didConnectForIdentify)
			{
				await DisconnectAsync();
				// A connect that succeeded stopped the watcher; discovery starts again.
				if (wasDiscovering && _watcher == null)
				{
					// StartDiscoveryAsync accepts the Idle state that DisconnectAsync just set,
					// and it clears the discovered list, so devices must advertise again to
					// reappear.
					await StartDiscoveryAsync(cancellationToken);
				}
				// A watcher exists here either after that restart or after a failed connect
				// restarted it in ConnectToDeviceAsync; in the second case State is still Failed,
				// so it is forced back to Discovering.
				if (wasDiscovering && _watcher != null)
				{
					(device as BLEPairableDevice)?.MarkSeen();
					State = PairingState.Discovering;
				}
			}
		}
	}

		public override async Task<PairingResult> InstallCertificatesAsync(
			string serverChainPem,
			string caCertPem,
			string serverKeyPem,
			CancellationToken cancellationToken = default)
		{
			// Needs a connected device. The GATT work and the already-installed check happen in
			// EnsureCertificatesInstalledFromDataAsync, and its false result becomes
			// CertificateInstallationFailed.
			if (ConnectedDevice == null)
				return PairingResult.Failed(PairingFailureReason.NoConnectedDevice);

			try
			{
				App.TraceLine(System.Diagnostics.TraceLevel.Info, "[BLE] Installing certificates via IPairingService...");

				bool success = await EnsureCertificatesInstalledFromDataAsync(
					serverChainPem, caCertPem, serverKeyPem, cancellationToken);

				if (success)
				{
					App.TraceLine(System.Diagnostics.TraceLevel.Info, "[BLE] Certificates installed successfully via IPairingService");
					return PairingResult.Succeeded();
				}
				else
				{
					App.TraceLine(System.Diagnostics.TraceLevel.Warning, "[BLE] Failed to install certificates via IPairingService");
					return PairingResult.Failed(PairingFailureReason.CertificateInstallationFailed);
				}
			}
			catch (OperationCanceledException)
			{
				return PairingResult.Failed(PairingFailureReason.Cancelled);
			}
			catch (Exception ex)
			{
				App.TraceLine(System.Diagnostics.TraceLevel.Warning, "[BLE] Error installing certificates: " + ex.Message);
				return PairingResult.Failed(PairingFailureReason.CertificateInstallationFailed);
			}
		}

		/// <summary>
		/// Maps BLE security type to standard WiFi security type.
		/// </summary>
		private static WiFiSecurityType MapBLESecurityType(BLEWiFiSecurityType bleSecurityType)
		{
			// Both WEP variants become WEP, and any value not listed, including unknown ones, is
			// treated as WPA, so only an explicit Open value gives None and is then dropped from
			// scan results.
			return bleSecurityType switch
			{
				BLEWiFiSecurityType.Open => WiFiSecurityType.None,
				BLEWiFiSecurityType.WepPsk => WiFiSecurityType.WEP,
				BLEWiFiSecurityType.WepShared => WiFiSecurityType.WEP,
				BLEWiFiSecurityType.WpaAesPsk => WiFiSecurityType.WPA,
				BLEWiFiSecurityType.Wpa3AesPsk => WiFiSecurityType.WPA3,
				_ => WiFiSecurityType.WPA
			};
		}

		/// <summary>
		/// Maps standard WiFi security type to BLE security type.
		/// </summary>
		private static ushort MapToDeviceSecurityType(WiFiSecurityType securityType)
		{
			// Not the inverse of MapBLESecurityType: WEP is always sent as WepPsk and WPA as
			// Wpa2AesPsk. Example: a network scanned as WepShared shows as WEP and is sent back as
			// WepPsk.
			return securityType switch
			{
				WiFiSecurityType.None => (ushort)BLEWiFiSecurityType.Open,
				WiFiSecurityType.WEP => (ushort)BLEWiFiSecurityType.WepPsk,
				WiFiSecurityType.WPA3 => (ushort)BLEWiFiSecurityType.Wpa3AesPsk,
				WiFiSecurityType.WPA => (ushort)BLEWiFiSecurityType.Wpa2AesPsk,
				// If the profile's authentication is unknown (for example when the
				// network still needs to be saved), go with the general "try" option
				// so the device determines the actual security itself.
				_ => (ushort)BLEWiFiSecurityType.Unknown // Unknown - device tries
			};
		}

		/// <summary>
		/// Maps BLE pairing manager error state to pairing failure reason.
		/// </summary>
		internal static PairingFailureReason MapDeviceError(BLEPairingManagerState state)
		{
			// The credential-failure and wrong-password states both map to InvalidCredentials; any
			// other state becomes Unknown.
			return state switch
			{
				BLEPairingManagerState.ErrorScan => PairingFailureReason.NetworkScanFailed,
				BLEPairingManagerState.ErrorWiFiCredentialFail => PairingFailureReason.InvalidCredentials,
				BLEPairingManagerState.ErrorWrongPassword => PairingFailureReason.InvalidCredentials,
				BLEPairingManagerState.ErrorWiFiConnectFail => PairingFailureReason.WiFiConnectionFailed,
				_ => PairingFailureReason.Unknown
			};
		}

		/// <summary>
		/// Prepares the device for pairing by performing all steps before WiFi credentials:
		/// 1. Connect to device
		/// 2. Subscribe to IP address indications
		/// 3. Write client certificate
		/// 4. Write CA certificate
		/// 5. Write server key
		/// 6. Device optionally pairs BLE, then starts WiFi scan
		/// </summary>
		public override async Task<PairingResult> PrepareForPairingAsync(
			IPairableDevice device,
			CancellationToken cancellationToken = default)
		{
			// A null device and a non-BLE device both report DeviceNotFound.
			if (device == null)
			{
				return PairingResult.Failed(PairingFailureReason.DeviceNotFound);
			}

			// Check for BLE device first (allowed through BLE transport only)
			if (device is not BLEPairableDevice bleDevice)
			{
				return PairingResult.Failed(PairingFailureReason.DeviceNotFound);
			}

			// Check if this device is already prepared (connected and scan completed)
			if (ConnectedDevice != null &&
				ConnectedDevice.UniqueId == device.UniqueId &&
				State == PairingState.NetworksReady)
			{
				// The same device in NetworksReady means the full sequence has already run; going
				// on would redo the connect, the certificates and the scan.
				App.TraceLine(System.Diagnostics.TraceLevel.Info, $"[BLE] PrepareForPairingAsync: Device {device.Name} already prepared, returning success");
				return PairingResult.Succeeded();
			}

			App.TraceLine(System.Diagnostics.TraceLevel.Info, $"[BLE] PrepareForPairingAsync starting for {device.Name}");

			// The public outcome flags start fresh for each preparation, so a caller does not see
			// values from an earlier device.
			LastReportedDeviceState = null;
			ReceivedIpAddress = false;
			LostLink = false;

			try
			{
				// Step 1: Connect to device
				await StopDiscoveryAsync();
				OnProgressChanged(PairingMessageKey.ProgressConnecting);
				// Discovery was stopped first, moving State out of Discovering, and
				// ConnectToDeviceAsync sets Connected, which ScanNetworksAsync validates later. A
				// failed connect returns without DisconnectAsync, while later failures disconnect.
				var connectResult = await ConnectToDeviceAsync(device, cancellationToken);
				if (!connectResult.Success)
				{
					App.TraceLine(System.Diagnostics.TraceLevel.Warning, $"[BLE] Connect failed: {connectResult.FailureReason}");
					return connectResult;
				}

				// Step 2: Subscribe to IP address indications
				await SubscribeToIpAddressIndicationsAsync();

				// Step 3-5: Generate and install certificates
				OnProgressChanged(PairingMessageKey.ProgressInstallingCertificates);
				// Certificates go in before the network scan, so a device whose installation fails
				// never reaches the scan.
				var certResult = await GenerateAndInstallCertificatesAsync(cancellationToken);
				if (!certResult.Success)
				{
					App.TraceLine(System.Diagnostics.TraceLevel.Warning, $"[BLE] Certificate installation failed: {certResult.FailureReason}");
					await DisconnectAsync();
					return certResult;
				}

				// Step 6: Scan for WiFi networks
				OnProgressChanged(PairingMessageKey.ProgressScanningNetworks);
				var scanResult = await ScanNetworksAsync(cancellationToken);
				if (!scanResult.Success)
				{
					App.TraceLine(System.Diagnostics.TraceLevel.Warning, $"[BLE] Network scan failed: {scanResult.FailureReason}");
					await DisconnectAsync();
					return scanResult;
				}

				App.TraceLine(System.Diagnostics.TraceLevel.Info, $"[BLE] PrepareForPairingAsync completed successfully for {device.Name}");
				return PairingResult.Succeeded();
			}
			catch (OperationCanceledException)
			{
				// Cancellation or an exception at any step tears down the session; the result is
				// Cancelled or Unknown.
				State = PairingState.Failed;
				await DisconnectAsync();
				return PairingResult.Failed(PairingFailureReason.Cancelled);
			}
			catch (Exception ex)
			{
				State = PairingState.Failed;
				await DisconnectAsync();
				App.TraceLine(System.Diagnostics.TraceLevel.Warning, $"[BLE] PrepareForPairingAsync failed: {ex.Message}");
				return PairingResult.Failed(PairingFailureReason.Unknown);
			}
		}

		/// <summary>
		/// Completes the pairing process by sending WiFi credentials and waiting for connection.
		/// Assumes PrepareForPairingAsync has already been called.
		/// </summary>
		public override async Task<PairingResult> CompletePairingAsync(
			WiFiCredentials credentials,
			WiFiBandPreference preference,
			TimeSpan timeout,
			CancellationToken cancellationToken = default)
		{
			// Needs a prepared session: this checks credentials for null and a connected device,
			// and SendCredentialsAsync then checks for NetworksReady.
			if (credentials == null)
			{
				return PairingResult.Failed(PairingFailureReason.InvalidCredentials);
			}

			if (ConnectedDevice == null)
			{
				return PairingResult.Failed(PairingFailureReason.NoConnectedDevice);
			}

			App.TraceLine(System.Diagnostics.TraceLevel.Info, $"[BLE] CompletePairingAsync starting for {ConnectedDevice.Name}");

			try
			{
				// Step 7: Set WiFi connection option based on user preference
				var connectionMethod = MapBandPreferenceToConnectionMethod(preference);
				App.TraceLine(System.Diagnostics.TraceLevel.Info, $"[BLE] Setting WiFi connection option: {preference} -> {connectionMethod}");
				// The result is not checked; a device without the option characteristic pairs with
				// whatever method it uses by default.
				await SetWiFiConnectionOptionAsync(connectionMethod, cancellationToken);

				// Step 8: Send WiFi credentials
				OnProgressChanged(PairingMessageKey.ProgressSendingCredentials);
				var credResult = await SendCredentialsAsync(credentials, cancellationToken);
				if (!credResult.Success)
				{
					App.TraceLine(System.Diagnostics.TraceLevel.Warning, $"[BLE] Send credentials failed: {credResult.FailureReason}");
					// Failures in the send or the wait return without disconnecting, which leaves
					// the session in place for ResetForRetry and another attempt.
					return credResult;
				}

				// Step 9: Wait for device to connect to WiFi
				OnProgressChanged(PairingMessageKey.ProgressWaitingForDevice);
				var waitResult = await WaitForConnectionAsync(timeout, cancellationToken);
				if (!waitResult.Success)
				{
					App.TraceLine(System.Diagnostics.TraceLevel.Warning, $"[BLE] Wait for connection failed: {waitResult.FailureReason}");
					return waitResult;
				}

				// Disconnect after successful pairing
				await DisconnectAsync();

				// DisconnectAsync sets Idle, so State is set to Completed afterwards; the returned
				// result keeps the IP from the wait.
				App.TraceLine(System.Diagnostics.TraceLevel.Info, $"[BLE] CompletePairingAsync completed successfully, IP: {waitResult.DeviceIpAddress}");
				State = PairingState.Completed;
				return waitResult;
			}
			catch (OperationCanceledException)
			{
				State = PairingState.Failed;
				return PairingResult.Failed(PairingFailureReason.Cancelled);
			}
			catch (Exception ex)
			{
				State = PairingState.Failed;
				App.TraceLine(System.Diagnostics.TraceLevel.Warning, $"[BLE] CompletePairingAsync failed: {ex.Message}");
				return PairingResult.Failed(PairingFailureReason.Unknown);
			}
		}

		/// <summary>
		/// Generates certificates and installs them on the device.
		/// </summary>
		private async Task<PairingResult> GenerateAndInstallCertificatesAsync(CancellationToken cancellationToken)
		{
			// Builds a new server certificate from the intermediate certificate and key, then
			// installs its chain and key with the root certificate as the CA certificate.
			try
			{
				var intermediateCertPem = CertificateProvider.GetIntermediateCertPem();
				var intermediateKeyPem = CertificateProvider.GetIntermediateKeyPem();
				var rootCertPem = CertificateProvider.GetRootCertPem();

				App.TraceLine(System.Diagnostics.TraceLevel.Info, "[BLE] Generating server certificate...");
				var certResult = CertificateGenerator.GenerateServerCertificateFromPem(
					intermediateCertPem,
					intermediateKeyPem);

				// A null generation result fails with CertificateInstallationFailed before
				// anything is written to the device.
				if (certResult == null)
				{
					return PairingResult.Failed(PairingFailureReason.CertificateInstallationFailed);
				}

			var serverChainPem = certResult.ServerChainPem;
			var serverKeyPem = certResult.ServerKeyPem;

				App.TraceLine(System.Diagnostics.TraceLevel.Info, "[BLE] Installing certificates on device...");
				return await InstallCertificatesAsync(
					serverChainPem,
					rootCertPem,
					serverKeyPem,
					cancellationToken);
			}
			catch (FileNotFoundException ex)
			{
				// A missing certificate file is logged with its file name; both catches return
				// CertificateInstallationFailed, so the result does not tell generation failures
				// from installation failures.
				App.TraceLine(System.Diagnostics.TraceLevel.Warning, $"[BLE] Certificate file not found: {ex.FileName}");
				return PairingResult.Failed(PairingFailureReason.CertificateInstallationFailed);
			}
			catch (Exception ex)
			{
				App.TraceLine(System.Diagnostics.TraceLevel.Error, $"[BLE] Certificate generation/installation failed: {ex.Message}");
				return PairingResult.Failed(PairingFailureReason.CertificateInstallationFailed);
			}
		}
	}
}
