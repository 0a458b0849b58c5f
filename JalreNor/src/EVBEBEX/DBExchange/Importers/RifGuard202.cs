/*
 * Imports objects and users from a password-protected Jet database over OLE DB and regroups
 * numbered objects into parent objects with sections. Callers set the file and password through
 * the fluent setters, then call ImportAll. It loads objects and users over two separate
 * connections, merges them through GroupSections and MergeSections, and returns a DataExCollection
 * whose zone and key lists are empty. Import errors are caught and reported through OnErrorImport
 * on thread-pool tasks, so handlers run off the caller's thread and may run after the call has
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using EVBEBEX.DBExchange.Arguments;
using EVBEBEX.DBExchange.Data;
using EVBEBEX.DBExchange.Interface;

namespace EVBEBEX.DBExchange.Importers
{
    public class RifGuard202 : IDataImporter
    {
        /// <summary>
        /// Raised from background tasks rather than inline, so subscribers must be thread-safe and
        /// cannot rely on the event firing before the importing method returns.
        /// </summary>
        public event EventHandler<ErrorArgs> OnErrorImport;

        /// <summary>
        /// Inserted verbatim into the connection string right after the provider part, so it must
        /// carry whatever connection-string text is needed to locate the database.
        /// </summary>
        private string _file;

        private string _password;

        /// <summary>
        /// Both queries read every column, and the loaders then pick columns by name, so a table
        /// without one of the expected columns makes every row fail and be skipped.
        /// </summary>
        private readonly string _objectsQuery;

        private readonly string _usersQuery;

        public ImportResult ImportAll()
        {
            DateTime timeOfDay = DateTime.Now;
            try
            {
                // Each loader opens its own connection and returns null when it could not open it
                // or threw.
                List<ExObject> objects = LoadObjects();
                List<ExSection> sections = new List<ExSection>();
                List<ExUser> users = LoadUsers();
                // A failed open can therefore produce two events: one from OpenConnection with the
                // driver's message, then the generic one from RaiseEmptyDataError.
                if (objects == null || sections == null || users == null)
                {
                    Task.Factory.StartNew(RaiseEmptyDataError);
                    return new ImportResult
                    {
                        Time = DateTime.Now - timeOfDay,
                        Success = false,
                        ErrorText = "not connected"
                    };
                }
                // Must run after both lists are loaded, because it rewrites users' object
                // references to point at the merged parent objects.
                MergeSections(ref objects, ref sections, ref users);
                return new ImportResult
                {
                    Time = DateTime.Now - timeOfDay,
                    Success = true,
                    Data = new DataExCollection
                    {
                        ListObject = objects,
                        ListSection = sections,
                        ListZone = new List<ExZone>(),
                        ListKey = new List<ExKey>(),
                        ListUser = users
                    }
                };
            }
            catch (Exception ex)
            {
                Task.Factory.StartNew(delegate
                {
                    this.OnErrorImport?.Invoke(this, new ErrorArgs(ex.Message, ex.StackTrace));
                });
                return new ImportResult
                {
                    Time = DateTime.Now - timeOfDay,
                    Success = false,
                    ErrorText = "not connected"
                };
            }
        }

        public ImportResult ImportSingle(string number)
        {
            // Returns a failed result at once without touching the database.
            return new ImportResult
            {
                Time = TimeSpan.Zero,
                Success = false,
                ErrorText = "НЕ РЕАЛИЗОВАНО"
            };
        }

        /// <summary>
        /// The setters for database, login, port and server ignore their value and only return this
        /// to keep call chaining working; only the file and password reach the connection string.
        /// </summary>
        public IDataImporter SetDatabase(string value)
        {
            return this;
        }

        public IDataImporter SetFile(string value)
        {
            _file = value;
            return this;
        }

        public IDataImporter SetLogin(string value)
        {
            return this;
        }

        public IDataImporter SetPassword(string value)
        {
            _password = value;
            return this;
        }

        public IDataImporter SetPort(int value)
        {
            return this;
        }

        public IDataImporter SetServer(string value)
        {
            return this;
        }

        public bool TestConnection()
        {
            // OpenConnection does not throw when Open fails, so the state check is what decides
            // the result.
            OleDbConnection oleDbConnection = OpenConnection();
            bool result = oleDbConnection.State == ConnectionState.Open;
            oleDbConnection.Close();
            return result;
        }

        /// <summary>
        /// Always returns the connection object, even when Open failed; callers must check State
        /// before using it and own its disposal.
        /// </summary>
        private OleDbConnection OpenConnection()
        {
            OleDbConnection oleDbConnection = new OleDbConnection(BuildConnectionString());
            try
            {
                oleDbConnection.Open();
            }
            catch (Exception errOpenConnection)
            {
                // The failure is reported asynchronously and otherwise swallowed, leaving the
                // connection closed.
                Task.Run(delegate
                {
                    this.OnErrorImport?.Invoke(this, new ErrorArgs(errOpenConnection.Message, errOpenConnection.StackTrace));
                });
            }
            return oleDbConnection;
        }

        private string BuildConnectionString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("Provider=Microsoft.Jet.OLEDB.4.0;");
            stringBuilder.Append(_file);
            stringBuilder.Append(";Jet OLEDB:Database Password=");
            stringBuilder.Append(_password);
            stringBuilder.Append(";Jet OLEDB:System database=\"\"");
            return stringBuilder.ToString();
        }

        private List<ExObject> LoadObjects()
        {
            try
            {
                List<ExObject> list = new List<ExObject>();
                using (OleDbConnection oleDbConnection = OpenConnection())
                {
                    if (oleDbConnection.State == ConnectionState.Open)
                    {
                        using (OleDbCommand oleDbCommand = new OleDbCommand(_objectsQuery, oleDbConnection))
                        {
                            using (OleDbDataReader oleDbDataReader = oleDbCommand.ExecuteReader())
                            {
                                while (oleDbDataReader.Read())
                                {
                                    try
                                    {
                                        // An Id that does not parse becomes -1 so the filter below
                                        // drops the row.
                                        ExObject eXObject = new ExObject
                                        {
                                            Id = ((int.TryParse(oleDbDataReader["Id"].ToString(), out int result)) ? result : (-1)),
                                            Number = oleDbDataReader["Number"].ToString(),
                                            Type = oleDbDataReader["Type"].ToString(),
                                            Name = oleDbDataReader["Name"].ToString(),
                                            Adds = oleDbDataReader["Adds"].ToString()
                                        };
                                        // A Number that is not an integer makes int.Parse throw,
                                        // and the empty catch then skips that row silently; zero
                                        // or negative numbers are dropped as well.
                                        if (eXObject.Id > 0 && int.Parse(eXObject.Number) > 0)
                                        {
                                            list.Add(eXObject);
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                                oleDbDataReader.Close();
                            }
                        }
                        return list;
                    }
                    // A null result, unlike an empty list, tells ImportAll that the connection
                    // could not be opened.
                    return null;
                }
            }
            catch (Exception errOpenConnection)
            {
                Task.Factory.StartNew(delegate
                {
                    this.OnErrorImport?.Invoke(this, new ErrorArgs(errOpenConnection.Message, errOpenConnection.StackTrace));
                });
                return null;
            }
        }

        private List<ExUser> LoadUsers()
        {
            try
            {
                List<ExUser> list = new List<ExUser>();
                using (OleDbConnection oleDbConnection = OpenConnection())
                {
                    if (oleDbConnection.State == ConnectionState.Open)
                    {
                        using (OleDbCommand oleDbCommand = new OleDbCommand(_usersQuery, oleDbConnection))
                        {
                            using (OleDbDataReader oleDbDataReader = oleDbCommand.ExecuteReader())
                            {
                                while (oleDbDataReader.Read())
                                {
                                    try
                                    {
                                        // Id and ObjectID use int.Parse, so a non-numeric value
                                        // throws and the empty catch skips that user.
                                        ExUser eXUser = new ExUser
                                        {
                                            Id = int.Parse(oleDbDataReader["Id"].ToString()),
                                            ObjectID = int.Parse(oleDbDataReader["ObjectID"].ToString()),
                                            ObjectNumber = oleDbDataReader["ObjectNumber"].ToString(),
                                            Name = oleDbDataReader["Name"].ToString(),
                                            PhoneHome = oleDbDataReader["PhoneHome"].ToString(),
                                            PhoneWork = oleDbDataReader["PhoneWork"].ToString(),
                                            Adds = oleDbDataReader["Adds"].ToString()
                                        };
                                        // Digits are stripped from the name and the rest trimmed:
                                        // for example "A1b2c " becomes "Abc", while "Op 7" becomes
                                        // "Op" and is then rejected for being shorter than three
                                        // characters.
                                        eXUser.Name = new string(eXUser.Name.ToCharArray().Where((char c) => !char.IsDigit(c)).ToArray()).Trim();
                                        if (eXUser.Id > 0 && eXUser.ObjectID > 0 && !string.IsNullOrWhiteSpace(eXUser.Name) && eXUser.Name.Length >= 3)
                                        {
                                            list.Add(eXUser);
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                                oleDbDataReader.Close();
                            }
                        }
                        return list;
                    }
                    return null;
                }
            }
            catch (Exception errOpenConnection)
            {
                Task.Factory.StartNew(delegate
                {
                    this.OnErrorImport?.Invoke(this, new ErrorArgs(errOpenConnection.Message, errOpenConnection.StackTrace));
                });
                return null;
            }
        }

        /// <summary>
        /// The lists are passed by ref because objects is replaced with a newly sorted list at the
        /// end; sections and users are filled and edited in place.
        /// </summary>
        private void MergeSections(ref List<ExObject> objects, ref List<ExSection> sections, ref List<ExUser> users)
        {
            foreach (var item in GroupSections(objects))
            {
                // The parent takes the Id of the group's first entry, so that first section and
                // its parent share one Id.
                ExObject key = item.Key;
                objects.Add(key);
                foreach (ExObject child in item.Value)
                {
                    // Each group member leaves the object list and reappears as a section whose
                    // Number is the last two digits of its GetNumberInt value.
                    objects.Remove(child);
                    sections.Add(new ExSection
                    {
                        Id = child.Id,
                        ObjectID = key.Id,
                        ObjectNumber = key.Number,
                        Number = child.GetNumberInt() % 100,
                        Name = child.Name
                    });
                    // Users attached to any member are moved to the parent, including users of the
                    // first member, whose Id the parent reuses.
                    foreach (ExUser user in users.Where((ExUser u) => u.ObjectID == child.Id))
                    {
                        user.ObjectID = key.Id;
                        user.ObjectNumber = key.Number;
                    }
                }
            }
            // Re-sorting puts the newly added parents in number order among the remaining objects.
            objects = (from v in objects
                       orderby v.GetNumberInt()
                       select v).ToList();
        }

        /// <summary>
        /// Detects groups of objects whose GetNumberInt values share a hundred, such as 1200, 1201
        /// and 1202, and returns a new parent object for each group mapped to the entries it
        /// absorbs.
        /// </summary>
        private Dictionary<ExObject, List<ExObject>> GroupSections(List<ExObject> objects)
        {
            Dictionary<ExObject, List<ExObject>> groups = new Dictionary<ExObject, List<ExObject>>();
            ExObject[] sorted = (from v in objects
                                 orderby v.GetNumberInt()
                                 select v).ToArray();
            for (int index = 0; index < sorted.Length; index++)
            {
                ExObject first = sorted[index];
                // A group starts only at a value ending in 00 that is directly followed in sorted
                // order by value+1; 1200 followed by 1202 does not start one.
                if (first.GetNumberInt() % 100 == 0 && index + 1 < sorted.Length && sorted[index + 1].GetNumberInt() == first.GetNumberInt() + 1)
                {
                    int objectNumber = first.GetNumberInt() / 100;
                    List<ExObject> members = new List<ExObject>();
                    // No group is made if an object with the bare parent number, here 12, already
                    // exists.
                    if (!objects.Any((ExObject v) => v.GetNumberInt() == objectNumber))
                    {
                        // Collects at most nine sorted entries from the start onward that share
                        // the hundred; later ones such as 1209 stay ordinary objects.
                        for (int i = index; i <= index + 8; i++)
                        {
                            if (i < sorted.Length && sorted[i].GetNumberInt() / 100 == objectNumber)
                            {
                                members.Add(sorted[i]);
                                continue;
                            }
                            // Skips the outer loop past the collected members: with values 1200,
                            // 1201, 1202 and 1300, three members are taken, index moves from 0 to
                            // 2, and the loop resumes at 1300. If all nine slots match, no skip
                            // happens, but the remaining members never end in 00, so none of them
                            // starts another group.
                            index += members.Count - 1;
                            break;
                        }
                        // The parent copies the first member's fields except Number, which becomes
                        // the hundred itself, for example "12".
                        groups.Add(new ExObject
                        {
                            Id = first.Id,
                            Number = objectNumber.ToString(),
                            Type = first.Type,
                            Name = first.Name,
                            Adds = first.Adds
                        }, members);
                    }
                }
            }
            return groups;
        }

        private void RaiseEmptyDataError()
        {
            // Raised when any loader returns null, which happens either when no connection was
            // opened or when a loader threw.
            this.OnErrorImport?.Invoke(this, new ErrorArgs("0 OBJECTS FROM MERGE", ""));
        }

        public RifGuard202()
        {
            _file = string.Empty;
            _password = string.Empty;
            // Both queries are fixed here, and the constructor starts the file and password empty
            // until the setters are called.
            _objectsQuery = "SELECT * FROM [КЛЮЧИ]";
            _usersQuery = "SELECT * FROM [ПЕРСОНАЛ]";
        }
    }
}
