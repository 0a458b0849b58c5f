/*
 * Event data that carries an error message and an optional stack trace.
 */
using System;

namespace EVBEBEX.DBExchange.Arguments
{
    public class ErrorArgs : EventArgs
    {
        public string Message { get; private set; }
        public string StackTrace { get; private set; }

        /// <summary>
        /// Only code in this assembly can create it, and the trace is empty when omitted.
        /// </summary>
        internal ErrorArgs(string msg, string trace = "")
        {
            Message = msg;
            StackTrace = trace;
        }
    }
}
