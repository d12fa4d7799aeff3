// Stand-in for the HTTP plumbing of FirebaseDatabase.net and FirebaseStorage.net (one shared client for both).
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Firebase
{
    internal static class FirebaseHttp
    {
        private static readonly HttpClient Client = new HttpClient();

        // Keeps dates as the strings the server sent.
        public static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        // Every request goes through here; the caller's SynchronizationContext is told while it is in flight.
        public static async Task<string> SendAsync(HttpMethod method, string url, HttpContent content = null, TimeSpan? timeout = null, CancellationToken cancellationToken = default)
        {
            var ctx = SynchronizationContext.Current;
            ctx?.OperationStarted();
            try
            {
                using (var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
                using (var request = new HttpRequestMessage(method, url) { Content = content })
                {
                    if (timeout.HasValue)
                        cts.CancelAfter(timeout.Value);

                    using (var response = await Client.SendAsync(request, cts.Token))
                    {
                        var body = response.Content == null ? "" : await response.Content.ReadAsStringAsync();
                        if (!response.IsSuccessStatusCode)
                            throw new HttpRequestException($"{method} {url} failed with {(int)response.StatusCode} {response.ReasonPhrase}: {body}");
                        return body;
                    }
                }
            }
            finally
            {
                ctx?.OperationCompleted();
            }
        }
    }
}
