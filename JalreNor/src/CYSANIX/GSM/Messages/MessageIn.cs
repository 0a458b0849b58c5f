using System;
using System.Linq;
using System.Text;

namespace CYSANIX.GSM.Messages
{
    public partial class MessageIn
    {
        private string buffer;

        public string Category { get; private set; }
        public string Phone { get; private set; }
        public string Message { get; private set; }
        public string RawData { get; private set; }

        internal string GetBuffer()
        {
            return buffer;
        }

        private MessageIn()
        {
            // Text properties start empty rather than null, so a built instance never exposes null
            // strings.
            buffer = (string)Localization.AssemblyCryptoHelper.DecryptStringAt(2200);
            Category = string.Empty;
            Phone = string.Empty;
            Message = string.Empty;
            RawData = string.Empty;
        }

        /// <summary>
        /// Returns null instead of propagating any exception thrown while constructing from value.
        /// </summary>
        public static MessageIn build(string value)
        {
            try
            {             
                return new MessageIn(value);
            }
            catch
            {
                return null;
            }
        }

        internal static string DecodeHex(object valor)
        {
            string texto = (string)valor;
            try
            {
                // Each even index starts a two-character hex pair, so "0041" yields bytes 0x00,
                // 0x41; odd-length or non-hex input throws, and the catch returns it unchanged.
                byte[] bytes = Enumerable.Range(0, texto.Length)
                          .Where(x => x % 2 == 0)
                          .Select(x => Convert.ToByte(texto.Substring(x, 2), 16))
                          .ToArray();

                // Swapping each byte pair lets big-endian UTF-16 be read by little-endian
                // UnicodeEncoding: 0x00,0x41 becomes 0x41,0x00, decoding to "A". An odd byte count
                // throws here.
                for (int i = 0; i < bytes.Length; i += 2)
                {
                    byte temp = bytes[i + 1];
                    bytes[i + 1] = bytes[i];
                    bytes[i] = temp;
                }

                return new UnicodeEncoding().GetString(bytes);
            }
            catch
            {
                return texto;
            }
        }
    }
}
