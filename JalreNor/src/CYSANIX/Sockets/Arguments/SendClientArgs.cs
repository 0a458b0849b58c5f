using System;

namespace CYSANIX.Sockets.Arguments
{
    /// <summary>
    /// Представляет аргументы события, привязанные отправке данных с удаленного хоста.
    /// </summary>
    public class SendClientArgs : EventArgs
    {
        #region Fields

        /// <summary>
        /// Содержит количество байтов, отправленных с удаленного сервера.
        /// </summary>
        readonly int _TotalBytes;

        #endregion

        #region Propertys

        /// <summary>
        /// Возвращает количество байтов, отправленных с удаленного сервера.
        /// </summary>
        public int TotalBytes { get { return this._TotalBytes; } }

        #endregion

        #region Constructors

        /// <summary>
        /// Создает аргументы события, привязанные для отправки данных с удаленного хоста.
        /// </summary>
        /// <param name="size">
        /// Количество байтов, отправленных с удаленного сервера.
        /// </param>
        public SendClientArgs(Int32 size)
        {
            // The size is stored as given, with no check, so zero or a negative count reaches
            // listeners unchanged.
            this._TotalBytes = size;
        }

        #endregion
    }
}
