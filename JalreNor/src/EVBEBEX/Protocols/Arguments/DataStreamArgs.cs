/*
 * Event data carrying a block of bytes and whether it was read or written, with hex and UTF-8 text
 * views computed from Data on each access.
 */
using System;
using System.Text;

namespace EVBEBEX.Protocols.Arguments
{
    public class DataStreamArgs : EventArgs
    {
        public DataStreamType StreamType { get; internal set; }
        public byte[] Data { get; internal set; }
        public string DataHex
        {
            get
            {
                return HelpersMain.BytesToHex(Data);
            }
        }

        public string DataString
        {
            get
            {
                // Bytes that are not valid UTF-8 come out as replacement characters rather than
                // throwing.
                return Encoding.UTF8.GetString(Data);
            }
        }

        internal DataStreamArgs()
        {
            StreamType = DataStreamType.Write;
            // The default is an empty Write record, so DataString returns an empty string.
            Data = new byte[0];
        }

        internal DataStreamArgs(byte[] data, DataStreamType type)
        {
            StreamType = type;
            Data = data;
        }
    }
}
