namespace EVBEBEX.Kobra8NetSdk.DataElements
{
    /// <summary>
    /// Класс для операций с пользователями в системе
    /// </summary>
    public class User:DictonaryBuilder
    {
        /// <summary>
        /// Аббревиатура сотрудника, при добавлении с клиента будет присвоена следующая автоматически
        /// </summary>
        public string n_abs { get; set; }
        /// <summary>
        /// ФИО сотрудника
        /// </summary>
        public string fio { get; set; }
        /// <summary>
        /// Должность сотрудника
        /// </summary>
        public string dolznost { get; set; }
        /// <summary>
        /// Домашний телефон сотрудника
        /// </summary>
        public string phoneh { get; set; }
        /// <summary>
        /// Телефон рабочий сотрудника
        /// </summary>
        public string phonew { get; set; }
        /// <summary>
        /// Мобильный телефон сотрудника
        /// </summary>
        public string phones { get; set; }
        /// <summary>
        /// Адрес проживания сотрудника
        /// </summary>
        public string address { get; set; }

        /// <summary>
        /// Конструктор
        /// </summary>
        public User()
        {
        }

        /// <summary>
        /// Хелпер построения экземпляра объекта
        /// </summary>
        /// <param name="user_name">Фио сотрудника</param>
        /// <param name="user_role">Должность сотрудника</param>
        /// <param name="ph_mobile">Мобильный телефон</param>
        /// <param name="ph_work">Рабочий телефон</param>
        /// <param name="ph_home">Домашний телефон</param>
        /// <param name="user_adds">Адрес проживания сотрудника</param>
        public static User User_Add(
            string user_name,
            string user_role,
            string ph_mobile,
            string ph_work,
            string ph_home,
            string user_adds
            )
        {
            // n_abs stays null here; per the existing property comment, the next abbreviation is
            // assigned automatically when a record without one is added.
            User s = new User();
            s.fio = user_name;
            s.dolznost = user_role;
            // Argument order differs from the property names: the mobile number goes to phones,
            // the work number to phonew and the home number to phoneh, so swapping arguments
            // silently swaps phone kinds.
            s.phones = ph_mobile;
            s.phonew = ph_work;
            s.phoneh = ph_home;
            s.address = user_adds;
            // No argument is checked, so null or empty strings pass straight into the record.
            return s;
        }
    }
}
