/*
 * Writes a list of objects, each with its sections, zones and users, to a single XML file through
 * the exporter interface. ExportAll builds the whole XmlDocument in memory and then saves it to
 * the path given to SetFile, using the encoding named by a resource. SetFile must be called before
 * ExportAll: with the initial empty path the writer throws, and the call ends in a failed result.
 * SetFile is the only setter that keeps its value, and TestConnection reports success without
 * checking anything. Any exception is reported through the error event and turned into a failed
 * ExportResult instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace EVBEBEX.DBExchange.Exporters
{
    using DBExchange.Arguments;
    using DBExchange.Data;
    using DBExchange.Interface;
    using System.Threading.Tasks;

    public class DataXml : IDataExporter
    {
        /// <summary>
        /// Raised from a thread-pool task, so handlers run off the caller's thread and may run
        /// after ExportAll has already returned.
        /// </summary>
        public event EventHandler<ErrorArgs> OnErrorExport;

        /// <summary>
        /// Target file path, empty until SetFile is called.
        /// </summary>
        private string _file;

        public DataXml()
        {
            _file = String.Empty;
        }

        /// <summary>
        /// A null list, or a null MainObject or child list in any item, throws inside the try block
        /// and produces a failed result rather than an exception.
        /// </summary>
        public ExportResult ExportAll(List<DataExCollectionItem> ListDataEx)
        {
            // Elapsed time is the difference between two full timestamps.
            DateTime startTime = DateTime.Now;

            try
            {
                XmlDocument doc = new XmlDocument();

                XmlDeclaration xmlDeclaration = doc.CreateXmlDeclaration(GlobalResource._1_0_, GlobalResource.utf_8_, null);
                // The new document is empty, so root is null here and InsertBefore appends the
                // declaration as the first node; the root element added next follows it.
                XmlElement root = doc.DocumentElement;

                doc.InsertBefore(xmlDeclaration, root);

                // Single root element that holds one child per item.
                XmlElement listObject = doc.CreateElement(GlobalResource.objectlist);
                doc.AppendChild(listObject);

                foreach (DataExCollectionItem item in ListDataEx)
                {
                    // Child order in the output follows the AppendChild calls rather than the
                    // creation order, so Region is written before City.
                    XmlElement objectData = doc.CreateElement(GlobalResource.Object);

                    XmlElement Number = doc.CreateElement(GlobalResource._Number_);
                    XmlElement Type = doc.CreateElement(GlobalResource._Type_);
                    XmlElement Name = doc.CreateElement(GlobalResource._Name_);
                    XmlElement City = doc.CreateElement(GlobalResource._City);
                    XmlElement Region = doc.CreateElement(GlobalResource._Region);
                    XmlElement Adds = doc.CreateElement(GlobalResource._Adds);

                    Number.InnerText = item.MainObject.Number;
                    Type.InnerText = item.MainObject.Type;
                    Name.InnerText = item.MainObject.Name;
                    Region.InnerText = item.MainObject.Region;
                    City.InnerText = item.MainObject.City;
                    Adds.InnerText = item.MainObject.Adds;

                    objectData.AppendChild(Number);
                    objectData.AppendChild(Type);
                    objectData.AppendChild(Name);
                    objectData.AppendChild(Region);
                    objectData.AppendChild(City);
                    objectData.AppendChild(Adds);

                    // The section list is appended even when the item has no sections, which
                    // leaves an empty element.
                    XmlElement listSection = doc.CreateElement(GlobalResource.Listsection);

                    foreach (ExSection section in item.ListSection)
                    {
                        XmlElement sectionData = doc.CreateElement(GlobalResource.section);

                        XmlElement sNumber = doc.CreateElement(GlobalResource._Number_);
                        XmlElement sName = doc.CreateElement(GlobalResource._Name_);

                        sNumber.InnerText = section.Number.ToString();
                        sName.InnerText = section.Name;

                        sectionData.AppendChild(sNumber);
                        sectionData.AppendChild(sName);

                        listSection.AppendChild(sectionData);
                    }

                    XmlElement listZone = doc.CreateElement(GlobalResource.Listzone);

                    foreach (ExZone zone in item.ListZone)
                    {
                        XmlElement zoneData = doc.CreateElement(GlobalResource.zone);

                        XmlElement zNumber = doc.CreateElement(GlobalResource._Number_);
                        XmlElement zName = doc.CreateElement(GlobalResource._Name_);

                        zNumber.InnerText = zone.Number.ToString();
                        zName.InnerText = zone.Name;

                        zoneData.AppendChild(zNumber);
                        zoneData.AppendChild(zName);

                        listZone.AppendChild(zoneData);
                    }

                    XmlElement listUser = doc.CreateElement(GlobalResource.Listuser);

                    foreach (ExUser user in item.ListUser)
                    {
                        XmlElement userData = doc.CreateElement(GlobalResource.User);

                        // The Number and Name tags are reused at the object, section and zone
                        // levels, so readers have to tell them apart by their parent element.
                        XmlElement keyNumber = doc.CreateElement(GlobalResource._KeyNumber);
                        XmlElement role = doc.CreateElement(GlobalResource._Role);
                        XmlElement uName = doc.CreateElement(GlobalResource._Name_);
                        XmlElement phoneWork = doc.CreateElement(GlobalResource._PhoneWork);
                        XmlElement phoneMobile = doc.CreateElement(GlobalResource._phoneMobile);
                        XmlElement phoneHome = doc.CreateElement(GlobalResource._PhoneHome);
                        XmlElement uAdds = doc.CreateElement(GlobalResource._Adds);

                        keyNumber.InnerText = user.KeyNumber.ToString();
                        role.InnerText = user.Role;
                        uName.InnerText = user.Name;
                        phoneWork.InnerText = user.PhoneWork;
                        phoneMobile.InnerText = user.PhoneMobile;
                        phoneHome.InnerText = user.PhoneHome;
                        uAdds.InnerText = user.Adds;

                        userData.AppendChild(keyNumber);
                        userData.AppendChild(role);
                        userData.AppendChild(uName);
                        userData.AppendChild(phoneWork);
                        userData.AppendChild(phoneMobile);
                        userData.AppendChild(phoneHome);
                        userData.AppendChild(uAdds);

                        listUser.AppendChild(userData);
                    }

                    // The three lists come after the scalar fields, in the order sections, zones,
                    // users.
                    objectData.AppendChild(listSection);
                    objectData.AppendChild(listZone);
                    objectData.AppendChild(listUser);

                    listObject.AppendChild(objectData);
                }

                // The using block disposes the writer, which closes the file; no indentation is
                // configured, so the output is unformatted.
                using (var writer = new XmlTextWriter(_file, Encoding.GetEncoding(GlobalResource.windows_1251)))
                    doc.Save(writer);

                // Time covers both building the document and saving it.
                return new ExportResult() { Success = true, Time = DateTime.Now - startTime };
            }
            catch (Exception ex)
            {
                // The event is fired without being awaited, and it is the only place the real
                // exception message and stack trace appear.
                Task.Factory.StartNew(() => OnErrorExport?.Invoke(this, new ErrorArgs(ex.Message, ex.StackTrace)));

                // ErrorText is the same fixed resource text whatever the actual failure was.
                return new ExportResult() { Success = false, Time = DateTime.Now - startTime, ErrorText = GlobalResource.Doesnotspecifiedsourcedata };
            }
        }

        /// <summary>
        /// Stores the path without checking it and returns the same instance so calls can be
        /// chained.
        /// </summary>
        public IDataExporter SetFile(string value)
        {
            _file = value;

            return this;
        }

        /// <summary>
        /// Discards the value and returns the same instance, so chained configuration written for
        /// other exporters still compiles and runs.
        /// </summary>
        public IDataExporter SetDatabase(string value)
        {
            return this;
        }

        public IDataExporter SetLogin(string value)
        {
            return this;
        }

        public IDataExporter SetPassword(string value)
        {
            return this;
        }

        public IDataExporter SetPort(int value)
        {
            return this;
        }

        public IDataExporter SetServer(string value)
        {
            return this;
        }

        /// <summary>
        /// Always returns true because this exporter opens no connection.
        /// </summary>
        public bool TestConnection()
        {
            return true;
        }
    }
}
