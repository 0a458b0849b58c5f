/*
 * Brings every registered SQLite database up to its latest schema version using SimpleMigrations.
 * Run walks the parameter sets from DbParametersProvider in order, validates each, opens a
 * connection and lets a SimpleMigrator apply the pending migrations that a MigrationProvider built
 * for that database supplies. The first failure is logged as critical and rethrown, so any
 * databases after it in the list are left unmigrated.
 */
using System;
using System.Data.SQLite;
using Microsoft.Extensions.Logging;
using SimpleMigrations;
using SimpleMigrations.DatabaseProvider;
using JalreNor.Model;
using System.Runtime.CompilerServices;

namespace JalreNor.Model.Database
{
    public class DatabaseMigrator
    {
        private readonly ILogger Logger;
        private readonly DbParametersProvider Params;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DatabaseMigrator(ILogger logger, DbParametersProvider parametersProvider)
        {
            Logger = logger;
            Params = parametersProvider;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Run()
        {
            // Handles one database per pass, each with its own connection and migrator, so
            // databases never share migration state.
            foreach (DbParameters db in Params.GetAllParameters())
            {
                try
                {
                    // Fails before any connection is opened if the tag or connection string is
                    // null or empty, and the catch below logs this like any other migration
                    // failure.
                    db.ThrowIfInvalid();

                    // The using block disposes the connection after each database, whether
                    // migration succeeds or throws.
                    using (SQLiteConnection connection = new SQLiteConnection(db.ConnectionString))
                    {
                        MigrationProvider migrationProvider = new MigrationProvider(db);
                        SqliteDatabaseProvider migrationDbProvider = new SqliteDatabaseProvider(connection);

                        SimpleMigrator migrator = new SimpleMigrator(
                               migrationProvider: migrationProvider,
                               databaseProvider: migrationDbProvider);

                        // Load must run before MigrateToLatest, because the migrator has to read
                        // the available migrations and the database's current version before it
                        // can tell what is pending.
                        migrator.Load();
                        migrator.MigrateToLatest();
                    }
                }
                catch (Exception e)
                {
                    Logger.LogCritical(e, "An error occured while applying migration to database "
                        + db.Tag
                        + " found at: "
                        + e.Message);
                    // Rethrowing stops the loop, so startup does not carry on with a partly
                    // migrated set of databases.
                    throw;
                }
            }
        }
    }
}
