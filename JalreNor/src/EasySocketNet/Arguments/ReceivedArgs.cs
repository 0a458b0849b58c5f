using System;
using System.Net;

namespace EasySocketNet.Arguments
{
    /// <summary>
    /// Data is exposed as the very array passed in, so a handler that changes it changes it for
    /// every other handler.
    /// </summary>
    public class ReceivedArgs : EventArgs
    {
        /// <summary>
        /// Идентификатор клиента
        /// </summary>
        private readonly int clientId;
        public int ClientId
        {
            get { return clientId; }
        }

        /// <summary>
        /// Адрес удаленного клиента
        /// </summary>
        private readonly EndPoint endPoint;
        public EndPoint RemoteEndPoint
        {
            get { return endPoint; }
        }

        /// <summary>
        /// Полученые данные
        /// </summary>
        private readonly byte[] data;
        public byte[] Data
        {
            get { return data; }
        }

        /// <summary>
        /// Конструктор класса
        /// </summary>
        /// <param name="clientId">Идентификатор клиента</param>
        /// <param name="endPoint">Адрес клиента</param>
        /// <param name="data">Полученные данные</param>
        internal ReceivedArgs(int clientId, EndPoint endPoint, byte[] data)
        {
            this.clientId = clientId;
            this.endPoint = endPoint;
            this.data = data;
        }

        /// <summary>
        /// Конструктор класса без идентификатора клиента
        /// </summary>
        /// <param name="endPoint">Адрес клиента</param>
        /// <param name="data">Полученные данные</param>
        internal ReceivedArgs(EndPoint endPoint, byte[] data)
        {
            this.clientId = -1;
            this.endPoint = endPoint;
            this.data = data;
        }
    }
}
