/*
 * Carries a server error's category and message text to event handlers; only code in this assembly
 * can construct it.
 */
using System;

namespace CYSANIX.Sockets.Arguments
{
    public class ErrorServerArgs : System.EventArgs
    {
        public ServerErrorType Type { get; }
        public string Message { get; }

        internal ErrorServerArgs()
        {
            // Message starts empty rather than null.
            Message = string.Empty;
        }

        internal ErrorServerArgs(ServerErrorType type, string message)
        {
            Message = message;
            Type = type;
        }
    }
}
