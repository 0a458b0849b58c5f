/*
 * Reads card rows from a Firebird database and turns them into one exchange collection of objects,
 * sections, zones and users. Connection settings come in through the fluent setters, and each
 * query builds a new connection string from them and opens its own connection. Rows are sorted by
 * TIPOBJ. Type 4 rows become objects, type 5 and type 7 rows are only links, type 6 rows become
 * sections and type 8 rows become zones. Users are any rows whose KODDEP names a loaded object.
 * The mappers must run in the order objects, sections, zones, because each takes the dictionary
 * built by the one before it. Query failures are reported through OnErrorImport on a background
 * task and give a null table, which every mapper treats as empty.
 */
using EVBEBEX.DBExchange.Arguments;
using EVBEBEX.DBExchange.Data;
using EVBEBEX.DBExchange.Enums;
using EVBEBEX.DBExchange.Interface;
using FirebirdSql.Data.FirebirdClient;
using Serilog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace EVBEBEX.DBExchange.Importers
{
     
    /// <summary>
    /// Importer for the IDataImporter interface. Configure it first with SetServer, SetFile,
    /// SetLogin and SetPassword, then call ImportAll or ImportSingle. No result is cached between
    /// calls.
    /// </summary>
    public class Planar16 : IDataImporter
    {
        #region Events
        /// <summary>
        /// Событие с аргументом, в котором хранится текст и подробная ошибка
        /// </summary>
        public event EventHandler<ErrorArgs> OnErrorImport;
        #endregion

        #region Переменные
        /// <summary>
        /// Connection settings shared by the setters and ToStringInjection. They are read again on
        /// every new connection, so a change takes effect on the next query.
        /// </summary>
        private string Server;
        private string Database;
        private string Login;
        private string Password;
        #endregion

        #region Конструктор
        /// <summary>
        /// Unset settings stay empty. For example, with no SetServer call the connection string
        /// holds "Server = " with no value.
        /// </summary>
        public Planar16()
        {
            Server = string.Empty;
            Login = string.Empty;
            Password = string.Empty;
            Database = string.Empty;
        }
        #endregion

        #region Импорт данных
        /// <summary>
        /// Синхронизация всех записей
        /// </summary>
        public ImportResult ImportAll()
        {
            // The full date and time is taken, so an import that runs past midnight still gets
            // its real duration.
            var startTime = DateTime.Now;

            // Query errors are caught inside the Get* query methods. Only exceptions that the
            // mappers let through reach the catch below, for example a duplicate KOD in
            // GetUchastkiy or a non-int KOD in GetArmors.
            try
            {
                //ПОЛУЧАЕМ ДАННЫЕ В ТАБЛИЦЕ ИЗ ПЛАНАР 
                var planarCards = GetPlanarCards();
                // The query text is the same as in GetPlanarCards, so this runs the same SELECT
                // again over a second connection.
                var planarUsers = GetPlanarObject();

                //РАЗДЕЛЯЕМ ДАННЫЕ ПЛАНАР НЕ В ТАБЛИЦУ, А В НУЖНЫЕ ОБЬЕКТЫ
                Dictionary<int, ExObject> impotVedomstva = GetVedomstva(planarCards);

                //РАЗДЕЛЯЕМ ДАННЫЕ ПЛАНАР НЕ В ТАБЛИЦУ, А В НУЖНЫЕ ОБЬЕКТЫ
                Dictionary<int, ExSection> impotUchastkiy = GetUchastkiy(planarCards, impotVedomstva);

                //РАЗДЕЛЯЕМ ДАННЫЕ ПЛАНАР НЕ В ТАБЛИЦУ, А В НУЖНЫЕ ОБЬЕКТЫ
                Dictionary<int, ExZone> impotZones = GetZones(planarCards, impotUchastkiy);

                //РАЗДЕЛЯЕМ ДАННЫЕ ПЛАНАР НЕ В ТАБЛИЦУ, А В НУЖНЫЕ ОБЬЕКТЫ
                List<ExUser> importUsers = GetArmors(planarUsers, impotVedomstva);

                // Users do not count toward success. An import with objects, sections and zones
                // but no matching user rows still succeeds with an empty ListUser.
                if (impotVedomstva.Count > 0 && impotUchastkiy.Count > 0 && impotZones.Count > 0)
                {
                    //СОЗДАЁМ ОБЪЕКТ ИМПОРТА РЕЗУЛЬТАТА
                    var result = new ImportResult();

                    //ОТМЕЧАЕМ ЧТО ИМПОРТ ПРОШЁЛ УСПЕШНО
                    result.Success = true;

                    //СВЯЗЫВАЕМ В ОДИН ОБЪЕКТ ТИПА DataExCollection
                    result.Data = new DataExCollection()
                    {
                        ListObject = impotVedomstva.Select(e => e.Value).ToList(),
                        ListSection = impotUchastkiy.Select(e => e.Value).ToList(),
                        ListZone = impotZones.Select(e => e.Value).ToList(),
                        ListKey = new List<ExKey>(),
                        ListUser = importUsers
                    };
                    return result;
                }

                // Reached when any one of the three dictionaries is empty, including when a query
                // failed and gave a null table. The event carries a fixed marker text and empty
                // details, and the import does not wait for the handler.
                Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs("!!! DEBUG LOG !!! 1111", "")));
                //СОЗДАЁМ ОБЪЕКТ ИМПОРТА РЕЗУЛЬТАТА
                var result1 = new ImportResult();

                //ПИШЕМ СКОЛЬКО ПРОЙШЛО ВРЕМЯ С НАЧАЛА ИМПОРТА
                // Time is only filled on the failure paths. Results that succeed keep the default
                // value.
                result1.Time = DateTime.Now - startTime;

                // ErrorText is the same generic message on every failure path. The detailed cause,
                // if any, goes out only through OnErrorImport.
                result1.Success = false;

                //СОДЕРЖИМОЕ ОШИБКИ ДЛЯ JSON
                result1.ErrorText = "Ошибка при получении данных";
                return result1;

            }
            catch (Exception ex)
            {
                // Handlers get the exception message and stack trace on a thread-pool task. The
                // returned result holds only the generic text and the elapsed time.
                Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs(ex.Message, ex.StackTrace)));
                //СОЗДАЁМ ОБЪЕКТ ИМПОРТА РЕЗУЛЬТАТА
                var result = new ImportResult();

                //ПИШЕМ СКОЛЬКО ПРОЙШЛО ВРЕМЯ С НАЧАЛА ИМПОРТА
                var time = DateTime.Now - startTime;
                result.Time = time;

                result.Success = false;

                //СОДЕРЖИМОЕ ОШИБКИ ДЛЯ JSON
                result.ErrorText = "Ошибка при получении данных";
                return result;

            }
        }

        /// <summary>
        /// Синхронизация по одной записи объекта
        /// </summary>
        public ImportResult ImportSingle(string number)
        {
            // Same duration measure as ImportAll.
            var startTime = DateTime.Now;

            try
            { //ПОЛУЧАЕМ ДАННЫЕ В ТАБЛИЦЕ ИЗ ПЛАНАР 
                // Even a single import loads the whole card table. The filtering by number happens
                // in memory in GetVedomstva.
                var planarCards = GetPlanarCards();

                //РАЗДЕЛЯЕМ ДАННЫЕ ПЛАНАР НЕ В ТАБЛИЦУ, А В НУЖНЫЕ ОБЬЕКТЫ
                Dictionary<int, ExObject> impotObjects = GetVedomstva(planarCards, number);

                // GetVedomstva with a number returns after its first match, so the count here is 0
                // or 1. This branch means no type 4 row had that number, or every row was skipped
                // by its catch; a null number is one such case, since Equals then throws on every
                // row.
                if (impotObjects.Count != 1)
                {
                    Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs("!!! DEBUG LOG !!! 1111", "")));
                    //СОЗДАЁМ ОБЪЕКТ ИМПОРТА РЕЗУЛЬТАТА
                    var result = new ImportResult();

                    //ПИШЕМ СКОЛЬКО ПРОЙШЛО ВРЕМЯ С НАЧАЛА ИМПОРТА
                    var time = DateTime.Now - startTime;
                    result.Time = time;

                    result.Success = false;

                    //СОДЕРЖИМОЕ ОШИБКИ ДЛЯ JSON
                    result.ErrorText = "Ошибка при получении данных";
                    return result;
                }

                //РАЗДЕЛЯЕМ ДАННЫЕ ПЛАНАР НЕ В ТАБЛИЦУ, А В НУЖНЫЕ ОБЬЕКТЫ
                Dictionary<int, ExSection> impotUchastkiy = GetUchastkiy(planarCards, impotObjects);

                //РАЗДЕЛЯЕМ ДАННЫЕ ПЛАНАР НЕ В ТАБЛИЦУ, А В НУЖНЫЕ ОБЬЕКТЫ
                Dictionary<int, ExZone> impotZones = GetZones(planarCards, impotUchastkiy);

                // The only entry. Its Key is the object's KOD.
                var penals = impotObjects.First();

                // Loads user rows restricted by the ries column equal to the object's KOD.
                // GetArmors then keeps only rows whose KODDEP is that same KOD.
                var planarObject = GetPlanarObject(penals.Key);

                //РАЗДЕЛЯЕМ ДАННЫЕ ПЛАНАР НЕ В ТАБЛИЦУ, А В НУЖНЫЕ ОБЬЕКТЫ
                List<ExUser> importUsers = GetArmors(planarObject, impotObjects);

                // Only sections are checked here. An object with sections but no zones still
                // succeeds with an empty ListZone, which differs from ImportAll.
                if (impotUchastkiy.Count == 0)
                {
                    Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs("!!! DEBUG LOG !!! 1111", "")));
                    //СОЗДАЁМ ОБЪЕКТ ИМПОРТА РЕЗУЛЬТАТА
                    var result = new ImportResult();

                    //ПИШЕМ СКОЛЬКО ПРОЙШЛО ВРЕМЯ С НАЧАЛА ИМПОРТА
                    var time = DateTime.Now - startTime;
                    result.Time = time;

                    result.Success = false;

                    //СОДЕРЖИМОЕ ОШИБКИ ДЛЯ JSON
                    result.ErrorText = "Ошибка при получении данных";
                    return result;
                }
                else
                {
                    //СОЗДАЁМ ОБЪЕКТ ИМПОРТА РЕЗУЛЬТАТА
                    var result = new ImportResult();

                    //ОТМЕЧАЕМ ЧТО ИМПОРТ ПРОШЁЛ УСПЕШНО
                    result.Success = true;

                    //СВЯЗЫВАЕМ В ОДИН ОБЪЕКТ ТИПА DataExCollection
                    result.Data = new DataExCollection()
                    {
                        ListObject = impotObjects.Select(e => e.Value).ToList(),
                        ListSection = impotUchastkiy.Select(e => e.Value).ToList(),
                        ListZone = impotZones.Select(e => e.Value).ToList(),
                        ListKey = new List<ExKey>(),
                        ListUser = importUsers
                    };
                    return result;
                }

            }
            catch (Exception ex)
            {
                // Same reporting as in ImportAll. The caller sees the generic error text, and the
                // details go only to event handlers.
                Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs(ex.Message, ex.StackTrace)));
                //СОЗДАЁМ ОБЪЕКТ ИМПОРТА РЕЗУЛЬТАТА
                var result = new ImportResult();

                //ПИШЕМ СКОЛЬКО ПРОЙШЛО ВРЕМЯ С НАЧАЛА ИМПОРТА
                var time = DateTime.Now - startTime;
                result.Time = time;

                result.Success = false;

                //СОДЕРЖИМОЕ ОШИБКИ ДЛЯ JSON
                result.ErrorText = "Ошибка при получении данных";
                return result;
            }
        }
        #endregion

        #region Сеттеры (интерфейс)
        /// <summary>
        /// The value is ignored. The database path in the connection string comes only from
        /// SetFile.
        /// </summary>
        public IDataImporter SetDatabase(string value)
        {
            return this;
        }

        /// <summary>
        /// Stores the value as the "Database = " part of the connection string.
        /// </summary>
        public IDataImporter SetFile(string value)
        {
            Database = value;
            return this;
        }

        public IDataImporter SetLogin(string value)
        {
            Login = value;
            return this;
        }

        public IDataImporter SetPassword(string value)
        {
            Password = value;
            return this;
        }

        /// <summary>
        /// The value is ignored. The connection string has no port key, so the provider's default
        /// applies.
        /// </summary>
        public IDataImporter SetPort(int value)
        {
            return this;
        }

        /// <summary>
        /// Stored as the "Server = " part of the connection string.
        /// </summary>
        public IDataImporter SetServer(string value)
        {
            Server = value;
            return this;
        }
        #endregion

        #region Тест подключения
        /// <summary>
        /// Тест подключения
        /// </summary>
        /// <returns>True - успешное подключение. False - Неуспешное подключение</returns>
        public bool TestConnection()
        {
            // GetFBConnection returns the connection even when Open failed. The state read on the
            // next line is therefore the real test result.
            var fb_Connection = GetFBConnection();
            var state = fb_Connection.State == ConnectionState.Open;
            // Closing runs on the thread pool, so the method returns the state without waiting for
            // the close to finish.
            Task.Run(() => { fb_Connection.Close(); });
            return state;
        }
        #endregion

        #region To string injection
        /// <summary>
        /// Собирает строку подключения
        /// </summary>
        /// <returns>Строка подключения</returns>
        private string ToStringInjection()
        {
            StringBuilder sb = new StringBuilder();
            // Produces text such as ";Server = host;User = name;Password = secret;Database =
            // path". Each value is appended exactly as stored.
            sb.Append(";Server = ");
            sb.Append(Server);
            sb.Append(";User = ");
            sb.Append(Login);
            sb.Append(";Password = ");
            sb.Append(Password);
            sb.Append(";Database = ");
            sb.Append(Database);
            return sb.ToString();
        }
        #endregion

        #region Подключение к Firebird
        /// <summary>
        /// Создание объекта подключения
        /// </summary>
        /// <returns>Объект подключения</returns>
        private FbConnection GetFBConnection()
        {
#pragma warning disable IDE0068
            // The analyzer warning is silenced because the connection is handed back to the
            // caller, who closes or disposes it.
            FbConnection fb_Connection = new FbConnection(ToStringInjection());
#pragma warning restore IDE0068
            try
            {
                // A failed Open is reported through the event and not thrown. The caller gets back
                // a connection that is not open.
                fb_Connection.Open();
            }
            catch (Exception ex)
            {
                Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs(ex.Message, ex.StackTrace)));
            }
            // Callers must not assume the connection is open.
            return fb_Connection;
        }
        #endregion

        #region Запрос по всей выборке
        /// <summary>
        /// Получает данные из базы
        /// </summary>
        /// <returns>Строки таблицы полученые с базы</returns>
        private DataTable GetPlanarCards()
        {
            // The using disposes the connection when the method returns. The filled DataTable is
            // disconnected, so it stays usable afterwards.
            using (var fb_Connection = GetFBConnection())
            {
#pragma warning disable IDE0068
                DataTable dataTable = null;
#pragma warning restore IDE0068
                try
                {
                    // The join with turias keeps only kartotek rows that have a row with the same
                    // kod there. DISTINCT drops the duplicates that several turias matches would
                    // produce. TIPOBJ 4 to 8 covers every row type the mappers read.
                    string fb_select = @"SELECT DISTINCT
                                               kartotek.*
                                         FROM
                                              kartotek, turias
                                         WHERE
                                               (kartotek.tipobj in (4,5,6,7,8)) and (kartotek.kod = turias.kod)";
                    using (var command = new FbCommand(fb_select, fb_Connection))
                    {
                        using (var fb_DataAdapter = new FbDataAdapter(command))
                        {
                            var outputtable = new DataSet();
                            // In ADO.NET, Fill opens a closed connection itself. If the earlier
                            // Open failed, it tries again here, and a second failure lands in the
                            // catch below.
                            fb_DataAdapter.Fill(outputtable);
                            // The table is taken only when the query yielded exactly one result
                            // table. Otherwise null is returned.
                            if (outputtable.Tables.Count == 1)
                            {
                                dataTable = outputtable.Tables[0];
                            }
                        }                        
                    }   
                }
                catch (Exception ex)
                {
                    Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs(ex.Message, ex.StackTrace)));
                }
                return dataTable;
            }
        }

        /// <summary>
        /// Получает строки для выборки пользователей
        /// </summary>
        /// <returns>Строки таблицы полученые с базы</returns>
        private DataTable GetPlanarObject()
        {
            using (var fb_Connection = GetFBConnection())
            {
#pragma warning disable IDE0068
                DataTable dataTable = null;
#pragma warning restore IDE0068
                try
                {
                    // Same query as in GetPlanarCards, so its rows are the same as the card rows,
                    // including all five types.
                    string fb_select = @"SELECT DISTINCT
                                               kartotek.*
                                         FROM
                                              kartotek, turias
                                         WHERE
                                               (kartotek.tipobj in (4,5,6,7,8)) and (kartotek.kod = turias.kod)";
                    using (var command = new FbCommand(fb_select, fb_Connection))
                    {
                        using (var fb_DataAdapter = new FbDataAdapter(command))
                        {
                            var outputtable = new DataSet();
                            fb_DataAdapter.Fill(outputtable);
                            if (outputtable.Tables.Count == 1)
                            {
                                dataTable = outputtable.Tables[0];
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs(ex.Message, ex.StackTrace)));
                }
                return dataTable;
            }
        }

        /// <summary>
        /// Получает строки для выборки пользователей по коду объекта
        /// </summary>
        /// <returns>Строки таблицы полученые с базы</returns>
        private DataTable GetPlanarObject(int id)
        {
            using (var fb_Connection = GetFBConnection())
            {
#pragma warning disable IDE0068
                DataTable dataTable = null;
#pragma warning restore IDE0068
                try
                {
                    // Adds a filter on the unqualified ries column, bound to @id, on top of the
                    // same type and join conditions.
                    string fb_select = @"SELECT DISTINCT
                                                 kartotek.*
                                          FROM
                                                kartotek, turias
                                         WHERE
                                                (kartotek.tipobj in (4,5,6,7,8)) and (kartotek.kod = turias.kod) and
                                                (ries = @id)";
                    using (var command = new FbCommand(fb_select, fb_Connection))
                    {
                        // The object KOD is passed as a parameter value and not written into the
                        // query text.
                        command.Parameters.AddWithValue("@id", id);
                        using (var fb_DataAdapter = new FbDataAdapter(command))
                        {
                            var outputtable = new DataSet();
                            fb_DataAdapter.Fill(outputtable);
                            if (outputtable.Tables.Count == 1)
                            {
                                dataTable = outputtable.Tables[0];
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs(ex.Message, ex.StackTrace)));
                }
                return dataTable;
            }
        }
        #endregion

        #region Обработка строк таблицы из Planar
        /// <summary>
        /// Форматирует объекты в нужные объекты
        /// </summary>
        /// <param name="table">Таблицы из Planar</param>
        /// <returns>Объекты с формированными данные и регионом</returns>
        private Dictionary<int, ExObject> GetVedomstva(DataTable table)
        {
            // Keyed by the row's KOD. The keys are the KODDEP and KODRODIT values that GetArmors
            // and GetUchastkiy look up.
            var dict = new Dictionary<int, ExObject>();
            if (table != null)
            {
                foreach (DataRow row in table.Rows)
                {
                    // The type pattern skips rows whose TIPOBJ is DBNull or not a short.
                    if (row["TIPOBJ"] is short value)
                    {
                        // The 4 to 8 range is checked, but only type 4 produces an object here.
                        // Rows of types 5 to 8 are handled by the other mappers.
                        if (value >= 4 && value <= 8)
                        {
                            // The empty catch skips only the failing row, for example a non-int
                            // KOD, an extractor exception or a duplicate KOD in Add. The rest of
                            // the table is still read.
                            try
                            {
                                if (value == 4)
                                {
                                    var id = (int)row["KOD"];
                                    var name = row["DEPART"].ToString();
                                    // DBNull or any other non-array value becomes an empty array,
                                    // so the extractors never get null.
                                    var address = (row["ADRES"] as byte[]) ?? new byte[0];
                                    var city = ColumnBytesReader.ExtractCity(address);
                                    var region = ColumnBytesReader.ExtractRegion(address);
                                    var house = ColumnBytesReader.ExtractHouse(address);
                                    var korpus = ColumnBytesReader.ExtractKorpus(address);
                                    var flat = ColumnBytesReader.ExtractFlat(address);
                                    var number = ColumnBytesReader.ExtractNumber(address);
                                    // Adds joins house, korpus, number and flat with single
                                    // spaces, and Trim strips only the ends. With an empty korpus,
                                    // house "12", number 3 and flat "5", the result is "12  3 5",
                                    // with two spaces in the middle.
                                    var item = new ExObject()
                                    {
                                        Id = id,
                                        Number = number.ToString(),
                                        Name = name,
                                        City = city,
                                        Region = region,
                                        Adds = (house + " " + korpus + " " + number + " " + flat).Trim()
                                    };
                                    // Add throws on a duplicate KOD. The catch above drops that
                                    // row and keeps the first one.
                                    dict.Add(id, item);
                                }
                            }
                            catch { }
                        }
                    }
                }
            }
            return dict;
        }

        /// <summary>
        /// Форматирует объекты в нужные объекты по номеру департамента
        /// </summary>
        /// <param name="table">Таблицы из Planar</param>
        /// <returns>Объекты с формированными данные и регионом</returns>
        private Dictionary<int, ExObject> GetVedomstva(DataTable table, string number)
        {
            var dict = new Dictionary<int, ExObject>();
            if (table != null)
            {
                foreach (DataRow row in table.Rows)
                {
                    if (row["TIPOBJ"] is short value)
                    {
                        if (value >= 4 && value <= 8)
                        {
                            try
                            {
                                if (value == 4)
                                {
                                    var id = (int)row["KOD"];
                                    var name = row["DEPART"].ToString();
                                    var address = (row["ADRES"] as byte[]) ?? new byte[0];
                                    var city = ColumnBytesReader.ExtractCity(address);
                                    var region = ColumnBytesReader.ExtractRegion(address);
                                    var house = ColumnBytesReader.ExtractHouse(address);
                                    var korpus = ColumnBytesReader.ExtractKorpus(address);
                                    var flat = ColumnBytesReader.ExtractFlat(address);
                                    var idd = ColumnBytesReader.ExtractNumber(address);
                                    // Exact, case-sensitive string comparison with the extracted
                                    // number's text. Extra spaces or leading zeros in number
                                    // prevent a match unless that text has them too.
                                    if (number.Equals(idd.ToString()))
                                    {
                                        var item = new ExObject()
                                        {
                                            Id = id,
                                            Number = idd.ToString(),
                                            Name = name,
                                            City = city,
                                            Region = region,
                                            Adds = (house + " " + korpus + " " + idd + " " + flat).Trim()
                                        };
                                        dict.Add(id, item);
                                        // Returns at the first matching row, so later rows with
                                        // the same number are never looked at.
                                        return dict;
                                    }
                                }
                            }
                            catch { }
                        }
                    }
                }
            }
            return dict;
        }

        /// <summary>
        /// Форматирует объекты в нужные объекты участков
        /// </summary>
        /// <param name="item">Таблицы из Planar</param>
        /// <returns>Объекты с формированными данные участков</returns>
        private Dictionary<int, ExSection> GetUchastkiy(DataTable item, Dictionary<int, ExObject> objects)
        {
            // Maps each type 5 row's KOD to the KOD of its parent object. Type 6 rows hang off
            // these link rows, not off objects directly.
            var siteByLink = new Dictionary<int, int>();
            var sections = new Dictionary<int, ExSection>();
            if (item != null && objects.Count > 0)
            {
                foreach (DataRow row in item.Rows)
                {
                    if (row["TIPOBJ"] is short value)
                    {
                        if (value >= 4 && value <= 8)
                        {
                            // Only types 5 and 6 are handled, and other types fall through. There
                            // is no try here, so a bad cast or a duplicate key ends the whole
                            // import through the caller's catch.
                            switch (value)
                            {
                                case 5:
                                    {
                                        // Inside the switch, continue moves on to the next row of
                                        // the foreach.
                                        if (!(row["KODRODIT"] is int link))
                                        {
                                            continue;
                                        }

                                        if (!objects.ContainsKey(link))
                                        {
                                            continue;
                                        }

                                        // A second type 5 row with the same KOD makes Add throw,
                                        // and that exception leaves this method.
                                        siteByLink.Add((int)row["KOD"], link);
                                    }
                                    break;
                                case 6:
                                    {
                                        if (!(row["KODRODIT"] is int linkUp))
                                        {
                                            continue;
                                        }

                                        // The table is read in one pass and the query has no ORDER
                                        // BY. A type 6 row that comes before its type 5 link row
                                        // is skipped.
                                        if (!siteByLink.ContainsKey(linkUp))
                                        {
                                            continue;
                                        }

                                        var id = (int)row["KOD"];
                                        var name = row["DEPART"].ToString();
                                        // Example: object KOD 10, a type 5 row KOD 20 with
                                        // KODRODIT 10, and a type 6 row KOD 30 with KODRODIT 20.
                                        // This gives siteByLink[20] = 10, and section 30 gets
                                        // ObjectID 10 and that object's Number.
                                        var robject = siteByLink.TryGetValue(linkUp, out var linkUpp) ? objects[linkUpp] : null;
                                        var item2 = new ExSection()
                                        {
                                            Id = id,
                                            ObjectID = robject?.Id ?? -1,
                                            ObjectNumber = robject?.Number ?? string.Empty,
                                            Name = name,
                                            Number = ColumnBytesReader.ExtractRenum(row["ADRES"] as byte[])
                                        };
                                        // Keyed by the type 6 KOD. GetZones looks up these keys
                                        // through the type 7 link rows.
                                        sections.Add(id, item2);
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
            return sections;
        }

        /// <summary>
        /// Форматирует объекты в нужные объекты зон
        /// </summary>
        /// <param name="item">Таблицы из Planar</param>
        /// <returns>Объекты с формированными данные зон</returns>
        private Dictionary<int, ExZone> GetZones(DataTable item, Dictionary<int, ExSection> objects)
        {
            // Maps each type 7 row's KOD to the KOD of its parent section. The same two-level
            // pattern as in GetUchastkiy, one level lower.
            var sectionByLink = new Dictionary<int, int>();
            var zones = new Dictionary<int, ExZone>();
            if (item != null && objects.Count > 0)
            {
                foreach (DataRow row in item.Rows)
                {
                    if (row["TIPOBJ"] is short value)
                    {
                        if (value >= 4 && value <= 8)
                        {
                            // Unlike GetUchastkiy, failures here are caught per row. A duplicate
                            // KOD or a non-int KOD only drops that row.
                            try
                            {
                                switch (value)
                                {
                                    case 7:
                                        if (!(row["KODRODIT"] is int linkk))
                                        {
                                            continue;
                                        }

                                        if (!objects.ContainsKey(linkk))
                                        {
                                            continue;
                                        }

                                        // A duplicate type 7 KOD throws, and the catch skips that
                                        // row, so the first link is kept.
                                        sectionByLink.Add((int)row["KOD"], linkk);
                                        break;

                                    case 8:
                                        if (!(row["KODRODIT"] is int link))
                                        {
                                            continue;
                                        }

                                        // Single pass again. A type 8 row that comes before its
                                        // type 7 link row is skipped.
                                        if (!sectionByLink.ContainsKey(link))
                                        {
                                            continue;
                                        }

                                        var id = (int)row["KOD"];
                                        var name = row["DEPART"].ToString();
                                        var renum = ColumnBytesReader.ExtractRenumm(row["ADRES"] as byte[]);

                                        // Continuing the example in GetUchastkiy: a type 7 row KOD
                                        // 40 with KODRODIT 30 and a type 8 row KOD 50 with
                                        // KODRODIT 40. Zone 50 then takes ObjectID 10 and
                                        // ObjectNumber from section 30, and its SectionNumber is
                                        // section 30's Number.
                                        var robject = sectionByLink.TryGetValue(link, out var linkUp) ? objects[linkUp] : null;
                                        var robjectnew = new ExZone()
                                        {
                                            Id = id,
                                            ObjectID = robject?.ObjectID ?? -1,
                                            ObjectNumber = robject?.ObjectNumber ?? string.Empty,
                                            SectionNumber = robject?.Number.ToString() ?? "None"
                                        };

                                        robjectnew.Number = renum.ToString();
                                        robjectnew.Name = name;
                                        // Keyed by the type 8 KOD. A duplicate throws, and the
                                        // catch skips it.
                                        zones.Add(id, robjectnew);
                                        break;
                                }
                            }
                            catch { }
                        }
                    }
                }
            }
            return zones;
        }

        /// <summary>
        /// Форматирует строки в нужные объекты пользователей
        /// </summary>
        /// <param name="item">Таблицы из Planar</param>
        /// <returns>Объекты с формированными данные пользователей</returns>
        private List<ExUser> GetArmors(DataTable item, Dictionary<int, ExObject> objects)
        {
            // Capacity only sets the first allocation. The list grows past 200 as needed.
            var list = new List<ExUser>() { Capacity = 200 };
            if (item != null && objects.Count > 0)
            {
                foreach (DataRow row in item.Rows)
                {
                    // Users are chosen by KODDEP and not by TIPOBJ. Any row type whose KODDEP is
                    // an int key in objects becomes a user.
                    if (row["KODDEP"] is int link)
                    {
                        if (objects.ContainsKey(link))
                        {
                            // The split parts are used in order: the first is the mobile phone,
                            // the second the home phone, the third the work phone. With two parts,
                            // PhoneWork is empty, and with none, all three are empty.
                            var separated = ColumnBytesReader.SeparatedTelephone((row["ADRES"] as byte[]) ?? new byte[0]);
                            // There is no try here. A non-int KOD makes the cast throw, and the
                            // exception reaches the import method's catch.
                            var listItems = new ExUser()
                            {
                                Id = (int)row["KOD"],
                                ObjectID = link,
                                KeyNumber = row["STATUSNAR"].ToString(),
                                Name = ColumnBytesReader.SeparatedName(row),
                                Adds = row["DEPART"].ToString().Trim(),
                                Role = row["PROFESSIA"].ToString().Trim(),
                                PhoneMobile = separated.Count() > 0 ? separated[0] : string.Empty,
                                PhoneHome = separated.Count() >= 2 ? separated[1] : string.Empty,
                                PhoneWork = separated.Count() >= 3 ? separated[2] : string.Empty
                            };
                            list.Add(listItems);
                        }
                    }
                }
            }
            return list;
        }
        #endregion
    }
}
