/*
 * Plain data holder for a server packet: command, name, an untyped data payload and n_abs.
 */
using System.Data.SQLite;

namespace EVBEBEX.Kobra8NetSdk.Json
{
    public class ServerPacket
    {
        public string command {  get; set; }
        public string name { get; set; }
        public object data { get; set; }
        public int n_abs { get; set; }

        public ServerPacket()
        {
        }

    }
}
