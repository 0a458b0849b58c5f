using System;
using EasySocketNet.Data;

namespace EasySocketNet.Arguments
{
    /// <summary>
    /// Класс упаковки аргументов события "изменения состояния клиента"
    /// </summary>
    public class ClientStatusArgs : EventArgs
    {
        /// <summary>
        /// Состояние клиента
        /// </summary>
        private readonly ClientStatusType status;
        /// <summary>
        /// Read-only, since the state is fixed when the event data is built.
        /// </summary>
        public ClientStatusType Status
        {
            get { return status; }
        }

        /// <summary>
        /// Конструктор класса
        /// </summary>
        /// <param name="clientStatus">Состояние клиента</param>
        internal ClientStatusArgs(ClientStatusType clientStatus)
        {
            status = clientStatus;
        }
    }
}
