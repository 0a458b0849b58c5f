using EVBEBEX.DBExchange.Arguments;
using EVBEBEX.DBExchange.Data;
using EVBEBEX.DBExchange.Const;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MySql.Data.MySqlClient;

namespace EVBEBEX.DBExchange.Importers
{
    public partial class MySqlDataImporter
    {
        /// <summary>
        /// Reads objects, sections, zones and users over four separate connections, one after
        /// another, and packs them into one result. Success is reported only when all four lists
        /// come back non-null; an empty list still counts as success.
        /// </summary>
        public ImportResult ImportAll()
        {
            var timeStart = DateTime.Now;
            List<ExObject> objects = null;
            List<ExSection> sections = null;
            List<ExZone> zones = null;
            List<ExUser> users = null;
            ImportResult Result = null;
            try
            {
                objects = GetObjects();
                sections = GetSections();
                zones = GetZones();
                users = GetUsers();
                // Each getter returns null both when its connection did not open and when it
                // threw, so either case fails the whole import here.
                if (objects == null || sections == null || zones == null || users == null)
                {
                    // The error event is raised on a thread-pool task, so the caller may get the
                    // result before handlers run.
                    _ = Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs(_ERROR_DB_CONNECT_CLOSE.Message, "")));
                    Result = new ImportResult
                    {
                        Time = DateTime.Now - timeStart,
                        Success = false,
                        ErrorText = _ERROR_DB_CONNECT_CLOSE.Message
                    };
                }
                else
                {
                    Result = new ImportResult
                    {
                        Time = DateTime.Now - timeStart,
                        Success = true,
                        Data = new DataExCollection
                        {
                            ListObject = objects,
                            ListSection = sections,
                            ListZone = zones,
                            ListKey = new List<ExKey>(),
                            ListUser = users
                        }
                    };
                }
            }
            catch (Exception e)
            {
                // The text sent to the event is the real exception message, but the result reports
                // the generic connection error text.
                _ = Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs(e.Message, e.StackTrace)));
                Result = new ImportResult()
                {
                    Time = DateTime.Now - timeStart,
                    Success = false,
                    ErrorText = _ERROR_DB_CONNECT_CLOSE.Message
                };
            }
            return Result;
        }
    }
}
