// Stand-in for the Unity engine's networking (UnityEngine.Networking): the blocking HTTP GET
// behind WWW.
using System;
using System.Net.Http;

namespace UnityEngine.Networking
{
    internal static class HttpFetch
    {
        private static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// Fetch the body of url. error is null on success, else the HTTP status or why the request failed.
        /// </summary>
        public static byte[] Get(string url, out string error)
        {
            try
            {
                using HttpResponseMessage response = client.Send(new HttpRequestMessage(HttpMethod.Get, url));
                error = response.IsSuccessStatusCode ? null : "HTTP " + (int)response.StatusCode + " " + response.ReasonPhrase;
                return response.Content.ReadAsByteArrayAsync().Result;
            }
            catch (HttpRequestException e)
            {
                error = e.Message;
                return Array.Empty<byte>();
            }
        }
    }
}
