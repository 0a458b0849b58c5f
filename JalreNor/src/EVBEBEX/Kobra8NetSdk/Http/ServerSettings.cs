/*
 * Holds the server host, port and a salt, builds the base URL from the host and port, and derives
 * an uppercase hex MD5 digest of the salt. The constructor presets a host, a port and an empty
 * salt, which callers overwrite through the setters.
 */
using System;
using System.Linq;
using System.Text;

namespace EVBEBEX.Kobra8NetSdk.Http
{
    public class ServerSettings
    {
        public string ServerHost { get; set; }
        public int ServerPort { get; set; }
        public string Salt { get; set; }

        public string PUDHash
        {
            get
            {
                byte[] hash;
                StringBuilder sb;

                using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
                {
                    // A null Salt makes GetBytes throw, so reading this property then fails.
                    hash = md5.ComputeHash(System.Text.Encoding.Default.GetBytes(Salt));
                }

                sb = new StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    // X2 writes each byte as two uppercase hex digits, so the 16-byte digest
                    // yields 32 characters.
                    sb.Append(hash[i].ToString("X2"));
                }

                return sb.ToString().ToUpper();
            }
        }


        /// <summary>
        /// No trailing slash, so request paths must start with one.
        /// </summary>
        public string Url => string.Format("http://{0}:{1}", ServerHost, ServerPort.ToString());

        public ServerSettings()
        {
            Init();
        }

        private void Init()
        {
            ServerHost = "192.168.11.32";
            ServerPort = 8201;
            Salt = string.Empty;
        }
      
    }
}
