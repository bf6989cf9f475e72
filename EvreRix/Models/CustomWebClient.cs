/*
 * Extends WebClient so every request it creates carries one configurable timeout, applied both to
 * waiting for a response and, for HTTP requests, to reading and writing the stream.
 */
using System;
using System.Net;

namespace EvreRix.Models
{
    /// <summary>
    /// Customized WebClient - to manage timeout and other properties
    /// </summary>
    public class CustomWebClient : WebClient
    {
        public TimeSpan Timeout { get; set; }

        protected override WebRequest? GetWebRequest(Uri uri)
        {
            WebRequest? result = base.GetWebRequest(uri);
            if (result == null)
            {
                return null;
            }
            // Left unset, Timeout is TimeSpan.Zero, so 0 ms is applied.
            var timeoutMs = (int)Timeout.TotalMilliseconds;
            result.Timeout = timeoutMs;
            if (result is HttpWebRequest webRequest)
            {
                webRequest.ReadWriteTimeout = timeoutMs;
            }

            return result;
        }
    }
}
