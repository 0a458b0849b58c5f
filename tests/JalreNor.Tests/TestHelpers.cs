using System;
using System.IO;
using System.Net.Http;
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
            for (var attempt = 0; ; attempt++)
            {
                try { return await client.GetAsync(url); }
                catch (HttpRequestException) when (attempt < 100) { await Task.Delay(100); }
            }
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
