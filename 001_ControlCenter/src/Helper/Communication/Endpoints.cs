using System.Net.Http;
using ControlCenter.Models;
using ControlCenter.Models.Dto;

namespace ControlCenter.Helper.Communication
{
    /// <summary>
    /// Every request that the program sends to an accessory, with its method and path.
    /// </summary>
    public static class Endpoints
    {
        public static readonly Endpoint<WiFiAccessoryInfo> GetAccessoryInfo = new(HttpMethod.Get, "accessory-info");

        /// <summary>
        /// Changes the fields given (display name, Bluetooth pairing); the others stay.
        /// </summary>
        public static readonly Endpoint<EmptyResponse> PutAccessoryInfo = new(HttpMethod.Put, "accessory-info");
        public static readonly Endpoint<EmptyResponse> PutBlePairing = new(HttpMethod.Put, "accessory-info");

        public static readonly Endpoint<EmptyResponse> PostIdentify = new(HttpMethod.Post, "identify");

        /// <summary>
        /// A firmware upload: prepare with the size, the data in chunks with "?offset=n", execute.
        /// </summary>
        public static readonly Endpoint<EmptyResponse> PutFirmwareUpdatePrepare = new(HttpMethod.Put, "firmware-update/prepare");
        public static readonly Endpoint<EmptyResponse> PutFirmwareUpdateData = new(HttpMethod.Put, "firmware-update/data");
        public static readonly Endpoint<EmptyResponse> PostFirmwareUpdateExecute = new(HttpMethod.Post, "firmware-update/execute");

        public static readonly Endpoint<WiFiAccessoryBatteryInfo> GetBatteryInfo = new(HttpMethod.Get, "battery-info");

        public static readonly Endpoint<WiFiAccessoryLightsValues> GetLights = new(HttpMethod.Get, "lights");
        public static readonly Endpoint<EmptyResponse> PutLights = new(HttpMethod.Put, "lights");
        public static readonly Endpoint<WiFiAccessoryLightsSettings> GetLightsSettings = new(HttpMethod.Get, "lights/settings");
        public static readonly Endpoint<EmptyResponse> PutLightsSettings = new(HttpMethod.Put, "lights/settings");
    }
}
