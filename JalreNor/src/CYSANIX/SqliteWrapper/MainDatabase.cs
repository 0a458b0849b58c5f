/*
 * Wraps one SQLite file and keeps its schema in line with a list of table descriptions.
 * InitDatabase stores the list and opens the file. Each open optionally runs VACUUM, then
 * DatabaseCheck creates missing tables and adds missing columns, using a per-table cache of column
 * names that is cleared once the check ends. Every query helper first calls Status, which reopens
 * a closed connection and so reruns that whole sequence. Failures are logged to a text file beside
 * the database and turned into false, null or -1 instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Data.SQLite;
using System.Data;
using System.Runtime.CompilerServices;

namespace CYSANIX.SqliteWrapper
{
    public class MainDatabase
    {
        /// <summary>
        /// Replaced on each OpenConnectFile and set to null by CloseConnectFile; a non-null value
        /// may still be a connection that failed to open.
        /// </summary>
        public SQLiteConnection Connection { [MethodImpl(MethodImplOptions.NoInlining)]
        get; [MethodImpl(MethodImplOptions.NoInlining)]
            set; }
        /// <summary>
        /// Table descriptions walked in list order by DatabaseCheck on every open; InitDatabase
        /// replaces the list.
        /// </summary>
        public List<DatabaseStructure> Tables { [MethodImpl(MethodImplOptions.NoInlining)]
        get; [MethodImpl(MethodImplOptions.NoInlining)]
            set; }
        public string DatabaseName { [MethodImpl(MethodImplOptions.NoInlining)]
        get; [MethodImpl(MethodImplOptions.NoInlining)]
        private set; }
        public string DatabasePath { [MethodImpl(MethodImplOptions.NoInlining)]
        get; [MethodImpl(MethodImplOptions.NoInlining)]
        private set; }
        /// <summary>
        /// Joined with a backslash, so path "data" and name "main" give "data\main.sqlite".
        /// </summary>
        public string DatabaseFile {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return DatabasePath + @"\" + DatabaseName + ".sqlite";
            }
        }
        /// <summary>
        /// With path "data" and name "main" this is "data\main_logger.txt", next to the database
        /// file.
        /// </summary>
        public string LogFile {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return DatabasePath + @"\" + DatabaseName + "_logger.txt";
            }
        }
        /// <summary>
        /// When false, WriteLogs drops messages, so failures leave no trace anywhere.
        /// </summary>
        public bool WritingLogs { [MethodImpl(MethodImplOptions.NoInlining)]
        get; [MethodImpl(MethodImplOptions.NoInlining)]
            set; }
        /// <summary>
        /// Copied into the connection string on each open, so a change takes effect only on the
        /// next OpenConnectFile.
        /// </summary>
        private SynchronizationModes Sync { [MethodImpl(MethodImplOptions.NoInlining)]
        get; [MethodImpl(MethodImplOptions.NoInlining)]
        set; }
        private SQLiteJournalModeEnum Mode { [MethodImpl(MethodImplOptions.NoInlining)]
        get; [MethodImpl(MethodImplOptions.NoInlining)]
            set; }
        /// <summary>
        /// When true, VACUUM runs on every open, including each automatic reopen made by Status.
        /// </summary>
        private bool Vacuuming { [MethodImpl(MethodImplOptions.NoInlining)]
        get; [MethodImpl(MethodImplOptions.NoInlining)]
        set; }
        /// <summary>
        /// Column-name sets keyed by table name, filled lazily by PrefetchColumnsForTable and
        /// emptied at the end of each open.
        /// </summary>
        private Dictionary<string, HashSet<string>> ColumnsPerTable { [MethodImpl(MethodImplOptions.NoInlining)]
        get; [MethodImpl(MethodImplOptions.NoInlining)]
        set; }

        /// <summary>
        /// Only stores settings; no file is touched until InitDatabase, OpenConnectFile or any
        /// method that calls Status. The defaults turn synchronous writes and the journal off and
        /// vacuum on each open.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MainDatabase(string path, string name, SynchronizationModes synchronous = SynchronizationModes.Off, SQLiteJournalModeEnum mode = SQLiteJournalModeEnum.Off, bool vacuum = true)
        {
            this.Tables = new List<DatabaseStructure>();
            WritingLogs = true;
            this.ColumnsPerTable = new Dictionary<string, HashSet<string>>();
            this.DatabasePath = path;
            this.DatabaseName = name;
            Sync = synchronous;
            Mode = mode;
            Vacuuming = vacuum;
        }

        /// <summary>
        /// Must run before the schema check can do anything, because the constructor leaves Tables
        /// empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InitDatabase(List<DatabaseStructure> tables)
        {
            Tables = tables;
            OpenConnectFile();
        }

        /// <summary>
        /// The timestamp comes from the local clock. No line break is added after the value. Any
        /// failure while writing is swallowed, so logging never throws to callers.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteLogs(string value)
        {
            try
            {
                if (WritingLogs)
                {
                    value = DateTime.Now.ToString() + " | " + value;
                    File.AppendAllText(LogFile, value);
                }
            }
            catch { }
        }

        /// <summary>
        /// Closes any earlier connection first, so calling this twice does not leak a handle.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OpenConnectFile()
        {
            CloseConnectFile();
            SQLiteConnectionStringBuilder conn = new SQLiteConnectionStringBuilder();
            conn.DataSource = DatabaseFile;
            conn.Version = 3;
            conn.SyncMode = Sync;
            conn.JournalMode = Mode;
            Connection = new SQLiteConnection(conn.ToString());
            // Only SQLiteException is caught here. Another exception type from the check reaches
            // the caller, and the cache clear below is then skipped.
            try
            {
                Connection.Open();
                if (Vacuuming)
                {
                    ExecuteNonQuery("VACUUM");
                }
                // Runs on the connection just opened. Its own Status calls see it as open, so they
                // do not recurse into another open.
                DatabaseCheck();
                // The cached column sets may predate columns that CreateColumn just added, so they
                // are dropped and reread on the next lookup.
                ColumnsPerTable.Clear();
            }
            catch(SQLiteException e)
            {
                WriteLogs(e.Message + "\n" + e.StackTrace);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CloseConnectFile()
        {
            if (Connection != null)
            {
                Connection.Close();
                Connection.Dispose();
                Connection = null;
            }
        }

        /// <summary>
        /// A connection object whose Open failed counts as closed here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsOpen()
        {
            return Connection != null && Connection.State == ConnectionState.Open;
        }

        /// <summary>
        /// Repairs a closed connection before reporting. Each retry on a file that still cannot
        /// open builds a new connection and logs the error again.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Status()
        {
            if (!IsOpen())
            {
                OpenConnectFile();
            }
            return IsOpen();
        }

        /// <summary>
        /// For a table that exists, each missing column is added, and UpdateQuery runs only when at
        /// least one column was added in this pass. A table that is not found is created whole, and
        /// CreateTable then runs its FirstQuery.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DatabaseCheck()
        {
            foreach (DatabaseStructure table in Tables)
            {
                bool changed = false;
                if (TableExists(table.TableName))
                {
                    foreach (DatabaseColumn column in table.Columns)
                    {
                        if (ExistsColumn(table.TableName, column.ColumnName))
                        {
                            continue;
                        }
                        CreateColumn(table.TableName, column);
                        changed = true;
                    }
                    if (changed && !String.IsNullOrWhiteSpace(table.UpdateQuery))
                    {
                        ExecuteNonQuery(table.UpdateQuery);
                    }
                }
                else
                {
                    CreateTable(table);
                }
            }
        }

        /// <summary>
        /// Looks the name up in sqlite_master with bound parameters. A closed connection or a
        /// failed lookup both yield false, and the table is then sent to CREATE TABLE IF NOT
        /// EXISTS, which leaves an existing table alone.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TableExists(string name)
        {
            if (!Status())
            {
                return false;
            }
            string query = "SELECT name FROM sqlite_master WHERE type = @type AND name = @hash";
            Dictionary<string, object> query_params = new Dictionary<string, object>()
            {
                { "type", "table" },
                { "hash", name }
            };
            object scalar = ExecuteScalar(query, query_params);
            string data = scalar != null ? scalar.ToString() : null;
            return !String.IsNullOrWhiteSpace(data);
        }

        /// <summary>
        /// Reads the schema of a one-row SELECT, so an empty table still reports its columns,
        /// including the id column that CreateTable always adds. Names are kept with the default
        /// case-sensitive HashSet comparison.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private HashSet<string> PrefetchColumnsForTable(string tableName)
        {
            if (!ColumnsPerTable.ContainsKey(tableName))
            {
                using (SQLiteCommand cmd = Connection.CreateCommand())
                {
                    try
                    {
                        // The table name is concatenated into the SQL rather than bound, since
                        // SQLite cannot bind identifiers.
                        cmd.CommandText = "select * from " + tableName + " limit 1;";
                        using (SQLiteDataReader rdr = cmd.ExecuteReader())
                        {

                            HashSet<string> cols = new HashSet<string>();
                            rdr.Read();
                            foreach (DataRow row in rdr.GetSchemaTable().Rows)
                            {
                                string columnName = row.Field<String>("ColumnName");
                                cols.Add(columnName);
                            }
                            ColumnsPerTable.Add(tableName, cols);
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLogs(ex.Message + "\n" + ex.StackTrace);
                    }
                }
            }
            // A failed prefetch caches nothing and gives null.
            return ColumnsPerTable.TryGetValue(tableName, out var columns) ? columns : null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ExistsColumn(string tableName, string columnName)
        {
            // Columns that could not be read count as present, so nothing is added to the table
            // until a later open reads them.
            return Status() && (PrefetchColumnsForTable(tableName)?.Contains(columnName) ?? true);
        }

        /// <summary>
        /// Every table gets an auto-increment integer id as its first column, and the listed
        /// columns follow. Each column's type text is the name of its ColumnType enum value. The
        /// result is false when the connection is closed or the CREATE fails; the FirstQuery result
        /// is not checked.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CreateTable(DatabaseStructure table)
        {
            if (Status())
            {
                string columns = string.Empty;
                for (int index = 0; index < table.Columns.Count; index++)
                {
                    string column_text = string.Empty;
                    DatabaseColumn column = table.Columns[index];
                    if (column.IndexKey)
                    {
                        column_text = column.ColumnName + " " + column.ColumnType.ToString() + Localization.AssemblyCryptoHelper.DecryptStringAt(1658);
                    }
                    else
                    {
                        column_text = column.ColumnName + " " + column.ColumnType.ToString();
                        if (!String.IsNullOrWhiteSpace(column.DefaultContent))
                        {
                            // Any " DEFAULT " and backslashes in the stored default are stripped
                            // before the keyword is added again, so " DEFAULT 0 " becomes "0 ".
                            column_text = column_text + " DEFAULT " + column.DefaultContent.Replace(" DEFAULT ", "").Replace(@"\", "") + Localization.AssemblyCryptoHelper.DecryptStringAt(280);
                        }
                        if (index < table.Columns.Count - 1)
                        {
                            column_text += @", ";
                        }
                    }
                    columns += column_text;
                }
                // With table "t" and columns a TEXT and b INTEGER this builds "CREATE TABLE IF NOT
                // EXISTS t(id INTEGER PRIMARY KEY AUTOINCREMENT, a TEXT, b INTEGER)".
                string query = @"CREATE TABLE IF NOT EXISTS " + table.TableName + @"(id INTEGER PRIMARY KEY AUTOINCREMENT, " + columns + @")";
                if (!ExecuteNonQuery(query))
                {
                    return false;
                }
                if (String.IsNullOrWhiteSpace(table.FirstQuery) == false)
                {
                    ExecuteNonQuery(table.FirstQuery);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds one column with ALTER TABLE. Unlike CreateTable, any non-null DefaultContent, even
        /// an empty one, adds a DEFAULT clause.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CreateColumn(string table_name, DatabaseColumn column)
        {
            if (Status())
            {
                string query = "ALTER TABLE " + table_name + " ADD COLUMN " +
                               column.ColumnName + " " + column.ColumnType.ToString();
                if (column.DefaultContent != null)
                {
                    query = query + " DEFAULT " + column.DefaultContent.Replace(" DEFAULT ", "").Replace(@"\", "") + Localization.AssemblyCryptoHelper.DecryptStringAt(280);
                }
                return ExecuteNonQuery(query);
            }
            return false;
        }

        /// <summary>
        /// True only when the statement ran without throwing. A closed connection and a failed
        /// statement both give false, and only the failure is logged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ExecuteNonQuery(string query)
        {
            if (!Status())
            {
                return false;
            }
            SQLiteCommand command = Connection.CreateCommand();
            try
            {
                command.CommandText = query;
                command.ExecuteNonQuery();
                return true;
            }
            catch (Exception ex)
            {
                WriteLogs(ex.Message + "\n" + ex.StackTrace);
            }
            finally
            {
                if (command != null)
                {
                    command.Dispose();
                }
            }
            return false;
        }

        /// <summary>
        /// Keys are given without the "@" that is prefixed here. A null dictionary throws inside
        /// the try, so it is logged and gives false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ExecuteNonQuery(string query, Dictionary<string, object> query_params)
        {
            if (Status())
            {
                using (SQLiteCommand command = Connection.CreateCommand())
                {
                    try
                    {
                        command.CommandText = query;
                        command.CommandType = CommandType.Text;
                        foreach (var item in query_params.ToArray())
                        {
                            command.Parameters.Add(new SQLiteParameter("@" + item.Key, item.Value));
                        }
                        command.ExecuteNonQuery();
                        return true;
                    }
                    catch (Exception e)
                    {
                        WriteLogs(e.Message + "\n" + e.StackTrace);
                    }
                }
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Int32 ExecuteInsert(string table_name, Dictionary<string, object> query_params)
        {
            Int32 id = -1;
            if (Status())
            {
                using (SQLiteCommand command = Connection.CreateCommand())
                {
                    try
                    {
                        string query = GenerateInsert(table_name, query_params);
                        command.CommandText = query;
                        command.CommandType = CommandType.Text;
                        List<SQLiteParameter> parameters = new List<SQLiteParameter>();
                        foreach (var item in query_params.ToArray())
                        {
                            parameters.Add(new SQLiteParameter("@" + item.Key, item.Value));
                        }
                        command.Parameters.AddRange(parameters.ToArray());
                        command.ExecuteNonQuery();
                        command.CommandText = "SELECT last_insert_rowid()";
                        object prefetch = command.ExecuteScalar();
                        id = prefetch != null ? Int32.Parse(prefetch.ToString()) : -1;
                    }
                    catch (Exception e)
                    {
                        WriteLogs(e.Message + "\n" + e.StackTrace);
                    }
                }
            }
            return id;
        }

        /// <summary>
        /// Gives the first column of the first row. Null means any of three things: no rows, a
        /// closed connection, or a logged failure; callers cannot tell these apart.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public object ExecuteScalar(string query)
        {
            if (!Status())
            {
                return null;
            }
            SQLiteCommand command = Connection.CreateCommand();
            try
            {
                command.CommandText = query;
                return command.ExecuteScalar();
            }
            catch (Exception ex)
            {
                WriteLogs(ex.Message + "\n" + ex.StackTrace);
            }
            finally
            {
                if (command != null)
                {
                    command.Dispose();
                }
            }
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object ExecuteScalar(string query, Dictionary<string, object> query_params)
        {
            if (Status())
            {
                using (SQLiteCommand command = Connection.CreateCommand())
                {
                    try
                    {
                        command.CommandText = query;
                        command.CommandType = CommandType.Text;
                        List<SQLiteParameter> parameters = new List<SQLiteParameter>();
                        foreach (var item in query_params.ToArray())
                        {
                            parameters.Add(new SQLiteParameter("@" + item.Key, item.Value));
                        }
                        command.Parameters.AddRange(parameters.ToArray());
                        return command.ExecuteScalar();
                    }
                    catch (Exception e)
                    {
                        WriteLogs(e.Message + "\n" + e.StackTrace);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The caller owns the returned reader and must dispose it. Null means a closed connection
        /// or a logged failure.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SQLiteDataReader ExecuteSelect(string query)
        {
            if (!Status())
            {
                return null;
            }
            SQLiteCommand command = Connection.CreateCommand();
            try
            {
                command.CommandText = query;
                return command.ExecuteReader();
            }
            catch (Exception ex)
            {
                WriteLogs(ex.Message + "\n" + ex.StackTrace);
            }
            finally
            {
                if (command != null)
                {
                    command.Dispose();
                }
            }
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SQLiteDataReader ExecuteSelect(string query, Dictionary<string, object> query_params)
        {
            if (Status())
            {
                using (SQLiteCommand command = Connection.CreateCommand())
                {
                    try
                    {
                        command.CommandText = query;
                        command.CommandType = CommandType.Text;
                        List<SQLiteParameter> parameters = new List<SQLiteParameter>();
                        foreach (var item in query_params.ToArray())
                        {
                            parameters.Add(new SQLiteParameter("@" + item.Key, item.Value));
                        }
                        command.Parameters.AddRange(parameters.ToArray());
                        return command.ExecuteReader();
                    }
                    catch (Exception e)
                    {
                        WriteLogs(e.Message + "\n" + e.StackTrace);
                    }
                }
            }
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GenerateInsert(string table_name, Dictionary<string, object> query_params)
        {
            string q_param = string.Empty;
            string q_values = string.Empty;
            foreach (var item in query_params.ToArray())
            {
                q_param += item.Key + ", ";
                q_values += "@" + item.Key + ", ";
            }
            char[] spec_chars = { ',', ' ' };
            return "INSERT INTO " + table_name + " (" + q_param.TrimEnd(spec_chars) + ") VALUES (" + q_values.TrimEnd(spec_chars) + ")";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GenerateQueryUpdate(string table_name, Dictionary<string, object> query_params, string[] where_and = null)
        {
            char[] spec_chars = { ',', ' ' };
            string query = @"UPDATE " + table_name + " SET ";
            string q_where = "";
            // "1=1" lets each condition start with AND, so params {a} and where_and {id} give
            // "UPDATE t SET a = @a WHERE 1=1 AND id = @id".
            string qw_and = " WHERE 1=1";
            foreach (var item in query_params.ToArray())
            {
                q_where += item.Key + " = @" + item.Key + @", ";
            }
            query += q_where.TrimEnd(spec_chars);
            // With where_and null no WHERE clause is added, and the update applies to every row of
            // the table.
            if (where_and != null)
            {
                for (int i = 0; i < where_and.Length; i++)
                {
                    qw_and += " AND " + where_and[i] + " = @" + where_and[i];
                    if (i < where_and.Length - 1)
                    {
                        qw_and += " ";
                    }
                }
                query += qw_and;
            }
            return query;
        }
    }
}
