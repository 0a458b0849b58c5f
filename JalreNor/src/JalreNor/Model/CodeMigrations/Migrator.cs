/*
 * Runs queued code migrations in order, skipping any whose name the history repository already
 * holds. Each pending migration's type is resolved from the service provider as an
 * IMigrationExecutor and executed with the caller's token. Only after that succeeds is it recorded
 * by name and description. A resolution or execution failure is logged and rethrown, which ends
 * the run. Entries are dequeued from the shared options, so they are gone for later calls,
 * including the one that failed.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace JalreNor.Model.CodeMigrations;

public class Migrator
{
    private readonly MigratorOptions MigratorOptions;
    private readonly ILogger _logger;
    private readonly IHistoricalMigrationRepository _historicalRepository;
    private readonly IServiceProvider _serviceProvider;

    public Migrator(MigratorOptions options, ILogger logger, IHistoricalMigrationRepository historicalRepository, IServiceProvider serviceProvider)
    {
        MigratorOptions = options;
        _logger = logger;
        _historicalRepository = historicalRepository;
        _serviceProvider = serviceProvider;
    }

    public async Task Run(CancellationToken cancellationToken = default)
    {
        // Cancellation is checked only between migrations; a running migration sees the token only
        // through ExecuteAsync.
        while (MigratorOptions.MigrationParameters.Any() && !cancellationToken.IsCancellationRequested)
        {
            var migrationParam = MigratorOptions.MigrationParameters.Dequeue();
            var executedMigration = await _historicalRepository.TryGetByNameAsync(migrationParam.Name);
            if (executedMigration != null)
            {
                _logger.LogTrace(
                    $"Migration [{migrationParam.Name}] already applied. Time executed: {executedMigration.TimeExecuted.ToString(CultureInfo.InvariantCulture)}");
                continue;
            }

            IMigrationExecutor migrator;

            try
            {
                // A registered type that does not implement IMigrationExecutor gives null from the
                // as cast, so it throws the same exception as a missing registration.
                migrator = _serviceProvider.GetService(migrationParam.Type) as IMigrationExecutor
                           ?? throw new InvalidOperationException(
                               $"Cannot find migration: [{migrationParam.Name}] for type [{migrationParam.Type.Name}]");
            }
            catch (Exception e)
            {
                _logger.LogCritical(e, e.Message);
                throw;
            }

            try
            {
                await migrator.ExecuteAsync(cancellationToken);
            }
            catch (Exception e)
            {
                _logger.LogError(e,
                    "Error was occurred while migration [{Name}] execution. Exception message: {Message}",
                    migrationParam.Name, e.Message);
                throw;
            }

            // History is written only after ExecuteAsync completes, so a failed migration is never
            // recorded as applied.
            await _historicalRepository.AddItemAsync(migrationParam.Name, migrationParam.Description);
        }
    }
}
