/*
 * Column type names kept as string constants so table definitions share one spelling for each
 * SQLite type.
 */
namespace SqlTableAssistant.SQLite
{
    public class ColumnTypes
    {
        public const string BIGINT = "BIGINT";

        public const string BLOB = "BLOB";

        public const string CHAR = "CHAR";

        public const string DATE = "DATE";

        public const string DATETIME = "DATETIME";

        public const string DECIMAL = "DECIMAL";

        public const string DOUBLE = "DOUBLE";

        public const string NONE = "NONE";

        public const string TIME = "TIME";

        /// <summary>
        /// By SQLite's affinity rules, STRING gets NUMERIC affinity, not TEXT, because it contains
        /// none of CHAR, CLOB or TEXT.
        /// </summary>
        public const string STRING = "STRING";

        /// <summary>
        /// INTEGER, REAL, TEXT, BLOB and NUMERIC are SQLite's own affinity names.
        /// </summary>
        public const string INTEGER = "INTEGER";

        public const string REAL = "REAL";

        public const string TEXT = "TEXT";

        public const string NUMERIC = "NUMERIC";

        public const string VARCHAR = "VARCHAR";

        public const string BOOLEAN = "BOOLEAN";
    }
}
