/*
 * Runs caller-supplied HTTP work against one HttpClient that is created on first use and kept for
 * the object's lifetime. CallService lets one call in at a time, builds the client from the first
 * call's options, copies the current options' headers onto the client's defaults, then hands the
 * client to the delegate. After Dispose, every call throws ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace EVBEBEX.Integration.Http
{
    public class HttpServiceCaller : IHttpServiceCaller, IDisposable
    {
        private bool _disposed = false;
        private HttpClient _httpClient = null;
        private readonly SemaphoreSlim _callLock = new SemaphoreSlim(1, 1);

        public async Task<T> CallService<T>(HttpClientOptions options, Func<HttpClient, Task<T>> func)
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().Name);

            // Calls run one at a time: the client and its default headers are shared, so a call
            // with other options must not change them while another call is sending.
            await _callLock.WaitAsync();
            try
            {
                // Only the first call's options set the connection limit, lease timeout and client
                // timeout; later calls reuse the client and change only its headers.
                if (_httpClient == null)
                {
                    // ServicePointManager settings are static, so this limit applies to the whole
                    // process, not just this client.
                    ServicePointManager.DefaultConnectionLimit = options.DefaultConnectionLimit;
                    var sp = ServicePointManager.FindServicePoint(options.EndPoint);
                    if (sp != null)
                        sp.ConnectionLeaseTimeout = options.ConnectionLeaseTimeoutMs;

                    _httpClient = new HttpClient();
                    _httpClient.Timeout = options.HttpClientTimeout;
                }

                // Headers are re-applied on every call, replacing earlier values of the same name.
                foreach (var header in options.Headers)
                {
                    // Headers from earlier calls stay on the client unless a later call sets the
                    // same name.
                    if (_httpClient.DefaultRequestHeaders.Contains(header.Key))
                        _httpClient.DefaultRequestHeaders.Remove(header.Key);

                    _httpClient.DefaultRequestHeaders.TryAddWithoutValidation(header.Key, header.Value);
                }

                // The semaphore is held until the delegate's task completes, so a slow request
                // makes other callers of this instance wait.
                return await func(_httpClient);
            }
            finally
            {
                _callLock.Release();
            }
        }


        #region [ .dtor ]
        ~HttpServiceCaller()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer passes false and leaves the client alone; only an explicit Dispose
        /// disposes it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _httpClient?.Dispose();
                }

                _httpClient = null;

                _disposed = true;
            }
        }
        #endregion
    }
}
