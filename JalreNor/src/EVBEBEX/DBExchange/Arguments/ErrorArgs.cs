using System;

namespace EVBEBEX.DBExchange.Arguments
{
    /// <summary>
    /// Аргументы события ошибки
    /// </summary>
    public class ErrorArgs : EventArgs
    {
        /// <summary>
        /// Описание ошибки
        /// </summary>
        public string Message
        {
            get;
            private set;
        }

        /// <summary>
        /// Стек ошибки
        /// </summary>
        public string StackTrace
        {
            get;
            private set;
        }

        /// <summary>
        /// Конструктор класса
        /// </summary>
        /// <param name="msg">Сообщение об ошибке</param>
        /// <param name="trace">Стек ошибки</param>
        internal ErrorArgs (string msg, string trace="")
        {
            this.Message = string.Empty;
            this.StackTrace = string.Empty;

            // A null msg or trace overwrites the empty defaults set above, so either property can
            // still end up null.
            this.Message = msg;
            this.StackTrace = trace;
        }
    };
}
