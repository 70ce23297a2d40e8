/*
 * Turns a BLE advertisement into a pairable device record and then keeps that record's sighting
 * and signal statistics current. TryCreateFromAdvertisement looks for a manufacturer-data entry
 * carrying the expected company id. It reads the entry's first byte and matches it against the
 * BleProductId attributes on WiFiAccessoryType. Later advertisements from the same device feed
 * UpdateLastSeen, while MarkSeen and SetUnreachable adjust state without a new reading. Identity
 * rests solely on the 64-bit Bluetooth address, which also yields the colon-separated string and
 * the UniqueId.
 */
using ControlCenter.Configuration;
using ControlCenter.Helper.Utils;
using ControlCenter.Models;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Storage.Streams;

namespace ControlCenter.Helper.Pairing.BLE
{
	/// <summary>
	/// Represents a Bluetooth Low Energy (BLE) device that can be paired with the ControlCenter.
	/// </summary>
	public class BLEPairableDevice : IPairableDevice
	{
		/// <summary>
		/// Manufacturer-data entries with any other company id are ignored during discovery.
		/// </summary>
		internal const ushort ObvotoManufacturerId = 0x0A82;

		public ulong BluetoothAddress { get; }

		public string BluetoothAddressString { get; }

		public ushort ManufacturerCompanyId { get; }

		public byte[] ManufacturerData { get; }

		public BluetoothLEDevice? BluetoothDevice { get; internal set; }

		public DateTimeOffset LastSeen { get; internal set; }

		public string UniqueId { get; }
		public string Name { get; }
		public string Model { get; }
		public string Manufacturer => "Obvoto";
		public PairingTransportType TransportType => PairingTransportType.BLE;

		public int SignalStrength { get; private set; }
		public int MinSignalStrength { get; private set; }
		public int MaxSignalStrength { get; private set; }
		public int AdvertisementCount { get; private set; }

		public WiFiAccessoryType AccessoryType { get; }
		public bool Is5GHzSupported => this.GetIs5GHzSupported();

		public bool IsUnreachable { get; private set; }

		public event EventHandler? SignalChanged;

		/// <summary>
		/// Every call counts an advertisement and widens the min/max range, but SignalChanged fires
		/// only when the RSSI differs from the last stored value. Example: start at -60, then -70
		/// gives min -70, max -60, and an event.
		/// </summary>
		internal void UpdateLastSeen(short rssi)
		{
			this.LastSeen = DateTimeOffset.UtcNow;
			this.AdvertisementCount++;
			this.MinSignalStrength = Math.Min(this.MinSignalStrength, rssi);
			this.MaxSignalStrength = Math.Max(this.MaxSignalStrength, rssi);
			if (this.SignalStrength == rssi)
				return;
			this.SignalStrength = rssi;
			this.SignalChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Refreshes the timestamp alone, leaving AdvertisementCount and the signal statistics
		/// untouched.
		/// </summary>
		internal void MarkSeen()
		{
			this.LastSeen = DateTimeOffset.UtcNow;
		}

		/// <summary>
		/// Raises SignalChanged only on an actual transition, so repeated calls with the same value
		/// stay silent.
		/// </summary>
		internal void SetUnreachable(bool isUnreachable)
		{
			if (this.IsUnreachable == isUnreachable)
				return;
			this.IsUnreachable = isUnreachable;
			this.SignalChanged?.Invoke(this, EventArgs.Empty);
		}

		internal BLEPairableDevice(WiFiAccessoryType accessoryType, ulong bluetoothAddress, string localName, int rssi, ushort manufacturerCompanyId, byte[] manufacturerData)
		{
			this.BluetoothAddress = bluetoothAddress;
			this.BluetoothAddressString = FormatBluetoothAddress(bluetoothAddress);
			this.ManufacturerCompanyId = manufacturerCompanyId;
			this.ManufacturerData = manufacturerData;

			this.Name = localName;
			this.SignalStrength = rssi;
			this.MinSignalStrength = rssi;
			this.MaxSignalStrength = rssi;
			this.AdvertisementCount = 1;
			this.LastSeen = DateTimeOffset.UtcNow;
			this.AccessoryType = accessoryType;
			this.Model = localName;
			// For example, "00:1A:2B:3C:4D:5E" becomes "001A2B3C4D5E".
			this.UniqueId = BluetoothAddressString.Replace(":", "");
		}

		/// <summary>
		/// Attempts to create a BLEPairableDevice from a Bluetooth advertisement.
		/// </summary>
		public static bool TryCreateFromAdvertisement(BluetoothLEAdvertisementReceivedEventArgs args, [NotNullWhen(true)] out BLEPairableDevice? device)
		{
			device = null;

			foreach (var manuData in args.Advertisement.ManufacturerData)
			{
				// The product discriminator is always the first byte of the manufacturer payload.
				int discriminatorIndex = 0;

				if (manuData.CompanyId == ObvotoManufacturerId)
				{
					// A null or empty payload is skipped, so later manufacturer entries can still
					// match.
					if (manuData.Data is not { Length: > 0 })
					{
						App.TraceLine(System.Diagnostics.TraceLevel.Warning, $"[BLE] CompanyId matches but no discriminator data (DataLength={manuData.Data?.Length ?? 0})");
						continue;
					}

					var data = manuData.Data.ToArray();
					if (data.Length < 1)
					{
						App.TraceLine(System.Diagnostics.TraceLevel.Warning, $"[BLE] Manufacturer data too short to contain discriminator");
						continue;
					}

					byte discriminator = data[discriminatorIndex];

					// The first enum value whose product id equals the discriminator wins, and the
					// method returns immediately.
					foreach (var (accessoryType, bleProductId) in ControlCenterExtensions.GetEnumValuesWithAttribute<WiFiAccessoryType, BleProductIdAttribute>())
					{
						if (discriminator == bleProductId.ProductId)
						{
							device = new BLEPairableDevice(accessoryType, args.BluetoothAddress, args.Advertisement.LocalName, args.RawSignalStrengthInDBm, manuData.CompanyId, data);
							return true;
						}
					}

					App.TraceLine(System.Diagnostics.TraceLevel.Warning, $"[BLE] Unknown device type found: got 0x{discriminator:X2}");

				}
			}
			// Reached when no entry had both the right company id and a known discriminator.
			return false;
		}

		public override string ToString()
		{
			return $"{this.Name} ({this.BluetoothAddressString})";
		}

		/// <summary>
		/// Equality and hashing both use only the address, so the same device seen again with a
		/// different name still compares equal.
		/// </summary>
		public override bool Equals(object? obj)
		{
			return obj is BLEPairableDevice other && this.BluetoothAddress == other.BluetoothAddress;
		}

		public override int GetHashCode()
		{
			return this.BluetoothAddress.GetHashCode();
		}

		private static string FormatBluetoothAddress(ulong address)
		{
			// Only the low 48 bits are printed, most significant byte first: 0x001A2B3C4D5E yields
			// "00:1A:2B:3C:4D:5E".
			return $"{(address >> 40) & 0xFF:X2}:{(address >> 32) & 0xFF:X2}:{(address >> 24) & 0xFF:X2}:{(address >> 16) & 0xFF:X2}:{(address >> 8) & 0xFF:X2}:{address & 0xFF:X2}";
		}
	}
}
