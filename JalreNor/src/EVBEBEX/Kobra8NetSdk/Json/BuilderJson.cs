/*
 * Converts between JSON text and SDK objects with Newtonsoft.Json, catching every exception
 * instead of throwing. Serialization writes compact JSON. Each typed reader passes its text to
 * JsonToObject, so any parse failure comes back as null rather than an exception.
 */
using System;
using System.Collections.Generic;
using EVBEBEX.Kobra8NetSdk.DataElements;
using EVBEBEX.Kobra8NetSdk.Enums;
using Newtonsoft.Json;

namespace EVBEBEX.Kobra8NetSdk.Json
{
    public static class BuilderJson
    {
        
        
        public static string ClientDataToJson(object data)
        {
            try
            {
                // Formatting.None writes all of the JSON on one line with no indentation.
                return JsonConvert.SerializeObject(data,Formatting.None);
            }
            catch
            {
                // Callers must check for null, because any serialization failure is hidden here.
                return null;
            }
        }

        
        
        public static T JsonToObject<T>(String json)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch
            {
                // For reference types, such as ServerPacket or the List readers below, this is
                // null. For value types it is the zero value, which looks the same as a real zero.
                return default(T);
            }
        }

        
        
        public static ServerPacket ServerJsonToData(String json)
        {
            return JsonToObject<ServerPacket>(json);
        }

        public static List<Operator> GetListServiceUsers(string json)
        {
            return JsonToObject<List<Operator>>(json);
        }

        public static List<DataElements.Object> GetListObject(string json)
        {
            return JsonToObject<List<DataElements.Object>>(json);
        }
        
        public static List<User> GetListUser(string json)
        {
            return JsonToObject<List<User>>(json);
        }
        
        public static List<UserReferens> GetListUserReferens(string json)
        {
            return JsonToObject<List<UserReferens>>(json);
        }
        
        public static List<EventOverride> GetListEventOverride(string json)
        {
            return JsonToObject<List<EventOverride>>(json);
        }
        
        public static List<GsmIntegration> GetListGsmIntegration(string json)
        {
            return JsonToObject<List<GsmIntegration>>(json);
        }
    }
}
