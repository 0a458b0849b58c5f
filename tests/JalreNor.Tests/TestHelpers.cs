using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace JalreNor.Tests
{
    internal static class TestHelpers
    {
        public static string NewTempDirectory()
        {
            var path = Path.Combine(Path.GetTempPath(), "jalrenor-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>Repeats the GET while the server is not yet listening.</summary>
        public static async Task<HttpResponseMessage> GetWhenListening(HttpClient client, string url)
        {
            // After 100 failed retries, about ten seconds of delays, the exception filter stops
            // matching and the error reaches the caller.
            for (var attempt = 0; ; attempt++)
            {
                try { return await client.GetAsync(url); }
                catch (HttpRequestException) when (attempt < 100) { await Task.Delay(100); }
            }
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Stopping frees the port for the caller to bind, but nothing holds it until then.
            listener.Stop();
            return port;
        }

        /// <summary>Reads what arrives on the stream within the timeout.</summary>
        public static byte[] ReadAvailable(NetworkStream stream, int expected, int timeoutMs = 5000)
        {
            var result = new List<byte>();
            var buffer = new byte[1024];
            stream.ReadTimeout = timeoutMs;
            try
            {
                // Whole chunks are appended, so the result can be longer than expected.
                while (result.Count < expected)
                {
                    var read = stream.Read(buffer, 0, buffer.Length);
                    if (read == 0) break;
                    for (var i = 0; i < read; i++) result.Add(buffer[i]);
                }
            }
            catch (IOException) { }
            return result.ToArray();
        }

        public static void WaitUntil(Func<bool> condition, int timeoutMs = 10000)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.UtcNow > deadline) throw new TimeoutException("condition not met in time");
                Thread.Sleep(20);
            }
        }
    }
}
