/*
 * Uploads certificate and key material to a device over a Bluetooth LE GATT service and checks
 * what the device reports as installed. InitializeAsync must succeed first: it finds two
 * characteristics on the given service, one for text commands and their polled ACK/NAK replies,
 * the other for framed certificate bytes. Each certificate string is normalized to CRLF line
 * endings, given a 12-byte header with its type tag, length and CRC16 values, then cut into
 * numbered segments and written one by one. InstallAllCertificatesFromDataAsync chains the steps:
 * an init command, then CA, server and key uploads in that order, then a state query that is only
 * logged. Most public methods log failures and return false or null instead of throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Storage.Streams;

namespace ControlCenter.Helper.Pairing.BLE
{
    /// <summary>
    /// Handles certificate installation via BLE.
    /// </summary>
    public class BLECertificateInstaller
    {
        /// <summary>
        /// Service supplied by the caller; both characteristics are looked up from it and nothing
        /// else in the class reads it.
        /// </summary>
        private readonly GattDeviceService _service;
        /// <summary>
        /// Target for the segmented certificate frames; stays null until InitializeAsync finds it,
        /// and SendSegmentedDataAsync throws InvalidOperationException while it is null.
        /// </summary>
        private GattCharacteristic? _certDataChar;
        /// <summary>
        /// Carries text commands and the device's ACK/NAK replies; stays null until InitializeAsync
        /// finds it, and command sending throws InvalidOperationException while it is null.
        /// </summary>
        private GattCharacteristic? _certCmdChar;

        public BLECertificateInstaller(GattDeviceService service)
        {
            // Rejecting null here lets every later lookup use _service without a check.
            _service = service ?? throw new ArgumentNullException(nameof(service));
        }

        /// <summary>
        /// Initializes certificate characteristics for installation.
        /// </summary>
        public async Task<bool> InitializeAsync()
        {
            App.TraceLine(TraceLevel.Info, "[BLE-Cert] Initializing certificate installer...");

            try
            {
                // Only the first characteristic matching the UUID is kept; an unsuccessful status
                // or an empty list ends initialization with false.
                var dataResult = await _service.GetCharacteristicsForUuidAsync(BLEConstants.CertInstallCharUuid);
                if (dataResult.Status != GattCommunicationStatus.Success || dataResult.Characteristics.Count == 0)
                {
                    App.TraceLine(TraceLevel.Warning, "[BLE-Cert] Certificate data characteristic not found");
                    return false;
                }
                _certDataChar = dataResult.Characteristics[0];

                // If this second lookup fails, _certDataChar stays set from the step above while
                // the method still returns false; calling again repeats both lookups.
                var cmdResult = await _service.GetCharacteristicsForUuidAsync(BLEConstants.CertInstallCmdCharUuid);
                if (cmdResult.Status != GattCommunicationStatus.Success || cmdResult.Characteristics.Count == 0)
                {
                    App.TraceLine(TraceLevel.Warning, "[BLE-Cert] Certificate command characteristic not found");
                    return false;
                }
                _certCmdChar = cmdResult.Characteristics[0];

                App.TraceLine(TraceLevel.Info, "[BLE-Cert] Certificate installer initialized successfully");
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions from either lookup are swallowed, so callers only ever see false.
                App.TraceLine(TraceLevel.Error, $"[BLE-Cert] Failed to initialize: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Sends a command and waits for response by polling.
        /// </summary>
        private async Task<string?> SendCommandAndWaitForResponseAsync(string command, int timeoutMs, CancellationToken cancellationToken)
        {
            // Precondition: InitializeAsync must have set the command characteristic; the
            // resulting exception is caught by each caller in this class.
            if (_certCmdChar == null)
                throw new InvalidOperationException("Certificate command characteristic not initialized");

            App.TraceLine(TraceLevel.Info, $"[BLE-Cert] Sending command: {command}");

            // Send the command
            var commandData = Encoding.UTF8.GetBytes(command);
            // The write asks for a device response, so any status other than Success means the
            // command was not accepted; it is raised as an exception, not returned as null.
            var commandWriteStatus = await _certCmdChar.WriteValueAsync(commandData.AsBuffer(), GattWriteOption.WriteWithResponse);
            if (commandWriteStatus != GattCommunicationStatus.Success)
            {
                throw new Exception($"Failed to send command: {commandWriteStatus}");
            }

            App.TraceLine(TraceLevel.Info, $"[BLE-Cert] Command sent, polling for response...");

            // Poll for response until timeout
            var stopwatch = Stopwatch.StartNew();
            int pollAttempt = 0;

            // The elapsed time is checked before each 500 ms pause, so the first read comes about
            // 500 ms after the write and a 10,000 ms budget allows roughly 20 reads, with the last
            // one able to finish slightly past the limit.
            while (stopwatch.ElapsedMilliseconds < timeoutMs)
            {
                // Cancellation surfaces as OperationCanceledException here or from the delay; the
                // public callers catch it and return null or false.
                cancellationToken.ThrowIfCancellationRequested();

                // Small delay between polls (500ms)
                await Task.Delay(500, cancellationToken);
                pollAttempt++;

                // Read the current response
                var readResult = await _certCmdChar.ReadValueAsync(BluetoothCacheMode.Uncached);
                if (readResult.Status == GattCommunicationStatus.Success)
                {
                    var response = ReadString(readResult.Value);

                    // Check if this is an actual device response (ACK or NAK)
                    if (response.StartsWith(BLEConstants.CertAck) || response.StartsWith(BLEConstants.CertNak))
                    {
                        App.TraceLine(TraceLevel.Info, $"[BLE-Cert] Got response after {pollAttempt} polls: {response}");
                        return response;
                    }

                    // Log if we see something unexpected
                    if (response != command)
                    {
                        App.TraceLine(TraceLevel.Warning, $"[BLE-Cert] Unexpected response: {response}");
                    }
                }
                else
                {
                    // A failed read is only logged; it does not end the loop or shorten the
                    // timeout.
                    App.TraceLine(TraceLevel.Warning, $"[BLE-Cert] Read failed: {readResult.Status}");
                }
            }

            App.TraceLine(TraceLevel.Warning, $"[BLE-Cert] Polling timed out after {pollAttempt} attempts (no ACK/NAK received)");
            // Running out of time throws instead of returning null, so the caller's catch block
            // handles it.
            throw new TimeoutException("No response received within timeout period");
        }

        /// <summary>
        /// Checks the certificate installation state.
        /// Protocol: Send CMD_INST_STATE, receive ACK_STA_SRVC_X_CACR_Y_TLSK_Z
        /// State format: 0=None, 1=OK
        /// </summary>
        public async Task<CertificateInstallState?> CheckInstallStateAsync(CancellationToken cancellationToken = default)
        {
            App.TraceLine(TraceLevel.Info, "[BLE-Cert] Checking certificate installation state...");

            try
            {
                // Allows 10 seconds for the state reply; a timeout, write failure or cancellation
                // lands in the catch below and yields null.
                var response = await SendCommandAndWaitForResponseAsync(
                    BLEConstants.CertCmdInstState,
                    timeoutMs: 10000,
                    cancellationToken);

                if (response == null)
                {
                    App.TraceLine(TraceLevel.Warning, "[BLE-Cert] No response to state command");
                    return null;
                }

                // An ACK reply is parsed into per-certificate flags; a NAK or any other text
                // yields null so callers cannot tell those cases apart from a timeout.
                if (response.StartsWith(BLEConstants.CertAck))
                {
                    // Parse: ACK_STA_SRVC_X_CACR_Y_TLSK_Z
                    // State 0 = None, State 1 = OK
                    return ParseInstallState(response);
                }
                else if (response.StartsWith(BLEConstants.CertNak))
                {
                    App.TraceLine(TraceLevel.Error, $"[BLE-Cert] Device returned NAK: {response}");
                    return null;
                }
                else
                {
                    App.TraceLine(TraceLevel.Warning, $"[BLE-Cert] Unexpected state response: {response}");
                    return null;
                }
            }
            catch (Exception ex)
            {
                App.TraceLine(TraceLevel.Error, $"[BLE-Cert] Error checking state: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Sends CMD_INIT to reset BLE certificate agent.
        /// </summary>
        public async Task<bool> SendInitCommandAsync(CancellationToken cancellationToken = default)
        {
            App.TraceLine(TraceLevel.Info, "[BLE-Cert] Sending init command...");

            try
            {
                // Allows 15 seconds, longer than the state query, for the device to reset its
                // certificate agent.
                var response = await SendCommandAndWaitForResponseAsync(
                    BLEConstants.CertCmdInit,
                    timeoutMs: 15000,
                    cancellationToken);

                if (response == null)
                {
                    App.TraceLine(TraceLevel.Warning, "[BLE-Cert] No response to init command, proceeding anyway");
                    return false;
                }

                if (response.StartsWith(BLEConstants.CertAck))
                {
                    App.TraceLine(TraceLevel.Info, "[BLE-Cert] Device ready for certificates");
                    return true;
                }
                else if (response.StartsWith(BLEConstants.CertNak))
                {
                    App.TraceLine(TraceLevel.Error, $"[BLE-Cert] Device returned NAK: {response}");
                    return false;
                }
                else
                {
                    // Any reply that is neither ACK nor NAK still counts as success here, so only
                    // NAK, a timeout or an exception yields false.
                    App.TraceLine(TraceLevel.Warning, $"[BLE-Cert] Unexpected init response: {response}, proceeding anyway");
                    // Even with unexpected response, proceed - device might be ready
                    return true;
                }
            }
            catch (Exception ex)
            {
                App.TraceLine(TraceLevel.Error, $"[BLE-Cert] Error sending init: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Sends a single certificate file.
        /// </summary>
        public async Task<bool> SendCertificateAsync(string filePath, string certType, CancellationToken cancellationToken = default)
        {
            App.TraceLine(TraceLevel.Info, $"[BLE-Cert] Sending certificate: {certType} from {filePath}");

            try
            {
                // A missing file returns false rather than throwing, matching how the other
                // failures are reported.
                if (!File.Exists(filePath))
                {
                    App.TraceLine(TraceLevel.Error, $"[BLE-Cert] File not found: {filePath}");
                    return false;
                }

                // The whole file is read as text and then framed exactly like in-memory data, so
                // file and string input produce identical bytes on the wire.
                var certContent = File.ReadAllText(filePath);
                return await SendCertificateDataAsync(certContent, certType, cancellationToken);
            }
            catch (Exception ex)
            {
                App.TraceLine(TraceLevel.Error, $"[BLE-Cert] Error sending certificate: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Sends certificate data directly from a string.
        /// </summary>
        public async Task<bool> SendCertificateDataAsync(string certContent, string certType, CancellationToken cancellationToken = default)
        {
            App.TraceLine(TraceLevel.Info, $"[BLE-Cert] Sending certificate data: {certType}");

            try
            {
                // Empty or null content is refused before any bytes are built or sent.
                if (string.IsNullOrEmpty(certContent))
                {
                    App.TraceLine(TraceLevel.Error, $"[BLE-Cert] Certificate content is null or empty");
                    return false;
                }

                // Normalize line endings to CRLF (Windows standard: 0x0D 0x0A)
                // First normalize any existing line endings to LF, then convert to CRLF
                var normalizedContent = certContent
                    .Replace("\r\n", "\n")  // Convert CRLF to LF
                    .Replace("\r", "\n")      // Convert CR to LF
                    .Replace("\n", "\r\n");   // Convert LF to CRLF
                // The size and both CRCs are taken from the normalized UTF-8 bytes; for example,
                // "A\rB\n" becomes "A\r\nB\r\n", giving 6 bytes and a size field of 6.
                var contentBytes = Encoding.UTF8.GetBytes(normalizedContent);
                var contentSize = contentBytes.Length;
                App.TraceLine(TraceLevel.Info, $"[BLE-Cert] Content size: {contentSize} bytes");

                // Calculate CRC16 over content
                var contentCrc = CRC16.Calculate(contentBytes);
                App.TraceLine(TraceLevel.Info, $"[BLE-Cert] Content CRC16: 0x{contentCrc:X4}");

                // Build header: 4 bytes (cert type) + 4 bytes (size) + 2 bytes (CRC16) = 10 bytes
                var header = new byte[10];
                // Only the first 4 encoded bytes of certType are used; a tag that encodes to fewer
                // than 4 bytes makes Array.Copy throw, which the catch turns into false.
                Array.Copy(Encoding.UTF8.GetBytes(certType), 0, header, 0, 4);
                // Header layout: bytes 0-3 type tag, 4-7 content size, 8-9 content CRC, all
                // numbers in BitConverter's host byte order.
                BitConverter.GetBytes((uint)contentSize).CopyTo(header, 4);
                BitConverter.GetBytes(contentCrc).CopyTo(header, 8);

                // Calculate header CRC (must be at end of 12-byte header)
                var headerCrc = CRC16.Calculate(header);
                var fullHeader = new byte[12];
                Array.Copy(header, fullHeader, 10);
                BitConverter.GetBytes(headerCrc).CopyTo(fullHeader, 10);
                App.TraceLine(TraceLevel.Info, $"[BLE-Cert] Header CRC16: 0x{headerCrc:X4}");

                // Combine header + content
                var fullData = new byte[fullHeader.Length + contentBytes.Length];
                // The frame is header first, then content; 1,000 content bytes give a 1,012-byte
                // frame.
                Array.Copy(fullHeader, fullData, fullHeader.Length);
                Array.Copy(contentBytes, 0, fullData, fullHeader.Length, contentBytes.Length);

                // Segment and send
                return await SendSegmentedDataAsync(fullData, cancellationToken);
            }
            catch (Exception ex)
            {
                App.TraceLine(TraceLevel.Error, $"[BLE-Cert] Error sending certificate data: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Sends data in segments according to BLE protocol.
        /// </summary>
        private async Task<bool> SendSegmentedDataAsync(byte[] data, CancellationToken cancellationToken)
        {
            // Precondition: InitializeAsync must have set the data characteristic before any
            // certificate can be sent.
            if (_certDataChar == null)
                throw new InvalidOperationException("Certificate command characteristic not initialized");

            // Split into segments
            var segments = new System.Collections.Generic.List<byte[]>();
            // Cuts the frame into chunks of at most MaxCertSegmentSize bytes; a 1,012-byte frame
            // with 242-byte chunks gives four of 242 bytes and one of 44.
            for (int i = 0; i < data.Length; i += BLEConstants.MaxCertSegmentSize)
            {
                var length = Math.Min(BLEConstants.MaxCertSegmentSize, data.Length - i);
                var segment = new byte[length];
                Array.Copy(data, i, segment, 0, length);
                segments.Add(segment);
            }

            App.TraceLine(TraceLevel.Info, $"[BLE-Cert] Sending {segments.Count} segments...");

            for (int i = 0; i < segments.Count; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Last segment has bit 7 set (0x80)
                byte segmentType = (i == segments.Count - 1) ? (byte)(0x80 | (byte)i) : (byte)i;

                var payload = new byte[2 + segments[i].Length]; // length + type + data
                // The length byte counts the two prefix bytes too, so a 242-byte chunk is sent as
                // a 244-byte write starting with 244, and a 44-byte chunk starts with 46.
                payload[0] = (byte)(segments[i].Length + 2); // length includes type+length bytes
                payload[1] = segmentType;
                Array.Copy(segments[i], 0, payload, 2, segments[i].Length);

                // Write segment
                var writeStatus = await _certDataChar.WriteValueAsync(payload.AsBuffer());

                if (writeStatus != GattCommunicationStatus.Success)
                {
                    App.TraceLine(TraceLevel.Error, $"[BLE-Cert] Failed to send segment {i+1}: {writeStatus}");
                    return false;
                }

                App.TraceLine(TraceLevel.Verbose, $"[BLE-Cert] Sent segment {i+1}/{segments.Count} ({segments[i].Length} bytes)");

                // Inter-segment delay (50ms)
                await Task.Delay(50, cancellationToken);
            }

            App.TraceLine(TraceLevel.Info, "[BLE-Cert] Certificate sent successfully");
            return true;
        }

        /// <summary>
        /// Installs all required certificates from in-memory string data.
        /// Protocol order: CACR (CA) → SRVC (Server) → TLSK (TLS Key)
        /// </summary>
        public async Task<bool> InstallAllCertificatesFromDataAsync(string serverCertData, string caCertData, string tlsKeyData, CancellationToken cancellationToken = default)
        {
            App.TraceLine(TraceLevel.Info, "[BLE-Cert] Installing all certificates from in-memory data...");

            // Send init command
            await SendInitCommandAsync(cancellationToken);

            // Send CA certificate (CACR) - must be first
            App.TraceLine(TraceLevel.Info, "[BLE-Cert] Sending CA certificate (CACR)...");
            // Each upload failure ends the whole install with false, and the items after it are
            // not sent.
            if (!await SendCertificateDataAsync(caCertData, BLEConstants.CertTypeCa, cancellationToken))
            {
                App.TraceLine(TraceLevel.Error, "[BLE-Cert] Failed to send CA certificate");
                return false;
            }

            // Inter-certificate delay (200ms)
            await Task.Delay(200, cancellationToken);

            // Send server certificate (SRVC)
            App.TraceLine(TraceLevel.Info, "[BLE-Cert] Sending server certificate (SRVC)...");
            if (!await SendCertificateDataAsync(serverCertData, BLEConstants.CertTypeServer, cancellationToken))
            {
                App.TraceLine(TraceLevel.Error, "[BLE-Cert] Failed to send server certificate");
                return false;
            }

            // Inter-certificate delay (200ms)
            await Task.Delay(200, cancellationToken);

            // Send TLS key (TLSK)
            App.TraceLine(TraceLevel.Info, "[BLE-Cert] Sending TLS key (TLSK)...");
            if (!await SendCertificateDataAsync(tlsKeyData, BLEConstants.CertTypeTlsKey, cancellationToken))
            {
                App.TraceLine(TraceLevel.Error, "[BLE-Cert] Failed to send TLS key");
                return false;
            }

            // Wait for installation to complete
            await Task.Delay(1000, cancellationToken);

            // Verify installation
            var state = await CheckInstallStateAsync(cancellationToken);
            // Verification only adds log lines: the method returns true whether the state is null,
            // incomplete or complete.
            if (state != null)
            {
                App.TraceLine(TraceLevel.Info, $"[BLE-Cert] Certificate state after install: {state}");
                if (!state.AllInstalled)
                {
                    App.TraceLine(TraceLevel.Warning, "[BLE-Cert] Not all certificates verified as installed, but proceeding anyway");
                }
            }
            else
            {
                App.TraceLine(TraceLevel.Warning, "[BLE-Cert] Could not verify certificate state, proceeding anyway");
            }

            App.TraceLine(TraceLevel.Info, "[BLE-Cert] Certificate installation completed");
            return true;
        }

        #region Helper Methods

        /// <summary>
        /// Expects alternating tag and value parts after the first two underscore-separated fields. Tags
        /// other than SRVC, CACR and TLSK, and non-numeric values, are ignored.
        /// </summary>
        private static CertificateInstallState ParseInstallState(string response)
        {
            // Format: ACK_STA_SRVC_0_CACR_1_TLSK_0
            // 0/None = not installed, 1/OK = installed
            var state = new CertificateInstallState();

            // Splitting "ACK_STA_SRVC_0_CACR_1_TLSK_0" gives ACK, STA, SRVC, 0, CACR, 1, TLSK, 0;
            // pairs start at index 2, giving server false, CA true, key false.
            var parts = response.Split('_');
            // Stopping at Length - 1 keeps parts[i + 1] in range, so a trailing tag without a
            // value is ignored.
            for (int i = 2; i < parts.Length - 1; i += 2)
            {
                var type = parts[i];
                // Any numeric value other than 1 sets the flag to false; a tag absent from the
                // reply leaves that flag as the new CertificateInstallState has it.
                if (int.TryParse(parts[i + 1], out int value))
                {
                    switch (type)
                    {
                        case BLEConstants.CertTypeServer:
                            state.ServerCertInstalled = value == 1;
                            break;
                        case BLEConstants.CertTypeCa:
                            state.CaCertInstalled = value == 1;
                            break;
                        case BLEConstants.CertTypeTlsKey:
                            state.TlsKeyInstalled = value == 1;
                            break;
                    }
                }
            }

            return state;
        }

        private static string ReadString(IBuffer buffer)
        {
            // The whole buffer is decoded as UTF-8 and trailing NUL characters are trimmed, so
            // zero-padded replies still match the ACK/NAK prefixes and the echoed command.
            var bytes = buffer.ToArray();
            return Encoding.UTF8.GetString(bytes).TrimEnd('\0');
        }

        #endregion
    }
}
