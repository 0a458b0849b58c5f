using System.Data.SQLite;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using JalreNor.Model;
using JalreNor.Model.Database;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace JalreNor.Tests
{
    [Collection("WebApi")]
    public class StartTests
    {
        [Fact]
        public async Task Start_MigratesDatabase_AndServesWebApiBehindTheKey()
        {
            var settings = new AppSettings { ApiKey = "test-key", WebApiPort = 19301, BackupRetainDays = 30 };
            var stop = new ManualResetEvent(false);
            using (var provider = Program.BuildServices(settings).BuildServiceProvider())
            {
                var run = Task.Run(() => Program.Run(provider, settings, stop));
                try
                {
                    using (var client = new HttpClient())
                    {
                        var url = "http://127.0.0.1:19301/threads/input";
                        var anonymous = await TestHelpers.GetWhenListening(client, url);
                        Assert.Equal(HttpStatusCode.Unauthorized, anonymous.StatusCode);

                        client.DefaultRequestHeaders.Add("X-Api-Key", "wrong-key");
                        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync(url)).StatusCode);

                        client.DefaultRequestHeaders.Remove("X-Api-Key");
                        client.DefaultRequestHeaders.Add("X-Api-Key", "test-key");
                        Assert.NotEqual(HttpStatusCode.Unauthorized, (await client.GetAsync(url)).StatusCode);
                    }
                }
                finally
                {
                    stop.Set();
                    Assert.True(run.Wait(15000), "the service did not stop");
                }
                await run;

                var dbFile = Path.Combine(DirectoryProvider.Data, "app.db");
                Assert.True(File.Exists(dbFile));
                using (var connection = new SQLiteConnection(provider.GetRequiredService<DbParametersProvider>().System.ConnectionString))
                using (var command = new SQLiteCommand("SELECT MAX(Version) FROM VersionInfo", connection))
                {
                    connection.Open();
                    Assert.Equal(1L, (long)command.ExecuteScalar());
                }
            }
        }
    }
}
