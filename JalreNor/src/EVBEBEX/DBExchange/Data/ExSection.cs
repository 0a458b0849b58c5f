namespace EVBEBEX.DBExchange.Data
{
    /// <summary>
    /// Класс раздела из XML
    /// </summary>
    public class ExSection
    {
        /// <summary>
        /// ID SQLite секции
        /// </summary>
        public int Id
        {
            get;
            set;
        }

        /// <summary>
        /// ID секции в XML
        /// </summary>
        public int ObjectID
        {
            get;
            set;
        }

        /// <summary>
        /// Объектный номер секции в XML
        /// </summary>
        public string ObjectNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Номер секции
        /// </summary>
        public int Number
        {
            get;
            set;
        }

        /// <summary>
        /// Имя секции
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Конструктор секции
        /// </summary>
        public ExSection ()
        {
            // -1 marks an object not yet stored in SQLite and not matched to a source id; real ids
            // are expected to be non-negative, so checks for -1 must not be replaced by checks for
            // zero.
            this.Id = -1;
            this.ObjectID = -1;
            // Strings start empty rather than null, so callers can read or compare them without
            // null checks when the XML lacks a value.
            this.ObjectNumber = string.Empty;
            // Number stays -1 until a section number is parsed; -1 is distinct from any valid
            // section number.
            this.Number = -1;
            this.Name = string.Empty;
        }
    };
}
