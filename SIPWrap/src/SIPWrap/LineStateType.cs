namespace SIPWrap
{
    /// <summary>
    /// Stored as a byte; each line keeps its own state, independent of other lines.
    /// </summary>
    public enum LineStateType : byte
    {
        /// <summary>
        /// Линия свободна
        /// </summary>
        Free = 0,
         
        /// <summary>
        /// Входящий вызов
        /// </summary>
        Incoming = 1,

        /// <summary>
        /// Мы набираем
        /// </summary>
        Dial = 2,
        
        // Вызов соединен
        Speak = 3,

        /// <summary>
        /// Мы принимаем входящий вызов
        /// </summary>
        Answer = 4
    }
}
