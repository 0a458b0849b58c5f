using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace EVBEBEX.Integration.Http
{
    /// <summary>
    /// Calls a service through one shared HttpClient set up from the options.
    /// </summary>
    public interface IHttpServiceCaller
    {
        Task<T> CallService<T>(HttpClientOptions options, Func<HttpClient, Task<T>> func);
    }
}
