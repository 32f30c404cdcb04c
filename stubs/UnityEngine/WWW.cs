// Stand-in for Unity's UnityEngine.WWW: an HTTP GET (or POST with a body) over HttpClient, yieldable until done.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient _client = new HttpClient();
        readonly Task _task;

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
            if (postData != null)
                request.Content = new ByteArrayContent(postData);
            // Content-Type and other content headers are dropped here, since request headers
            // reject them; Unity sends them.
            if (headers != null)
                foreach (var header in headers)
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            _task = Send(request);
        }

        async Task Send(HttpRequestMessage request)
        {
            try
            {
                using (HttpResponseMessage response = await _client.SendAsync(request))
                {
                    text = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                        error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }

        public string text { get; private set; } = string.Empty;
        public string error { get; private set; }
        public bool isDone { get { return _task.IsCompleted; } }
        public override bool keepWaiting { get { return !isDone; } }

        public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }

        /// <summary>
        /// Empty: the request runs on, while Unity cancels an unfinished download.
        /// </summary>
        public void Dispose() { }
    }
}
