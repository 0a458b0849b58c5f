/*
 * Pairs a connection status with a text message, both public fields that the constructor sets.
 */
namespace CYSANIX.GSM
{
    public class StatusArg
    {
        
        public StatusArg(ConnectionStatus status, string msg)
        {
            this.Status = status;
            this.Message = msg;
        }

        public ConnectionStatus Status;

        public string Message = string.Empty;
    }
}
