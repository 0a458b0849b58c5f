using EVBEBEX.Kobra8NetSdk;
using System;
using System.Collections.Generic;

namespace EVBEBEX.Kobra8NetSdk.DataElements
{
    /// <summary>
    /// Класс для передачи информации о наряд заданиях ОПС
    /// </summary>
    public class TaskMark
    {
        /// <summary>
        /// Номер наряд задания
        /// </summary>
        public int ticket_mark { get; set; }
        public string ticket_type { get; set; }
        /// <summary>
        /// Бинарный признак открытости наряда
        /// </summary>
        public bool ticket_status { get; set; }
        /// <summary>
        /// Время создания наряд-задания
        /// </summary>
        public string time { get; set; }
        /// <summary>
        /// Имя электромонтера
        /// </summary>
        public string tech_name { get; set; }
        public string object_num { get; set; }
        /// <summary>
        /// Коллекция связанных с наряд-заданием сотрудников
        /// </summary>
        public List<User> users { get; set; }

        /// <summary>
        /// Конструктор создеют объект коллекции пользователей
        /// </summary>
        public TaskMark()
        {

            // Strings start empty rather than null so readers can use them without null checks;
            // ticket_status keeps its default of false.
            time = String.Empty;
            object_num = String.Empty;
            users = new List<User>();
            // -1 marks a ticket number that has not been set, since real numbers are expected to
            // be non-negative.
            this.ticket_mark = -1;
            ticket_type = String.Empty;
            tech_name = String.Empty;
        }

        /// <summary>
        /// This nested User is a separate name-and-phone pair, not the DataElements.User record;
        /// inside TaskMark the name User refers to this one, so the users list holds these.
        /// </summary>
        public class User
        {
            public User()
            {
                phone = String.Empty;
                name = String.Empty;
            }
            public string name { get; set; }
            public string phone { get; set; }
        }
    }

    
}
