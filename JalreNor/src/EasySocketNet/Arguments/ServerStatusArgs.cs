/*
 * Carries one server status value to event handlers. Only code inside this assembly can create it,
 * since the constructor is internal, and the value stays fixed and is read through Status.
 */
using System;
using EasySocketNet.Data;

namespace EasySocketNet.Arguments
{
    public class ServerStatusArgs : EventArgs
    {
        /// <summary>
        /// Состояние сервера
        /// </summary>
        private readonly ServerStatusType status;
        public ServerStatusType Status
        {
            get { return status; }
        }

        /// <summary>
        /// Конструктор класса
        /// </summary>
        /// <param name="serverStatus">Состояние сервера</param>
        internal ServerStatusArgs(ServerStatusType serverStatus)
        {
            status = serverStatus;
        }
    }
}
