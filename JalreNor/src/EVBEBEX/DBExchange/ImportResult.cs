using System;

namespace EVBEBEX.DBExchange
{
    /// <summary>
    /// Outcome of an import: success flag, imported data, elapsed time and error text.
    /// </summary>
    public class ImportResult
    {
        /// <summary>
        /// Результат
        /// </summary>
        public Boolean Success { get; internal set; }
        /// <summary>
        /// Импортированные данные
        /// </summary>
        public DataExCollection Data { get; internal set; }
        /// <summary>
        /// Потраченное время
        /// </summary>
        public TimeSpan Time { get; internal set; }
        /// <summary>
        /// Текст ошибки
        /// </summary>
        public string ErrorText { get; internal set; }

        public ImportResult()
        {
            // Success is still false here, so Data always starts as an empty collection.
            if (Success == false)
                Data = new DataExCollection();
                // Not governed by the if; always sets ErrorText to empty.
                ErrorText = String.Empty;
        }
    }
}
