using System.Threading.Tasks;

namespace ControlCenter.Helper.Pairing.BLE
{
	public partial class BLEPairingService
	{
		/// <summary>
		/// Drops the link to the connected device: unsubscribes from its characteristics and
		/// releases the GATT service, the session and the device. A fresh link-lost signal is armed
		/// for the next connection.
		/// </summary>
		private void CleanupBleResources()
		{
			if (_stateChar != null)
				_stateChar.ValueChanged -= OnStateValueChanged;
			if (_wifiScanResultsChar != null)
				_wifiScanResultsChar.ValueChanged -= OnWiFiScanResultsValueChanged;
			if (_wifiIpAddressChar != null)
				_wifiIpAddressChar.ValueChanged -= OnWiFiIpAddressValueChanged;

			_stateChar = null;
			_wifiScanResultsChar = null;
			_wifiCredentialChar = null;
			_wifiIpAddressChar = null;
			_wifiConnectOptionChar = null;
			_identifyChar = null;
			_isStateNotificationSubscribed = false;
			_isIpAddressSubscribed = false;

			_gattService?.Dispose();
			_gattService = null;
			_gattSession?.Dispose();
			_gattSession = null;

			if (_bleDevice != null)
			{
				_bleDevice.ConnectionStatusChanged -= OnConnectionStatusChanged;
				_bleDevice.Dispose();
				_bleDevice = null;
			}

			_linkLostTcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
		}

		/// <summary>
		/// Stops scanning and watching the adapter, and releases the device link.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_ = StopDiscoveryAsync();
				lock (_adapterWatcherLock)
				{
					if (_adapterDeviceWatcher != null)
					{
						_adapterDeviceWatcher.Added -= OnAdapterDeviceChanged;
						_adapterDeviceWatcher.Removed -= OnAdapterDeviceUpdated;
						_adapterDeviceWatcher.Updated -= OnAdapterDeviceUpdated;
						_adapterDeviceWatcher.Stop();
						_adapterDeviceWatcher = null;
					}
				}
				if (_bluetoothRadio != null)
					_bluetoothRadio.StateChanged -= OnBluetoothRadioStateChanged;
				CleanupBleResources();
			}
			base.Dispose(disposing);
		}
	}
}
