/*
 * Carries a client error's category and message text to event handlers; only code in this assembly
 * can construct it.
 */
using System;

namespace CYSANIX.Sockets.Arguments
{
    public class ErrorClientArgs : EventArgs
    {
        public ClientErrorType Type { get; }
        public string Message { get; }

        internal ErrorClientArgs()
        {
            // Message starts empty rather than null, and Type keeps the enum's default value.
            Message = string.Empty;
        }

        internal ErrorClientArgs(ClientErrorType type, string message)
        {
            Type = type;
            Message = message;
        }
    }
}
