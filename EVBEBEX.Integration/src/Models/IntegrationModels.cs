namespace EVBEBEX.Integration.Models {
    /// <summary>
    /// Модель объекта интеграции
    /// </summary>
    public class IntegrationObject {
        /// <summary>
        /// Идентификатор
        /// </summary>
        public object Id {
            // Typed as object, so the identifier can hold a number, a string or another key type,
            // and callers must cast it.
            get; set;
        }
        /// <summary>
        /// Индекс
        /// </summary>
        public string Number {
            // Kept as text, unlike the integer section number, so leading zeros and non-digit
            // characters survive.
            get; set;
        }
        /// <summary>
        /// Имя
        /// </summary>
        public string Name {
            get; set;
        }
        /// <summary>
        /// Регион
        /// </summary>
        public string Region {
            get; set;
        }
        /// <summary>
        /// Город
        /// </summary>
        public string City {
            get; set;
        }
        /// <summary>
        /// Адрес
        /// </summary>
        public string Adds {
            get; set;
        }
        /// <summary>
        /// Тип
        /// </summary>
        public string ObjectType {
            get; set;
        }
        /// <summary>
        /// Телефон
        /// </summary>
        public string Phone {
            get; set;
        }
        /// <summary>
        /// Описание
        /// </summary>
        public string Description {
            get; set;
        }
    }

    /// <summary>
    /// Секция объекта интеграции
    /// </summary>
    public class IntegrationPart {
        /// <summary>
        /// Идентификатор
        /// </summary>
        public object Id {
            get; set;
        }
        /// <summary>
        /// Идентификатор объекта интеграции
        /// </summary>
        public object ObjectId {
            // Refers to IntegrationObject.Id. Both are object, so compare them with Equals,
            // because == on boxed values compares references.
            get; set;
        }
        /// <summary>
        /// Номер секции
        /// </summary>
        public int Number {
            // Plain int, so it is 0 when never set.
            get; set;
        }
        /// <summary>
        /// Имя
        /// </summary>
        public string Name {
            get; set;
        }
    }
}
