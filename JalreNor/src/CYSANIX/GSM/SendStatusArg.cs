/*
 * Pairs a message send status with a message ID; the constructor sets both, and both stay
 * writable.
 */
namespace CYSANIX.GSM
{
    public class SendStatusArg
    {
        /// <summary>
        /// These defaults of Error and -1 are always overwritten, since the only constructor
        /// assigns both properties.
        /// </summary>
        private MessageSendStatus _status = MessageSendStatus.Error;
        public MessageSendStatus Status
        {
            get => _status;
            set => _status = value;
        }

        private int _messageId = -1;
        public int MessageID
        {
            get => _messageId;
            set => _messageId = value;
        }

        public SendStatusArg(MessageSendStatus s, int ind)
        {
            this.Status = s;
            this.MessageID = ind;
        }
    }
}
