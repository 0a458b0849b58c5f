using System;
using EVBEBEX.DBExchange.Arguments;

namespace EVBEBEX.DBExchange.Interface
{
    /// <summary>
    /// Импорт объектов, разделов, шлейфов и абонентов из внешнего источника
    /// </summary>
    public interface IDataImporter
    {
        /// <summary>
        /// Ошибка импорта
        /// </summary>
        event EventHandler<ErrorArgs> OnErrorImport;

        /// <summary>
        /// Импорт всех объектов
        /// </summary>
        ImportResult ImportAll();

        /// <summary>
        /// Импорт одного объекта по номеру
        /// </summary>
        ImportResult ImportSingle(string number);

        IDataImporter SetServer(string value);
        IDataImporter SetPort(int value);
        IDataImporter SetDatabase(string value);
        IDataImporter SetFile(string value);
        IDataImporter SetLogin(string value);
        IDataImporter SetPassword(string value);

        /// <summary>
        /// Проверка подключения к источнику
        /// </summary>
        bool TestConnection();
    }
}
