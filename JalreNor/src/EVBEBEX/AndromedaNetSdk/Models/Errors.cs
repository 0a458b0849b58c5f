namespace EVBEBEX.AndromedaNetSdk.Models
{
    /// <summary>
    /// Ошибка.
    /// </summary>
    public class Errors
    {
        /// <summary>
        /// Конструктор экземпляра.
        /// </summary>
        public Errors()
        {
            // Message starts empty rather than null; SpResultCode is left at the int default of
            // zero, so an unset code cannot be told apart from a stored procedure that really
            // returned zero.
            Message = string.Empty;
        }

        /// <summary>
        /// Текст сообшения ошибки.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Код результата операции в хран. процедуре.
        /// </summary>
        public int SpResultCode { get; set; }

    }
}
