using System;
using System.Text;

namespace CYSANIX.GSM
{
    public class SerialDataArg
    {
        private DataThreadType _type;
        /// <summary>
        /// Gets the thread.
        /// </summary>
        /// <value>
        /// The thread.
        /// </value>
        public DataThreadType Type
        {
            get => _type;
            internal set => _type = value;
        }

        /// <summary>
        /// Starts empty rather than null, but the byte constructor stores whatever array it is
        /// given, including null.
        /// </summary>
        private byte[] _bytes = new byte[0];
        /// <summary>
        /// Gets the bytes.
        /// </summary>
        /// <value>
        /// The bytes.
        /// </value>
        public byte[] Bytes
        {
            get => _bytes;
            internal set => _bytes = value;
        }

        private string _message = String.Empty;
        /// <summary>
        /// Gets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        public string Message
        {
            get => _message;
            internal set => _message = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SerialDataArg"/> class.
        /// </summary>
        /// <param name="value">The value.</param>
        internal SerialDataArg(DataThreadType type, byte[] value)
        {
            this.Type = type;
            this.Bytes = value;
            // ASCII decoding turns any byte above 127 into '?', so Message can differ from Bytes.
            this.Message = Encoding.ASCII.GetString(value);
        }

        internal SerialDataArg(DataThreadType type, string value)
        {
            this.Type = type;
            this.Message = value;
            // Characters outside ASCII become '?' bytes, so Bytes may not round-trip back to
            // Message.
            this.Bytes = Encoding.ASCII.GetBytes(value);
        }
    }
}
