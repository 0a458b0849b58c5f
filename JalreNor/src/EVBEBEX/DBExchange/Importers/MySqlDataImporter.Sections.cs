using EVBEBEX.DBExchange.Data;
using System;
using System.Collections.Generic;
using EVBEBEX.DBExchange.Arguments;
using System.Data;
using System.Threading.Tasks;
using MySql.Data.MySqlClient;

namespace EVBEBEX.DBExchange.Importers
{
    public partial class MySqlDataImporter    
    {
        /// <summary>
        /// Reads every section together with the site it belongs to. The inner joins leave out
        /// rooms that have no zone row and rooms whose site is missing.
        /// </summary>
        private List<ExSection> GetSections()
        {
            // Connection or query errors are caught here and return null. Errors in a single row
            // are handled by the inner catch instead.
            try
            {
                var Result = new List<ExSection>();
                using (var connect = GetConnection())
                {
                    if (connect.State == ConnectionState.Open)
                    {
                        // A section's id is the RoomsZone row id, and its number is that row's
                        // zone value.
                        using (var command = new MySqlCommand("SELECT RoomsZone.idRoomsZone AS idSection, RoomsZone.Zone AS Number, rooms.Caption AS Name, objects.idObjects AS idObject, objects.idCompanyStructure AS ContractNumber FROM rooms INNER JOIN RoomsZone ON rooms.idRooms = RoomsZone.idRooms INNER JOIN objects ON rooms.idObjects = objects.idObjects", connect))
                        {
                            // Every returned row is checked on its own. Duplicate section numbers
                            // within a site are not removed.
                            using (var reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    try
                                    {
                                        // The zone value must parse as an int. A non-numeric zone
                                        // makes int.Parse throw, and the inner catch drops the
                                        // row.
                                        var row = new ExSection
                                        {
                                            Id = int.Parse(reader["idSection"].ToString()),
                                            ObjectID = int.Parse(reader["idObject"].ToString()),
                                            ObjectNumber = reader["idObject"].ToString(),
                                            Number = int.Parse(reader["Number"].ToString()),
                                            Name = reader["Name"].ToString()
                                        };
                                        // A section is kept only if its number is from 1 to 99 and
                                        // its name is not blank. For example number 0 or 100, or
                                        // an empty room caption, drops the row.
                                        if (row.Id > 0 && row.ObjectID > 0 && int.Parse(row.ObjectNumber) > 0 && row.Number >= 1 && row.Number <= 99 && !string.IsNullOrWhiteSpace(row.Name))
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
                        // Null rather than an empty list lets ImportAll treat a closed connection
                        // as a failure.
                        Result = null;
                    }
                }
                return Result;
            }
            catch (Exception e)
            {
                _ = Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs(e.Message, e.StackTrace)));
                return null;
            }
        }

        /// <summary>
        /// Single-site version of GetSections with the same filters. An empty list means the site
        /// has no valid sections.
        /// </summary>
        private List<ExSection> GetSection(string number)
        {
            try
            {
                var Result = new List<ExSection>();
                using (var connect = GetConnection())
                {
                    if (connect.State == ConnectionState.Open)
                    {
                        // This is the GetSections query with a site filter added. Keep the two
                        // queries and their column aliases in step.
                        using (var command = new MySqlCommand("SELECT RoomsZone.idRoomsZone AS idSection, RoomsZone.Zone AS Number, rooms.Caption AS Name, objects.idObjects AS idObject, objects.idCompanyStructure AS ContractNumber FROM rooms INNER JOIN RoomsZone ON rooms.idRooms = RoomsZone.idRooms INNER JOIN objects ON rooms.idObjects = objects.idObjects WHERE objects.idObjects = @necessary;", connect))
                        {
                            // The number is sent as a string parameter, and MySQL converts it when
                            // comparing with the id column.
                            command.Parameters.AddWithValue("necessary", number);
                            using (var reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    try
                                    {
                                        var row = new ExSection
                                        {
                                            Id = int.Parse(reader["idSection"].ToString()),
                                            ObjectID = int.Parse(reader["idObject"].ToString()),
                                            ObjectNumber = reader["idObject"].ToString(),
                                            Number = int.Parse(reader["Number"].ToString()),
                                            Name = reader["Name"].ToString()
                                        };
                                        // This filter matches GetSections, so both methods keep
                                        // the same sections. Change them together.
                                        if (row.Id > 0 && row.ObjectID > 0 && int.Parse(row.ObjectNumber) > 0 && row.Number >= 1 && row.Number <= 99 && !string.IsNullOrWhiteSpace(row.Name))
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
                        Result = null;
                    }
                }
                return Result;
            }
            catch (Exception e)
            {
                // ImportSingle does not check the section list. A failure here still gives a
                // successful result with ListSection set to null.
                _ = Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs(e.Message, e.StackTrace)));
                return null;
            }
        }
    }
}
