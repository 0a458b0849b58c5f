/*
 * Holds the settings HttpServiceCaller reads when it first creates its HttpClient, plus headers it
 * re-applies on every call. AddHeader returns the same instance so calls can be chained.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http.Headers;

namespace EVBEBEX.Integration.Http
{
    /// <summary>
    /// Carries client settings and default request headers; the timeout and connection limit start
    /// at the framework's defaults.
    /// </summary>
    public class HttpClientOptions
    {
        public Dictionary<string, string> Headers { get; set; } = new Dictionary<string, string>();
        public TimeSpan HttpClientTimeout { get; set; } = TimeSpan.FromSeconds(100);
        public int DefaultConnectionLimit { get; set; } = ServicePointManager.DefaultConnectionLimit;
        /// <summary>
        /// Left at zero unless set; HttpServiceCaller assigns it, in milliseconds, to the
        /// endpoint's ServicePoint ConnectionLeaseTimeout.
        /// </summary>
        public int ConnectionLeaseTimeoutMs { get; set; }
        public Uri EndPoint { get; set; }

        public HttpClientOptions AddHeader(string name, string value)
        {
            // A name that is only whitespace throws too, while a blank value is skipped without
            // changing Headers.
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentNullException("name");

            if (string.IsNullOrWhiteSpace(value))
                return this;

            // A repeated name replaces the earlier value instead of throwing, as Dictionary.Add
            // would.
            if (Headers.ContainsKey(name))
                Headers[name] = value;
            else
                Headers.Add(name, value);

            return this;
        }
    }
}
