/*
 * Parses a SIP destination string into its address, user part and a normalized phone number,
 * keeping the raw string as Value. The constructor runs these steps in order: it extracts the
 * address and the user, takes the phone from the address, strips tokens and rewrites the prefix.
 * TryCreate wraps it so that bad input yields null.
 */
using System;
using System.Text.RegularExpressions;
using System.Linq;

namespace SIPWrap
{
    public class DestinationInfo
    {
        /// <summary>
        /// Each token is removed from Phone wherever it occurs, before trimming and the length
        /// checks.
        /// </summary>
        internal readonly string[] phoneStripTokens = new string[] { "TOKEN_1", "TOKEN_2", "TOKEN_3", "TOKEN_4", "TOKEN_5" };
        public string Tag { get; set; }
        public string Value { get; internal set; }
        public string User { get; internal set; }
        public string Sip { get; internal set; }
        public string Phone { get; internal set; }

        internal DestinationInfo()
        {
            Sip = string.Empty;
            User = string.Empty;
            Value = string.Empty;
            Phone = string.Empty;
        }
        internal DestinationInfo(string destination)
        {
            Value = destination;

            // The group is lazy, so it ends at the first '>' or ';' after the address.
            Regex regexSIP = new Regex(@"sip:(.+?)[>;]");
            if (regexSIP.IsMatch(destination))
                Sip = regexSIP.Match(destination).Groups[1].ToString();
            else
                Sip = string.Empty;

            // Group 1 is greedy, so it runs to the last '@' followed by text and a ';' or '>'; for
            // "<sip:1234@host>" User is "1234".
            Regex regexUser = new Regex(@"sip:(.+)@(.+)[;>]");
            if (regexUser.IsMatch(destination))
                User = regexUser.Match(destination).Groups[1].ToString();
            else
                User = string.Empty;

            var splitedSIP = Sip.Split('@');
            // Split always returns at least one element, so an empty Sip gives an empty first part
            // and Phone falls back to the whole destination.
            Phone = splitedSIP.Count() > 0 && !string.IsNullOrWhiteSpace(splitedSIP[0]) ? splitedSIP[0] : destination;
            if (string.IsNullOrWhiteSpace(Phone))
                return;

            foreach (var s in phoneStripTokens)
            {
                Phone = Phone.Replace(s, "");
            }
            Phone = Phone.Trim();

            long number;
            // A 10-digit number gets a leading 9, so "9001234567" becomes "99001234567"; an
            // 11-character value starting with 8 has that 8 replaced, so "89001234567" becomes
            // "99001234567".
            if (long.TryParse(Phone, out number) && Phone.Length == 10)
            {
                Phone = "9" + Phone;
            }
            else if (Phone.Length == 11)
            {
                if (Phone.ToCharArray()[0].Equals('8'))
                {
                    Phone = "9" + Phone.Substring(1);
                }
            }
        }

        /// <summary>
        /// Returns null when o is not a string, or when it is null, since the regex match throws on
        /// null input.
        /// </summary>
        internal static DestinationInfo TryCreate(object o)
        {
            try
            {
                return new DestinationInfo((string)o);
            }
            catch
            {
                return null; ;
            }
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
