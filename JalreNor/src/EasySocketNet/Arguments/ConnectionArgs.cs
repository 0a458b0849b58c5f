namespace EasySocketNet.Arguments
{
    /// <summary>
    /// Unlike the other event data here, this one does not derive from EventArgs.
    /// </summary>
    public class ConnectionArgs
    {
        /// <summary>
        /// Клиент соединения
        /// </summary>
        private readonly int clientId;
        public int ClientId
        {
            get { return clientId; }
        }

        /// <summary>
        /// Конструктор класса
        /// </summary>
        /// <param name="clientId">Идентификатор клиента</param>
        internal ConnectionArgs(int clientId)
        {
            this.clientId = clientId;
        }
    }
}
