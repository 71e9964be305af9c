// Stand-in for UnityEngine.Networking's UnityWebRequest (Unity is not here): the request is sent
// through HttpClient; awaiting SendWebRequest resumes on the caller's SynchronizationContext.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError
        }

        private static readonly HttpClient s_client = new();

        private readonly HttpMethod _method;
        private readonly string _url;
        private readonly string _body;
        private readonly string _contentType;
        private readonly List<(string name, string value)> _headers = new();

        private UnityWebRequest(HttpMethod method, string url, string body, string contentType)
        {
            _method = method;
            _url = url;
            _body = body;
            _contentType = contentType;
        }

        /// <summary>
        /// A status outside 2xx is a ProtocolError; no answer at all is a ConnectionError.
        /// </summary>
        public Result result { get; private set; }
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(HttpMethod.Get, uri, null, null);

        public static UnityWebRequest Post(string uri, string postData, string contentType) =>
            new UnityWebRequest(HttpMethod.Post, uri, postData, contentType);

        /// <summary>
        /// Each call adds a header, so a name set twice is sent twice in this stub, whereas Unity
        /// replaces the earlier value for that name.
        /// </summary>
        public void SetRequestHeader(string name, string value) => _headers.Add((name, value));

        public UnityWebRequestAsyncOperation SendWebRequest() => new UnityWebRequestAsyncOperation(Send());

        /// <summary>
        /// Nothing is held between requests, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }

        private async Task Send()
        {
            try
            {
                using var message = new HttpRequestMessage(_method, _url);
                if (_body != null)
                {
                    message.Content = new StringContent(_body, Encoding.UTF8, _contentType);
                }
                foreach (var (name, value) in _headers)
                {
                    if (!message.Headers.TryAddWithoutValidation(name, value))
                    {
                        message.Content?.Headers.TryAddWithoutValidation(name, value);
                    }
                }
                using var response = await s_client.SendAsync(message).ConfigureAwait(false);
                downloadHandler.text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    result = Result.Success;
                }
                else
                {
                    result = Result.ProtocolError;
                    error = $"HTTP/1.1 {(int)response.StatusCode} {response.ReasonPhrase}";
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                result = Result.ConnectionError;
                error = e.Message;
            }
        }
    }

    public class DownloadHandler
    {
        public string text { get; internal set; }
    }

    /// <summary>
    /// Awaitable; the await continues through the SynchronizationContext current at the await.
    /// </summary>
    public class UnityWebRequestAsyncOperation
    {
        private readonly Task _task;

        internal UnityWebRequestAsyncOperation(Task task) => _task = task;

        public TaskAwaiter GetAwaiter() => _task.GetAwaiter();
    }
}
