using System;

namespace CYSANIX.SqliteWrapper
{
    /// <summary>
    /// Colonna della tabella del database
    /// </summary>
    public class DatabaseColumn
    {
        /// <summary>
        /// Unless set, a column is VARCHAR, not indexed, and has null default content.
        /// </summary>
        private String _ColumnName = string.Empty;
        private ColumnType _ColumnType = ColumnType.VARCHAR;
        private bool _IndexKey;
        private string _DefaultContent;

        /// <summary>
        /// Get and Set Column Name
        /// </summary>
        public string ColumnName { get => _ColumnName; set => _ColumnName = value; }

        /// <summary>
        /// Get and Set Column Type
        /// </summary>
        public ColumnType ColumnType { get => _ColumnType; set => _ColumnType = value; }

        /// <summary>
        /// Get and Set IndexKey
        /// </summary>
        public bool IndexKey { get => _IndexKey; set => _IndexKey = value; }

        /// <summary>
        /// Get and Set Default Content To Insert at Creation
        /// </summary>
        public string DefaultContent { get => _DefaultContent; set => _DefaultContent = value; }

        /// <summary>
        /// Create the Database Column
        /// </summary>
        public DatabaseColumn(String name, ColumnType type)
        {
            ColumnName = name;
            this.ColumnType = type;
        }

        /// <summary>
        /// Create the Database Column
        /// </summary>
        public DatabaseColumn(String name, ColumnType type, string content)
        {
            ColumnName = name;
            this.ColumnType = type;
            // A null content throws NullReferenceException here, since ToString is called on it.
            DefaultContent = content.ToString();
        }

        /// <summary>
        /// Create the Database Column
        /// </summary>
        public DatabaseColumn(String name, ColumnType type, bool index = false)
        {
            ColumnName = name;
            this.ColumnType = type;
            IndexKey = index;
        }
    }
}
