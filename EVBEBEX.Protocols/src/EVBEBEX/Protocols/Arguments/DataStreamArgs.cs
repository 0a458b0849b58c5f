/*
 * Event arguments that carry a byte payload and its stream direction, and expose the payload as
 * raw bytes, hex text or UTF-8 text, converted on each read.
 */
namespace EVBEBEX.Protocols.Arguments
{
    using EVBEBEX.Protocols;
    using System;

    public class DataStreamArgs : EventArgs
    {
        internal DataStreamArgs()
        {
            // Empty array, not null, so the text views have data to convert.
            this.Data = new byte[0];
            this.StreamType = DataStreamType.Write;
        }

        internal DataStreamArgs(byte[] data, DataStreamType type)
        {
            this.Data = data;
            this.StreamType = type;
        }

        public byte[] Data { get; internal set; }

        public string DataHex =>
            HelpersMain.BytesToHex(this.Data);

        /// <summary>
        /// Invalid UTF-8 bytes decode to replacement characters rather than throwing.
        /// </summary>
        public string DataString =>
            System.Text.Encoding.UTF8.GetString(this.Data);

        public DataStreamType StreamType { get; internal set; }
    }
}
