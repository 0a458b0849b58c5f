/*
 * Reads and adds rows in tables on a remote server, and sends service and message commands to it,
 * as JSON over HTTP POST. Each table call builds a ClientQuery from a gettable or addtable
 * command, a table name, a field dictionary taken from a template or data object and optional
 * filters. It wraps the query in a d_table ClientPacket carrying the PUDHash from the shared
 * ServerSettings and hands it to HttpRequestSend, which serializes it, posts it to the settings
 * Url and parses a ServerPacket. Reads turn that packet's data into typed lists through
 * BuilderJson, and adds return its n_abs. Service and message commands go through
 * HttpRequestSendString instead, and their raw reply text is checked for "true". Failures come
 * back as null, -1 or false, and failures found in HttpRequestSend or TestConnection are also
 * reported through ErrorHttp.
 */
using EVBEBEX.Kobra8NetSdk.DataElements;
using EVBEBEX.Kobra8NetSdk.Enums;
using EVBEBEX.Kobra8NetSdk.Http;
using EVBEBEX.Kobra8NetSdk.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Object = EVBEBEX.Kobra8NetSdk.DataElements.Object;

namespace EVBEBEX.Kobra8NetSdk
{
    public class Kobra8Sdk
    {
        /// <summary>
        /// Handlers receive only a text message. HttpRequestSend raises the event for failed or
        /// unparsed requests, and TestConnection raises it for exceptions it catches;
        /// HttpRequestSendString never raises it.
        /// </summary>
        public delegate void ErrorHttpEventHandler(object Sender, String e);
        public event ErrorHttpEventHandler ErrorHttp = null;
        //Server settings
        private ServerSettings server_settings = null;

        /// <summary>
        /// Host and salt are not set here, so callers fill them with SetNewConfig on this same
        /// settings object before sending requests.
        /// </summary>
        public Kobra8Sdk()
        {
            server_settings = new ServerSettings();
        }
        /// <summary>
        /// Initialize server params
        /// </summary>
        /// <param name="server">Server adress</param>
        /// <param name="pud">Authkey(hash)</param>
        public Kobra8Sdk(String server, String pud)
        {
            server_settings = new ServerSettings
            {
                ServerHost = server,
                Salt = pud
            };
        }

        /// <summary>
        /// Set new Server params
        /// </summary>
        /// <param name="server">Server adress</param>
        /// <param name="pud">Authkey(hash)</param>
        public void SetNewConfig(String server, String pud)
        {
            // Updates the existing settings object instead of replacing it. Every request reads
            // server_settings when it is sent, so the new values apply from the next call on.
            server_settings.ServerHost = server;
            server_settings.Salt = pud;
        }
        /// <summary>
        /// Test valid server adress and authkey(hash)
        /// </summary>
        /// <returns>Successfull</returns>
        public Boolean TestConnection()
        {
            // Only this method catches exceptions. Every other public method lets exceptions from
            // serialization, the HTTP call or parsing propagate to the caller.
            try
            {
                // A gettable on the object table with no field dictionary; any reply that parses
                // into a ServerPacket counts as a working host and key.
                ClientQuery cq = new ClientQuery(QueryCommands.gettable, Object.NameTable);
                ClientPacket cp = new ClientPacket(PacketCommands.d_table, server_settings.PUDHash, cq);
                // A failed request has already raised ErrorHttp inside HttpRequestSend before
                // returning null, so the catch below reports only thrown exceptions.
                if (HttpRequestSend(cp) != null)
                    return true;
            }
            catch (Exception e)
            {
                ErrorHttp?.Invoke(this, e.Message);
            }

            return false;
        }
        /// <summary>
        /// Setting service type cmd by object number
        /// </summary>
        /// <param name="number">Object number</param>
        /// <param name="time">Service time</param>
        /// <param name="who_set">Service in settingop</param>
        /// <param name="reason">Service reason</param>
        /// <returns>successful</returns>
        public Boolean SetObjToService(String number, TimeSpan time, String who_set, String reason)
        {
            ClientCommand cm = new ClientCommand(server_settings.PUDHash);
            cm.number = number;
            // The time is sent as days, hours, minutes and seconds; for example, 1 day 2 hours 30
            // minutes becomes "01.02:30:00", and 90 minutes becomes "00.01:30:00".
            cm.time = time.ToString(@"dd\.hh\:mm\:ss");
            cm.who = who_set;
            cm.cause = reason;
            // The same who_set value fills both who and user.
            cm.user = who_set;
            String result;
            // False here means the POST did not succeed. No ErrorHttp event is raised on this
            // path.
            if (!HttpRequestSendString(cm, out result))
                return false;

            if (result != null)
                return result.ToLowerInvariant().Contains("true");

            return false;
        }
        /// <summary>
        /// Create service mess and set to user
        /// </summary>
        /// <param name="number">Object number</param>
        /// <param name="user">Service number</param>
        /// <param name="message">Message</param>
        /// <returns>successful</returns>
        public Boolean SetWriteMessage(String number, String user, String message)
        {

            // Follows the same send-and-check-for-"true" path as SetObjToService, with the object
            // number, target user and message text as fields.
            ClientMessage cm = new ClientMessage(server_settings.PUDHash);
            cm.number = number;
            cm.user = user;
            cm.desc = message;
            String result;
            if (!HttpRequestSendString(cm, out result))
                return false;

            if (result != null)
                return result.ToLowerInvariant().Contains("true");

            return false;
        }
        /// <summary>
        /// Get List Service users
        /// </summary>
        /// <returns>List Operator</returns>
        public List<Operator> GetServiceUsers()
        {
            // Passes an empty string where the other reads pass a field dictionary built from a
            // template object.
            ClientQuery cq = new ClientQuery(QueryCommands.gettable, Operator.NameTable, String.Empty);
            ClientPacket cp = new ClientPacket(PacketCommands.d_table, server_settings.PUDHash, cq);
            ServerPacket sp = HttpRequestSend(cp);
            // Returns null when the request fails. Otherwise the result is whatever BuilderJson
            // makes of the data text.
            if (sp != null)
                return BuilderJson.GetListServiceUsers(sp.data.ToString());

            return null;
        }

        /// <summary>
        /// Add new Object (Сreate)
        /// </summary>
        /// <param name="obj">Object data</param>
        /// <returns>ABS NUMBER</returns>
        public int AddObject(Object obj)
        {

            // The row's values come from obj.GetDictonary(), so a null obj throws before any
            // request is sent.
            ClientQuery cq = new ClientQuery(QueryCommands.addtable, Object.NameTable, obj.GetDictonary());
            ClientPacket cp = new ClientPacket(PacketCommands.d_table, server_settings.PUDHash, cq);
            ServerPacket sp = HttpRequestSend(cp);
            if (sp != null)
                return sp.n_abs;

            return -1;
        }

        /// <summary>
        /// Add new User
        /// </summary>
        /// <param name="user">User data</param>
        /// <returns>ABS NUMBER</returns>
        public int AddUser(User user)
        {

            // Same add path as AddObject, against the user table.
            ClientQuery cq = new ClientQuery(QueryCommands.addtable, User.NameTable, user.GetDictonary());
            ClientPacket cp = new ClientPacket(PacketCommands.d_table, server_settings.PUDHash, cq);
            ServerPacket sp = HttpRequestSend(cp);
            if (sp != null)
                return sp.n_abs;

            return -1;
        }
        /// <summary>
        /// Add new UserReferens
        /// </summary>
        /// <param name="user_ref">User Referens data</param>
        /// <returns>ABS NUMBER</returns>
        public int AddUserReferens(UserReferens user_ref)
        {

            // Same add path as AddObject, against the user reference table.
            ClientQuery cq = new ClientQuery(QueryCommands.addtable, UserReferens.NameTable, user_ref.GetDictonary());
            ClientPacket cp = new ClientPacket(PacketCommands.d_table, server_settings.PUDHash, cq);
            ServerPacket sp = HttpRequestSend(cp);
            if (sp != null)
                return sp.n_abs;

            return -1;
        }
        /// <summary>
        /// Add Alarm Zone and Key
        /// </summary>
        /// <param name="evn_orverride">EventOverride data</param>
        /// <returns>ABS NUMBER EventOverride</returns>
        public int AddZoneAndKey(EventOverride evn_orverride)
        {
            // Same add path as AddObject, against the EventOverride table. The value returned is
            // the new EventOverride's n_abs.
            ClientQuery cq = new ClientQuery(QueryCommands.addtable, EventOverride.NameTable, evn_orverride.GetDictonary());
            ClientPacket cp = new ClientPacket(PacketCommands.d_table, server_settings.PUDHash, cq);
            ServerPacket sp = HttpRequestSend(cp);
            if (sp != null)
                return sp.n_abs;

            return -1;
        }

        /// <summary>
        /// Add GsmIntegration
        /// </summary>
        /// <param name="obj">GsmIntegration data</param>
        /// <returns>ABS NUMBER</returns>
        public int AddGsmIntegration(GsmIntegration obj)
        {
            // Same add path as AddObject, against the GsmIntegration table.
            ClientQuery cq = new ClientQuery(QueryCommands.addtable, GsmIntegration.NameTable, obj.GetDictonary());
            ClientPacket cp = new ClientPacket(PacketCommands.d_table, server_settings.PUDHash, cq);
            ServerPacket sp = HttpRequestSend(cp);
            if (sp != null)
                return sp.n_abs;

            return -1;
        }
        /// <summary>
        /// Get all objects
        /// </summary>
        /// <returns>List object</returns>
        public List<Object> GetObjects()
        {
            // The template is only a carrier for GetDictonary: every value is an empty string, and
            // reads differ in which properties they set, which decides the field dictionary they
            // send.
            Object p = new Object()
            {
                n_abs = "",
                number = "",
                ObjectNumber = "",
                name = "",
                addrcity = "",
                addrnp = "",
                address = ""
            };

            ClientQuery cq = new ClientQuery(QueryCommands.gettable, Object.NameTable, p.GetDictonary());
            ClientPacket cp = new ClientPacket(PacketCommands.d_table, server_settings.PUDHash, cq);
            ServerPacket sp = HttpRequestSend(cp);
            if (sp != null)
                return BuilderJson.GetListObject(sp.data.ToString());

            return null;
        }
        /// <summary>
        /// Get Object by number
        /// </summary>
        /// <returns>Object</returns>
        public Object GetObject(String number)
        {
            // Same template as GetObjects, narrowed below by a number filter.
            Object p = new Object()
            {
                n_abs = "",
                number = "",
                ObjectNumber = "",
                name = "",
                addrcity = "",
                addrnp = "",
                address = ""
            };
            ClientQuery cq = new ClientQuery(QueryCommands.gettable, Object.NameTable, p.GetDictonary());
            // Filter values are passed as given, so a null number is still added as a filter.
            cq.FilteAdd("number", number);
            ClientPacket cp = new ClientPacket(PacketCommands.d_table, server_settings.PUDHash, cq);
            ServerPacket sp = HttpRequestSend(cp);
            if (sp != null)
            {
                var objects = BuilderJson.GetListObject(sp.data.ToString());
                // When several rows come back, only the first is returned. Null means a failed
                // request, an unparsed list or no matching row.
                if (objects != null && objects.Count > 0)
                    return objects[0];
            }
            return null;
        }

        /// <summary>
        /// Get all users
        /// </summary>
        /// <returns>List user</returns>
        public List<User> GetUsers()
        {
            User p = new User()
            {
                n_abs = "",
                dolznost = "",
                fio = "",
                address = "",
                phoneh = "",
                phones = "",
                phonew = ""
            };

            ClientQuery cq = new ClientQuery(QueryCommands.gettable, User.NameTable, p.GetDictonary());
            ClientPacket cp = new ClientPacket(PacketCommands.d_table, server_settings.PUDHash, cq);
            ServerPacket sp = HttpRequestSend(cp);
            if (sp != null)
                return BuilderJson.GetListUser(sp.data.ToString());

            return null;
        }
        /// <summary>
        /// Get all users referens
        /// </summary>
        /// <returns>List user referens</returns>
        public List<UserReferens> GetUserReferens()
        {

            // Template for the user reference table, used in the same way as the one in
            // GetObjects.
            UserReferens p = new UserReferens()
            {
                n_obj = "",
                n_abs = "",
                n_otvl = "",
                numc = "",
                lk = ""
            };

            ClientQuery cq = new ClientQuery(QueryCommands.gettable, UserReferens.NameTable, p.GetDictonary());
            ClientPacket cp = new ClientPacket(PacketCommands.d_table, server_settings.PUDHash, cq);
            ServerPacket sp = HttpRequestSend(cp);
            if (sp != null)
                return BuilderJson.GetListUserReferens(sp.data.ToString());

            return null;
        }
        /// <summary>
        /// Get user referens by object abs
        /// </summary>
        /// <returns>List user referens</returns>
        public List<UserReferens> GetUserReferens(String obj_abs)
        {

            UserReferens p = new UserReferens()
            {
                n_obj = "",
                n_abs = "",
                n_otvl = "",
                numc = "",
                lk = ""
            };

            ClientQuery cq = new ClientQuery(QueryCommands.gettable, UserReferens.NameTable, p.GetDictonary());
            // The filter key is "obj_abs", even though the template's matching property is named
            // n_obj.
            cq.FilteAdd("obj_abs", obj_abs);
            ClientPacket cp = new ClientPacket(PacketCommands.d_table, server_settings.PUDHash, cq);
            ServerPacket sp = HttpRequestSend(cp);
            if (sp != null)
                return BuilderJson.GetListUserReferens(sp.data.ToString());

            return null;
        }

        /// <summary>
        /// Get Object status by number
        /// </summary>
        /// <param name="number">Object number</param>
        /// <returns>Object status</returns>
        public Boolean GetObjectStatus(String number)
        {
            // Only State is set on the template, so this read's field dictionary differs from the
            // one GetObject sends.
            Object p = new Object()
            {
                State = ""
            };
            ClientQuery cq = new ClientQuery(QueryCommands.gettable, Object.NameTable, p.GetDictonary());
            cq.FilteAdd("number", number);
            ClientPacket cp = new ClientPacket(PacketCommands.d_table, server_settings.PUDHash, cq);
            ServerPacket sp = HttpRequestSend(cp);
            if (sp != null)
            {
                var objects = BuilderJson.GetListObject(sp.data.ToString());
                Object obj = null;
                if (objects != null)
                    obj = objects.FirstOrDefault();
                // The template is discarded here, and p now holds the first parsed row. An empty
                // or null list gives false, the same answer as a row whose GetStatus returns
                // false.
                p = obj;
                if (p == null)
                    return false;
                return p.GetStatus();
            }
            // Reached only when the request failed or the reply did not parse; nothing was read,
            // so the site is reported as false, as when no row matches.
            return false;
        }
        /// <summary>
        /// Get all zones
        /// </summary>
        /// <returns>List zones</returns>
        public List<EventOverride> GetZones()
        {
            EventOverride p = new EventOverride()
            {
                n_abs = "",
                objabs = "",
                Zone = "",
                Description = ""
            };

            ClientQuery cq = new ClientQuery(QueryCommands.gettable, EventOverride.NameTable, p.GetDictonary());
            // The fixed tiptrevog value limits the result to one type of event override.
            // GetZones(String) uses the same literal, so a change must be made in both places.
            cq.FilteAdd("tiptrevog", "Тревожные входы");
            ClientPacket cp = new ClientPacket(PacketCommands.d_table, server_settings.PUDHash, cq);
            ServerPacket sp = HttpRequestSend(cp);
            if (sp != null)
                return BuilderJson.GetListEventOverride(sp.data.ToString());

            return null;

        }
        /// <summary>
        /// Get zones by object abs
        /// </summary>
        /// <returns>List zones</returns>
        public List<EventOverride> GetZones(String obj_abs)
        {
            EventOverride p = new EventOverride()
            {
                n_abs = "",
                objabs = "",
                Zone = "",
                Description = ""
            };

            ClientQuery cq = new ClientQuery(QueryCommands.gettable, EventOverride.NameTable, p.GetDictonary());
            cq.FilteAdd("tiptrevog", "Тревожные входы");
            // Adds the object filter on top of the same tiptrevog filter used by the unfiltered
            // overload.
            cq.FilteAdd("obj_abs", obj_abs);
            ClientPacket cp = new ClientPacket(PacketCommands.d_table, server_settings.PUDHash, cq);
            ServerPacket sp = HttpRequestSend(cp);
            if (sp != null)
                return BuilderJson.GetListEventOverride(sp.data.ToString());

            return null;

        }
        /// <summary>
        /// Get GsmIntegration list
        /// </summary>
        public List<GsmIntegration> GetGsmIntegration()
        {
            GsmIntegration p = new GsmIntegration()
            {
                number = "",
                numtel = ""
            };

            ClientQuery cq = new ClientQuery(QueryCommands.gettable, GsmIntegration.NameTable, p.GetDictonary());
            // Only rows whose type is "SMS" are requested.
            cq.FilteAdd("type", "SMS");
            ClientPacket cp = new ClientPacket(PacketCommands.d_table, server_settings.PUDHash, cq);
            ServerPacket sp = HttpRequestSend(cp);
            if (sp != null)
                return BuilderJson.GetListGsmIntegration(sp.data.ToString());

            return null;
        }


        /// <summary>
        /// Send data request on server and get result
        /// </summary>
        /// <param name="data">Data</param>
        /// <returns>ServerPacket</returns>
        private ServerPacket HttpRequestSend(object data)
        {
            // Takes any object. Every caller passes a ClientPacket.
            String post_data = BuilderJson.ClientDataToJson(data);

            // A new Http.Client is created for each request, and the Url is read from the current
            // settings every time.
            RequestResult rr = new Http.Client().RequestPost(server_settings.Url, post_data);
            // Data is cast to string, so a reply whose Data is not a string throws
            // InvalidCastException. Blank text skips parsing and drops through to the "Packet not
            // parsed." report.
            if (rr.Success && !String.IsNullOrWhiteSpace((string)rr.Data))
            {
                // The parsed packet is returned as is, so callers check it only for null before
                // reading data or n_abs.
                return BuilderJson.ServerJsonToData((string)rr.Data);
            }
            else if (!String.IsNullOrWhiteSpace(rr.Error))
            {
                if (ErrorHttp != null)
                    ErrorHttp.Invoke(this, rr.Error);
                return null;
            }
            // Covers a successful post with blank data, or a failed post with no error text.
            if (ErrorHttp != null)
                ErrorHttp.Invoke(this, "Packet not parsed.");

            return null;
        }

        /// <summary>
        /// Send data request on server and get string
        /// </summary>
        /// <param name="data">Data</param>
        /// <param name="result">Result string</param>
        /// <returns>successful</returns>
        private Boolean HttpRequestSendString(object data, out string result)
        {

            // Serializes the same way as HttpRequestSend, but the reply is never parsed into a
            // ServerPacket.
            String post_data = BuilderJson.ClientDataToJson(data);

            RequestResult rr = new Http.Client().RequestPost(server_settings.Url, post_data);
            // A null result or an unsuccessful post both give false with a null result. Nothing is
            // reported through ErrorHttp.
            if (rr != null && rr.Success)
            {

                // Data may still be null on success, which is why SetObjToService and
                // SetWriteMessage check result for null before searching it.
                result = (String)rr.Data;
                return true;

            }


            result = null;
            return false;
        }
    }
}
