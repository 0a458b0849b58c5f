using System;

namespace EVBEBEX.DBExchange
{
    /// <summary>
    /// Outcome of an export: success flag, elapsed time and error text.
    /// </summary>
    public class ExportResult
    {
        /// <summary>
        /// Результат
        /// </summary>
        public Boolean Success { get; internal set; }
        /// <summary>
        /// Потраченное время
        /// </summary>
        public TimeSpan Time { get; internal set; }
        /// <summary>
        /// Текст ошибки
        /// </summary>
        public string ErrorText { get; internal set; }

        /// <summary>
        /// Success is still false here, so the check always passes and ErrorText starts empty
        /// rather than null.
        /// </summary>
        public ExportResult()
        {
            if (Success == false)
                ErrorText = String.Empty;
        }
    }
}
