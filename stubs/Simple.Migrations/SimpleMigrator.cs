// Stand-in for the Simple.Migrations package (not served by NuGet): versioned migrations applied in
// order, each in a transaction, with the applied versions kept in a VersionInfo table.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using SimpleMigrations.DatabaseProvider;

namespace SimpleMigrations
{
    public class MigrationException : Exception
    {
        public MigrationException(string message) : base(message) { }

        public MigrationException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class MigrationData
    {
        public long Version { get; }
        public string Description { get; }
        public TypeInfo TypeInfo { get; }

        public MigrationData(long version, string description, TypeInfo typeInfo)
        {
            Version = version;
            Description = description;
            TypeInfo = typeInfo ?? throw new ArgumentNullException(nameof(typeInfo));
        }
    }

    public interface IMigrationProvider
    {
        IEnumerable<MigrationData> LoadMigrations();
    }

    public abstract class Migration
    {
        private DbConnection _connection;
        private DbTransaction _transaction;

        protected abstract void Up();

        /// <summary>
        /// Nothing in this stub calls Down; Simple.Migrations calls it when MigrateTo moves to a
        /// lower version.
        /// </summary>
        protected abstract void Down();

        protected void Execute(string sql)
        {
            // An empty script holds no statement to run.
            if (string.IsNullOrWhiteSpace(sql))
                return;
            using (var command = _connection.CreateCommand())
            {
                command.Transaction = _transaction;
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }

        internal void RunUp(DbConnection connection, DbTransaction transaction)
        {
            _connection = connection;
            _transaction = transaction;
            Up();
        }
    }

    public class SimpleMigrator
    {
        private readonly IMigrationProvider _migrationProvider;
        private readonly SqliteDatabaseProvider _databaseProvider;
        private List<MigrationData> _migrations;

        public long CurrentVersion { get; private set; }

        public SimpleMigrator(IMigrationProvider migrationProvider, SqliteDatabaseProvider databaseProvider)
        {
            _migrationProvider = migrationProvider ?? throw new ArgumentNullException(nameof(migrationProvider));
            _databaseProvider = databaseProvider ?? throw new ArgumentNullException(nameof(databaseProvider));
        }

        public void Load()
        {
            _migrations = _migrationProvider.LoadMigrations().OrderBy(m => m.Version).ToList();
            var duplicate = _migrations.GroupBy(m => m.Version).FirstOrDefault(g => g.Count() > 1);
            if (duplicate != null)
                throw new MigrationException($"Found more than one migration with version {duplicate.Key}.");
            if (_migrations.Any(m => m.Version <= 0))
                throw new MigrationException("Migration versions must be greater than 0.");

            CurrentVersion = _databaseProvider.EnsureCreatedAndGetCurrentVersion();
        }

        public void MigrateToLatest()
        {
            if (_migrations == null)
                throw new InvalidOperationException("Load must be called before migrating.");

            foreach (var data in _migrations.Where(m => m.Version > CurrentVersion))
            {
                try
                {
                    var migration = (Migration)Activator.CreateInstance(data.TypeInfo.AsType());
                    _databaseProvider.Apply(data, migration.RunUp);
                }
                catch (Exception e) when (!(e is MigrationException))
                {
                    throw new MigrationException($"Migration {data.Version} ({data.TypeInfo.Name}) failed: {e.Message}", e);
                }
                CurrentVersion = data.Version;
            }
        }
    }
}

namespace SimpleMigrations.DatabaseProvider
{
    /// <summary>Keeps the applied versions of a SQLite database in its VersionInfo table.</summary>
    public class SqliteDatabaseProvider
    {
        private readonly DbConnection _connection;

        public SqliteDatabaseProvider(DbConnection connection)
        {
            _connection = connection ?? throw new ArgumentNullException(nameof(connection));
        }

        internal long EnsureCreatedAndGetCurrentVersion()
        {
            if (_connection.State != System.Data.ConnectionState.Open)
                _connection.Open();
            Run(null, "CREATE TABLE IF NOT EXISTS VersionInfo (Id INTEGER PRIMARY KEY AUTOINCREMENT, Version INTEGER NOT NULL, AppliedOn DATETIME, Description TEXT)");
            using (var command = _connection.CreateCommand())
            {
                command.CommandText = "SELECT Version FROM VersionInfo ORDER BY Id DESC LIMIT 1";
                var value = command.ExecuteScalar();
                return value == null || value is DBNull ? 0 : Convert.ToInt64(value);
            }
        }

        internal void Apply(MigrationData data, Action<DbConnection, DbTransaction> up)
        {
            using (var transaction = _connection.BeginTransaction())
            {
                up(_connection, transaction);
                Run(transaction, "INSERT INTO VersionInfo (Version, AppliedOn, Description) VALUES (@version, @appliedOn, @description)",
                    ("@version", data.Version), ("@appliedOn", DateTime.UtcNow), ("@description", data.Description));
                transaction.Commit();
            }
        }

        private void Run(DbTransaction transaction, string sql, params (string Name, object Value)[] parameters)
        {
            using (var command = _connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = sql;
                foreach (var (name, value) in parameters)
                {
                    var parameter = command.CreateParameter();
                    parameter.ParameterName = name;
                    parameter.Value = value ?? DBNull.Value;
                    command.Parameters.Add(parameter);
                }
                command.ExecuteNonQuery();
            }
        }
    }
}
