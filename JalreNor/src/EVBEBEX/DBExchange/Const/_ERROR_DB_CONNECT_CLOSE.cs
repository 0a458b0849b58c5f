namespace EVBEBEX.DBExchange.Const
{
    /// <summary>
    /// Ошибка: подключение к базе данных не открыто
    /// </summary>
    public static class _ERROR_DB_CONNECT_CLOSE
    {
        public const string Message = "Ошибка подключения к базе данных";
    }
}
