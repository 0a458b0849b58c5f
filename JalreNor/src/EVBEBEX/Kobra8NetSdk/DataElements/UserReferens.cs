namespace EVBEBEX.Kobra8NetSdk.DataElements
{
    /// <summary>
    /// Класс представляющий учетную запись в системе
    /// </summary>
    public class UserReferens:DictonaryBuilder
    {
        /// <summary>
        /// Идентификатор для работы
        /// </summary>
        public string n_abs { get; set; }
        /// <summary>
        /// Строка с датой и временем создания учетной записи
        /// </summary>
        public string p_d { get; set; }
        /// <summary>
        /// Контрольная сумма
        /// </summary>
        public string crc { get; set; }
        /// <summary>
        /// Дата окончания действия ключа
        /// </summary>
        public string r_dt { get; set; }
        /// <summary>
        /// Дост
        /// </summary>
        public string dost { get; set; }
        /// <summary>
        /// Идентификатор учетной записи в системе
        /// </summary>
        public string user { get; set; }
        /// <summary>
        /// Идентификатор (сигнатура) объекта учетной записи
        /// </summary>
        public string n_obj { get; set; }
        public string n_otvl { get; set; }
        /// <summary>
        /// Состояние учетной записи
        /// </summary>
        public string stat { get; set; }
        /// <summary>
        /// Номер ключа (например, последяя цифра идентификатора ключа прецедент платы)
        /// </summary>
        public string numc { get; set; }
        /// <summary>
        /// Пароль ключа
        /// </summary>
        public string pass { get; set; }
        /// <summary>
        /// Код типа ключа в системе
        /// </summary>
        public string lk { get; set; }

        /// <summary>
        /// Хелпер построения экземпляра класса
        /// </summary>
        /// <param name="obj_abs">Сигнатура объекта</param>
        /// <param name="user_abs">Сигнатура связанного пользователя в системе</param>
        /// <param name="key_number">Номер ключа</param>
        /// <param name="key_password">Пароль ключа</param>
        /// <param name="cabinet">Режим учетки для пользователя</param>
        public static UserReferens Referens_Add(
            int obj_abs,
            int user_abs,
            string key_number,
            string key_password,
            bool cabinet=false
            )
        {

            UserReferens s = new UserReferens();
            // The integer identifiers are stored as their decimal text, so 42 becomes "42";
            // negative values keep their minus sign.
            s.n_obj = obj_abs.ToString();
            // The user signature is stored in n_otvl, not in user, which this helper leaves null
            // along with p_d, crc, r_dt, dost and stat.
            s.n_otvl = user_abs.ToString();
            s.numc = key_number;
            // The key password is copied as given, without hashing or checks.
            s.pass = key_password;
            // lk gets the decimal text of one of two constants: cabinet mode when cabinet is true,
            // otherwise the active status. Changing either constant changes the code sent for
            // every account built here.
            s.lk = cabinet?GlobalMessageConstants.ACCOUNTCABINETMODE.ToString():GlobalMessageConstants.ACCOUNTACTIVESTATUS.ToString();
            
            // n_abs is left unset, so the record carries no identifier of its own until one is
            // assigned elsewhere.
            return s;
        }
        /// <summary>
        /// Конструктор
        /// </summary>
        public UserReferens()
        {
        }
    }
}
