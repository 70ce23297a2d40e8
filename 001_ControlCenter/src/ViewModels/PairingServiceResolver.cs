namespace ControlCenter.ViewModels;

using ControlCenter.Helper.Pairing;

/// <summary>
/// Selects the pairing service matching a device's transport.
/// </summary>
internal static class PairingServiceResolver
{
    /// <summary>
    /// Resolves the pairing service matching a device's transport.
    /// </summary>
    /// <returns>The matching service, or null when none matches.</returns>
    public static IPairingService? Resolve(IPairableDevice? device, IPairingService bleService, IPairingService wifiService)
    {
        // A missing device yields null rather than a default service, so callers must handle null.
        if (device is null)
        {
            return null;
        }

        // Transports other than BLE and WiFi map to null, matching the weak-signal check, which
        // also ignores them.
        return device.TransportType switch
        {
            PairingTransportType.BLE => bleService,
            PairingTransportType.WiFi => wifiService,
            _ => null,
        };
    }
}
