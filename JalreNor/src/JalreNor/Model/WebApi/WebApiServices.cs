/*
 * Process-wide holder of the API key, the port and a service factory keyed by type, which the
 * filter and controllers read through GetInstance. Only one instance can exist until Dispose
 * clears the static reference.
 */
using System;

namespace JalreNor.Model.WebApi
{
    public class WebApiServices : IDisposable
    {
        private static WebApiServices _instance;

        private readonly Func<Type, object> _serviceFactory;

        public string ApiKey { get; }

        public int Port { get; set; }

        private WebApiServices(string apiKey, int port, Func<Type, object> serviceFactory)
        {
            ApiKey = string.Empty;
            Port = 9099;

            if (string.IsNullOrEmpty(apiKey))
                throw new ArgumentException("Missing API key!", nameof(apiKey));

            ApiKey = apiKey;
            Port = port;

            _serviceFactory = serviceFactory ?? throw new ArgumentNullException(nameof(serviceFactory));
        }

        internal static WebApiServices GetInstance() => _instance;

        /// <summary>
        /// Casts whatever the factory returns for typeof(T), so a result of another type throws
        /// InvalidCastException.
        /// </summary>
        public T Get<T>() => (T) _serviceFactory(typeof(T));

        public static WebApiServices CreateInstance(string apiKey, int port, Func<Type, object> serviceFactory)
        {
            // A second creation throws until Dispose has cleared the instance.
            if (_instance != null)
                throw new InvalidOperationException("Instance already created!");

            _instance = new WebApiServices(apiKey, port, serviceFactory);

            return _instance;
        }

        public void Dispose()
        {
            _instance = null;
        }
    }
}
