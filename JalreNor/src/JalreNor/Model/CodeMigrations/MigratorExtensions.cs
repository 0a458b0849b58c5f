/*
 * The configuration callback fills a builder, and its options are built once and registered as a
 * singleton. A singleton history repository is built from ILogger and DbParametersProvider.System,
 * and Migrator is registered as a singleton.
 */
using System;
using JalreNor.Model.Database;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace JalreNor.Model.CodeMigrations;

public static class MigratorExtensions
{
    public static IServiceCollection AddCodeMigrator(this IServiceCollection services, Action<MigratorOptionsBuilder> configureBuilder)
    {
        var builder = new MigratorOptionsBuilder(services);
        configureBuilder.Invoke(builder);

        services.AddSingleton(builder.Build());

        // GetRequiredService throws on first resolution if the non-generic ILogger or
        // DbParametersProvider is not registered.
        services.AddSingleton<IHistoricalMigrationRepository>(matchServices =>
            new HistoricalMigrationRepository(
                matchServices.GetRequiredService<ILogger>(),
                matchServices.GetRequiredService<DbParametersProvider>().System));

        services.AddSingleton<Migrator>();
        return services;
    }
}
