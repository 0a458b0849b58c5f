/*
 * Collects request headers by name through chained calls and turns them into a configured
 * WebClient. The User-Agent and bearer-token helpers both go through AddHeader, so they follow its
 * blank-value and overwrite rules. Build can run more than once, and each call returns a new
 * client holding the headers collected so far.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace EVBEBEX.Integration.Http
{
    public class WebClientBuilder
    {
        public Dictionary<string, string> Headers { get; private set; } = new Dictionary<string, string>();

        public WebClientBuilder AddUserAgent(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException();
            }

            AddHeader("User-Agent", name);

            return this;
        }

        public WebClientBuilder AddBearerToken(string token, string prefix = "Bearer")
        {
            if (string.IsNullOrWhiteSpace(token))
            {
                throw new ArgumentNullException();
            }

            // With the default prefix, token "abc" gives the header value "Bearer abc".
            AddHeader("Authorization", prefix + " " + token);

            return this;
        }

        public WebClientBuilder RemoveAuthorization()
        {
            RemoveHeader("Authorization");

            return this;
        }

        /// <summary>
        /// Blank values are skipped
        /// and an existing name is overwritten.
        /// </summary>
        public WebClientBuilder AddHeader(string name, string value)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentNullException("name");

            if (string.IsNullOrWhiteSpace(value))
                return this;

            if (Headers.ContainsKey(name))
                Headers[name] = value;
            else
                Headers.Add(name, value);

            return this;
        }

        public WebClientBuilder RemoveHeader(string name)
        {
            // Removing a name that is absent does nothing, but a blank name still throws.
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentNullException("name");

            if (Headers.ContainsKey(name))
            {
                Headers.Remove(name);
            }

            return this;
        }

        public WebClient Build()
        {
            WebClient webClient = new WebClient
            {
                Encoding = Encoding.GetEncoding("iso-8859-1")
            };

            // Headers are copied when Build runs, so later changes to the builder do not reach
            // clients that were already built.
            foreach (var header in Headers)
            {
                webClient.Headers.Add(header.Key, header.Value);
            }

            return webClient;
        }
    }
}
