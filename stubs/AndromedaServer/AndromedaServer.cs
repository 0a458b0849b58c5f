// Stand-in for the Andromeda REST API, which can't be had here: a small HTTP server on 127.0.0.1
// serving the sites in a JSON file with the routes AndromedaClient calls. The file holds "Token",
// "PageSize" and "Sites"; each site has the SecurityObject fields and its "Parts", "Zones" and
// "Customers". Requests without the file's token in the "token" header are refused with 403.
// Usage: AndromedaServer.exe <data.json> <port>
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace AndromedaServer
{
    public class Server : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly JObject _data;
        private int _panicChecks;

        public static void Main(string[] args)
        {
            using (new Server(args[0], int.Parse(args[1])))
            {
                Console.WriteLine($"Andromeda API on http://127.0.0.1:{args[1]}/, Enter stops it");
                Console.ReadLine();
            }
        }

        public Server(string dataFile, int port)
        {
            _data = JObject.Parse(File.ReadAllText(dataFile));
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            Task.Run(Loop);
        }

        private async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                try { Handle(context); }
                catch (Exception ex) { Reply(context, 500, new JObject { ["Message"] = ex.Message, ["SpResultCode"] = -1 }); }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            if (request.Headers["token"] != (string)_data["Token"])
            {
                Reply(context, 403, null);
                return;
            }
            var path = request.Url.AbsolutePath.Trim('/').Split('/');
            var sites = (JArray)_data["Sites"];
            lock (_data)
            {
                if (path.Length >= 2 && path[1] == "Sites" && path.Length == 2 && request.HttpMethod == "GET")
                {
                    var from = int.TryParse(request.QueryString["start_from"], out var start) ? start : 1;
                    var page = sites.Skip(from - 1).Take((int)_data["PageSize"]).Select(Site);
                    Reply(context, 200, new JArray(page));
                }
                else if (path.Length == 3 && new[] { "Sites", "Parts", "Zones", "Customers" }.Contains(path[1]))
                {
                    var site = sites.FirstOrDefault(s => (string)s["Id"] == path[2] || (string)s["AccountNumber"] == path[2]);
                    if (site == null)
                        Reply(context, 400, new JObject { ["Message"] = "Site not found", ["SpResultCode"] = 404 });
                    else if (path[1] != "Sites")
                        Reply(context, 200, site[path[1]] ?? new JArray());
                    else if (request.HttpMethod == "PUT")
                    {
                        var change = JObject.Parse(new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd());
                        foreach (var name in new[] { "Disabled", "AutoEnable", "AutoEnableDate" })
                            site[name] = change[name];
                        Reply(context, 200, Site(site));
                    }
                    else
                        Reply(context, 200, Site(site));
                }
                else if (path.Length == 2 && path[1] == "CheckPanic" && request.HttpMethod == "POST")
                {
                    var site = sites.FirstOrDefault(s => (string)s["Id"] == request.QueryString["number"]);
                    if (site == null)
                        Reply(context, 400, new JObject { ["Message"] = "Site not found", ["SpResultCode"] = 404 });
                    else
                        Reply(context, 200, new JObject
                        {
                            ["Status"] = 1,
                            ["Description"] = $"Panic check of {site["AccountNumber"]} started for {request.QueryString["interval"]} s",
                            ["CheckPanicId"] = $"check-{++_panicChecks}"
                        });
                }
                else
                    Reply(context, 404, null);
            }
        }

        private static JObject Site(JToken site)
        {
            var copy = (JObject)site.DeepClone();
            copy.Remove("Parts");
            copy.Remove("Zones");
            copy.Remove("Customers");
            return copy;
        }

        private static void Reply(HttpListenerContext context, int status, JToken body)
        {
            context.Response.StatusCode = status;
            if (body != null)
            {
                var bytes = Encoding.UTF8.GetBytes(body.ToString());
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            context.Response.Close();
        }

        public void Dispose()
        {
            _listener.Stop();
            _listener.Close();
        }
    }
}
