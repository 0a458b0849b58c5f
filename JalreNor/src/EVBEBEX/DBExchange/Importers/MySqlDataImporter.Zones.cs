using System;
using System.Collections.Generic;
using System.Data;
using EVBEBEX.DBExchange.Arguments;
using EVBEBEX.DBExchange.Data;
using System.Threading.Tasks;
using MySql.Data.MySqlClient;

namespace EVBEBEX.DBExchange.Importers
{
    public partial class MySqlDataImporter    
    {
        /// <summary>
        /// Reads every zone along with its section and site. The inner joins through control,
        /// channels and cards keep only inputs linked to a card, and a zone linked through several
        /// control rows appears once per link.
        /// </summary>
        private List<ExZone> GetZones()
        {
            // Errors are not thrown to the caller. A null result means the connection was not open
            // or the query failed, while an empty list means no row passed the checks.
            try
            {
                var Result = new List<ExZone>();
                using (var connect = GetConnection())
                {
                    // Any connection state other than open makes the method return null without
                    // running the query.
                    if (connect.State == ConnectionState.Open)
                    {
                        // SectionNumber is the RoomsZone row id, so it matches the Id of sections,
                        // not their Number.
                        using (var command = new MySqlCommand("SELECT inputs.idInputs AS idZone, inputs.Zone AS Number, cards.Caption AS Name, RoomsZone.idRooms, RoomsZone.idRoomsZone AS SectionNumber, Rooms.Caption AS SectionName, objects.idCompanyStructure AS ContractNumber, objects.idObjects AS idObject FROM inputs INNER JOIN RoomsZone ON inputs.RoomsZone = RoomsZone.idRoomsZone INNER JOIN Rooms ON Rooms.idRooms = RoomsZone.idRooms INNER JOIN objects ON Rooms.idObjects = objects.idObjects INNER JOIN control ON RoomsZone.idRoomsZone = control.idRoomsZone INNER JOIN channels ON control.idChannel = channels.idChannels INNER JOIN cards ON channels.idCards = cards.idCards;", connect))
                        {
                            using (var reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // A row whose idZone or idObject is NULL or not a whole number
                                    // makes int.Parse throw. Only that row is dropped, and the
                                    // rest are still read.
                                    try
                                    {
                                        // Number and SectionNumber are kept as text and are not
                                        // range-checked, unlike the section number.
                                        var row = new ExZone
                                        {
                                            Id = int.Parse(reader["idZone"].ToString()),
                                            ObjectID = int.Parse(reader["idObject"].ToString()),
                                            ObjectNumber = reader["idObject"].ToString(),
                                            SectionNumber = reader["SectionNumber"].ToString(),
                                            Number = reader["Number"].ToString(),
                                            Name = reader["Name"].ToString()
                                        };
                                        // Only the ids are checked; a blank zone name or number is
                                        // still kept.
                                        if (row.Id > 0 && row.ObjectID > 0 && int.Parse(row.ObjectNumber) > 0)
                                        {
                                            // No duplicate check is made, so the same idZone is
                                            // added once per control link.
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
                        // Null here, rather than an empty list, lets the caller tell a connection
                        // that did not open apart from a source with no zones.
                        Result = null;
                    }
                }
                return Result;
            }
            catch (Exception e)
            {
                // The error event runs on the thread pool and is not awaited, so the caller may
                // see the null result before any handler has run.
                _ = Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs(e.Message, e.StackTrace)));
                return null;
            }
        }

        /// <summary>
        /// Single-site version of GetZones with the same joins and filter.
        /// </summary>
        private List<ExZone> GetZone(string number)
        {
            try
            {
                var Result = new List<ExZone>();
                using (var connect = GetConnection())
                {
                    if (connect.State == ConnectionState.Open)
                    {
                        using (var command = new MySqlCommand("SELECT inputs.idInputs AS idZone, inputs.Zone AS Number, cards.Caption AS Name, RoomsZone.idRooms, RoomsZone.idRoomsZone AS SectionNumber, Rooms.Caption AS SectionName, objects.idCompanyStructure AS ContractNumber, objects.idObjects AS idObject FROM inputs INNER JOIN RoomsZone ON inputs.RoomsZone = RoomsZone.idRoomsZone INNER JOIN Rooms ON Rooms.idRooms = RoomsZone.idRooms INNER JOIN objects ON Rooms.idObjects = objects.idObjects INNER JOIN control ON RoomsZone.idRoomsZone = control.idRoomsZone INNER JOIN channels ON control.idChannel = channels.idChannels INNER JOIN cards ON channels.idCards = cards.idCards WHERE objects.idObjects = @necessary;", connect))
                        {
                            // The site number filters on idObject, the alias of objects.idObjects.
                            command.Parameters.AddWithValue("necessary", number);
                            using (var reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    try
                                    {
                                        var row = new ExZone
                                        {
                                            Id = int.Parse(reader["idZone"].ToString()),
                                            ObjectID = int.Parse(reader["idObject"].ToString()),
                                            ObjectNumber = reader["idObject"].ToString(),
                                            SectionNumber = reader["SectionNumber"].ToString(),
                                            Number = reader["Number"].ToString(),
                                            Name = reader["Name"].ToString()
                                        };
                                        // ObjectNumber is the text of idObject, so this repeats
                                        // the ObjectID check, and a row that passed the earlier
                                        // parse cannot fail it.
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
                        // As in GetZones, null marks a connection that was not open.
                        Result = null;
                    }
                }
                return Result;
            }
            catch (Exception e)
            {
                // Errors reach the caller only through the event; the return value is null.
                _ = Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs(e.Message, e.StackTrace)));
                return null;
            }
        }
    }
}
