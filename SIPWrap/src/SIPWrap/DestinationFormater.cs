/*
 * Turns a raw phone string or a SIP destination into a CallerIdentifier whose Phone field holds a
 * normalised number for matching. FromPhone and FromSip both strip decoration characters with
 * RemoveIgnoredChars and then pass the result to ConfigPhone. ConfigPhone rewrites ten-digit
 * numbers, and eleven-character numbers that start with '8', into an eleven-character form that
 * starts with '7'. FromSip first takes the user part before '@' from the sip: address, using a
 * regex limited by a 500 ms timeout, and returns null on any failure instead of throwing.
 */
using System;
using System.Text;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Linq;

namespace SIPWrap
{
    public class DestinationFormater : IDestinationFormater
    {
        internal readonly char[] ignoredChars;
        internal TimeSpan timeout;
        /// <summary>
        /// Group 1 is a lazy capture, so for "&lt;sip:100@host&gt;;tag=1" it stops at the first
        /// '&gt;' and yields "100@host".
        /// </summary>
        private Regex sipRegex;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DestinationFormater()
        {
            // Characters that only decorate a phone number.
            this.ignoredChars = new[] { '+', '-', '(', ')', ' ' };
            this.timeout = TimeSpan.FromMilliseconds(500);
            // The address pattern DestinationInfo uses: what follows "sip:" up to the first '>'
            // or ';'.
            this.sipRegex = new Regex(@"sip:(.+?)[>;]", RegexOptions.None, this.timeout);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CallerIdentifier FromPhone(string phone)
        {
            // Null, empty or whitespace input gives null rather than an identifier with an empty
            // phone.
            if (string.IsNullOrWhiteSpace(phone))
            {
                return null;
            }

            CallerIdentifier identifier = new CallerIdentifier();
            // Value keeps the untrimmed input, while Phone holds the stripped and normalised form
            // used for matching, as FromSip gives it.
            identifier.Value = phone;
            identifier.Phone = ConfigPhone(RemoveIgnoredChars(phone)).Trim();

            return identifier;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CallerIdentifier FromSip(string destination)
        {
            try
            {
                string sip = this.sipRegex.IsMatch(destination)
                ? this.sipRegex.Match(destination).Groups[1].ToString()
                : null;

                // A destination with no sip: match leaves sip null, so this call throws and the
                // catch returns null. A regex timeout ends the same way.
                var parts = sip.Split(new char[] { '@' });

                // If the user part before '@' is blank, as in "sip:@host>", the whole destination
                // string is normalised instead.
                string phone = parts.Length == 0 || string.IsNullOrWhiteSpace(parts[0])
                ? destination
                : parts[0];

                if (!string.IsNullOrWhiteSpace(phone))
                {
                    phone = RemoveIgnoredChars(phone);
                }

                if (!string.IsNullOrWhiteSpace(phone))
                {
                    phone = ConfigPhone(phone);
                }

                CallerIdentifier identifier = new CallerIdentifier();
                identifier.Value = destination;
                identifier.Sip = sip;
                identifier.Phone = phone.Trim();

                return identifier;
            }
            catch
            {
                return null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string RemoveIgnoredChars(string phone)
        {
            if (string.IsNullOrWhiteSpace(phone))
            {
                return string.Empty;
            }

            StringBuilder kept = new StringBuilder(phone.Length);
            for (int i = 0; i < phone.Length; i++)
            {
                if (!this.ignoredChars.Contains(phone[i]))
                    kept.Append(phone[i]);
            }

            return kept.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string ConfigPhone(string phone)
        {
            if (string.IsNullOrWhiteSpace(phone))
            {
                return string.Empty;
            }

            long number;
            // A ten-character all-digit string is taken to lack the leading '7', so "9161234567"
            // becomes "79161234567".
            if (long.TryParse(phone, out number) && phone.Length == 10)
            {
                return "7" + phone;
            }

            // This branch does not check for digits: "89161234567" becomes "79161234567". Other
            // lengths pass through unchanged.
            if (phone.Length == 11 && phone[0].Equals('8'))
            {
                return "7" + phone.Substring(1);
            }

            return phone;
        }
    }
}
