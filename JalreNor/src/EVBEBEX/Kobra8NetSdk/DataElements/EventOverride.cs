namespace EVBEBEX.Kobra8NetSdk.DataElements
{
    /// <summary>
    /// Record for an event reported to the monitoring panel about a guarded object; the static
    /// factories fill only the fields they need, and every other property stays null.
    /// </summary>
    public class EventOverride : DictonaryBuilder
    {
        public string n_abs { get; set; }
        public string ParamData { get; set; }
        public string Checksum { get; set; }
        public string ReceivedTime { get; set; }
        public string Destination { get; set; }
        public string UserName { get; set; }

        // key = 12 – значение задано клиентом;
        // key = 13 – номер ключа клавиатуры;
        // key = 14 – опрос ключей считывателей;
        public string classs { get; set; }

        public string EventCode { get; set; }
        public string Zone { get; set; }

        public string objabs { get; set; }
        public string Description { get; set; }

        public string NewValue { get; set; }


        /// <summary>
        /// Builds a "key added" event. The key number goes into Zone and its name into Description,
        /// so one record shape serves both keys and zones.
        /// </summary>
        public static EventOverride Key_Add(int obj_abs, string key_number, string key_name)
        {
            return new EventOverride
            {
                EventCode = "4864", // ключ добавлен
                Zone = key_number, // номер ключа
                Description = key_name, // имя ключа
                classs = "12", // событие, определяемое клиентом
                objabs = obj_abs.ToString()
            };
        }

        /// <summary>
        /// Builds the zone counterpart of Key_Add. Only the event code differs; both mark the event
        /// as client-defined with class 12.
        /// </summary>
        public static EventOverride Zone_Add(int obj_abs, string zone_number, string zone_name)
        {
            return new EventOverride
            {
                EventCode = "4666", //Добавлен новый обьект
                Zone = zone_number, // номер зоны
                Description = zone_name, // имя зоны
                classs = "12", // событие, определяемое клиентом
                objabs = obj_abs.ToString() 
            };
        }
    }
}
