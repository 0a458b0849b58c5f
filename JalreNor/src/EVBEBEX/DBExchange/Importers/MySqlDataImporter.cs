/*
 * Collects MySQL connection settings through chained setters and uses them to open a connection,
 * mainly to check whether the server is reachable. The setters store values in private fields and
 * return the same instance. The connection string is built from those fields only when a
 * connection is made, so settings must be applied before TestConnection. A failure to open is not
 * thrown: the error is raised through OnErrorImport and the unopened connection is returned.
 */
using System;
using System.Data;
using EVBEBEX.DBExchange.Const;
using EVBEBEX.DBExchange.Arguments;
using System.Threading.Tasks;
using MySql.Data.MySqlClient;
using EVBEBEX.DBExchange.Interface;

namespace EVBEBEX.DBExchange.Importers
{
    /// <summary>
    /// Import for PCN
    /// </summary>
    public partial class MySqlDataImporter : IDataImporter
    {
        public event EventHandler<ErrorArgs> OnErrorImport;

        private string _server = string.Empty;
        private string _port = string.Empty;
        private string _database = string.Empty;
        private string _login = string.Empty;
        private string _password = string.Empty;

        public MySqlDataImporter()
        {
        }

        #region Chainable settings

        /// <summary>
        /// The argument is ignored; this only returns the instance so a chain can continue.
        /// </summary>
        public IDataImporter SetFile(string value) => this;

        public IDataImporter SetServer(string value)
        {
            _server = value;
            return this;
        }
        public IDataImporter SetPort(int value)
        {
            // Stored as text and converted back in GetConnectionString. If SetPort is never
            // called, the empty value makes Convert.ToUInt32 throw there, outside GetConnection's
            // try block, so the exception reaches the caller.
            _port = value.ToString();
            return this;
        }
        public IDataImporter SetDatabase(string value)
        {
            _database = value;
            return this;
        }
        public IDataImporter SetLogin(string value)
        {
            _login = value;
            return this;
        }

        public IDataImporter SetPassword(string value)
        {
            _password = value;
            return this;
        }

        #endregion

        public bool TestConnection()
        {
            var connect = GetConnection();
            // True only if Open succeeded; a caught failure leaves the connection closed, giving
            // false.
            var status = (connect.State == ConnectionState.Open);
            connect.CloseAsync();
            return status;
        }

        #region Helpers

        /// <summary>
        /// Get connecting string
        /// </summary>
        private string GetConnectionString()
        {
            return new MySqlConnectionStringBuilder()
            {
                Server = _server,
                Port = Convert.ToUInt32(_port),
                Database = _database,
                UserID = _login,
                Password = _password,
                SslMode = MySqlSslMode.Preferred
            }.ToString();
        }

        /// <summary>
        /// Creating instance of MySqlConnection
        /// </summary>
        private MySqlConnection GetConnection()
        {
            var connect = new MySqlConnection(GetConnectionString());
            try
            {
                connect.Open();
            }
            catch (Exception e)
            {
                // Handlers run on a thread-pool task that is not awaited, so they may run after
                // TestConnection has already returned false.
                _ = Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs(e.Message, e.StackTrace)));
            }
            // Returned even when Open failed; callers tell the cases apart by State.
            return connect;
        }
        #endregion
    }
}
