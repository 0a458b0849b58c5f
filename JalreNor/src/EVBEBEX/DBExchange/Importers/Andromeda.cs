/*
 * Pulls security objects and their parts, zones and users from an Andromeda server through its
 * HTTP client and packs them into a DataExCollection for the exchange layer. Callers set the
 * connection with the fluent Set methods, then call TestConnection, ImportAll or ImportSingle, and
 * each call builds a fresh client from the current host, port and key. ImportAll pages through all
 * objects first and then asks for parts, zones and users object by object, while ImportSingle does
 * the same for one object number. Failures are raised through the OnErrorImport event on a
 * separate task and also come back as an ImportResult with Success false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EVBEBEX.AndromedaNetSdk;
using EVBEBEX.AndromedaNetSdk.Models;
using EVBEBEX.DBExchange.Arguments;
using EVBEBEX.DBExchange.Data;
using EVBEBEX.DBExchange.Interface;

namespace EVBEBEX.DBExchange.Importers
{
    /// <summary>
    /// Of the importer settings, only server, port and password are kept, and the password serves
    /// as the API key.
    /// </summary>
    public class Andromeda : IDataImporter
    {
        /// <summary>
        /// Raised only from andromedaError, on a separate task, so handlers run off the calling
        /// thread and may fire after the import method has already returned.
        /// </summary>
        public event EventHandler<ErrorArgs> OnErrorImport;
        public string ApiKey { get; set; }
        public string ServerHost { get; set; }
        public int ServerPort { get; set; }

        public Andromeda()
        {
            this.ApiKey = "";
            this.ServerHost = "localhost";
            this.ServerPort = 9002;
        }

        /// <summary>
        /// A new client is built on each call from the properties as they are at that moment, so
        /// Set calls made before an import take effect with no reset step.
        /// </summary>
        private AndromedaClient andromedaClient()
        {
            return new AndromedaClient(String.Format("http://{0}:{1}", ServerHost, ServerPort), ApiKey);
        }

        /// <summary>
        /// The handler is started on its own task so a slow handler does not hold up the load
        /// loops, and the second ErrorArgs argument is always an empty string here.
        /// </summary>
        private void andromedaError(string text)
        {
            Task.Factory.StartNew(() =>
            {
                this.OnErrorImport?.Invoke(this, new ErrorArgs(text, ""));
            });
        }

        public ImportResult ImportAll()
        {
            // Elapsed time is taken as the difference of two full timestamps.
            System.DateTime start = DateTime.Now;
            // One filtered object list feeds the conversion and all three per-object loaders, so
            // every section, zone and user belongs to an object that passed the filter in
            // LoadObjects.
            List<SecurityObject> objects = this.LoadObjects();
            List<ExObject> objectsEx = DataExport.DataExporter.ConvertObjects(objects);
            List<ExSection> sections = this.LoadSections(objects);
            List<ExZone> zones = this.LoadZones(objects);
            List<ExUser> users = this.LoadUsers(objects);
            // Clearing comes after every loader has walked the list; moving it earlier would leave
            // the loaders with no objects to query.
            objects.Clear();
            // The shown loaders never return null, so this check fails only when ConvertObjects
            // returns null. An API error for one object leaves that object with empty lists and
            // raises the event, but the import still counts as successful.
            if (objectsEx != null && sections != null && zones != null && users != null)
            {
                var result = new ImportResult();
                result.Success = true;
                // ListKey is always an empty list, since keys are not loaded from this source.
                result.Data = new DataExCollection
                {
                    ListObject = objectsEx,
                    ListSection = sections,
                    ListZone = zones,
                    ListKey = new List<ExKey>(),
                    ListUser = users
                };
                DateTime stop = DateTime.Now;
                result.Time = stop - start;
                return result;
            }
            else
            {
                andromedaError("Ошибка импорта объектов");
                var result = new ImportResult();
                result.Success = false;
                result.ErrorText = "Ошибка импорта";
                DateTime stop = DateTime.Now;
                result.Time = stop - start;
                return result;
            }
        }

        public ImportResult ImportSingle(string number)
        {
            System.DateTime start = DateTime.Now;
            ExObject objectEx;
            // An unknown number or a failed request makes LoadObject return null, which sets all
            // four values to null and leads to the failure branch below.
            SecurityObject objects = this.LoadObject(number);
            List<ExSection> sections;
            List<ExZone> zones;
            List<ExUser> users;
            if (objects != null)
            {
                objectEx = DataExport.DataExporter.ConvertSecurityObject(objects);
                // No client is passed here, so each of the three loaders creates its own client
                // for this single object.
                sections = LoadObjectSections(objects);
                zones = LoadObjectZones(objects);
                users = LoadObjectUsers(objects);
            }
            else
            {
                objectEx = null;
                sections = null;
                zones = null;
                users = null;
            }

            if (objectEx != null && sections != null && zones != null && users != null)
            {
                var result = new ImportResult();
                result.Success = true;
                result.Data = new DataExCollection
                {
                    ListObject = new List<ExObject> { objectEx },
                    ListSection = sections,
                    ListZone = zones,
                    ListKey = new List<ExKey>(),
                    ListUser = users
                };
                DateTime stop = DateTime.Now;
                result.Time = stop - start;
                return result;
            }
            else
            {
                andromedaError("Ошибка импорта объекта");
                var result = new ImportResult();
                result.Success = false;
                result.ErrorText = "Ошибка импорта";
                DateTime stop = DateTime.Now;
                result.Time = stop - start;
                return result;
            }
        }

        /// <summary>
        /// SetDatabase, SetFile and SetLogin accept a value without storing it and only return
        /// this, so they can still sit in a chain of Set calls.
        /// </summary>
        public IDataImporter SetDatabase(string value)
        {
            return this;
        }

        public IDataImporter SetFile(string value)
        {
            return this;
        }

        public IDataImporter SetLogin(string value)
        {
            return this;
        }

        /// <summary>
        /// The value becomes the API key that every client built afterwards sends.
        /// </summary>
        public IDataImporter SetPassword(string value)
        {
            this.ApiKey = value;
            return this;
        }

        public IDataImporter SetPort(int value)
        {
            this.ServerPort = value;
            return this;
        }

        public IDataImporter SetServer(string value)
        {
            this.ServerHost = value;
            return this;
        }

        /// <summary>
        /// Only the first page of objects is requested. GetAwaiter().GetResult() blocks and
        /// rethrows a failing task's own exception rather than an AggregateException, so a
        /// transport exception reaches the caller instead of producing false.
        /// </summary>
        public bool TestConnection()
        {
            var api_result = andromedaClient().GetObjects().GetAwaiter().GetResult();
            if (api_result.Type == ApiResult.ResultType.Success)
            {
                return true;
            }
            else
            {
                andromedaError(api_result.Message);
                return false;
            }
        }

        /// <summary>
        /// Requests pages of objects until a page comes back empty, is not the expected typed
        /// result, or is not a success, pausing between requests. The capacity of 200 only
        /// preallocates; the list grows past it as needed.
        /// </summary>
        private List<SecurityObject> LoadObjects()
        {
            List<SecurityObject> objects = new List<SecurityObject>() { Capacity = 200 };
            var client = andromedaClient();
            var api_result = client.GetObjects().Result;
            if (api_result.Type == ApiResult.ResultType.Success)
            {
                // Only a failure of the first request raises the error event; a failure on a later
                // page just ends the loop and keeps the objects gathered so far.
                while (api_result.Type == ApiResult.ResultType.Success)
                {
                    var typed_result = api_result as ApiResult<IEnumerable<SecurityObject>>;
                    if (typed_result != null && typed_result.Data.Count() > 0)
                    {
                        objects.AddRange(typed_result.Data);
                        // A pause of 100 ms between page requests spaces out calls to the server.
                        Thread.Sleep(100);
                        // The next request passes the count gathered so far plus one: after a
                        // first page of 50 objects the call is GetObjects(51).
                        api_result = client.GetObjects(objects.Count + 1).Result;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            else
            {
                andromedaError(api_result.Type.ToString() + ": " + api_result.Message);
            }
            // Objects with a blank name or no account number are dropped; the per-object loaders
            // read AccountNumber.Value, which throws on an empty nullable, so this filter has to
            // run before the list is returned.
            objects.RemoveAll(tmp => string.IsNullOrWhiteSpace(tmp.Name) || !tmp.AccountNumber.HasValue);
            return objects;
        }

        /// <summary>
        /// Returns null when the request fails or when a success carries no typed data; only the
        /// failed request raises the error event.
        /// </summary>
        private SecurityObject LoadObject(string number)
        {
            var api_result = this.andromedaClient().GetObject(number).Result;
            if (api_result.Type == ApiResult.ResultType.Success)
            {
                var typed_result = api_result as ApiResult<SecurityObject>;
                if (typed_result != null && typed_result.Data != null)
                {
                    return typed_result.Data;
                }
            }
            else
            {
                andromedaError(api_result.Type.ToString() + ": " + api_result.Message);
            }
            return null;
        }

        /// <summary>
        /// One client is shared by every object's request, so a full import does not build a client
        /// per object.
        /// </summary>
        private List<ExSection> LoadSections(List<SecurityObject> objects)
        {
            AndromedaClient client = this.andromedaClient();
            List<ExSection> listData = new List<ExSection>();
            foreach (SecurityObject security_object in objects)
                listData.AddRange(LoadObjectSections(security_object, client));
            return listData;
        }

        /// <summary>
        /// Returns an empty list rather than null on an API error or an empty result, so callers
        /// can always AddRange the result.
        /// </summary>
        private List<ExSection> LoadObjectSections(SecurityObject security_object, AndromedaClient client = null)
        {
            List<ExSection> listData = new List<ExSection>() { Capacity = 20 };
            if (client == null) client = this.andromedaClient();
            var api_result = client.GetParts(security_object.Id).Result;
            if (api_result.Type == ApiResult.ResultType.Success)
            {
                var typed_result = api_result as ApiResult<IEnumerable<PartObject>>;
                if (typed_result != null && typed_result.Data.Count() > 0)
                {
                    foreach (PartObject part in typed_result.Data)
                    {
                        // Unlike the zone and user loaders, this conversion has no try block, so
                        // an exception from ConvertPartToSection leaves the whole import; a null
                        // result only skips that part.
                        var section = DataExport.DataExporter.ConvertPartToSection(security_object.AccountNumber.Value, part);
                        if (section != null) listData.Add(section);
                    }
                }
            }
            else
            {
                andromedaError(api_result.Type.ToString() + ": " + api_result.Message);
            }
            return listData;
        }

        /// <summary>
        /// Same pattern as LoadSections: one shared client, with the results for each object
        /// appended in object order.
        /// </summary>
        private List<ExZone> LoadZones(List<SecurityObject> objects)
        {
            AndromedaClient client = this.andromedaClient();
            List<ExZone> listData = new List<ExZone>();
            foreach (SecurityObject security_object in objects)
                listData.AddRange(LoadObjectZones(security_object, client));
            return listData;
        }

        private List<ExZone> LoadObjectZones(SecurityObject security_object, AndromedaClient client = null)
        {
            List<ExZone> listData = new List<ExZone>() { Capacity = 30 };
            if (client == null) client = this.andromedaClient();
            var api_result = client.GetZones(security_object.Id).Result;
            if (api_result.Type == ApiResult.ResultType.Success)
            {
                var typed_result = api_result as ApiResult<IEnumerable<ZoneObject>>;
                if (typed_result != null && typed_result.Data.Count() > 0)
                {
                    foreach (var zone in typed_result.Data)
                    {
                        // A zone whose conversion throws is dropped silently and the loop moves on
                        // to the next zone.
                        try
                        {
                            var section = DataExport.DataExporter.ConvertZone(security_object.AccountNumber.Value, zone);
                            if (section != null) listData.Add(section);
                        }
                        catch { }
                    }
                }
            }
            else
            {
                andromedaError(api_result.Type.ToString() + ": " + api_result.Message);
            }
            return listData;
        }
        /// <summary>
        /// Same pattern as LoadSections, collecting the users of all objects into one list.
        /// </summary>
        private List<ExUser> LoadUsers(List<SecurityObject> objects)
        {
            AndromedaClient client = this.andromedaClient();
            List<ExUser> listData = new List<ExUser>();
            foreach (SecurityObject security_object in objects)
                listData.AddRange(LoadObjectUsers(security_object, client));
            return listData;
        }

        private List<ExUser> LoadObjectUsers(SecurityObject security_object, AndromedaClient client = null)
        {
            List<ExUser> listData = new List<ExUser>() { Capacity = 30 };
            if (client == null) client = this.andromedaClient();
            var api_result = client.GetUsers(security_object.Id).Result;
            if (api_result.Type == ApiResult.ResultType.Success)
            {
                var typed_result = api_result as ApiResult<IEnumerable<CustomerObject>>;
                if (typed_result != null && typed_result.Data.Count() > 0)
                {
                    foreach (CustomerObject customer in typed_result.Data)
                    {
                        // A customer whose conversion throws is skipped without an event, and a
                        // null result is skipped as well.
                        try
                        {
                            var user = DataExport.DataExporter.ConvertCustomer(security_object.AccountNumber.Value, customer);
                            if (user != null) listData.Add(user);
                        }
                        catch { }
                    }
                }
            }
            else
            {
                andromedaError(api_result.Type.ToString() + ": " + api_result.Message);
            }
            return listData;
        }
    }
}
