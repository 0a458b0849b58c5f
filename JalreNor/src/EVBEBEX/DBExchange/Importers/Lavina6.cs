/*
 * Reads objects, sections, zones and users from a database file through the Visual FoxPro OLE DB
 * provider and returns them as an import result. The file path set by SetFile is the only
 * configuration kept; the other setters return the instance unchanged so calls can still be
 * chained. Each reader method opens its own connection through PrepairConnection, runs one fixed
 * query, maps rows into data objects while skipping rows that throw, and returns null when the
 * connection is not open or the query fails. Failures are reported by raising OnErrorImport on a
 * background task rather than by throwing. ImportAll calls the four full-table readers in turn and
 * fails when any of them returns null.
 */
namespace EVBEBEX.DBExchange.Importers
{
    using System;
    using System.Collections.Generic;
    using System.Data.OleDb;
    using System.Text;
    using System.Threading.Tasks;
    using EVBEBEX.DBExchange.Arguments;
    using EVBEBEX.DBExchange.Data;
    using EVBEBEX.DBExchange.Interface;
    /// <inheritdoc cref="IDataImporter"/>
    public partial class Lavina6 : IDataImporter
    {
        /// <inheritdoc cref="IDataImporter.OnErrorImport"/>
        public event EventHandler<ErrorArgs> OnErrorImport;

        /// <summary>
        /// The selected column names must match the reader indexers in GetObjects and GetExObject.
        /// </summary>
        private readonly string SelectObject = "SELECT Id, Number, Name, Adds FROM Base ORDER BY Id ASC;";
        private readonly string SelectExObject = "SELECT Id, Number, Name, Adds FROM Base WHERE Number = @Number LIMIT 1;";
        /// <summary>
        /// The aliases rename Sector's Number to ObjectNumber and SctrNum to Number, so the section
        /// readers find the owning object's number and the section's own number under those keys.
        /// </summary>
        private readonly string SelectSection = "SELECT Id, ObjectId, Number AS ObjectNumber, SctrNum AS Number, Name FROM Sector ORDER BY Id ASC;";
        /// <summary>
        /// Same columns as SelectSection, restricted to one object number and capped at 50 rows.
        /// </summary>
        private readonly string SelectExSection = "SELECT Id, ObjectId, Number AS ObjectNumber, SctrNum AS Number, Name FROM Sector WHERE Number = @Number ORDER BY Id ASC LIMIT 50;";
        /// <summary>
        /// Only Sensor rows whose SensType is 155 are read as zones; ParamId1 and ObjectNmbr are
        /// aliased to the ObjectId and ObjectNumber keys that the zone readers use.
        /// </summary>
        private readonly string SelectZone = "SELECT Id, ParamId1 AS ObjectId, ObjectNmbr AS ObjectNumber, Number, Name FROM Sensor WHERE SensType = 155 ORDER BY Id ASC;";
        /// <summary>
        /// Same columns as SelectZone, restricted to one zone Number and capped at 50 rows.
        /// </summary>
        private readonly string SelectExZone = "SELECT Id, ParamId1 AS ObjectId, ObjectNmbr AS ObjectNumber, Number, Name FROM Sensor WHERE SensType = 155 AND Number = @Number ORDER BY Id ASC LIMIT 50;";
        /// <summary>
        /// Items rows are ordered by their owning object's id, so users of the same object come out
        /// next to each other.
        /// </summary>
        private readonly string SelectUser = "SELECT Id, ParamId1 AS ObjectId, Alias AS Name FROM Items ORDER BY ParamId1 ASC;";
        private readonly string SelectExUser = "SELECT Id, ParamId1 AS ObjectId, Alias AS Name /*ParamId2 AS KeyId*/ FROM Items WHERE ParamId1 IN (SELECT Id FROM Base WHERE Number = @Number LIMIT 1);";

        /// <summary>
        /// Stays empty until SetFile is called, and is read again each time a connection string is
        /// built.
        /// </summary>
        private string _filePath = string.Empty;

        /// <summary>
        /// Creates a connection and tries to open it. An open failure is not thrown: it is reported
        /// through OnErrorImport and the unopened connection is still returned, so every caller
        /// checks State before using it. The caller owns the connection and must dispose or close
        /// it.
        /// </summary>
        private OleDbConnection PrepairConnection()
        {
            var connection = new OleDbConnection(GetConnectionString());

            try
            {
                connection.Open();
            }
            catch (Exception ex)
            {
                // The handler runs on a thread-pool task, so the caller does not wait for it and
                // an exception in the handler does not reach the caller.
                Task.Run(() => OnErrorImport?.Invoke(this, new ErrorArgs(ex.Message, ex.StackTrace)));
            }

            return connection;
        }
        /// <summary>
        /// Joins the provider, data source and security setting into one string; with _filePath
        /// "db" the result is "Provider=vfpoledb;Data Source=db;Persist Security Info=False".
        /// </summary>
        private string GetConnectionString()
        {
            var connectionStringBuilder = new StringBuilder();
            connectionStringBuilder.Append("Provider=vfpoledb;");
            connectionStringBuilder.Append("Data Source=");
            // The path is inserted as given, without quoting or escaping.
            connectionStringBuilder.Append(_filePath);
            connectionStringBuilder.Append(";Persist Security Info=False");

            return connectionStringBuilder.ToString();
        }

        /// <summary>
        /// Reads every Base row into an ExObject and keeps only rows with a positive Id and a
        /// positive numeric Number. Returns an empty list for an empty table, and null when the
        /// connection did not open or the query itself failed.
        /// </summary>
        private List<ExObject> GetObjects()
        {
            try
            {
                var listObject = new List<ExObject>();

                using (var connection = PrepairConnection())
                {
                    if (connection.State == System.Data.ConnectionState.Open)
                    {
                        using (var command = new OleDbCommand(SelectObject, connection))
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                try
                                {
                                    // A non-numeric Id becomes -1, which the check below rejects.
                                    // Number is kept as text.
                                    var data = new ExObject()
                                    {
                                        Id = int.TryParse(reader["Id"].ToString(), out var id) ? id : -1,
                                        Number = reader["Number"].ToString(),
                                        Name = reader["Name"].ToString(),
                                        Adds = reader["Adds"].ToString()
                                    };

                                    // int.Parse throws on a non-numeric Number, and the catch
                                    // below drops that row. For example, Id 5 with Number "12" is
                                    // kept, while Number "0", Number "abc" or an Id that became -1
                                    // are all dropped.
                                    if (data.Id > 0 && int.Parse(data.Number) > 0)
                                    {
                                        listObject.Add(data);
                                    }
                                }
                                catch
                                {
                                    // A row that fails to map is skipped, and reading goes on with
                                    // the next row.
                                    continue;
                                }
                            }
                            reader.Close();
                        }
                    }
                    else
                    {
                        // Null lets callers tell an unopened connection apart from an empty table,
                        // which gives an empty list.
                        listObject = null;
                    }
                }

                return listObject;
            }
            catch (Exception ex)
            {
                // A failure at query level is reported on a background task, and null is returned
                // in place of a partial list.
                Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs(ex.Message, ex.StackTrace)));

                return null;
            }
        }
        /// <summary>
        /// Looks up one object by its number and applies the same checks as GetObjects. There is no
        /// per-row catch, so a non-numeric Number goes to the outer catch. Null is returned when no
        /// row matches, when the row fails the checks, when the connection did not open, or on any
        /// exception.
        /// </summary>
        private ExObject GetExObject(string number)
        {
            try
            {
                using (var connection = PrepairConnection())
                {
                    if (connection.State == System.Data.ConnectionState.Open)
                    {
                        using (var command = new OleDbCommand(SelectExObject, connection))
                        {
                            // The number is passed as a string parameter, so the query compares it
                            // against the stored Number value.
                            command.Parameters.AddWithValue("@Number", number);
                            using (var reader = command.ExecuteReader())
                            {
                                if (reader.Read())
                                {
                                    var data = new ExObject()
                                    {
                                        Id = int.TryParse(reader["Id"].ToString(), out var id) ? id : -1,
                                        Number = reader["Number"].ToString(),
                                        Name = reader["Name"].ToString(),
                                        Adds = reader["Adds"].ToString()
                                    };

                                    if (data.Id > 0 && int.Parse(data.Number) > 0)
                                    {
                                        // Returning from inside the using blocks still disposes
                                        // the reader, the command and the connection.
                                        return data;
                                    }
                                }
                                reader.Close();
                            }
                        }
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs(ex.Message, ex.StackTrace)));

                return null;
            }
        }

        /// <summary>
        /// Reads every Sector row into an ExSection with no validity filter. TryParse turns a
        /// non-numeric Id, ObjectId or section Number into -1, and the row is kept with that value
        /// instead of being dropped. Returns null when the connection did not open or the query
        /// failed.
        /// </summary>
        private List<ExSection> GetSections()
        {
            try
            {
                var listSection = new List<ExSection>();

                using (var connection = PrepairConnection())
                {
                    if (connection.State == System.Data.ConnectionState.Open)
                    {
                        using (var command = new OleDbCommand(SelectSection, connection))
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                try
                                {
                                    var data = new ExSection()
                                    {
                                        Id = int.TryParse(reader["Id"].ToString(), out var id) ? id : -1,
                                        ObjectID = int.TryParse(reader["ObjectId"].ToString(), out var oId) ? oId : -1,
                                        ObjectNumber = reader["ObjectNumber"].ToString(),
                                        Number = int.TryParse(reader["Number"].ToString(), out var number) ? number : -1,
                                        Name = reader["Name"].ToString()
                                    };
                                    // Rows with -1 fields are kept, so consumers must handle
                                    // sections whose parent object cannot be resolved.
                                    listSection.Add(data);
                                }
                                catch
                                {
                                    continue;
                                }
                            }
                            reader.Close();
                        }
                    }
                    else
                    {
                        // Null marks a connection that was not opened; an empty table gives an
                        // empty list.
                        listSection = null;
                    }
                }

                return listSection;
            }
            catch (Exception ex)
            {
                Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs(ex.Message, ex.StackTrace)));

                return null;
            }
        }
        /// <summary>
        /// Same mapping as GetSections, restricted to sections whose object number equals the
        /// argument, with at most 50 rows.
        /// </summary>
        private List<ExSection> GetExSections(string number)
        {
            try
            {
                var listSection = new List<ExSection>();

                using (var connection = PrepairConnection())
                {
                    if (connection.State == System.Data.ConnectionState.Open)
                    {
                        using (var command = new OleDbCommand(SelectExSection, connection))
                        {
                            // The object number is bound as a string parameter.
                            command.Parameters.AddWithValue("@Number", number);
                            using (var reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    try
                                    {
                                        var data = new ExSection()
                                        {
                                            Id = int.TryParse(reader["Id"].ToString(), out var id) ? id : -1,
                                            ObjectID = int.TryParse(reader["ObjectId"].ToString(), out var oId) ? oId : -1,
                                            ObjectNumber = reader["ObjectNumber"].ToString(),
                                            Number = int.TryParse(reader["Number"].ToString(), out var sectionNumber) ? sectionNumber : -1,
                                            Name = reader["Name"].ToString()
                                        };
                                        listSection.Add(data);
                                    }
                                    catch
                                    {
                                        continue;
                                    }
                                }
                                reader.Close();
                            }
                        }
                    }
                    else
                    {
                        // Null marks a connection that was not opened; an object with no sections
                        // gives an empty list.
                        listSection = null;
                    }
                }

                return listSection;
            }
            catch (Exception ex)
            {
                Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs(ex.Message, ex.StackTrace)));

                return null;
            }
        }

        /// <summary>
        /// Reads zone sensors. Id and ObjectId use int.Parse, so a non-numeric value drops the row
        /// through the catch instead of becoming -1. The zone's own Number stays as unchecked text.
        /// </summary>
        private List<ExZone> GetZones()
        {
            try
            {
                var listZone = new List<ExZone>();

                using (var connection = PrepairConnection())
                {
                    if (connection.State == System.Data.ConnectionState.Open)
                    {
                        using (var command = new OleDbCommand(SelectZone, connection))
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                try
                                {
                                    var data = new ExZone()
                                    {
                                        Id = int.Parse(reader["Id"].ToString()),
                                        ObjectID = int.Parse(reader["ObjectId"].ToString()),
                                        ObjectNumber = reader["ObjectNumber"].ToString(),
                                        Number = reader["Number"].ToString(),
                                        Name = reader["Name"].ToString()
                                    };

                                    // All three must be positive. For example, Id 3 with ObjectId
                                    // 7 and ObjectNumber "4" is kept, ObjectNumber "0" drops it,
                                    // and an ObjectNumber that is not numeric throws into the
                                    // catch below.
                                    if (data.Id > 0 && data.ObjectID > 0 && int.Parse(data.ObjectNumber) > 0)
                                    {
                                        listZone.Add(data);
                                    }
                                }
                                catch
                                {
                                    continue;
                                }
                            }
                            reader.Close();
                        }
                    }
                    else
                    {
                        // Null marks a connection that was not opened, as in the other readers.
                        listZone = null;
                    }
                }

                return listZone;
            }
            catch (Exception ex)
            {
                Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs(ex.Message, ex.StackTrace)));

                return null;
            }
        }
        /// <summary>
        /// Same mapping and filter as GetZones, restricted to zones whose Number equals the
        /// argument, with at most 50 rows.
        /// </summary>
        private List<ExZone> GetExZones(string number)
        {
            try
            {
                var listZone = new List<ExZone>();

                using (var connection = PrepairConnection())
                {
                    if (connection.State == System.Data.ConnectionState.Open)
                    {
                        using (var command = new OleDbCommand(SelectExZone, connection))
                        {
                            // The number is bound as a string parameter and matched against the
                            // zone Number column.
                            command.Parameters.AddWithValue("@Number", number);
                            using (var reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    try
                                    {
                                        var data = new ExZone()
                                        {
                                            Id = int.Parse(reader["Id"].ToString()),
                                            ObjectID = int.Parse(reader["ObjectId"].ToString()),
                                            ObjectNumber = reader["ObjectNumber"].ToString(),
                                            Number = reader["Number"].ToString(),
                                            Name = reader["Name"].ToString()
                                        };

                                        // Same check as GetZones, so a zone whose owning object
                                        // has a zero or non-numeric number is dropped.
                                        if (data.Id > 0 && data.ObjectID > 0 && int.Parse(data.ObjectNumber) > 0)
                                        {
                                            listZone.Add(data);
                                        }
                                    }
                                    catch
                                    {
                                        continue;
                                    }
                                }
                                reader.Close();
                            }
                        }
                    }
                    else
                    {
                        listZone = null;
                    }
                }

                return listZone;
            }
            catch (Exception ex)
            {
                Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs(ex.Message, ex.StackTrace)));

                return null;
            }
        }

        /// <summary>
        /// Reads Items rows as users linked to an object by ObjectID only. ObjectNumber is not
        /// filled here because the query does not return it. Rows without positive Id and ObjectID
        /// values are dropped.
        /// </summary>
        private List<ExUser> GetUsers()
        {
            try
            {
                var listUser = new List<ExUser>();

                using (var connection = PrepairConnection())
                {
                    if (connection.State == System.Data.ConnectionState.Open)
                    {
                        using (var command = new OleDbCommand(SelectUser, connection))
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                try
                                {
                                    // A non-numeric Id or ObjectId drops the whole row through the
                                    // catch below.
                                    var data = new ExUser()
                                    {
                                        Id = int.Parse(reader["Id"].ToString()),
                                        ObjectID = int.Parse(reader["ObjectId"].ToString()),
                                        Name = reader["Name"].ToString(),
                                    };

                                    // A zero or negative ObjectID means the user is not tied to a
                                    // Base row, so the row is skipped.
                                    if (data.Id > 0 && data.ObjectID > 0)
                                    {
                                        listUser.Add(data);
                                    }
                                }
                                catch
                                {
                                    continue;
                                }
                            }
                            reader.Close();
                        }
                    }
                    else
                    {
                        // Null marks a connection that was not opened; an empty Items table gives
                        // an empty list.
                        listUser = null;
                    }
                }

                return listUser;
            }
            catch (Exception ex)
            {
                Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs(ex.Message, ex.StackTrace)));

                return null;
            }
        }
        /// <summary>
        /// Reads the users of the object with the given number. The subquery resolves the number to
        /// a Base Id inside the database.
        /// </summary>
        private List<ExUser> GetExUsers(string number)
        {
            try
            {
                var listUser = new List<ExUser>();

                using (var connection = PrepairConnection())
                {
                    if (connection.State == System.Data.ConnectionState.Open)
                    {
                        using (var command = new OleDbCommand(SelectExUser, connection))
                        {
                            command.Parameters.AddWithValue("@Number", number);
                            using (var reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    try
                                    {
                                        // ObjectNumber is copied from the argument, because the
                                        // query returns only the object's Id.
                                        var data = new ExUser()
                                        {
                                            Id = int.Parse(reader["Id"].ToString()),
                                            ObjectID = int.Parse(reader["ObjectId"].ToString()),
                                            ObjectNumber = number,
                                            Name = reader["Name"].ToString(),
                                        };

                                        // The same positivity check as GetUsers.
                                        if (data.Id > 0 && data.ObjectID > 0)
                                        {
                                            listUser.Add(data);
                                        }
                                    }
                                    catch
                                    {
                                        continue;
                                    }
                                }
                                reader.Close();
                            }
                        }
                    }
                    else
                    {
                        // Null marks a connection that was not opened; an object with no users
                        // gives an empty list.
                        listUser = null;
                    }
                }

                return listUser;
            }
            catch (Exception ex)
            {
                Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs(ex.Message, ex.StackTrace)));

                return null;
            }
        }

        /// <inheritdoc cref="IDataImporter.ImportAll"/>
        public ImportResult ImportAll()
        {
            // The start is taken as a full timestamp, so the elapsed Time stays right past
            // midnight.
            DateTime start = DateTime.Now;

            try
            {
                // The readers run one after another, and each opens its own connection. When the
                // file cannot be opened, each reader raises its own error event before the null
                // check below.
                var lo = GetObjects();
                var ls = GetSections();
                var lz = GetZones();
                var lu = GetUsers();

                // A null list fails the whole import, while an empty list is accepted as a valid
                // result.
                if(lo == null || ls == null || lz == null || lu == null)
                {
                    // A general error event is raised on top of any events the readers already
                    // raised.
                    Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs("Get List Error", "")));

                    return new ImportResult()
                    {
                        Time = DateTime.Now - start,
                        Success = false,
                        ErrorText = "Error.Service.NotFound"
                    };
                }
                // Keys are not read from this source, so ListKey is an empty list.
                return new ImportResult()
                {
                    Success = true,
                    Data = new DataExCollection()
                    {
                        ListObject = lo,
                        ListSection = ls,
                        ListZone = lz,
                        ListKey = new List<ExKey>(),
                        ListUser = lu
                    }
                };
            }
            catch (Exception ex)
            {
                // The readers catch their own exceptions, so this handles anything thrown
                // elsewhere in the method. It returns the same failure result as the null-list
                // case.
                Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs(ex.Message, ex.StackTrace)));

                return new ImportResult()
                {
                    Time = DateTime.Now - start,
                    Success = false,
                    ErrorText = "Error.Service.NotFound"
                };
            }
        }

        /// <inheritdoc cref="IDataImporter.SetDatabase(string)"/>
        public IDataImporter SetDatabase(string value)
        {
            // The value is ignored because the file path alone locates the data; returning this
            // keeps chained setter calls working.
            return this;
        }

        /// <inheritdoc cref="IDataImporter.SetFile(string)"/>
        public IDataImporter SetFile(string value)
        {
            // Every reader builds a new connection string, so a new path takes effect on the next
            // query without reopening anything.
            _filePath = value;

            return this;
        }

        /// <inheritdoc cref="IDataImporter.SetLogin(string)"/>
        public IDataImporter SetLogin(string value)
        {
            // Ignored: the connection string has no user name.
            return this;
        }

        /// <inheritdoc cref="IDataImporter.SetPassword(string)"/>
        public IDataImporter SetPassword(string value)
        {
            // Ignored: the connection string has no password.
            return this;
        }

        /// <inheritdoc cref="IDataImporter.SetPort(int)"/>
        public IDataImporter SetPort(int value)
        {
            // Ignored: a file-based source has no port.
            return this;
        }

        /// <inheritdoc cref="IDataImporter.SetServer(string)"/>
        public IDataImporter SetServer(string value)
        {
            // Ignored: a file-based source has no server.
            return this;
        }

        /// <inheritdoc cref="IDataImporter.TestConnection"/>
        public bool TestConnection()
        {
            // Going through PrepairConnection means a failed test also raises OnErrorImport before
            // false is returned.
            var connection = PrepairConnection();
            var result = connection.State == System.Data.ConnectionState.Open;
            // The connection is closed whether or not it opened, so the test holds no connection
            // open afterward.
            connection.Close();

            return result;
        }
    }
}
