using EVBEBEX.DBExchange.Arguments;
using EVBEBEX.DBExchange.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using MySql.Data.MySqlClient;

namespace EVBEBEX.DBExchange.Importers
{
    public partial class MySqlDataImporter
    {
        /// <summary>
        /// Reads every card user. Returns null if the connection did not open or the query failed;
        /// otherwise a list in which rows that fail to parse or fail the id test are dropped.
        /// </summary>
        private List<ExUser> GetUsers()
        {
            // Connection or query errors return null here, and ImportAll then fails. Bad rows are
            // handled by the inner catch.
            try
            {
                var Result = new List<ExUser>();
                using (var connect = GetConnection())
                {
                    // A connection that did not open gives null rather than an empty list.
                    if (connect.State == ConnectionState.Open)
                    {
                        // The address is selected as userAddres and read as one text.
                        using (var command = new MySqlCommand("SELECT o.idCardUsers AS idCardUser, o.IDObject AS idObject, o.Name AS useName, o.Position AS userPosition, o.TabelNumber AS userKey, o.PhoneMain AS userPhoneMobile, o.PhoneWork AS userPhoneWork, o.PhoneHome AS userPhoneHome, o.Address AS userAddres FROM cardusers AS o;", connect))
                        {
                            using (var reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    try
                                    {
                                        // A column missing from the result makes the reader
                                        // indexer throw, and the per-row catch then drops the row.
                                        var row = new ExUser
                                        {
                                            Id = int.Parse(reader["idCardUser"].ToString()),
                                            ObjectID = int.Parse(reader["idObject"].ToString()),
                                            ObjectNumber = reader["idObject"].ToString(),
                                            Name = reader["useName"].ToString(),
                                            Role = reader["userPosition"].ToString(),
                                            KeyNumber = reader["userKey"].ToString(),
                                            PhoneMobile = reader["userPhoneMobile"].ToString(),
                                            PhoneWork = reader["userPhoneWork"].ToString(),
                                            PhoneHome = reader["userPhoneHome"].ToString(),
                                            Adds = reader["userAddres"].ToString()
                                        };
                                        // ObjectID and ObjectNumber come from the same column, so
                                        // the last two tests always agree. A row is kept only if
                                        // both ids are 1 or more.
                                        if (row.Id > 0 && row.ObjectID > 0 && int.Parse(row.ObjectNumber) > 0)
                                        {
                                            Result.Add(row);
                                        }
                                    }
                                    catch
                                    {

                                    }
                                }
                                reader.Close();
                            }
                        }
                    }
                    else
                    {
                        // The empty list made above is dropped in favour of null, so the caller
                        // sees a failure.
                        Result = null;
                    }
                }
                return Result;
            }
            catch (Exception e)
            {
                // The event is raised on a thread-pool task, so the caller may get null before any
                // handler runs.
                _ = Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs(e.Message, e.StackTrace)));
                return null;
            }
        }

        /// <summary>
        /// Same as GetUsers but limited to one site number. It returns an empty list, not null,
        /// when the site has no users.
        /// </summary>
        private List<ExUser> GetUser(string number)
        {
            try
            {
                var Result = new List<ExUser>();
                using (var connect = GetConnection())
                {
                    if (connect.State == ConnectionState.Open)
                    {
                        // The WHERE names idObject without the o prefix. MySQL does not resolve
                        // select-list aliases in WHERE, so renaming the alias does not change this
                        // filter.
                        using (var command = new MySqlCommand("SELECT o.idCardUsers AS idCardUser, o.IDObject AS idObject, o.Name AS useName, o.Position AS userPosition, o.TabelNumber AS userKey, o.PhoneMain AS userPhoneMobile, o.PhoneWork AS userPhoneWork, o.PhoneHome AS userPhoneHome, o.Address AS userAddres FROM cardusers AS o WHERE idObject = @necessary;", connect))
                        {
                            // The parameter is bound by name; the SQL refers to it as @necessary.
                            command.Parameters.AddWithValue("necessary", number);
                            using (var reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    try
                                    {
                                        var row = new ExUser
                                        {
                                            Id = int.Parse(reader["idCardUser"].ToString()),
                                            ObjectID = int.Parse(reader["idObject"].ToString()),
                                            ObjectNumber = reader["idObject"].ToString(),
                                            Name = reader["useName"].ToString(),
                                            Role = reader["userPosition"].ToString(),
                                            KeyNumber = reader["userKey"].ToString(),
                                            PhoneMobile = reader["userPhoneMobile"].ToString(),
                                            PhoneWork = reader["userPhoneWork"].ToString(),
                                            PhoneHome = reader["userPhoneHome"].ToString(),
                                            Adds = reader["userAddres"].ToString()
                                        };
                                        // This is the same id test as in GetUsers, so both methods
                                        // keep the same users. Change them together.
                                        if (row.Id > 0 && row.ObjectID > 0 && int.Parse(row.ObjectNumber) > 0)
                                        {
                                            Result.Add(row);
                                        }
                                    }
                                    catch
                                    {

                                    }
                                }
                                reader.Close();
                            }
                        }
                    }
                    else
                    {
                        // Null marks a closed connection. ImportSingle checks this list, so the
                        // whole single import fails.
                        Result = null;
                    }
                }
                return Result;
            }
            catch (Exception e)
            {
                // The exception text goes only to the event. ImportSingle reports the generic
                // connection error text.
                _ = Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs(e.Message, e.StackTrace)));
                return null;
            }
        }
    }
}
