/*
 * Reads an XML export file into a DataExCollection of objects, sections, zones and users. The
 * caller sets the path with SetFile; ImportAll then runs four readers, and each one loads and
 * parses the file separately through GetDocument and walks every "Объект" element. An object is
 * kept only when it has a non-blank Номер and Наименование, and the section, zone and user readers
 * apply the same test before reading its child lists. Reader errors are not thrown to the caller:
 * they are reported through OnErrorImport on thread-pool tasks, and the failing entry is skipped
 * or the reader returns null.
 */
using EVBEBEX.DBExchange.Arguments;
using EVBEBEX.DBExchange.Data;
using EVBEBEX.DBExchange.Interface;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Xml;

namespace EVBEBEX.DBExchange.Importers
{
    public class DataXml : IDataImporter
    {
        /// <summary>
        /// Raised from Task.Factory.StartNew tasks, so handlers run on a pool thread and may fire
        /// after the method that reported the error has returned.
        /// </summary>
        public event EventHandler<ErrorArgs> OnErrorImport;

        /// <summary>
        /// Set only by SetFile; GetDocument reads it on every call, so it must be set before
        /// TestConnection or ImportAll.
        /// </summary>
        private string filepath = string.Empty;

        public ImportResult ImportAll() {
            // The elapsed time covers all four reads, and each read loads the file again.
            var time = DateTime.Now;

            var ListObject = ReadObjects();

            var ListSection = ReadSections();

            var ListZone = ReadZones();

            var ListUser = ReadUsers();
            // The check covers the object, zone and user lists; any one being null, for example
            // when the file is missing, makes the whole import fail.
            if (ListObject == null || ListZone == null || ListUser == null) return new ImportResult { Success = false, Time = DateTime.Now - time, ErrorText = "Ошибка при подключении к файловой выгрузке данных - Объекты" };

            // ListKey is always an empty list because this XML source supplies no keys.
            return new ImportResult { Time = (DateTime.Now - time), Success = true, Data = new DataExCollection { ListObject = ListObject, ListSection = ListSection, ListZone = ListZone, ListKey = new List<ExKey>(), ListUser = ListUser } };
        }
        public ImportResult ImportSingle(string number)
        {
            // Single-record import always fails with this message for the file source.
            return new ImportResult { Success = false, ErrorText = "Данный метод импорта не поддерживается" };
        }

        /// <summary>
        /// The remaining setters ignore their argument and only return this, so fluent setup
        /// written for other importers still works here.
        /// </summary>
        public IDataImporter SetFile(string value){ filepath = value; return this; }
        public IDataImporter SetDatabase(string value){ return this; }
        public IDataImporter SetLogin(string value){ return this; }
        public IDataImporter SetPassword(string value){ return this; }
        public IDataImporter SetPort(int value){ return this; }
        public IDataImporter SetServer(string value){ return this; }
        public bool TestConnection()
        {
            // Loads and parses the whole file; a missing or malformed file raises OnErrorImport
            // and reports false.
            return GetDocument() != null;
        }

        private XmlDocument GetDocument(){
            if (!File.Exists(filepath))
            {
                // The error is raised asynchronously, so the null return reaches the caller before
                // handlers run.
                Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs("Ошибка подключения", "Выбранный файл не найден")));
                return null;
            }

            try {
                var doc = new XmlDocument();
                // With no resolver, LoadXml does not fetch external DTDs or entities referenced by
                // the file.
                doc.XmlResolver = null;
                byte[] bytes = File.ReadAllBytes(filepath);
                // Converting from windows-1251 bytes to UTF-8 and then decoding as UTF-8 amounts
                // to reading the file as windows-1251 text.
                bytes = Encoding.Convert(Encoding.GetEncoding("windows-1251"), Encoding.UTF8, bytes);
                // NUL characters are not allowed in XML 1.0, so each one becomes a space to keep
                // LoadXml from rejecting the file.
                var xml = Encoding.UTF8.GetString(bytes).Replace('\0', char.Parse(" "));
                doc.LoadXml(xml);
                return doc;
            } catch (Exception ex) {
                // Both messages run in one task, so the exception details are raised before the
                // summary message.
                Task.Factory.StartNew(() => {
                    OnErrorImport?.Invoke(this, new ErrorArgs(ex.Message, ex.StackTrace));
                    OnErrorImport?.Invoke(this, new ErrorArgs("Ошибка чтения файла", "Не удалось прочитать файл выгрузки данных"));
                });
                return null;
            }
        }

        private List<ExObject> ReadObjects(){
            var ListObject = new List<ExObject>();
            try {
                var document = GetDocument();

                if (document != null) {
                    // GetElementsByTagName searches the whole tree, so "Объект" elements are found
                    // at any nesting depth.
                    var Objects = document.GetElementsByTagName("Объект");
                    foreach (XmlNode Object in Objects) {
                        try {
                            var Номер = Object["Номер"];
                            var Тип = Object["Тип"];
                            var Регион = Object["Регион"] ?? Object["Регион"];
                            var Наименование = Object["Наименование"];
                            var Город = Object["Город"];
                            var Адрес = Object["Адрес"];

                            // Objects without a non-blank Номер or Наименование are silently
                            // skipped, with no error event.
                            if (Номер != null && !string.IsNullOrWhiteSpace(Номер.InnerText) &&
                                Наименование != null && !string.IsNullOrWhiteSpace(Наименование.InnerText)){
                                // int.Parse throws on a non-numeric Номер; the catch below reports
                                // it and drops only this object. For example, Номер "0123" gives
                                // Id 123 and Number "0123".
                                var ExObject = new ExObject { Id = int.Parse(Номер?.InnerText), Number = Номер?.InnerText ?? string.Empty, Type = Тип?.InnerText ?? string.Empty, Region = Регион?.InnerText ?? string.Empty, Name = Наименование?.InnerText ?? string.Empty, City = Город?.InnerText ?? string.Empty, Adds = Адрес?.InnerText ?? string.Empty };
                                ListObject.Add(ExObject);
                            }
                        } catch (Exception ex) {
                            Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs(ex.Message, "")));
                        }
                    }
                    return ListObject;
                }
                // A null list tells ImportAll that the file could not be loaded, unlike an empty
                // list, which means no usable objects.
                return null;
            } catch (Exception ex) {
                // These two events are separate tasks, so their order of arrival is not
                // guaranteed.
                Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs("Ошибка чтения файла", "Ошибка чтения таблицы Объект")));
                Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs(ex.Message, ex.StackTrace)));
                return null;
            }
        }
        private List<ExUser> ReadUsers(){
            var ListObject = new List<ExUser>();
            try {
                var document = GetDocument();

                if (document != null) {
                    var Objects = document.GetElementsByTagName("Объект");
                    // Count gives user Ids from 1 upward across all objects, counting only
                    // accepted users.
                    var Count = 0;
                    foreach (XmlNode Object in Objects) {
                        try {
                            var Номер = Object["Номер"];
                            var НаименованиеОбъекта = Object["Наименование"];
                            if (Номер != null && !string.IsNullOrWhiteSpace(Номер.InnerText) && НаименованиеОбъекта != null && !string.IsNullOrWhiteSpace(НаименованиеОбъекта.InnerText) && Object["Абоненты"] != null) {
                                // The descendant search picks up every "Абонент" under "Абоненты",
                                // however deeply nested.
                                var Users = Object["Абоненты"].GetElementsByTagName("Абонент");
                                foreach (XmlNode User in Users) {
                                    try {
                                        var Number = User["Номер"];
                                        var Name = User["Наименование"];
                                        // "Роль" is preferred; "Категория" is used only when
                                        // "Роль" is absent.
                                        var Role = User["Роль"] ?? User["Категория"];
                                        var МобильныйТелефон1 = User["Телефон1"];
                                        var РабочийТелефон1 = User["Телефон2"];
                                        var ДомашнийТелефон1 = User["Телефон3"];

                                        // A user needs a non-blank name and Телефон1; users
                                        // without them are skipped without an error event and do
                                        // not use up an Id.
                                        if (Name != null && !string.IsNullOrWhiteSpace(Name.InnerText) &&
                                            МобильныйТелефон1 != null && !string.IsNullOrWhiteSpace(МобильныйТелефон1.InnerText)){
                                            Count += 1;
                                            // Strips the +7 prefix and formatting so that, for
                                            // example, "+7 (912) 345-67-89" becomes "9123456789";
                                            // the change is made to this reader's own in-memory
                                            // document.
                                            МобильныйТелефон1.InnerText = МобильныйТелефон1.InnerText.Replace("+7", "").Replace("(", "").Replace(")", "").Replace("-", "").Replace(" ", "");
                                            // int.Parse on the object's Номер runs for every user,
                                            // so a non-numeric object number reports one error per
                                            // user. A user with no "Номер" element makes Number
                                            // null, and reading it throws into the catch below.
                                            var ExUser = new ExUser {  Id = Count, ObjectID = int.Parse(Номер?.InnerText), ObjectNumber = Номер?.InnerText, Role = Role?.InnerText, Name = Name.InnerText, KeyNumber = Number.InnerText, PhoneMobile = МобильныйТелефон1?.InnerText, PhoneWork = РабочийТелефон1?.InnerText, PhoneHome = ДомашнийТелефон1?.InnerText };
                                            ListObject.Add(ExUser);
                                        }
                                    } catch (Exception ex) {
                                        // The inner catch drops only the current user, and the
                                        // loop moves on to the object's next user.
                                        Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs(ex.Message, "")));
                                    }
                                }
                            }
                        } catch (Exception ex) {
                            Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs(ex.Message, "")));
                        }
                    }
                    return ListObject;
                }
                return null;
            } catch (Exception ex) {
                Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs("Ошибка чтения файла", "Ошибка чтения таблицы Pers")));
                Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs(ex.Message, ex.StackTrace)));
                return null;
            }
        }
        private List<ExSection> ReadSections(){
            var ListObject = new List<ExSection>();
            try {
                var document = GetDocument();

                if (document != null) {
                    var Objects = document.GetElementsByTagName("Объект");
                    // Section Ids run sequentially over all objects; for example, two valid
                    // sections in the first object and one in the second get Ids 1, 2 and 3.
                    var Count = 0;
                    foreach (XmlNode Object in Objects) {
                        try {
                            var Номер = Object["Номер"];
                            var НаименованиеОбъекта = Object["Наименование"];
                            if (Номер != null && !string.IsNullOrWhiteSpace(Номер.InnerText) && НаименованиеОбъекта != null && !string.IsNullOrWhiteSpace(НаименованиеОбъекта.InnerText) && Object["Разделы"] != null){
                                var Разделы = Object["Разделы"].GetElementsByTagName("Раздел");
                                foreach (XmlNode Раздел in Разделы){
                                    try{
                                        var НомерРаздела = Раздел["Номер"];
                                        var Наименование = Раздел["Наименование"];
                                        if (НомерРаздела != null && !string.IsNullOrWhiteSpace(НомерРаздела.InnerText) &&
                                            Наименование != null && !string.IsNullOrWhiteSpace(Наименование.InnerText)){
                                            Count += 1;
                                            // The section number is parsed as an integer, so a
                                            // non-numeric section Номер drops that section and
                                            // reports the parse error.
                                            var ExSection = new ExSection { Id = Count, ObjectID = int.Parse(Номер?.InnerText), ObjectNumber = Номер?.InnerText, Number = int.Parse(НомерРаздела?.InnerText), Name = Наименование.InnerText };
                                            ListObject.Add(ExSection);
                                        }
                                    } catch (Exception ex) {
                                        Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs(ex.Message, "")));
                                    }
                                }
                            }
                        } catch (Exception ex) {
                            Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs(ex.Message, "")));
                        }
                    }
                    return ListObject;
                }
                // Null here, as in the other readers, means the document could not be loaded.
                return null;
            } catch (Exception ex) {
                Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs("Ошибка чтения файла", "Ошибка чтения таблицы Section")));
                Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs(ex.Message, ex.StackTrace)));
                return null;
            }
        }
        private List<ExZone> ReadZones()
        {
            var ListObject = new List<ExZone>();
            try
            {
                var document = GetDocument();

                if (document != null)
                {
                    var Objects = document.GetElementsByTagName("Объект");
                    // Zone Ids are numbered independently of section and user Ids, again starting
                    // at 1.
                    var Count = 0;
                    foreach (XmlNode Object in Objects)
                    {
                        try
                        {
                            var Номер = Object["Номер"];
                            var НаименованиеОбъекта = Object["Наименование"];
                            if (Номер != null && !string.IsNullOrWhiteSpace(Номер.InnerText) && НаименованиеОбъекта != null && !string.IsNullOrWhiteSpace(НаименованиеОбъекта.InnerText) && Object["Шлейфы"] != null)
                            {
                                var Зоны = Object["Шлейфы"].GetElementsByTagName("Шлейф");
                                foreach (XmlNode Зона in Зоны)
                                {
                                    try
                                    {
                                        var Number = Зона["Номер"];
                                        var Наименование = Зона["Наименование"];

                                        if (Number != null && !string.IsNullOrWhiteSpace(Number.InnerText) &&
                                            Наименование != null && !string.IsNullOrWhiteSpace(Наименование.InnerText))
                                        {
                                            Count += 1;
                                            // Unlike sections, the zone number is kept as text, so
                                            // values that are not numbers are accepted.
                                            var ExZone = new ExZone { Id = Count, ObjectID = int.Parse(Номер?.InnerText), ObjectNumber = Номер.InnerText, Number = Number.InnerText, Name = Наименование.InnerText };
                                            ListObject.Add(ExZone);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs(ex.Message, "")));
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs(ex.Message, "")));
                        }
                    }
                    return ListObject;
                }
                return null;
            }
            catch (Exception ex)
            {
                // The outer catch covers failures outside the per-object and per-zone handlers and
                // discards any zones already collected.
                Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs("Ошибка чтения файла", "Ошибка чтения таблицы Шлейфы")));
                Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs(ex.Message, ex.StackTrace)));
                return null;
            }
        }
    }
}
