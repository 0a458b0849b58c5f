// Stand-in for the Microsoft.Owin.Hosting package (not served by NuGet): WebApp.Start runs the
// startup class's Configuration(IAppBuilder) and serves the URL with an HttpListener, handing each
// request to the HttpMessageHandler the application added (Web API's HttpServer).
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Owin;

namespace Microsoft.Owin.Hosting
{
    public static class WebApp
    {
        public static IDisposable Start<TStartup>(string url)
        {
            var app = new AppBuilder();
            var startup = Activator.CreateInstance<TStartup>();
            typeof(TStartup).GetMethod("Configuration", new[] { typeof(IAppBuilder) }).Invoke(startup, new object[] { app });
            if (app.Handler == null)
                throw new InvalidOperationException("The startup class added no request handler.");
            return new ListenerHost(url, app.Handler);
        }

        private class AppBuilder : IAppBuilder
        {
            public HttpMessageHandler Handler { get; private set; }

            public IAppBuilder Use(object middleware, params object[] args)
            {
                // Only the last handler added is kept, and any middleware that is not an
                // HttpMessageHandler throws; the hosting package's builder chains every middleware
                // added and also takes delegates and types.
                Handler = middleware as HttpMessageHandler
                    ?? throw new NotSupportedException("Only an HttpMessageHandler can be used here.");
                return this;
            }
        }

        private class ListenerHost : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            private readonly HttpMessageInvoker _invoker;

            public ListenerHost(string url, HttpMessageHandler handler)
            {
                _invoker = new HttpMessageInvoker(handler);
                _listener.Prefixes.Add(url.EndsWith("/") ? url : url + "/");
                _listener.Start();
                Task.Run(AcceptLoop);
            }

            private async Task AcceptLoop()
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await _listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    _ = Task.Run(() => Handle(context));
                }
            }

            private async Task Handle(HttpListenerContext context)
            {
                try
                {
                    var request = new HttpRequestMessage(new HttpMethod(context.Request.HttpMethod), context.Request.Url);
                    if (context.Request.HasEntityBody)
                        request.Content = new StreamContent(context.Request.InputStream);
                    foreach (string name in context.Request.Headers)
                    {
                        var values = context.Request.Headers.GetValues(name);
                        if (!request.Headers.TryAddWithoutValidation(name, values))
                            request.Content?.Headers.TryAddWithoutValidation(name, values);
                    }

                    using (var response = await _invoker.SendAsync(request, CancellationToken.None))
                    {
                        context.Response.StatusCode = (int)response.StatusCode;
                        foreach (var header in response.Headers.Where(h => !WebHeaderCollection.IsRestricted(h.Key, true)))
                            context.Response.Headers[header.Key] = string.Join(",", header.Value);
                        if (response.Content != null)
                        {
                            var body = await response.Content.ReadAsByteArrayAsync();
                            context.Response.ContentType = response.Content.Headers.ContentType?.ToString();
                            context.Response.ContentLength64 = body.Length;
                            await context.Response.OutputStream.WriteAsync(body, 0, body.Length);
                        }
                    }
                }
                catch (Exception)
                {
                    context.Response.StatusCode = 500;
                }
                finally
                {
                    context.Response.Close();
                }
            }

            public void Dispose()
            {
                _listener.Stop();
                _listener.Close();
                _invoker.Dispose();
            }
        }
    }
}
