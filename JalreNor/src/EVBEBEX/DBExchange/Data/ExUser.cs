namespace EVBEBEX.DBExchange.Data
{
    /// <summary>
    /// Класс пользователя из XML
    /// </summary>
    public class ExUser
    {
        /// <summary>
        /// ID SQLite пользователя
        /// </summary>
        public int Id
        {
            get;
            set;
        }

        /// <summary>
        /// ID пользователя из XML
        /// </summary>
        public int ObjectID
        {
            get;
            set;
        }

        /// <summary>
        /// Объектный номер пользователя в XML
        /// </summary>
        public string ObjectNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Имя пользователя
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Роль пользователя
        /// </summary>
        public string Role
        {
            get;
            set;
        }

        /// <summary>
        /// Номер идентификатора пользователя
        /// </summary>
        public string KeyNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Сотовый телефон пользователя
        /// </summary>
        public string PhoneMobile
        {
            get;
            set;
        }

        /// <summary>
        /// Рабочий телефон пользователя
        /// </summary>
        public string PhoneWork
        {
            get;
            set;
        }

        /// <summary>
        /// Домашний телефон пользователя
        /// </summary>
        public string PhoneHome
        {
            get;
            set;
        }

        /// <summary>
        /// Дополнительная информация
        /// </summary>
        public string Adds
        {
            get;
            set;
        }

        /// <summary>
        /// Входит ли пользователь в рассылку оповещений
        /// </summary>
        public bool Push
        {
            get;
            set;
        }

        /// <summary>
        /// Конструктор пользователя
        /// </summary>
        public ExUser ()
        {
            // -1 in Id and ObjectID means the user has no SQLite row and no XML id yet; code that
            // saves or matches users should test for -1.
            this.Id = -1;
            this.ObjectID = -1;
            // Every string starts empty instead of null, so phone numbers, key number and role can
            // be written to the database or compared as they are when the XML omits them.
            this.ObjectNumber = string.Empty;
            this.Name = string.Empty;
            this.Role = string.Empty;
            // KeyNumber is kept as text, so any leading zeros or non-digit characters in the key
            // id are preserved.
            this.KeyNumber = string.Empty;
            this.PhoneMobile = string.Empty;
            this.PhoneWork = string.Empty;
            this.PhoneHome = string.Empty;
            // Push is left at its default false, so a user joins the alert mailing only when the
            // source explicitly sets it.
            this.Adds = string.Empty;
        }
    };
}
