/*
 * Builds SQLite connection settings. Default hands out a preconfigured
 * SQLiteConnectionStringBuilder, and WithDataSource sets the database path on it and returns the
 * same builder, so the two calls chain into one expression.
 */
using System.Data.SQLite;
using System.Runtime.CompilerServices;

namespace JalreNor.Model.Database
{
    public static class ConnectionStringBuilder
    {
        /// <summary>
        /// Each read calls Db, so every caller gets a fresh builder, and changes made to one never
        /// leak into the next.
        /// </summary>
        public static SQLiteConnectionStringBuilder Default { [MethodImpl(MethodImplOptions.NoInlining)] get { return Db(); } }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static SQLiteConnectionStringBuilder Db()
        {
            // Keeps the journal in memory, binds and reads dates in invariant format as UTC, and
            // handles decimals in invariant form, so stored values do not depend on the machine's
            // culture.
            return new SQLiteConnectionStringBuilder
            {
                Version = 3,
                Flags = SQLiteConnectionFlags.LogCallbackException
                    | SQLiteConnectionFlags.LogModuleException
                    | SQLiteConnectionFlags.BindDateTimeWithKind
                    | SQLiteConnectionFlags.BindInvariantDecimal
                    | SQLiteConnectionFlags.GetInvariantDecimal,
                JournalMode = SQLiteJournalModeEnum.Memory,
                SyncMode = SynchronizationModes.Normal,
                DateTimeFormat = SQLiteDateFormats.InvariantCulture,
                DateTimeKind = System.DateTimeKind.Utc
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SQLiteConnectionStringBuilder WithDataSource(this SQLiteConnectionStringBuilder builder, string value)
        {
            builder.DataSource = value;
            return builder;
        }
    }
}
