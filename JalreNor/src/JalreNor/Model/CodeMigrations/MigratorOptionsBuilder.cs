/*
 * Each WithMigrator call registers the executor type as transient and enqueues its type, name and
 * description. Migrator later runs them in that order.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;

namespace JalreNor.Model.CodeMigrations;

public class MigratorOptionsBuilder
{
    private readonly IServiceCollection _services;
    private readonly Queue<MigrationParameters> _parameters;

    public MigratorOptionsBuilder(IServiceCollection services)
    {
        _services = services;
        _parameters = new Queue<MigrationParameters>();
    }

    public MigratorOptionsBuilder WithMigrator<T>(string name, string description = null)
        where T : class, IMigrationExecutor
    {
        _services.AddTransient<T>();
        _parameters.Enqueue(new MigrationParameters(typeof(T), name, description));

        return this;
    }

    public MigratorOptionsBuilder WithMigrator(Type type, string name, string description = null)
    {
        // Unlike the generic overload, nothing here requires type to implement IMigrationExecutor.
        _services.AddTransient(type);
        _parameters.Enqueue(new MigrationParameters(type, name, description));

        return this;
    }

    /// <summary>
    /// The options share this builder's queue rather than a copy, so later WithMigrator calls still
    /// reach them.
    /// </summary>
    public MigratorOptions Build()
        => new()
        {
            MigrationParameters = _parameters
        };
}
