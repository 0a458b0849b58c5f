namespace EVBEBEX.DBExchange
{
    /// <summary>
    /// Строковые ресурсы обмена: имена элементов XML-выгрузки, её версия и кодировка.
    /// </summary>
    internal static class GlobalResource
    {
        internal const string _ = "-";
        /// <summary>
        /// Version and encoding named in the XML declaration that DataXml writes.
        /// </summary>
        internal const string _1_0_ = "1.0";
        internal const string utf_8_ = "utf-8";
        /// <summary>
        /// Passed to Encoding.GetEncoding. On .NET Core and later this code page needs
        /// CodePagesEncodingProvider registered, or the lookup throws.
        /// </summary>
        internal const string windows_1251 = "windows-1251";
        /// <summary>
        /// These element names define the exported file format. Renaming one changes the files that
        /// readers receive.
        /// </summary>
        internal const string objectlist = "objectlist";
        internal const string Object = "Object";
        /// <summary>
        /// Number and Name are shared. Name is used by site, section, zone and user elements, and
        /// Number by site, section and zone.
        /// </summary>
        internal const string _Number_ = "Number";
        internal const string _Type_ = "Type";
        internal const string _Name_ = "Name";
        internal const string _City = "City";
        internal const string _Region = "Region";
        internal const string _Adds = "Adds";
        internal const string Listsection = "Listsection";
        internal const string section = "section";
        internal const string Listzone = "Listzone";
        internal const string zone = "zone";
        internal const string Listuser = "Listuser";
        internal const string User = "User";
        internal const string _KeyNumber = "KeyNumber";
        internal const string _Role = "Role";
        internal const string _PhoneWork = "PhoneWork";
        internal const string _phoneMobile = "phoneMobile";
        internal const string _PhoneHome = "PhoneHome";
        internal const string Doesnotspecifiedsourcedata = "Does not specified source data";
    }
}
