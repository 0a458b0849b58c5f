namespace SIPWrap
{
    /// <summary>
    /// Stored as a byte; operations on lines are allowed only in the Registered state.
    /// </summary>
    public enum SipStateType : byte
    {
        /// <summary>
        /// Клиент не запущен
        /// </summary>
        None = 0,

        /// <summary>
        /// Идет регистрация в bvoip(закончить регистрацию,  закрыть линии)
        /// </summary>
        Registartion = 1,

        /// <summary>
        /// Регистрация прошла успешно, можно проводить операции с линиями
        /// </summary>
        Registered = 2,

        /// <summary>
        /// Регистрация прошла неуспешно
        /// </summary>
        RegisteredError = 3,
    }
}
