using System;
using System.Collections.Generic;
using System.Reflection;

namespace CYSANIX.SqliteWrapper
{
    //Base Table Structure Class
    public class DatabaseStructure
    {
        private string _TableName = string.Empty;
        private string _FirstQuery = string.Empty;
        private string _UpdateQuery = string.Empty;

        /// <summary>
        /// Get and Set the Table Name (At least the class name)
        /// </summary>
        public string TableName { get => _TableName; set => _TableName = value; }

        public List<DatabaseColumn> Columns
        {
            get
            {
                List<DatabaseColumn> list = new List<DatabaseColumn>();

                // The list is rebuilt by reflection on every read, so edits to it are not kept.
                // GetProperties does not promise any order.
                foreach (PropertyInfo prop in GetType().GetProperties())
                {
                    // Only properties declared exactly as DatabaseColumn count. Properties typed
                    // as a subclass are skipped.
                    if (prop.PropertyType.Equals(typeof(DatabaseColumn)))
                    {
                        // A property still holding null is added as a null entry.
                        list.Add((DatabaseColumn)prop.GetValue(this));
                    }
                }

                return list;
            }
        }

        /// <summary>
        /// Get and Set the FirstQuery for the Database
        /// </summary>
        public string FirstQuery { get => _FirstQuery; set => _FirstQuery = value; }

        /// <summary>
        /// Get and Set the UpdateQuery for the Database
        /// </summary>
        public string UpdateQuery { get => _UpdateQuery; set => _UpdateQuery = value; }

        public DatabaseStructure()
        {
        }
    }
}
