/*
 * Holds the host, API key and client name for the service client, and both constructors set the
 * client name to a fixed default. The parameterless constructor leaves host and key null. The
 * two-argument one rejects null, empty or whitespace values.
 */
using System;

namespace EVBEBEX.Service1c.Client
{
    public class Service1cClientOptions
    {
        public const string DEFAULT_HOST = "https://1c.gateway.example/";
        public const string DEFAULT_CLIENT_NAME = "JalreNor";

        public string Host { get; set; }
        public string ApiKey { get; set; }
        public string ClientName { get; set; }

        public Service1cClientOptions()
        {
            ClientName = DEFAULT_CLIENT_NAME;
        }

        public Service1cClientOptions(string host, string apiKey)
        {
            ClientName = DEFAULT_CLIENT_NAME;

            if (String.IsNullOrWhiteSpace(host))
                throw new ArgumentException("Host cannot be empty", "host");
            if (String.IsNullOrWhiteSpace(apiKey))
                throw new ArgumentException("API Key cannot be empty", "apiKey");

            Host = host;
            ApiKey = apiKey;
        }
    }
}
