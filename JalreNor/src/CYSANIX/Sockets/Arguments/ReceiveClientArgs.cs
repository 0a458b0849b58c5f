/*
 * Holds a received payload as raw bytes and decodes it to text on demand, using the encoding given
 * at construction.
 */
using System;
using System.Text;

namespace CYSANIX.Sockets.Arguments
{
    public class ReceiveClientArgs : EventArgs
    {
        /// <summary>
        /// Decodes again on every read, so repeated access repeats the conversion.
        /// </summary>
        public string MessageString { get { return MessageEncoding.GetString(MessageBytes); } }
        public byte[] MessageBytes { get; }
        private Encoding MessageEncoding { get; set; }

        internal ReceiveClientArgs()
        {
            // The default is an empty payload read as UTF-8.
            MessageBytes = new byte[0];
            MessageEncoding = Encoding.UTF8;
        }

        internal ReceiveClientArgs(byte[] value, Encoding encoding)
        {
            MessageBytes = value;
            MessageEncoding = encoding;
        }
    }
}
