/*
 * Sends a text prompt and a colour limit to a remote scene-suggestion service and returns the
 * first scene it suggests. SendRequest serializes a ClientRequest, and GetStringContent signs that
 * body with HMAC-SHA512 over the Unix timestamp and payload. The endpoint and the signing key are
 * both picked from the same environment setting, and any value other than Staging falls back to
 * production. The reply is deserialized into SuggestionsResponse, whose nested DataContract types
 * carry the palette and optional parameters back to the caller.
 */
using ControlCenter.Configuration;
using ControlCenter.Models;
using Obvoto.BaseClasses;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ControlCenter.Helper
{
    public sealed class AiSceneClient : IDisposable
    {
        private static readonly Uri _stagingEndpoint = new Uri("https://lspro-staging.vendor.example/");
        private static readonly byte[] _stagingKey = Encoding.UTF8.GetBytes("STAGING_SIGNING_KEY_PLACEHOLDER");

        private static readonly Uri _productionEndpoint = new Uri("https://lspro.vendor.example");
        private static readonly byte[] _productionKey = Encoding.UTF8.GetBytes("PRODUCTION_SIGNING_KEY_PLACEHOLDER");

        private readonly HttpClient _httpClient;

        /// <summary>
        /// Adds a JSON Accept header and the app's user agent to the given client's default
        /// headers, so every request sent through that client carries them. The client is owned
        /// here from then on, since Dispose disposes it.
        /// </summary>
        public AiSceneClient(HttpClient httpClient)
        {
            _httpClient = httpClient;
            _httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            _httpClient.DefaultRequestHeaders.UserAgent.Add(Globals.HttpUserAgent);
        }

        /// <summary>
        /// Throws HttpRequestException for any non-success status. Because First is used, an empty
        /// scenes array throws InvalidOperationException rather than returning null. The token is
        /// passed only to PostAsync.
        /// </summary>
        public async Task<SceneSuggestion> SendRequest(string prompt, int maxColors, CancellationToken token)
        {
            var payload = Json.Serialize(new ClientRequest() { Prompt = prompt, MaxColors = maxColors});

            // The content is built and signed before the endpoint is chosen. The signature covers
            // exactly these payload bytes, so the body must not be re-serialized after this point.
            var content = GetStringContent(payload);

            var uri = (App.AppSettings.Application_EndpointEnvironment) switch
            {
                EndpointEnvironment.Production => _productionEndpoint,
                EndpointEnvironment.Staging => _stagingEndpoint,
                _ => _productionEndpoint,
            };

            using var result = await _httpClient.PostAsync(uri, content, token);

            result.EnsureSuccessStatusCode();

            var response = (SuggestionsResponse)Json.Deserialize(await result.Content.ReadAsStringAsync(), typeof(SuggestionsResponse));

            return response.Scenes.First();
        }


        public void Dispose()
        {
            _httpClient.Dispose();
        }

        private static StringContent GetStringContent(string payload)
        {
            // Counts seconds since the Unix epoch, independent of the local time zone. A timestamp
            // of 1000 and a payload P give the signed string 1000.P, and the same 1000 is sent as
            // the timestamp header.
            var timestamp = DateTimeOffset.Now.ToUnixTimeSeconds();
            var signature = ToHexString(ComputeSignature($"{timestamp}.{payload}"));

            return new StringContent(payload, Encoding.UTF8, "application/json")
            {
                Headers =
                {
                    {"X-Obvoto-Timestamp", timestamp.ToString() },
                    {"X-Obvoto-Signature", signature },
                    {"X-Request-Id", Guid.NewGuid().ToString() }
                }
            };
        }

        /// <summary>
        /// Hashes the UTF-8 bytes with the environment's key. HMAC-SHA512 always yields 64 bytes,
        /// which become 128 hex characters.
        /// </summary>
        private static byte[] ComputeSignature(string stringToSign)
        {
            byte[] signatureKey = App.AppSettings.Application_EndpointEnvironment switch
            {
                EndpointEnvironment.Production => _productionKey,
                EndpointEnvironment.Staging => _stagingKey,
                _ => _productionKey,
            };

            using var hmac = new HMACSHA512(signatureKey);
            var data = Encoding.UTF8.GetBytes(stringToSign);
            return hmac.ComputeHash(data);
        }

        /// <summary>
        /// Writes lower-case, two digits per byte with a leading zero, so byte 10 becomes 0a and
        /// 255 becomes ff. The capacity is preset to the exact output length.
        /// </summary>
        private static string ToHexString(byte[] array)
        {
            StringBuilder hex = new StringBuilder(array.Length * 2);

            foreach (byte b in array)
            {
                hex.AppendFormat("{0:x2}", b);
            }
            return hex.ToString();
        }
    }

    [DataContract]
    internal class ClientRequest
    {
        [DataMember(Name = "prompt")]
        public string Prompt { get; set; }

        [DataMember(Name ="maxColors")]
        public int MaxColors { get; set; }
    }

    [DataContract]
    internal class SuggestionsResponse
    {
        [DataMember(Name = "scenes")]
        public SceneSuggestion[] Scenes { get; set; }
    }

    [DataContract]
    public class SceneParameters
    {
        [DataMember(Name = "dynamism")]
        public double? Dynamism { get; set; }
    }

    [DataContract]
    public class SceneSuggestion
    {
        [DataMember(Name = "palette")]
        public WeightedPalette Palette { get; set; }

        [DataMember(Name = "params")]
        public SceneParameters? Parameters { get; set; }
    }

    [DataContract]
    public class WColor
    {
        [DataMember(Name = "color")]
        public string Color { get; set; }

        [DataMember(Name = "weight")]
        public int Weight { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }
    }

    [DataContract]
    public class WeightedPalette
    {
        [DataMember(Name = "colors")]
        public WColor[] Colors { get; set; }

        [DataMember(Name = "explanation")]
        public string? Explanation { get; set; }
    }
}
