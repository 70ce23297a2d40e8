namespace ControlCenter.ViewModels;

using ControlCenter.Helper.Pairing.BLE;
using ControlCenter.Helper.Pairing.WiFi;
using System;
using System.Threading;

/// <summary>
/// Owns the per-connection pairing services for a single pairing interaction.
/// Created once per connect click, disposed on cancel or success.
/// </summary>
internal sealed class PairingSession : IDisposable
{
    /// <summary>
    /// Gets the BLE pairing service.
    /// </summary>
    public BLEPairingService BleService { get; }

    /// <summary>
    /// Gets the WiFi pairing service.
    /// </summary>
    public WiFiPairingService WiFiService { get; }

    /// <summary>
    /// Gets the flow orchestrator.
    /// </summary>
    public PairingFlowOrchestrator Orchestrator { get; }

    /// <summary>
    /// Gets the cancellation source tied to this session's lifetime.
    /// </summary>
    public CancellationTokenSource Cancellation { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="PairingSession"/> class.
    /// </summary>
    public PairingSession(MainViewModel parentViewModel)
    {
        // The token source is created first so it exists before the services and the orchestrator
        // that may use it.
        this.Cancellation = new CancellationTokenSource();
        this.BleService = new BLEPairingService();
        this.WiFiService = new WiFiPairingService();
        this.Orchestrator = new PairingFlowOrchestrator(this.BleService, this.WiFiService, parentViewModel);
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // Cancelling comes before disposing so running work sees the cancellation before its
        // services go away; the source itself is disposed last, after nothing can observe it.
        this.Cancellation.Cancel();
        // The orchestrator is disposed before the services it was built with.
        this.Orchestrator.Dispose();
        this.BleService.Dispose();
        this.WiFiService.Dispose();
        this.Cancellation.Dispose();
    }
}
