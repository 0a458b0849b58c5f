/*
 * Records one remote connection: an object number, socket handle, remote address and port, and an
 * activity time. Constructors and setters are internal, so only this assembly can create or change
 * sessions.
 */
namespace EVBEBEX.Protocols
{
    using System;

    public class ItemSession
    {
        public string ObjectNumber { get; internal set; } = string.Empty;

        public IntPtr SocketID { get; internal set; } = IntPtr.Zero;

        /// <summary>
        /// Stays at the resource string for index 42 until the four-argument constructor supplies
        /// an address.
        /// </summary>
        public string IPAddress { get; internal set; } = (string)ResolveValue(42);

        public int RemotePort { get; internal set; }

        public DateTime TimeActive { get; internal set; } = DateTime.Now;

        internal ItemSession()
        {
        }

        internal ItemSession(string object_number, IntPtr socket_id, string ip_address, int port)
        {
            this.ObjectNumber = object_number;
            this.SocketID = socket_id;
            this.IPAddress = ip_address;
            this.RemotePort = port;
        }

        internal static object ResolveValue(int index) => 
            ResourceLookup.ResourceStrings.usuinDy0ZD(index);
    }
}
