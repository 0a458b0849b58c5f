/*
 * Reads a Firebird database into the exchange collections: KEY_STAT rows of Type 4 to 8 form a
 * chain of sites (4), site links (5), partitions (6), partition links (7) and zones (8), and
 * USER_KEY rows become users tied to a site by KEY_PAS_N. The setters fill the connection fields
 * first, then ImportAll or ImportSingle run the queries and build each level from the dictionary
 * of the level above, so a missing level empties every level below it. Each query opens its own
 * connection. Database and parsing errors raise OnErrorImport on a thread-pool task, and the query
 * methods return null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using EVBEBEX.DBExchange.Arguments;
using EVBEBEX.DBExchange.Data;
using EVBEBEX.DBExchange.Interface;
using FirebirdSql.Data.FirebirdClient;

namespace EVBEBEX.DBExchange.Importers
{
    public class Planar16 : IDataImporter
    {
        /// <summary>
        /// Raised through Task.Factory.StartNew, so handlers run on a pool thread, possibly after
        /// the import method has already returned. Several errors from one import have no
        /// guaranteed order.
        /// </summary>
        public event EventHandler<ErrorArgs> OnErrorImport;

        /// <summary>
        /// Filled by SetServer, SetLogin, SetPassword and SetFile, and read only when
        /// GetConnectionString builds a connection. Each field stays empty until its setter is
        /// called.
        /// </summary>
        private string servr = string.Empty, usr = string.Empty, pass = string.Empty, databse = string.Empty;

        public ImportResult ImportAll()
        {
            // Time is measured only for the failure results; the success result below leaves Time
            // unset.
            var start = DateTime.Now;
            try
            {
                // KEY_STAT is read once, and the same table is scanned by all three level builders
                // below.
                var tTables = GetTables();
                var people = GetPeople();

                // Sites must be built first because sectors keep only rows that reach a site key,
                // and users keep only rows whose KEY_PAS_N is a site key.
                var objects = AvailableObjects(tTables);
                var sectors = AvailableSectors(tTables, objects);
                var zones = AvailableZones(tTables, sectors);
                var users = GetUsers(people, objects);

                // A null table from GetTables gives empty dictionaries at every level, so a failed
                // query also ends here and reports the generic error.
                if (objects.Count == 0 || sectors.Count == 0 || zones.Count == 0)
                {
                    _ = Task.Factory.StartNew(() => { OnErrorImport?.Invoke(this, new ErrorArgs($"Записи таблиц не получены", "")); });
                    return new ImportResult { Success = false, Time = DateTime.Now - start, ErrorText = "Ошибка импорта данных." };
                }

                return new ImportResult
                {
                    Success = true,
                    Data = new DataExCollection
                    {
                        ListObject = objects.Select(c => c.Value).ToList(),
                        ListSection = sectors.Select(c => c.Value).ToList(),
                        ListZone = zones.Select(c => c.Value).ToList(),
                        ListKey = new List<ExKey>(),
                        ListUser = users
                    }
                };
            }
            catch (Exception ex)
            {
                // An exception from any step lands here, for example a duplicate KEY_IDN in
                // AvailableSectors or a KEY_REG_N that is not a short in GetUsers, so one bad row
                // fails the whole import.
                _ = Task.Factory.StartNew(() => { OnErrorImport?.Invoke(this, new ErrorArgs(ex.Message, ex.StackTrace)); });

                return new ImportResult { Success = false, Time = DateTime.Now - start, ErrorText = "Ошибка импорта данных." };
            }
        }

        ///<summary>
        ///Импорт объекта по номеру
        ///</summary>
        ///<param name="number">Номер объекта</param>
        public ImportResult ImportSingle(string number)
        {
            var start = DateTime.Now;
            try
            {
                var tPBuf = GetTables();
                // The number is matched against the id read from each site's Note bytes, not
                // against KEY_IDN.
                var odj = AvailableObjectsByNumber(tPBuf, number);

                // Fails when no site matched. AvailableObjectsByNumber returns after its first
                // match, so it can never yield more than one site.
                if (odj.Count != 1)
                {
                    _ = Task.Factory.StartNew(() => { OnErrorImport?.Invoke(this, new ErrorArgs($"Записи таблиц не получены", "")); });
                    return new ImportResult() { Success = false, Time = DateTime.Now - start, ErrorText = "Ошибка импорта данных." };
                }

                var secs = AvailableSectors(tPBuf, odj);
                var zones = AvailableZones(tPBuf, secs);

                var firstObj = odj.First();
                // The key of the only entry is the site's KEY_IDN, which is the value USER_KEY
                // rows carry in KEY_PAS_N. Only that site's users are fetched instead of the whole
                // table.
                var user = GetMaskEmployee(firstObj.Key);
                var users = GetUsers(user, odj);

                // Unlike ImportAll, zones are not required here, so a site with partitions but no
                // zones still imports successfully.
                if (odj.Count == 0 || secs.Count == 0)
                {
                    _ = Task.Factory.StartNew(() => { OnErrorImport?.Invoke(this, new ErrorArgs($"Записи таблиц не получены", "")); });
                    return new ImportResult() { Success = false, Time = DateTime.Now - start, ErrorText = "Ошибка импорта данных." };
                }

                return new ImportResult
                {
                    Success = true,
                    Data = new DataExCollection
                    {
                        ListObject = odj.Select(c => c.Value).ToList(),
                        ListSection = secs.Select(c => c.Value).ToList(),
                        ListZone = zones.Select(c => c.Value).ToList(),
                        ListKey = new List<ExKey>(),
                        ListUser = users
                    }
                };
            }
            catch (Exception ex)
            {
                _ = Task.Factory.StartNew(() => { OnErrorImport?.Invoke(this, new ErrorArgs(ex.Message, ex.StackTrace)); });

                return new ImportResult { Success = false, Time = DateTime.Now - start, ErrorText = "Ошибка импорта данных." };
            }
        }

        public IDataImporter SetDatabase(string value)
        {
            return this;
        }

        public IDataImporter SetFile(string value)
        {
            databse = value;
            return this;
        }

        public IDataImporter SetLogin(string value)
        {
            usr = value;
            return this;
        }

        public IDataImporter SetPassword(string value)
        {
            pass = value;
            return this;
        }

        public IDataImporter SetPort(int value)
        {
            return this;
        }

        public IDataImporter SetServer(string value)
        {
            servr = value;
            return this;
        }

        public bool TestConnection()
        {
            var conn = GetSqlConnection();

            // The state is read straight after the open attempt in GetSqlConnection. A failed open
            // has already been reported through OnErrorImport and leaves the state closed.
            var opened = conn.State == System.Data.ConnectionState.Open;
            _ = Task.Run(() => conn.Close());

            return opened;
        }

        private string GetConnectionString()
        {
            var builder = new StringBuilder();
            // Values are appended unescaped. For example, server "host", login "u", password "p"
            // and file "db.fdb" give "datasource=host;Username=u;Password=p;initial
            // catalog=db.fdb".
            builder.Append("datasource=");
            builder.Append(servr);
            builder.Append(";Username=");
            builder.Append(usr);
            builder.Append(";Password=");
            builder.Append(pass);
            builder.Append(";initial catalog=");
            builder.Append(databse);
            return builder.ToString();
        }

        /// <summary>
        /// Never throws on a failed open. The error is reported and the unopened connection is
        /// returned, so callers either check State or let their own query fail inside their own
        /// catch.
        /// </summary>
        private FbConnection GetSqlConnection()
        {
            var conn = new FbConnection(GetConnectionString());
            try
            {
                conn.Open();
            }
            catch (Exception ex)
            {
                _ = Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs(ex.Message, ex.StackTrace)));
            }

            return conn;
        }

        /// <summary>
        /// Returns the single table filled from KEY_STAT. If the DataSet holds any other number of
        /// tables, or the query throws, it returns null, which the level builders treat as no rows.
        /// </summary>
        private DataTable GetTables()
        {
            using (var con = GetSqlConnection())
            {
                try
                {
                    string query = $@"select * from KEY_STAT";

                    using (FbCommand cmd = new FbCommand(query, con))
                    {
                        var da = new FbDataAdapter(cmd);
                        var ds = new DataSet();

                        da.Fill(ds);

                        if (ds.Tables.Count == 1)
                            return ds.Tables[0];
                    }
                }
                catch (Exception ex)
                {
                    _ = Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs(ex.Message, ex.StackTrace)));
                }
            }

            return null;
        }

        private DataTable GetPeople()
        {
            using (var con = GetSqlConnection())
            {
                try
                {
                    string query = $@"select * from USER_KEY";

                    using (FbCommand cmd = new FbCommand(query, con))
                    {
                        var da = new FbDataAdapter(cmd);
                        var ds = new DataSet();

                        da.Fill(ds);

                        if (ds.Tables.Count == 1)
                        {
                            return ds.Tables[0];
                        }
                    }
                }
                catch (Exception ex)
                {
                    _ = Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs(ex.Message, ex.StackTrace)));
                }
            }

            return null;
        }

        private DataTable GetMaskEmployee(int prop)
        {
            using (var con = GetSqlConnection())
            {
                try
                {
                    string query = $@"select * from USER_KEY where KEY_PAS_N = @key";

                    using (FbCommand cmd = new FbCommand(query, con))
                    {
                        cmd.Parameters.AddWithValue("@key", prop);

                        var da = new FbDataAdapter(cmd);
                        var ds = new DataSet();

                        da.Fill(ds);

                        if (ds.Tables.Count == 1)
                        {
                            return ds.Tables[0];
                        }
                    }
                }
                catch (Exception ex)
                {
                    _ = Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs(ex.Message, ex.StackTrace)));
                }
            }

            return null;
        }

        /// <summary>
        /// Builds sites from Type 4 rows only, keyed by KEY_IDN. Types 5 to 8 pass the range check
        /// but add nothing here.
        /// </summary>
        private Dictionary<int, ExObject> AvailableObjects(DataTable table)
        {
            var objects = new Dictionary<int, ExObject>();

            if (table != null)
            {
                foreach (DataRow row in table.Rows)
                {
                    short internalZoneNumber;
                    var trueZoneType = row["Type"];
                    if (trueZoneType is short)
                    {
                        internalZoneNumber = (short)trueZoneType;
                        if (internalZoneNumber >= 4 && internalZoneNumber <= 8)
                        {
                            // A row with a non-int KEY_IDN, or a KEY_IDN already added, throws
                            // inside this block and is silently skipped, so the first row with a
                            // given id wins.
                            try
                            {
                                if (internalZoneNumber == 4)
                                {
                                    var passId = (int)row["KEY_IDN"];

                                    var FIO = row["Name"].ToString();

                                    // A null or non-binary Note becomes an empty array, so the
                                    // BinaryFieldReader calls always receive a non-null buffer.
                                    var personData = row["Note"] as byte[] ?? new byte[0];

                                    string fullName = BinaryFieldReader.DevicePeopleFullName(personData);
                                    string street = BinaryFieldReader.DevicePeopleStreet(personData);
                                    string town = BinaryFieldReader.DevicePeopleTown(personData);
                                    string state = BinaryFieldReader.DevicePeopleState(personData);
                                    string misc = BinaryFieldReader.DevicePeopleMisc(personData);
                                    int peopleId = BinaryFieldReader.DevicePeopleId(personData);

                                    // Adds joins the fields with single spaces and trims only the
                                    // ends. For example, town "A", state "" , id 12 and misc ""
                                    // give "A  12", with the inner double space kept.
                                    var obj = new ExObject
                                    {
                                        Id = passId,
                                        Number = peopleId.ToString(),
                                        Name = FIO,
                                        City = fullName,
                                        Region = street,
                                        Adds = (town + " " + state + " " + peopleId.ToString() + " " + misc).Trim()
                                    };

                                    objects.Add(passId, obj);
                                }
                            }
                            catch { }
                        }
                    }
                }
            }

            return objects;
        }

        /// <summary>
        /// Applies the same row filter and field mapping as AvailableObjects but keeps only the
        /// site whose decoded id matches numb. It stops at the first match.
        /// </summary>
        private Dictionary<int, ExObject> AvailableObjectsByNumber(DataTable table, string numb)
        {
            var objects = new Dictionary<int, ExObject>();

            if (table != null)
            {
                foreach (DataRow row in table.Rows)
                {
                    short internalZoneNumber;
                    var trueZoneType = row["Type"];
                    if (trueZoneType is short)
                    {
                        internalZoneNumber = (short)trueZoneType;
                        if (internalZoneNumber >= 4 && internalZoneNumber <= 8)
                        {
                            try
                            {
                                if (internalZoneNumber == 4)
                                {
                                    var passId = (int)row["KEY_IDN"];

                                    var FIO = row["Name"].ToString();

                                    var personData = row["Note"] as byte[] ?? new byte[0];

                                    string fullName = BinaryFieldReader.DevicePeopleFullName(personData);
                                    string street = BinaryFieldReader.DevicePeopleStreet(personData);
                                    string town = BinaryFieldReader.DevicePeopleTown(personData);
                                    string state = BinaryFieldReader.DevicePeopleState(personData);
                                    string misc = BinaryFieldReader.DevicePeopleMisc(personData);
                                    int peopleId = BinaryFieldReader.DevicePeopleId(personData);

                                    // The match is an exact string comparison of the decimal id,
                                    // so "012" does not match 12. A null numb throws inside the
                                    // try on every row and yields an empty result.
                                    if (numb.Equals(peopleId.ToString()))
                                    {
                                        var obj = new ExObject
                                        {
                                            Id = passId,
                                            Number = peopleId.ToString(),
                                            Name = FIO,
                                            City = fullName,
                                            Region = street,
                                            Adds = (town + " " + state + " " + peopleId.ToString() + " " + misc).Trim()
                                        };

                                        objects.Add(passId, obj);

                                        return objects;
                                    }
                                }
                            }
                            catch { }
                        }
                    }
                }
            }

            return objects;
        }

        /// <summary>
        /// Returns partitions keyed by their own KEY_IDN, each carrying the id and number of the
        /// site reached through its type 5 link row.
        /// </summary>
        private Dictionary<int, ExSection> AvailableSectors(DataTable table, Dictionary<int, ExObject> objects)
        {
            var sectorsByNumber = new Dictionary<int, int>();
            var sectors = new Dictionary<int, ExSection>();

            // Partitions link to sites through type 5 rows: a type 5 row maps its own KEY_IDN to
            // the site id in Down. A type 6 row is a partition whose Down points at a type 5
            // KEY_IDN. The rows are taken in order of their type, so every type 5 row is mapped
            // before the type 6 rows that point at it.
            if (table != null && objects.Count > 0)
            {
                // Rows whose Type is not a short sort as 0, which puts them first, and the check
                // below then skips them.
                foreach (DataRow row in table.Rows.Cast<DataRow>().OrderBy(r => r["Type"] is short type ? type : 0))
                {
                    short internalZoneNumber;
                    var trueZoneType = row["Type"];
                    if (!(trueZoneType is short))
                        continue;
                    internalZoneNumber = (short)trueZoneType;
                    if (internalZoneNumber < 4 || internalZoneNumber > 8)
                        continue;

                    switch (internalZoneNumber)
                    {
                        case 5:
                            var tempIn = row["Down"];
                            if (!(tempIn is int))
                                continue;
                            int linkedSector = (int)tempIn;
                            if (objects.Keys.Contains(linkedSector))
                                sectorsByNumber.Add((int)row["KEY_IDN"], linkedSector);
                            break;

                        case 6:
                            tempIn = row["Down"];
                            if (!(tempIn is int))
                                continue;
                            linkedSector = (int)tempIn;
                            // A partition whose Down does not name a mapped type 5 row, or names
                            // one whose site was not imported, is dropped. In ImportSingle this
                            // restricts partitions to the chosen site.
                            if (!sectorsByNumber.ContainsKey(linkedSector))
                                continue;
                            var sectorId = (int)row["KEY_IDN"];
                            var sectorName = row["Name"].ToString();
                            var sectorNumber = BinaryFieldReader.SecorNumber(row["Note"] as byte[]);
                            // The lookup always succeeds because of the check above, so obj is the
                            // site that the type 5 row points to.
                            var obj = sectorsByNumber.TryGetValue(linkedSector, out int p) ? objects[p] : null;

                            var sector = new ExSection
                            {
                                Id = sectorId,
                                ObjectID = obj?.Id ?? -1,
                                ObjectNumber = obj?.Number ?? string.Empty,
                                Name = sectorName,
                                Number = sectorNumber
                            };
                            sectors.Add(sectorId, sector);
                            break;
                    }
                }

                return sectors;
            }

            return sectors;
        }

        /// <summary>
        /// Uses the same two-step link as AvailableSectors: a type 7 row maps its KEY_IDN to a
        /// partition id in Down, and a type 8 zone's Down names that type 7 KEY_IDN.
        /// </summary>
        private Dictionary<int, ExZone> AvailableZones(DataTable table, Dictionary<int, ExSection> sections)
        {
            var zonesByNumber = new Dictionary<int, int>();
            var zones = new Dictionary<int, ExZone>();

            if (table != null && sections.Count > 0)
            {
                // Rows are read in table order, not sorted by Type, so a type 8 row is kept only
                // if its type 7 link row appeared earlier in the table.
                foreach (DataRow row in table.Rows)
                {
                    short internalZoneNumber;
                    var trueZoneType = row["Type"];
                    if (!(trueZoneType is short)) continue;
                    internalZoneNumber = (short)trueZoneType;
                    if (internalZoneNumber < 4 || internalZoneNumber > 8) continue;
                    // A duplicate KEY_IDN or a non-int KEY_IDN drops only the current row, unlike
                    // in AvailableSectors.
                    try
                    {
                        switch (internalZoneNumber)
                        {
                            case 7:
                                var tempIn = row["Down"];
                                if (tempIn is int vINt1)
                                {
                                    var linkedSector = vINt1;
                                    if (sections.ContainsKey(linkedSector))
                                        zonesByNumber.Add((int)row["KEY_IDN"], linkedSector);
                                }
                                break;

                            case 8:
                                tempIn = row["Down"];
                                if (tempIn is int linkedGroup && zonesByNumber.ContainsKey(linkedGroup))
                                {
                                    var zoneId = (int)row["KEY_IDN"];

                                    var zoneName = row["Name"].ToString();
                                    var zoneNumber = BinaryFieldReader.ZoneNumber(row["Note"] as byte[]);

                                    // Zones copy the site id and number from their partition, so a
                                    // zone reaches its site through two link rows without reading
                                    // the sites themselves.
                                    var obj = zonesByNumber.TryGetValue(linkedGroup, out int p) ? sections[p] : null;

                                    var zone = new ExZone
                                    {
                                        Id = zoneId,
                                        ObjectID = obj?.ObjectID ?? -1,
                                        ObjectNumber = obj?.ObjectNumber ?? string.Empty,
                                        SectionNumber = obj?.Number.ToString() ?? "Нет",
                                        Number = zoneNumber.ToString(),
                                        Name = zoneName
                                    };

                                    zones.Add(zoneId, zone);
                                }
                                break;
                        }
                    }
                    catch { }
                }

                return zones;
            }

            return zones;
        }

        /// <summary>
        /// Turns USER_KEY rows into users, keeping only rows whose int KEY_PAS_N is a key of
        /// codObjects. The 200 is only the initial capacity of the list.
        /// </summary>
        private List<ExUser> GetUsers(DataTable table, Dictionary<int, ExObject> codObjects)
        {
            var users = new List<ExUser>(200);

            if (table != null && codObjects.Count > 0)
            {
                foreach (DataRow row in table.Rows)
                {
                    var codProj = row["KEY_PAS_N"];
                    if (!(codProj is int)) continue;
                    // Id example: site 3 with KEY_REG_N 5 gives 3 << 16 = 196608, then | 5 =
                    // 196613. A KEY_REG_N of -1 becomes 65535 through the ushort cast, and a
                    // KEY_REG_N that is not a short throws out of this method.
                    var hkProg = (int)codProj;
                    if (!codObjects.ContainsKey(hkProg)) continue;

                    // The phone slots are filled by position from the split NOTE text: first
                    // mobile, then home, then work. Any missing slot becomes an empty string.
                    var props = BinaryFieldReader.SplitPhones(row["NOTE"].ToString());

                    var employee = new ExUser()
                    {
                        // The site id fills the high 16 bits and the key number the low ones, so
                        // two users share an Id only when both values match.
                        Id = hkProg << 16 | (ushort)(short)row["KEY_REG_N"],
                        ObjectID = hkProg,

                        KeyNumber = row["KEY_REG_N"].ToString(),
                        Name = BinaryFieldReader.FullName(row),

                        Adds = row["Details"].ToString().Trim(),
                        Role = row["Access"].ToString().Trim(),

                        PhoneMobile = props.Count() > 0 ? props[0] : string.Empty,
                        PhoneHome = props.Count() >= 2 ? props[1] : string.Empty,
                        PhoneWork = props.Count() >= 3 ? props[2] : string.Empty
                    };
                    // Each kept row adds one user, and no check is made for repeated Ids.
                    users.Add(employee);

                }

            }

            return users;
        }
    }
}
