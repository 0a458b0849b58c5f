using System;
using System.Data.SQLite;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using JalreNor.Model.CodeMigrations;
using JalreNor.Model.Database;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace JalreNor.Tests
{
    public class MigratorTests
    {
        /// <summary>
        /// The counter is static, so every instance the container creates adds to one total; that
        /// is how two registrations of this type can be told apart by count.
        /// </summary>
        public class CountingMigration : IMigrationExecutor
        {
            public static int Runs;

            public Task ExecuteAsync(CancellationToken cancellationToken)
            {
                Interlocked.Increment(ref Runs);
                return Task.CompletedTask;
            }
        }

        [Fact]
        public async Task Migrator_RunsEachCodeMigrationOnce_AndSkipsRecordedOnes()
        {
            var file = Path.Combine(TestHelpers.NewTempDirectory(), "app.db");
            var parameters = new DbParameters(ConnectionStringBuilder.Default.WithDataSource(file).ToString(), "System.ConnectionString");
            // The history table is created by hand so the migrator finds it ready; this test
            // covers only code migrations.
            using (var connection = new SQLiteConnection(parameters.ConnectionString))
            using (var command = new SQLiteCommand("CREATE TABLE HistoricalCodeMigration (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT, Description TEXT, TimeExecuted DATETIME)", connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }

            var services = new ServiceCollection();
            services.AddSingleton<ILogger>(NullLogger.Instance);
            services.AddSingleton(new DbParametersProvider());
            // Both registrations use the name "first". Only one run is expected, and the stored
            // description is the first one's, so the second is skipped.
            services.AddCodeMigrator(builder => builder.WithMigrator<CountingMigration>("first", "a step").WithMigrator<CountingMigration>("first"));
            services.AddSingleton<IHistoricalMigrationRepository>(new HistoricalMigrationRepository(NullLogger.Instance, parameters));
            using (var provider = services.BuildServiceProvider())
            {
                // Reset before the run because the static count outlives earlier runs in the same
                // process.
                CountingMigration.Runs = 0;
                await provider.GetRequiredService<Migrator>().Run();

                Assert.Equal(1, CountingMigration.Runs);
                var recorded = await provider.GetRequiredService<IHistoricalMigrationRepository>().TryGetByNameAsync("first");
                Assert.Equal("a step", recorded.Description);
                // No migration named "second" was registered, so no record exists for it.
                Assert.Null(await provider.GetRequiredService<IHistoricalMigrationRepository>().TryGetByNameAsync("second"));
            }
        }
    }
}
