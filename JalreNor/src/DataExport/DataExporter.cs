/*
 * Converts security-system records (objects, their parts, zones and customers) into the exchange
 * models ExObject, ExSection, ExZone and ExUser. ConvertObjects runs ConvertSecurityObject over a
 * list, while the part, zone and customer converters take the owning object's number and store it
 * both as an integer ObjectID and as a string ObjectNumber. Each single converter returns null
 * instead of throwing when its input is null, of another type, or lacks its number or description,
 * so callers must check every result for null. Blank optional text fields become string.Empty, and
 * no state is kept between calls.
 */
using System.Collections.Generic;
using EVBEBEX.AndromedaNetSdk.Models;
using EVBEBEX.DBExchange.Data;
using Localization;

namespace DataExport
{
    internal class DataExporter
    {
        public static List<ExObject> ConvertObjects(List<SecurityObject> securityObjects)
        {
            // A null or empty list gives null, not an empty list. A non-empty list whose entries
            // all fail gives an empty list, so callers see two different "nothing" results.
            if (securityObjects == null || securityObjects.Count == 0)
            {
                return null;
            }
            // The input count is an upper bound on the output size, because entries are only
            // dropped and never added.
            List<ExObject> result = new List<ExObject>(capacity: securityObjects.Count);
            foreach (var securityObject in securityObjects)
            {
                try
                {
                    var exObject = ConvertSecurityObject(securityObject);
                    // An entry without an account number or name converts to null and is left out.
                    if (exObject != null)
                        result.Add(exObject);

                }
                catch
                {
                }

            }
            return result;
        }


        /// <summary>
        /// The parameter is typed object, so anything that is not a SecurityObject makes the "as"
        /// cast yield null. The following member access then throws, and the catch returns null.
        /// </summary>
        public static ExObject ConvertSecurityObject(object securityObject)
        {
            ExObject result;
            try
            {
                if (securityObject != null)
                {
                    int? accountNumber = (securityObject as SecurityObject).AccountNumber;
                    // Both parts are required. For example, account 1234 named "Main" converts,
                    // but a record with no account number, or with a blank name, gives null.
                    if (accountNumber.HasValue && !string.IsNullOrWhiteSpace((securityObject as SecurityObject).Name))
                    {
                        var exObject = new ExObject();
                        accountNumber = (securityObject as SecurityObject).AccountNumber;
                        // The account number fills two fields: account 1234 gives Id 1234 and
                        // Number "1234".
                        exObject.Id = accountNumber.Value;
                        accountNumber = (securityObject as SecurityObject).AccountNumber;
                        int number = accountNumber.Value;
                        exObject.Number = number.ToString();
                        // A null or whitespace address is stored as string.Empty, never null.
                        exObject.Adds = string.IsNullOrWhiteSpace((securityObject as SecurityObject).Address) ? string.Empty : (securityObject as SecurityObject).Address;
                        exObject.Name = (securityObject as SecurityObject).Name;
                        exObject.Type = string.IsNullOrWhiteSpace((securityObject as SecurityObject).TypeName) ? string.Empty : (securityObject as SecurityObject).TypeName;
                        result = exObject;
                    }
                    else
                    {
                        result = null;
                    }
                }
                else
                {
                    result = null;
                }
            }
            catch
            {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Builds a section of the object numbered objectNumber from a PartObject. Any other type
        /// is caught and gives null, as in ConvertSecurityObject.
        /// </summary>
        public static ExSection ConvertPartToSection(int objectNumber, object part)
        {
            ExSection result;
            try
            {
                if (part != null)
                {
                    int? partNumber = (part as PartObject).PartNumber;
                    // The description is checked here, so the blank test on the next assignment
                    // always picks PartDesc.
                    if (partNumber.HasValue && !string.IsNullOrWhiteSpace((part as PartObject).PartDesc))
                    {
                        ExSection section = new ExSection();
                        section.Name = string.IsNullOrWhiteSpace((part as PartObject).PartDesc) ? string.Empty : (part as PartObject).PartDesc;
                        // With objectNumber 7, ObjectID becomes 7 and ObjectNumber becomes "7".
                        section.ObjectID = objectNumber;
                        section.ObjectNumber = objectNumber.ToString();
                        partNumber = (part as PartObject).PartNumber;
                        // A section keeps its number as an integer, while ExZone below stores its
                        // number as a string.
                        section.Number = partNumber.Value;
                        result = section;
                    }
                    else
                    {
                        result = null;
                    }
                }
                else
                {
                    result = null;
                }
            }
            catch
            {
                result = null;
            }
            return result;
        }

        public static ExZone ConvertZone(int objectNumber, object zone)
        {
            ExZone result;
            try
            {
                if (zone != null)
                {
                    int? zoneNumber = (zone as ZoneObject).ZoneNumber;
                    // Zones follow the same rule as parts: both a zone number and a non-blank
                    // description are required, otherwise the result is null.
                    if (zoneNumber.HasValue && !string.IsNullOrWhiteSpace((zone as ZoneObject).ZoneDesc))
                    {
                        ExZone exZone = new ExZone();
                        exZone.Name = string.IsNullOrWhiteSpace((zone as ZoneObject).ZoneDesc) ? string.Empty : (zone as ZoneObject).ZoneDesc;
                        exZone.ObjectID = objectNumber;
                        exZone.ObjectNumber = objectNumber.ToString();
                        zoneNumber = (zone as ZoneObject).ZoneNumber;
                        int number = zoneNumber.Value;
                        // Zone number 3 becomes Number "3".
                        exZone.Number = number.ToString();
                        result = exZone;
                    }
                    else
                    {
                        result = null;
                    }
                }
                else
                {
                    result = null;
                }
            }
            catch
            {
                result = null;
            }
            return result;
        }

        public static ExUser ConvertCustomer(int objectNumber, object customer)
        {
            ExUser result;
            try
            {
                // Only the customer name is required. A missing user number does not reject the
                // customer; it takes the fallback key below.
                if (customer != null && string.IsNullOrWhiteSpace((customer as CustomerObject).ObjCustName) == false)
                {
                    ExUser user = new ExUser();
                    user.Name = (customer as CustomerObject).ObjCustName;
                    user.Adds = string.IsNullOrWhiteSpace((customer as CustomerObject).ObjCustAddress) ? string.Empty : (customer as CustomerObject).ObjCustAddress;
                    int? userNumber = (customer as CustomerObject).UserNumber;
                    if (userNumber == null || (customer as CustomerObject).UserNumber == null)
                    {
                        // With no user number, KeyNumber comes from the string that
                        // AssemblyCryptoHelper.DecryptStringAt returns for index 2200, cast to
                        // string.
                        user.KeyNumber = (string)AssemblyCryptoHelper.DecryptStringAt(2200);
                    }
                    else
                    {
                        userNumber = (customer as CustomerObject).UserNumber;
                        int number = userNumber.Value;
                        // User number 42 gives KeyNumber "42".
                        user.KeyNumber = number.ToString();
                    }
                    user.ObjectID = objectNumber;
                    user.ObjectNumber = objectNumber.ToString();
                    // Title maps to Role, first phone to PhoneMobile and second phone to
                    // PhoneWork. A blank value in any of them becomes string.Empty.
                    user.Role = string.IsNullOrWhiteSpace((customer as CustomerObject).ObjCustTitle) ? string.Empty : (customer as CustomerObject).ObjCustTitle;
                    user.PhoneMobile = string.IsNullOrWhiteSpace((customer as CustomerObject).ObjCustPhone1) ? string.Empty : (customer as CustomerObject).ObjCustPhone1;
                    user.PhoneWork = string.IsNullOrWhiteSpace((customer as CustomerObject).ObjCustPhone2) ? string.Empty : (customer as CustomerObject).ObjCustPhone2;
                    result = user;
                }
                else
                {
                    result = null;
                }
            }
            catch
            {
                result = null;
            }
            return result;
        }
    }
}
