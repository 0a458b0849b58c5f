/*
 * Pulls alarm-monitoring data from a Kobra8 server through the SDK and converts it into the
 * exchange types (objects, zones, users) behind the IDataImporter interface. Only SetServer and
 * SetPassword change state: each pushes both values into the shared SDK client. ImportAll and
 * ImportSingle each run three fetch helpers one after another. A helper returns null when its
 * source is missing or any record fails to parse, and a single null fails the whole import. Errors
 * reach callers through OnErrorImport, which is always raised on a separate task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EVBEBEX.DBExchange.Arguments;
using EVBEBEX.DBExchange.Data;
using EVBEBEX.DBExchange.Interface;
using EVBEBEX.Kobra8NetSdk;
using EVBEBEX.Kobra8NetSdk.DataElements;

namespace EVBEBEX.DBExchange.Importers
{
    public class Kobra8 : IDataImporter
    {
        /// <summary>
        /// One SDK client is created per importer and used by every fetch, so the most recent
        /// SetServer or SetPassword call decides where all later requests go.
        /// </summary>
        private Kobra8Sdk sdk;

        public string ServerHost { get; set; }
        public string Password { get; set; }



        /// <summary>
        /// Handlers are invoked from Task.Factory.StartNew, not on the caller's thread, so a UI
        /// subscriber must marshal back itself. They may also run after the import call has already
        /// returned.
        /// </summary>
        public event EventHandler<ErrorArgs> OnErrorImport;



        public Kobra8()
        {
            // Until SetServer is called, the host comes from a localization entry and the password
            // is empty.
            ServerHost = NameTables.Table.Global.Localization.ГлавнаяСтрока;
            Password = String.Empty;

            sdk = new Kobra8Sdk();

            // HTTP errors from the SDK are forwarded to OnErrorImport for as long as this importer
            // lives.
            sdk.ErrorHttp += Sdk_ErrorHttp;
        }



        private void Sdk_ErrorHttp(object sender, string message)
        {
            // Firing on a task keeps a slow or throwing handler from blocking or breaking the SDK
            // call that reported the error.
            Task.Factory.StartNew(() =>
            {
                OnErrorImport?.Invoke(this,
                    new ErrorArgs(NameTables.Table.Global.Localization.ПроблемаСОбменомДанными, message));
            });
        }



        /// <summary>
        /// The database, file, login and port setters ignore their value and only return this, so
        /// fluent chains through the interface still compile and run.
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

        public IDataImporter SetPort(int value)
        {
            return this;
        }

        public IDataImporter SetServer(string value)
        {
            ServerHost = value;

            // Both values are sent on every change, so calling SetServer and then SetPassword
            // reconfigures the client twice. The second call ends with the full, correct pair.
            sdk.SetNewConfig(ServerHost, Password);

            return this;
        }

        public IDataImporter SetPassword(string value)
        {
            Password = value;

            sdk.SetNewConfig(ServerHost, Password);

            return this;
        }



        public bool TestConnection()
        {
            return sdk.TestConnection();
        }



        /// <summary>
        /// Objects, zones and users are fetched one after another with no shared snapshot, so data
        /// changed on the server between the calls can come back inconsistent.
        /// </summary>
        public ImportResult ImportAll()
        {
            var importResult = new ImportResult();
            var StartTime = DateTime.Now;

            var lisObject = GetAllObjects();

            var listZone = GetAllZones();

            var lisUser = GetAllUsers();

            // Any one source returning null fails the whole import, even when the other two
            // loaded. Empty lists still count as success.
            if ((lisObject == null) || (listZone == null) || (lisUser == null))
            {
                Task.Factory.StartNew(() =>
                {
                    OnErrorImport?.Invoke(this,
                        new ErrorArgs(
                            NameTables.Table.Global.Localization.ПроблемаСОбменомДанными,
                            NameTables.Table.Global.Localization.НетДанныхДляЗагрузки));
                });

                importResult.Success = false;
                importResult.ErrorText = NameTables.Table.Global.Localization.НетДанныхДляЗагрузки;
                // Durations are taken from full timestamps, so a run that crosses midnight still
                // gets its real span.
                importResult.Time = DateTime.Now - StartTime;

                return importResult;
            }

            // The end time is taken before the result is assembled, so the reported duration
            // covers only the three fetches.
            var endTime = DateTime.Now;

            importResult.Success = true;
            importResult.Data = new DataExCollection
            {
                ListObject = lisObject,
                ListZone = listZone,
                ListKey = new List<ExKey>(),
                ListUser = lisUser
            };
            importResult.Time = endTime - StartTime;

            return importResult;
        }

        public ImportResult ImportSingle(string number)
        {
            var importResult = new ImportResult();
            var StartTime = DateTime.Now;

            // Each of the three helpers looks up the object by number on its own, so a single
            // import queries the object three times.
            var exObject = GetSingleObject(number);

            var listZone = GetSingleZone(number);

            var lisUser = GetSingleUser(number);

            if ((exObject == null) || (listZone == null) || (lisUser == null))
            {
                Task.Factory.StartNew(() =>
                {
                    OnErrorImport?.Invoke(this,
                        new ErrorArgs(
                            NameTables.Table.Global.Localization.ПроблемаСОбменомДанными,
                            NameTables.Table.Global.Localization.НетДанныхДляЗагрузки));
                });

                importResult.Success = false;
                importResult.ErrorText = NameTables.Table.Global.Localization.НетДанныхДляЗагрузки;
                importResult.Time = DateTime.Now - StartTime;

                return importResult;
            }

            var endTime = DateTime.Now;

            importResult.Success = true;
            importResult.Data = new DataExCollection
            {
                ListObject = new List<ExObject> { exObject },
                ListZone = listZone,
                ListKey = new List<ExKey>(),
                ListUser = lisUser
            };
            importResult.Time = endTime - StartTime;

            return importResult;
        }



        /// <summary>
        /// Any exception while fetching or parsing discards every record already collected and
        /// returns null, which makes ImportAll fail. A null list from the SDK gives the same
        /// result.
        /// </summary>
        private List<ExObject> GetAllObjects()
        {
            var result = new List<ExObject>();

            try
            {
                var listObject = sdk.GetObjects();

                if (listObject != null)
                {
                    // Iterates over an array copy of the SDK list rather than the list itself.
                    foreach (var item in listObject.ToArray())
                    {
                        var resultObject = new ExObject
                        {
                            Id = int.Parse(item.n_abs),
                            Number = item.number,
                            Type = item.objtnum,
                            Name = item.name,
                            City = item.addrcity,
                            Region = item.addrnp,
                            Adds = item.address
                        };

                        // A record is kept only if its id is positive and its number parses to a
                        // positive integer. For example, number "0" is silently dropped, while
                        // "12A" throws and nulls the whole list.
                        if ((resultObject.Id > 0) && (int.Parse(resultObject.Number) > 0))
                            result.Add(resultObject);
                    }
                }
                else
                    result = null;
            }
            catch
            {
                result = null;
            }

            return result;
        }

        private ExObject GetSingleObject(string number)
        {
            ExObject result = null;

            try
            {
                // If the SDK returns some other type, the cast throws and the catch below turns
                // that into a null result.
                var item = (Kobra8NetSdk.DataElements.Object)sdk.GetObject(number);

                if (item != null)
                {
                    result = new ExObject
                    {
                        Id = int.Parse(item.n_abs),
                        Number = item.number,
                        Type = item.objtnum,
                        Name = item.name,
                        City = item.addrcity,
                        Region = item.addrnp,
                        Adds = item.address
                    };

                    // Kept only when both id and number are positive. Otherwise this falls through
                    // to the null return, just like a missing object.
                    if (!((result.Id <= 0) || (int.Parse(result.Number) <= 0)))
                        return result;
                }
            }
            catch
            { }

            return null;
        }

        /// <summary>
        /// Builds one user per reference record, joining each reference's n_otvl to a user's n_abs.
        /// Id, ObjectID, KeyNumber and Push come from the reference, while name, role, phones and
        /// address come from the matched user.
        /// </summary>
        private List<ExUser> GetAllUsers()
        {
            var result = new List<ExUser>();

            try
            {
                var listUser = sdk.GetUsers();
                var listRef = sdk.GetUserReferens();

                if ((listUser != null) && (listRef != null))
                {
                    foreach (var item in listRef.ToArray())
                    {
                        // Find returns the first user whose n_abs equals the reference's n_otvl as
                        // a string. If none match, the reference is skipped without an error.
                        var resultRef = listUser.Find(i => i.n_abs.Equals(item.n_otvl));

                        if (resultRef != null)
                        {
                            var resultUser = new ExUser
                            {
                                Id = int.Parse(item.n_abs),
                                ObjectID = int.Parse(item.n_obj),
                                Role = resultRef.dolznost,
                                Name = resultRef.fio,
                                KeyNumber = item.numc,
                                PhoneMobile = resultRef.phones,
                                PhoneHome = resultRef.phoneh,
                                PhoneWork = resultRef.phonew,
                                Adds = resultRef.address,
                                Push = item.lk.Equals(NameTables.Table.Global.Localization.МУЛ) ? true : false
                            };

                            // References pointing at a non-positive id or object are dropped. A
                            // non-numeric id or object throws instead, which nulls the whole list.
                            if ((resultUser.Id > 0) && (resultUser.ObjectID > 0))
                                result.Add(resultUser);
                        }
                    }
                }
                else
                    result = null;
            }
            catch
            {
                result = null;
            }

            return result;
        }

        private List<ExUser> GetSingleUser(string number)
        {
            var result = new List<ExUser>();

            try
            {
                // The object is resolved by its number first because references are requested by
                // the object's n_abs, not by the number the caller passed in.
                var resultLocation = sdk.GetObject(number);

                if (resultLocation != null)
                {
                    // The full user list is still downloaded so that the object's references can
                    // be joined against it.
                    var listUser = sdk.GetUsers();
                    var listRef = sdk.GetUserReferens(resultLocation.n_abs);

                    if ((listUser != null) && (listRef != null))
                    {
                        foreach (var item in listRef.ToArray())
                        {
                            var resultRef = listUser.Find(i => i.n_abs.Equals(item.n_otvl));

                            if (resultRef != null)
                            {
                                var resultUser = new ExUser
                                {
                                    Id = int.Parse(item.n_abs),
                                    ObjectID = int.Parse(item.n_obj),
                                    Role = resultRef.dolznost,
                                    Name = resultRef.fio,
                                    KeyNumber = item.numc,
                                    PhoneMobile = resultRef.phones,
                                    PhoneHome = resultRef.phoneh,
                                    PhoneWork = resultRef.phonew,
                                    Adds = resultRef.address,
                                    Push = item.lk.Equals(NameTables.Table.Global.Localization.МУЛ) ? true : false
                                };

                                if ((resultUser.Id > 0) && (resultUser.ObjectID > 0))
                                    result.Add(resultUser);
                            }
                        }
                    }
                    else
                        result = null;
                }
                else
                    return null;
            }
            catch
            {
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Each zone's ObjectID comes from objabs, which links it to ExObject.Id rather than to the
        /// object number.
        /// </summary>
        private List<ExZone> GetAllZones()
        {
            var result = new List<ExZone>();

            try
            {
                var listZone = sdk.GetZones();

                if (listZone != null)
                {
                    foreach (var item in listZone.ToArray())
                    {
                        var resultZone = new ExZone
                        {
                            Id = int.Parse(item.n_abs),
                            ObjectID = int.Parse(item.objabs),
                            Number = item.Zone,
                            Name = item.Description
                        };

                        // The zone number must parse to a positive integer. A number of "0" is
                        // dropped, while a non-numeric number throws and nulls the whole list.
                        if ((resultZone.Id > 0) && (int.Parse(resultZone.Number) > 0))
                            result.Add(resultZone);
                    }
                }
                else
                    result = null;
            }
            catch
            {
                result = null;
            }

            return result;
        }

        private List<ExZone> GetSingleZone(string number)
        {
            var result = new List<ExZone>();

            try
            {
                // As with users, the object number is first resolved to n_abs, because zones are
                // filtered by that id.
                var resultLocation = sdk.GetObject(number);

                if (resultLocation != null)
                {
                    var listZone = sdk.GetZones(resultLocation.n_abs);

                    if (listZone != null)
                    {
                        foreach (var item in listZone.ToArray())
                        {
                            var resultZone = new ExZone
                            {
                                Id = int.Parse(item.n_abs),
                                ObjectID = int.Parse(item.objabs),
                                Number = item.Zone,
                                Name = item.Description
                            };

                            // Uses the same filter as GetAllZones, so an object whose zones are
                            // all invalid yields an empty list, which still counts as success.
                            if ((resultZone.Id > 0) && (int.Parse(resultZone.Number) > 0))
                                result.Add(resultZone);
                        }
                    }
                    else
                        result = null;
                }
                else
                    return null;
            }
            catch
            {
                result = null;
            }

            return result;
        }
    }
}
