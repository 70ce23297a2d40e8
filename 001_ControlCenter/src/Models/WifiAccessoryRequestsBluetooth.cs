/*
 * Gives an accessory Bluetooth pairing control. StartPairingAsync and UnpairAsync send the same
 * pairing request, differing only in the Pairing flag, and report whether the device answered with
 * success. Initialization does no device I/O and always succeeds, so IsInitialized only tracks the
 * lifecycle.
 */
using ControlCenter.Models.Dto;
using System.Threading.Tasks;
using ControlCenter.Helper.Communication;

namespace ControlCenter.Models
{
    public class WifiAccessoryRequestsBluetooth : WiFiAccessoryRequests
    {
        public WifiAccessoryRequestsBluetooth(WiFiAccessoryModel parent) : base(parent)
        {
        }

        #region methods

        public override Task<bool> InitializeAsync()
        {
            SetIsInitialized(true);
            return Task.FromResult(IsInitialized);
        }

        public override Task UninitializeAsync()
        {
            SetIsInitialized(false);
            return Task.CompletedTask;
        }

        public async Task<bool> StartPairingAsync()
        {
            return await PutBluetoothPairingModeAsync(new WiFiAccessoryBluetoothPairingRequestInfo { Pairing = true});
        }

        public async Task<bool> UnpairAsync()
        {
            return await PutBluetoothPairingModeAsync(new WiFiAccessoryBluetoothPairingRequestInfo { Pairing = false });
        }

        /// <summary>
        /// Returns false without sending anything when the parent has no communication client. The
        /// reply body is empty, so only its success flag becomes the result.
        /// </summary>
        private async Task<bool> PutBluetoothPairingModeAsync(WiFiAccessoryBluetoothPairingRequestInfo info)
        {
            var request = new WiFiAccessoryBluetoothPairingRequest { Info = info };
            if (!TryGetCommunicationClient(out ICommunicationClient client))
            {
                return false;
            }

            var response = await client.SendAsync<WiFiAccessoryBluetoothPairingRequest, EmptyResponse>(Endpoints.PutBlePairing, request);
            return response.Succeeded;
        }

        #endregion
    }
}
