namespace EVBEBEX.DBExchange.Data
{
    /// <summary>
    /// Класс зоны из XML
    /// </summary>
    public class ExZone
    {
        /// <summary>
        /// ID SQLite зоны
        /// </summary>
        public int Id
        {
            get;
            set;
        }

        /// <summary>
        /// ID зоны в XML
        /// </summary>
        public int ObjectID
        {
            get;
            set;
        }

        /// <summary>
        /// Объектный номер зоны в XML
        /// </summary>
        public string ObjectNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Номер секции
        /// </summary>
        public string SectionNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Номер зоны
        /// </summary>
        public string Number
        {
            get;
            set;
        }

        /// <summary>
        /// Название зоны
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Конструктор зоны
        /// </summary>
        public ExZone ()
        {
            // -1 marks a zone not yet stored and without an XML id.
            this.Id = -1;
            this.ObjectID = -1;
            this.ObjectNumber = string.Empty;
            // Number and SectionNumber are text, not int, so values that are not plain integers in
            // the export are kept unchanged.
            this.Number = string.Empty;
            // SectionNumber is not initialised here and stays null until set, unlike the other
            // strings; callers must check it for null.
            this.Name = string.Empty;
        }
    };
}
