/*
 * Keeps two lists of pairable accessories. Devices holds every one added, and FilteredDevices
 * holds only those whose kind matches the current filter. Add, Remove and ApplyFilter keep the two
 * lists in step. Remove and Clear dispose each view model they drop, so the store owns what it is
 * given.
 */
namespace ControlCenter.ViewModels;

using System.Collections.ObjectModel;
using System.Linq;

/// <summary>
/// The accessories found by the pairing services, and those of the chosen pairing type.
/// </summary>
internal sealed class PairingDeviceStore
{
    /// <summary>
    /// Any value other than Bluetooth or WiFi, such as AddIP, makes Matches false for every device,
    /// so FilteredDevices stays empty.
    /// </summary>
    private AccessoryPairingType _filter;

    public ObservableCollection<PairableDeviceViewModel> Devices { get; } = new ObservableCollection<PairableDeviceViewModel>();

    public ObservableCollection<PairableDeviceViewModel> FilteredDevices { get; } = new ObservableCollection<PairableDeviceViewModel>();

    /// <summary>
    /// Returns the earliest added match, so if an id is added twice only the first is found.
    /// </summary>
    public PairableDeviceViewModel? Find(string uniqueId) => Devices.FirstOrDefault(d => d.UniqueId == uniqueId);

    public void Add(PairableDeviceViewModel device)
    {
        Devices.Add(device);
        if (Matches(device))
        {
            FilteredDevices.Add(device);
        }
    }

    public void Remove(string uniqueId)
    {
        var device = Find(uniqueId);
        if (device == null)
        {
            return;
        }

        Devices.Remove(device);
        FilteredDevices.Remove(device);
        device.Dispose();
    }

    public void Clear()
    {
        foreach (var device in Devices)
        {
            device.Dispose();
        }

        Devices.Clear();
        FilteredDevices.Clear();
    }

    public void ApplyFilter(AccessoryPairingType pairingType)
    {
        _filter = pairingType;
        FilteredDevices.Clear();
        // Rebuilds from Devices in insertion order, so the filtered list keeps the order the
        // accessories were found in.
        foreach (var device in Devices.Where(Matches))
        {
            FilteredDevices.Add(device);
        }
    }

    private bool Matches(PairableDeviceViewModel device) =>
        (_filter == AccessoryPairingType.Bluetooth && device.IsBLEDevice) || (_filter == AccessoryPairingType.WiFi && device.IsWiFiDevice);
}
