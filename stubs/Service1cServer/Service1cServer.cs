// Stand-in for the 1C HTTP service, which can't be had here: a small HTTP server on 127.0.0.1
// serving GET hs/v1/Processed from a JSON file holding "ApiKey", "PageSize" and "Records". Each
// call hands out the next page of records: 206 while more remain, 200 with the last page. A wrong
// "api_key" header is refused with 403.
// Usage: Service1cServer.exe <data.json> <port>
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Service1cServer
{
    public class Server : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly JObject _data;
        private int _handedOut;

        public static void Main(string[] args)
        {
            using (new Server(args[0], int.Parse(args[1])))
            {
                Console.WriteLine($"1C service on http://127.0.0.1:{args[1]}/, Enter stops it");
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
                Handle(context);
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var response = context.Response;
            if (context.Request.Url.AbsolutePath.TrimEnd('/') != "/hs/v1/Processed" || context.Request.HttpMethod != "GET")
                response.StatusCode = 404;
            else if (context.Request.Headers["api_key"] != (string)_data["ApiKey"])
                response.StatusCode = 403;
            else
            {
                var records = (JArray)_data["Records"];
                var page = records.Skip(_handedOut).Take((int)_data["PageSize"]).ToList();
                _handedOut += page.Count;
                response.StatusCode = _handedOut < records.Count ? 206 : 200;
                var bytes = Encoding.UTF8.GetBytes(new JArray(page).ToString());
                response.ContentType = "application/json; charset=utf-8";
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            response.Close();
        }

        public void Dispose()
        {
            _listener.Stop();
            _listener.Close();
        }
    }
}
