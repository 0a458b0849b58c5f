using System;
using System.Collections.Generic;
using EVBEBEX.DBExchange.Interface;
using System.Threading.Tasks;
using EVBEBEX.DBExchange.Arguments;
using EVBEBEX.DBExchange.Const;
using EVBEBEX.DBExchange.Data;
using MySql.Data.MySqlClient;


namespace EVBEBEX.DBExchange.Importers
{
    public partial class MySqlDataImporter
    {
        /// <summary>
        /// Same as ImportAll but limited to one site number. The number is passed to each query as
        /// a parameter and never parsed here.
        /// </summary>
        public ImportResult ImportSingle(string number)
        {
            var timeStart = DateTime.Now;
            ExObject objects = null;
            List<ExSection> sections = null;
            List<ExZone> zones = null;
            List<ExUser> users = null;
            // These calls are not wrapped in a try block; each getter catches its own exceptions
            // and returns null instead.
            objects = GetObject(number);
            sections = GetSection(number);
            zones = GetZone(number);
            users = GetUser(number);
            // The section list is left out of this check, so a null section list can still produce
            // a successful result.
            if (objects == null || zones == null || users == null)
            {
                _ = Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs(_ERROR_DB_CONNECT_CLOSE.Message, "")));
                return new ImportResult()
                {
                    Time = DateTime.Now - timeStart,
                    Success = false,
                    ErrorText = _ERROR_DB_CONNECT_CLOSE.Message
                };
            }
            return new ImportResult()
            {
                Time = DateTime.Now - timeStart,
                Success = true,
                Data = new DataExCollection
                {
                    ListObject = new List<ExObject>() { objects },
                    ListSection = sections,
                    ListZone = zones,
                    ListKey = new List<ExKey>(),
                    ListUser = users
                }
            };
        }
    }
}
