/*
 * Builds and exposes the list of database parameter sets the application knows about. The
 * constructor registers a single system database, a file named app.db in the
 * DirectoryProvider.Data directory, tagged "System.ConnectionString". GetAllParameters hands that
 * list to callers such as DatabaseMigrator.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace JalreNor.Model.Database
{
    public class DbParametersProvider
    {
        private readonly string DbFilePath;

        /// <summary>
        /// Refers to the same object stored in the list, so a change made through either route
        /// shows up in both.
        /// </summary>
        public DbParameters System { [MethodImpl(MethodImplOptions.NoInlining)] get; }

        private List<DbParameters> Parameters;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DbParametersProvider()
        {
            // Path.Combine adds a separator between the data directory and the file name when one
            // is needed.
            DbFilePath = Path.Combine(DirectoryProvider.Data, "app.db");

            this.Parameters = new List<DbParameters>();

            System = this.RegisterParameter(new DbParameters().WithTag("System.ConnectionString")
                .WithConnectionString(ConnectionStringBuilder.Default.WithDataSource(DbFilePath).ToString()));
        }

        /// <summary>
        /// Returns the internal list itself rather than a copy, so iterating it sees later
        /// registrations.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<DbParameters> GetAllParameters() => this.Parameters;
        [MethodImpl(MethodImplOptions.NoInlining)]
        private DbParameters RegisterParameter(DbParameters dbParams)
        {
            this.Parameters.Add(dbParams);
            return dbParams;
        }
    }
}
