/*
 * Controls the lifetime of the self-hosted Web API. The constructor registers the process-wide
 * WebApiServices instance. Start opens the OWIN app on that port, and Dispose stops it and
 * releases the instance.
 */
using Microsoft.Owin.Hosting;
using Serilog;
using System;

namespace JalreNor.Model.WebApi
{
    public partial class WebApiServer : IDisposable
    {
        private WebApiServices _services;

        private IDisposable _webApp;

        public bool IsStart => _webApp != null;

        public WebApiServer(string apiKey, int port, Func<Type, object> serviceFactory)
        {
            _services = WebApiServices.CreateInstance(apiKey, port, serviceFactory);
        }

        public void Start()
        {
            // A repeated Start closes the running host before opening a new one.
            Stop();

            try
            {
                _webApp = WebApp.Start<Startup>(string.Format(_connectionString, _services.Port));
            }
            catch (Exception ex)
            {
                // A failed start is logged rather than thrown, and IsStart then stays false.
                Log.Fatal(ex, "Starting WebServer error. " + ex.Message);
            }

        }
        public void Stop()
        {
            if (_webApp == null) return;

            _webApp.Dispose();
            _webApp = null;
        }

        public void Dispose()
        {
            Stop();

            _services?.Dispose();
            _services = null;
        }
    }
}
