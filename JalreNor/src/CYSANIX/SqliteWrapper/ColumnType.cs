namespace CYSANIX.SqliteWrapper
{
    /// <summary>
    /// Tipo di una colonna: il nome è scritto così com'è nell'SQL (SqlTableAssistant.SQLite.ColumnTypes).
    /// </summary>
    public enum ColumnType
    {
        BIGINT,
        BLOB,
        CHAR,
        DATE,
        DATETIME,
        DECIMAL,
        DOUBLE,
        NONE,
        TIME,
        STRING,
        INTEGER,
        REAL,
        TEXT,
        NUMERIC,
        VARCHAR,
        BOOLEAN
    }
}
