/*
 * Holds one monitored object as a set of string properties on top of DictonaryBuilder. Object_Add
 * fills the registration fields for a new entry and marks it with the service status. GetStatus
 * reads the State string, set from elsewhere, as a status flag value and reports whether the
 * object counts as active.
 */
using System;
using System.Linq;
using EVBEBEX.Kobra8NetSdk.Enums;

namespace EVBEBEX.Kobra8NetSdk.DataElements
{
    public class Object  : DictonaryBuilder
    {
        public string n_abs { get; set; }
        public string ReceiptDate { get; set; }
        public string number { get; set; }
        public string name { get; set; }
        public string addrcity { get; set; }
        public string addrnp { get; set; }
        public string address { get; set; }
        public string tel { get; set; }
        public string passwrd { get; set; }

        public string obsltex1 { get; set; }
        public string obsltex2 { get; set; }
        public string ObjectNumber { get; set; }
        public string addrec { get; set; }
        public string SpiCode { get; set; }
        public string GeneralValue { get; set; }
        public string InputTask { get; set; }
        public string offtel { get; set; }
        public string dognum { get; set; }
        public string dogdate { get; set; }
        public string keynum { get; set; }
        public string mesto { get; set; }
        public string lchet { get; set; }
        public string Seal { get; set; }
        public string manager { get; set; }
        public string sostobj { get; set; }
        public string State { get; set; }
        public string typeo { get; set; }
        public string evnumber { get; set; }
        public string status { get; set; }



        /// <summary>
        /// The obj_type argument goes into ObjectNumber, and typeo takes type_system instead.
        /// status is stored as the decimal text of ObjectSostType.Obsluzhivanie's integer value.
        /// </summary>
        public static Object Object_Add(string pco_number, string obj_type, string obj_name, string obj_city, string obj_region, string obj_adds, string obj_phone, string type_system = "16", string template_num = "1020")
        {
            return new Object {
                number = pco_number,
                ObjectNumber = obj_type,
                name = obj_name,
                addrcity = obj_city,
                address = obj_adds,
                addrnp = obj_region,
                typeo = type_system,
                tel = obj_phone,
                evnumber = template_num,
                status = ((int)ObjectSostType.Obsluzhivanie).ToString()
            };
        }

        /// <summary>
        /// Returns true only when State starts with a parsable integer whose flags include neither
        /// Deactivated nor Obsluzhivanie. Null, blank or non-numeric State gives false.
        /// </summary>
        public bool GetStatus()
        {
            if (string.IsNullOrWhiteSpace(this.State))
                return false;

            // Only the text before the first comma is parsed, so a State of "12,3" is read as 12.
            if (!int.TryParse(this.State.Split(',').FirstOrDefault(), out var parsedInt))
                return false;

            // The cast accepts any integer, including values no enum member defines, and HasFlag
            // then tests its bits.
            var currentStatus = (ObjectSostType)parsedInt;

            if (currentStatus.HasFlag(ObjectSostType.Deactivated))
                return false;

            return !currentStatus.HasFlag(ObjectSostType.Obsluzhivanie);
        }
    }
}
