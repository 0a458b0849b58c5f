using System;
using System.Collections.Generic;
using EVBEBEX.DBExchange.Arguments;

namespace EVBEBEX.DBExchange.Interface
{
    /// <summary>
    /// Экспорт объектов с их разделами, шлейфами и абонентами
    /// </summary>
    public interface IDataExporter
    {
        /// <summary>
        /// Ошибка экспорта
        /// </summary>
        event EventHandler<ErrorArgs> OnErrorExport;

        /// <summary>
        /// Экспорт всех объектов
        /// </summary>
        ExportResult ExportAll(List<DataExCollectionItem> ListDataEx);

        IDataExporter SetServer(string value);
        IDataExporter SetPort(int value);
        IDataExporter SetDatabase(string value);
        IDataExporter SetFile(string value);
        IDataExporter SetLogin(string value);
        IDataExporter SetPassword(string value);

        /// <summary>
        /// Проверка подключения к приёмнику
        /// </summary>
        bool TestConnection();
    }
}
