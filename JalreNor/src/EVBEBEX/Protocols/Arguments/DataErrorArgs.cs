/*
 * Event data describing a failed data operation. Only the four-argument constructor sets
 * ObjectName and RawObject; the others leave ObjectName empty and RawObject null.
 */
using System;

namespace EVBEBEX.Protocols.Arguments
{
    public class DataErrorArgs : EventArgs
    {
        public string ObjectName { get; internal set; }
#pragma warning disable 108,114
        public string StackTrace { get; internal set; }
#pragma warning restore 108, 114
        public string Message { get; internal set; }
        public object RawObject { get; internal set; }

        internal DataErrorArgs()
        {
            // Strings start empty rather than null, so handlers can read any of them without a
            // null check.
            ObjectName = string.Empty;
            StackTrace = string.Empty;
            Message = string.Empty;
        }

        internal DataErrorArgs(string msg)
        {
            ObjectName = string.Empty;
            StackTrace = string.Empty;
            Message = msg;
        }

        internal DataErrorArgs(string trace, string msg)
        {
            ObjectName = string.Empty;
            StackTrace = trace;
            Message = msg;
        }

        /// <summary>
        /// obj is optional; when it is omitted, RawObject is null, the same as with the shorter
        /// constructors.
        /// </summary>
        internal DataErrorArgs(string name, string trace, string msg, object obj = null)
        {
            ObjectName = name;
            StackTrace = trace;
            Message = msg;
            RawObject = obj;
        }
    }
}
