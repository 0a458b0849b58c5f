using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EVBEBEX.Protocols;
using JalreNor.Model;
using JalreNor.Model.Database;
using JalreNor.Model.Threads;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace JalreNor.Tests
{
    public class StartTests
    {
        [Fact]
        public async Task Start_MigratesDatabase_ServesThreadStatesBehindTheKey_AndRelaysInputToOutput()
        {
            // This listener plays the monitoring station that the output thread connects to.
            var station = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            station.Start();
            var inputPort = TestHelpers.FreePort();
            var settings = new AppSettings
            {
                ApiKey = "test-key",
                WebApiPort = TestHelpers.FreePort(),
                BackupRetainDays = 30,
                InputThreads = new List<ThreadInputParameters> { new ThreadInputParameters { Id = 7, Name = "oko", Protocol = ProtocolType.OkoUkr, Port = inputPort } },
                OutputThreads = new List<ThreadOutputParameters> { new ThreadOutputParameters { Id = 3, Enabled = true, Name = "station", Server = "127.0.0.1", Port = ((IPEndPoint)station.LocalEndpoint).Port } }
            };
            var stop = new ManualResetEvent(false);
            using (var provider = Program.BuildServices(settings).BuildServiceProvider())
            {
                // Run blocks until the stop event is set, so it runs on its own task.
                var run = Task.Run(() => Program.Run(provider, settings, stop));
                try
                {
                    var url = $"http://127.0.0.1:{settings.WebApiPort}/threads/";
                    using (var client = new HttpClient())
                    using (var anonymous = await TestHelpers.GetWhenListening(client, url + "input"))
                    using (var stationConnection = await station.AcceptTcpClientAsync())
                    using (var panel = new System.Net.Sockets.TcpClient("127.0.0.1", inputPort))
                    {
                        Assert.Equal(HttpStatusCode.Unauthorized, anonymous.StatusCode);
                        client.DefaultRequestHeaders.Add("X-Api-Key", "wrong-key");
                        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync(url + "input")).StatusCode);
                        // Remove before adding so only one key value is sent.
                        client.DefaultRequestHeaders.Remove("X-Api-Key");
                        client.DefaultRequestHeaders.Add("X-Api-Key", "test-key");

                        // One OkoUkr record, which the service must relay to the output thread.
                        var record = Encoding.ASCII.GetBytes("00001234|1A|0|0|0|02<CR>");
                        panel.GetStream().Write(record, 0, record.Length);
                        // The Surgard frame's text comes from a hidden template (blank here).
                        Assert.Equal(new byte[] { 0x14 }, TestHelpers.ReadAvailable(stationConnection.GetStream(), 1));

                        var input = JArray.Parse(await client.GetStringAsync(url + "input"));
                        // sessions is 1 because the panel's record opened a session on the input
                        // thread.
                        Assert.Equal(JToken.Parse("[{id:7,name:'oko',port:" + inputPort + ",status:'Listening',sessions:1}]"), input, JToken.EqualityComparer);
                        var output = (JObject)JArray.Parse(await client.GetStringAsync(url + "output")).Single();
                        // The queue holds 1 until the station acknowledges the frame.
                        Assert.Equal(("station", "Connected", 1), ((string)output["name"], (string)output["status"], (int)output["queue"]));

                        stationConnection.GetStream().WriteByte(6);
                        // Result is used because WaitUntil takes a synchronous condition.
                        TestHelpers.WaitUntil(() => JArray.Parse(client.GetStringAsync(url + "output").Result)[0]["queue"].Value<int>() == 0);
                    }
                }
                finally
                {
                    // Set in finally so the service stops even when an assertion fails; otherwise
                    // awaiting run would never end.
                    stop.Set();
                    station.Stop();
                }
                // A time limit turns a hung shutdown into a failure instead of a stuck test run.
                Assert.True(await Task.WhenAny(run, Task.Delay(15000)) == run, "the service did not stop");
                await run;

                Assert.True(File.Exists(Path.Combine(DirectoryProvider.Data, "app.db")));
                using (var connection = new SQLiteConnection(provider.GetRequiredService<DbParametersProvider>().System.ConnectionString))
                using (var command = new SQLiteCommand("SELECT MAX(Version) FROM VersionInfo", connection))
                {
                    connection.Open();
                    // The database migration ran once, leaving version 1 in VersionInfo.
                    Assert.Equal(1L, (long)command.ExecuteScalar());
                }
            }
        }
    }
}
