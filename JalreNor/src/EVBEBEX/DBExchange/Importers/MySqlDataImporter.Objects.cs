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
        /// Returns null if the connection did not open or the query failed, and a possibly empty
        /// list otherwise. Rows that fail to parse or have a non-positive id are dropped silently.
        /// </summary>
        private List<ExObject> GetObjects()
        {
            try
            {
                var Result = new List<ExObject>();
                using (var connect = GetConnection())
                {
                    // Not opened means null rather than an empty list, so ImportAll can tell a
                    // connection failure apart from an empty table.
                    if (connect.State == ConnectionState.Open)
                    {
                        using (var command = new MySqlCommand("SELECT o.idObjects AS idObject, o.idCompanyStructure ContractNumber, o.CompanyName AS ObjectName, country.Caption AS CountryName, region.Caption AS RegionName, o.City AS City2, o.Index AS Index2, o.Street AS Street2, o.Building AS Building2, o.Flat AS Flat2 FROM objects AS o LEFT OUTER JOIN country ON o.idCounrtry = country.idCountry LEFT OUTER JOIN region ON o.idRegion = region.idRegion;", connect))
                        {
                            using (var reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // Each row has its own try block, so one bad row is skipped
                                    // without ending the loop or the import.
                                    try
                                    {
                                        var row = new ExObject
                                        {
                                            Id = int.Parse(reader["idObject"].ToString()),
                                            Number = reader["idObject"].ToString(),
                                            Name = reader["ObjectName"].ToString(),
                                            City = reader["City2"].ToString(),
                                            Region = reader["RegionName"].ToString(),
                                            Adds = GetFullAddress(reader["Street2"].ToString(), reader["Building2"].ToString(), string.Empty, reader["Flat2"].ToString(), reader["Index2"].ToString())
                                        };
                                        // Id and Number come from the same column, so both tests
                                        // check the same value: for example idObject "12" passes
                                        // and "0" is dropped.
                                        if (row.Id > 0 && int.Parse(row.Number) > 0)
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
                _ = Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs(e.Message, e.StackTrace)));
                return null;
            }
        }

        /// <summary>
        /// Returns the first matching row only, or null when there is no match, the row fails the
        /// id test, or the connection did not open.
        /// </summary>
        private ExObject GetObject(string number)
        {
            try
            {
                using (var connect = GetConnection())
                {
                    if (connect.State == ConnectionState.Open)
                    {
                        using (var command = new MySqlCommand("select o.idObjects AS idObject, o.idCompanyStructure ContractNumber, o.CompanyName AS ObjectName, country.Caption AS CountryName, region.Caption AS RegionName, o.City AS City2, o.Index AS Index2, o.Street AS Street2, o.Building AS Building2, o.Flat AS Flat2 FROM objects AS o LEFT OUTER JOIN country ON o.idCounrtry = country.idCountry LEFT OUTER JOIN region ON o.idRegion = region.idRegion WHERE o.idObjects = @necessary;", connect))
                        {
                            // The site number is sent as a query parameter, not pasted into the
                            // SQL text.
                            command.Parameters.AddWithValue("necessary", number);
                            using (var reader = command.ExecuteReader())
                            {
                                if (reader.Read())
                                {
                                    // Unlike GetObjects this has no per-row catch, so a read or
                                    // parse error goes to the outer catch, raises the event, and
                                    // returns null.
                                    ExObject row = new ExObject();
                                    row.Id = int.Parse(reader["idObject"].ToString());
                                    row.Number = reader["idObject"].ToString();
                                    row.Name = reader["ObjectName"].ToString();
                                    row.City = reader["City2"].ToString();
                                    row.Region = reader["RegionName"].ToString();
                                    row.Adds = GetFullAddress(reader["Street2"].ToString(), reader["Building2"].ToString(), string.Empty, reader["Flat2"].ToString(), reader["Index2"].ToString());
                                    if (row.Id > 0 && int.Parse(row.Number) > 0)
                                    {
                                        return row;
                                    }
                                }
                            }
                        }
                    }
                    return null;
                }
            }
            catch (Exception e)
            {
                _ = Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs(e.Message, e.StackTrace)));
                return null;
            }
        }
    }
}
