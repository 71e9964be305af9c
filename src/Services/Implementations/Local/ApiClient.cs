/*
 * Sends authenticated JSON requests to one base address and turns the responses into typed
 * objects. Each method joins the base address and a relative path, asks the platform client for a
 * fresh access token, attaches it as a bearer header, and awaits the request. Any non-success
 * result throws; otherwise the body text is deserialized with Newtonsoft.Json.
 */
namespace Elbevo.Services.Implementations.Local
{
    using Elbevo.Services.Interfaces;
    using Newtonsoft.Json;
    using System;
    using System.Threading.Tasks;
    using UnityEngine;
    using UnityEngine.Networking;

    public class ApiClient : IApiClient
    {
        private readonly string _baseUrl;
        private readonly IPlatformApiClient _platformApiClient;

        public ApiClient(string baseUrl, IPlatformApiClient platformApiClient)
        {
            _baseUrl = baseUrl;
            _platformApiClient = platformApiClient;
        }

        public async Task<T> Get<T>(string path)
        {
            // The using declaration disposes the request when the method returns or throws. A base
            // ending in a slash plus "lobby/list" gives ".../lobby/list", since neither side adds
            // a separator.
            using var request = UnityWebRequest.Get(_baseUrl + path);

            var token = await _platformApiClient.GetAccessToken();
            request.SetRequestHeader("Authorization", $"Bearer {token}");

            await request.SendWebRequest();

            // Result covers both connection failures and HTTP error statuses, so a 404 also throws
            // here, and the exception carries only Unity's error text, not the response body.
            if (request.result != UnityWebRequest.Result.Success)
                throw new Exception(request.error);

            return JsonConvert.DeserializeObject<T>(request.downloadHandler.text);
        }

        public async Task<T> Post<Body, T>(string path, Body body)
        {
            var json = JsonConvert.SerializeObject(body);

            using var request = UnityWebRequest.Post(_baseUrl + path, json, "application/json");

            var token = await _platformApiClient.GetAccessToken();
            request.SetRequestHeader("Authorization", $"Bearer {token}");

            await request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
                throw new Exception(request.error);

            return JsonConvert.DeserializeObject<T>(request.downloadHandler.text);
        }

        public async Task<T> Post<T>(string path)
        {
            // Serializing an empty anonymous object yields "{}", so posts without a body still
            // send valid JSON.
            var json = JsonConvert.SerializeObject(new { });

            using var request = UnityWebRequest.Post(_baseUrl + path, json, "application/json");

            var token = await _platformApiClient.GetAccessToken();
            request.SetRequestHeader("Authorization", $"Bearer {token}");

            await request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
                throw new Exception(request.error);

            return JsonConvert.DeserializeObject<T>(request.downloadHandler.text);
        }
    }
}
