using System.Collections.Generic;
using EVBEBEX.Kobra8NetSdk.Enums;

namespace EVBEBEX.Kobra8NetSdk.Json
{
    public partial class ClientQuery
    {
        /// <summary>
        /// Команда
        /// </summary>
        public string command { get; set; }
        /// <summary>
        /// Наименование таблицы
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// Поля таблицы
        /// </summary>
        public object fields { get; set; }
        /// <summary>
        /// Типо сравнения полей
        /// </summary>
        public string equal { get; set; }
        /// <summary>
        /// Фильтр выборки полей
        /// </summary>
        public List<Dictionary<string, string>> filter { get; set; }
        

        /// <summary>
        /// Типовой конструктор
        /// </summary>
        public ClientQuery()
        {
            // equal and filter are set before SetDefaults, so anything SetDefaults assigns to them
            // takes priority.
            equal = StaticDefaults.DefaultEqual;
            filter = new List<Dictionary<string, string>>();
            SetDefaults();
        }
        
        /// <summary>
        /// типовой конструктор
        /// </summary>
        public ClientQuery(QueryCommands type_command, string table_name, object data_fields)
        {
            equal = StaticDefaults.DefaultEqual;
            filter = new List<Dictionary<string, string>>();
            // Here SetDefaults runs before command, name and fields are assigned, so the
            // constructor arguments take priority for those three.
            SetDefaults();
            command = type_command.ToString();
            name = table_name;
            fields = data_fields;
        }

        /// <summary>
        /// Добавить фильтр в запрос
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void FilteAdd(string key, string value)
        {
            // Each filter becomes its own one-entry dictionary, so repeated keys are kept as
            // separate filters and serialize to an array of single-pair objects. For example, two
            // calls give [{"a":"1"},{"a":"2"}].
            filter.Add(new Dictionary<string, string>(){{key, value}});
        }
    }
}
