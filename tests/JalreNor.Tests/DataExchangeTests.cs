using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using EVBEBEX.AndromedaNetSdk;
using EVBEBEX.AndromedaNetSdk.Models;
using EVBEBEX.DBExchange;
using EVBEBEX.DBExchange.Data;
using EVBEBEX.DBExchange.Importers;
using EVBEBEX.DBExchange.Interface;
using EVBEBEX.Service1c.Client;
using MySql.Data.MySqlClient;
using Xunit;

namespace JalreNor.Tests
{
    public class DataExchangeTests
    {
        /// <summary>
        /// The tests wait on this queue's count instead of reading it at once, so messages are
        /// collected in a thread-safe queue.
        /// </summary>
        private static ConcurrentQueue<string> Errors(IDataImporter importer)
        {
            var errors = new ConcurrentQueue<string>();
            importer.OnErrorImport += (s, e) => errors.Enqueue(e.Message);
            return errors;
        }

        private static string WriteFile(string name, string text, Encoding encoding)
        {
            var path = Path.Combine(TestHelpers.NewTempDirectory(), name);
            File.WriteAllText(path, text, encoding);
            return path;
        }

        [Fact]
        public void MySqlImporter_ImportsAllSitesAndASingleSite_FromPcn()
        {
            var sql = new[]
            {
                "DROP TABLE IF EXISTS country, region, objects, cardusers, rooms, RoomsZone, cards, channels, control, inputs",
                "CREATE TABLE country (idCountry INT PRIMARY KEY, Caption VARCHAR(100))",
                "CREATE TABLE region (idRegion INT PRIMARY KEY, Caption VARCHAR(100))",
                "CREATE TABLE objects (idObjects INT PRIMARY KEY, idCompanyStructure INT, CompanyName VARCHAR(100), idCounrtry INT, idRegion INT, City VARCHAR(100), `Index` VARCHAR(20), Street VARCHAR(100), Building VARCHAR(20), Flat VARCHAR(20))",
                "CREATE TABLE cardusers (idCardUsers INT PRIMARY KEY, IDObject INT, Name VARCHAR(100), Position VARCHAR(100), TabelNumber VARCHAR(20), PhoneMain VARCHAR(20), PhoneWork VARCHAR(20), PhoneHome VARCHAR(20), Address VARCHAR(200))",
                "CREATE TABLE rooms (idRooms INT PRIMARY KEY, idObjects INT, Caption VARCHAR(100))",
                "CREATE TABLE RoomsZone (idRoomsZone INT PRIMARY KEY, idRooms INT, Zone INT)",
                "CREATE TABLE cards (idCards INT PRIMARY KEY, Caption VARCHAR(100))",
                "CREATE TABLE channels (idChannels INT PRIMARY KEY, idCards INT)",
                "CREATE TABLE control (idControl INT PRIMARY KEY, idRoomsZone INT, idChannel INT)",
                "CREATE TABLE inputs (idInputs INT PRIMARY KEY, Zone INT, RoomsZone INT)",
                "INSERT INTO country VALUES (1, 'RU')", "INSERT INTO region VALUES (1, 'North')",
                // Site 0 is one the importer skips.
                "INSERT INTO objects VALUES (12, 500, 'Shop', 1, 1, 'Town', '123456', 'Main st', '5', '7'), (0, 0, 'Nothing', 1, 1, '', '', '', '', '')",
                "INSERT INTO cardusers VALUES (1, 12, 'Ivan', 'Owner', 'K1', '+700', '+701', '+702', 'Town, Main st 5')",
                "INSERT INTO rooms VALUES (1, 12, 'Hall')", "INSERT INTO RoomsZone VALUES (1, 1, 1)", "INSERT INTO cards VALUES (1, 'Door')",
                "INSERT INTO channels VALUES (1, 1)", "INSERT INTO control VALUES (1, 1, 1)", "INSERT INTO inputs VALUES (1, 3, 1)",
            };
            using (var connection = new MySqlConnection("Server=127.0.0.1;Port=3307;Database=jalrenor;User ID=jalrenor;Password=jalrenor"))
            {
                connection.Open();
                foreach (var statement in sql)
                    new MySqlCommand(statement, connection).ExecuteNonQuery();
            }
            var importer = new MySqlDataImporter().SetServer("127.0.0.1").SetPort(3307).SetDatabase("jalrenor").SetLogin("jalrenor").SetPassword("jalrenor");
            var errors = Errors(importer);

            Assert.True(importer.TestConnection());
            // Site 0 is skipped and only site 12 has records, so both the full and the single
            // import must give identical data.
            foreach (var result in new[] { importer.ImportAll(), importer.ImportSingle("12") })
            {
                Assert.True(result.Success, string.Join("; ", errors));
                Assert.True(result.Time >= TimeSpan.Zero);
                var data = result.Data;
                Assert.Equal(new[] { 12 }, data.ListObject.Select(o => o.Id));
                // Rooms give sections: room 1 "Hall" of object 12.
                Assert.Equal(new[] { (12, 1, "Hall") }, data.ListSection.Select(x => (x.ObjectID, x.Number, x.Name)));
                // The zone number 3 comes from inputs.Zone, reached through control and RoomsZone
                // 1, not from RoomsZone.Zone (1). The name "Door" comes from the card linked
                // through channels.
                Assert.Equal(new[] { (12, "3", "Door") }, data.ListZone.Select(z => (z.ObjectID, z.Number, z.Name)));
                Assert.Equal(new[] { (12, "Ivan") }, data.ListUser.Select(u => (u.ObjectID, u.Name)));
            }
            Assert.Empty(errors);
        }

        [Fact]
        public void Importers_ReportARefusedConnection()
        {
            var importers = new IDataImporter[]
            {
                new MySqlDataImporter().SetServer("127.0.0.1").SetPort(TestHelpers.FreePort()).SetDatabase("x").SetLogin("x").SetPassword("x"),
                new Andromeda().SetServer("127.0.0.1").SetPort(TestHelpers.FreePort()).SetPassword("token"),
                new EVBEBEX.DBExchange.Importers.DataXml().SetFile("/nonexistent/export.xml"),
                new RifGuard202().SetFile("/nonexistent/rif.mdb"),
                new Lavina6().SetFile("/nonexistent/base.dbf"),
            };
            foreach (var importer in importers)
            {
                // Each importer gets its own queue, so one importer's errors cannot satisfy the
                // wait for the next one.
                var errors = Errors(importer);
                // Mono has no OLE DB: the Jet and VFP importers throw where they create the connection.
                if (importer is RifGuard202 || importer is Lavina6)
                    Assert.Throws<NotImplementedException>(() => importer.TestConnection());
                else
                    Assert.False(importer.TestConnection(), importer.GetType().Name);
                Assert.False(importer.ImportAll().Success, importer.GetType().Name);
                // A failed import must also raise OnErrorImport.
                TestHelpers.WaitUntil(() => errors.Count > 0);
            }
            // ImportSingle on a missing DBF file must fail as well.
            Assert.False(new Lavina6().SetFile("/nonexistent/base.dbf").ImportSingle("12").Success);
        }

        /// <summary>
        /// {0} adds extra users to object 12 and {1} adds extra objects. Object 13 has a zone but
        /// no sections or users.
        /// </summary>
        private const string XmlObjects =
            "<?xml version=\"1.0\" encoding=\"windows-1251\"?><Объекты>" +
            "<Объект><Номер>12</Номер><Тип>Магазин</Тип><Наименование>Лавка</Наименование><Город>Тверь</Город><Адрес>Ленина 1</Адрес>" +
            "<Разделы><Раздел><Номер>1</Номер><Наименование>Зал</Наименование></Раздел><Раздел><Номер>2</Номер><Наименование>Склад</Наименование></Раздел></Разделы>" +
            "<Шлейфы><Шлейф><Номер>3</Номер><Наименование>Дверь</Наименование></Шлейф></Шлейфы>" +
            "<Абоненты><Абонент><Номер>K1</Номер><Наименование>Иван</Наименование><Роль>Владелец</Роль><Телефон1>+7 (900) 123-45-67</Телефон1></Абонент>{0}</Абоненты></Объект>" +
            "<Объект><Номер>13</Номер><Наименование>Офис</Наименование><Шлейфы><Шлейф><Номер>1</Номер><Наименование>Окно</Наименование></Шлейф></Шлейфы></Объект>" +
            "{1}</Объекты>";

        [Fact]
        public void XmlImport_ReadsObjectsWithTheirSectionsZonesAndUsers_AndSkipsIncompleteEntries()
        {
            // The file is written in code page 1251 to match its own XML declaration.
            var importer = new EVBEBEX.DBExchange.Importers.DataXml().SetFile(WriteFile("export.xml", string.Format(XmlObjects, "", ""), Encoding.GetEncoding(1251)));
            Assert.True(importer.TestConnection());
            var result = importer.ImportAll();

            Assert.True(result.Success);
            Assert.Equal(new[] { "Лавка", "Офис" }, result.Data.ListObject.Select(o => o.Name));
            // Only object 12 has sections, numbered 1 and 2.
            Assert.Equal(new[] { 1, 2 }, result.Data.ListSection.Select(s => s.Number));
            // One zone per object, tied back by object number.
            Assert.Equal(new[] { "12", "13" }, result.Data.ListZone.Select(z => z.ObjectNumber));
            var user = result.Data.ListUser.Single();
            // "+7 (900) 123-45-67" is stored as "9001234567": digits only, with the leading 7
            // dropped.
            Assert.Equal(("Иван", "Владелец", "K1", "9001234567", 12), (user.Name, user.Role, user.KeyNumber, user.PhoneMobile, user.ObjectID));
            // This importer fails ImportSingle even for an object the file holds.
            Assert.False(importer.ImportSingle("12").Success);

            // A user without a mobile phone and an object without a name are left out.
            var mistakes = new EVBEBEX.DBExchange.Importers.DataXml().SetFile(WriteFile("export.xml", string.Format(XmlObjects,
                "<Абонент><Номер>K2</Номер><Наименование>Пётр</Наименование></Абонент>", "<Объект><Номер>14</Номер></Объект>"), Encoding.GetEncoding(1251)));
            var partial = mistakes.ImportAll();
            Assert.True(partial.Success);
            // Object 14 has no name and is dropped, so the count stays at 2. User K2 has no phone
            // and is dropped, so one user remains.
            Assert.Equal(2, partial.Data.ListObject.Count);
            Assert.Single(partial.Data.ListUser);

            // Unclosed elements make the parse fail, which must give an unsuccessful result and an
            // error event.
            var broken = new EVBEBEX.DBExchange.Importers.DataXml().SetFile(WriteFile("broken.xml", "<Объекты><Объект>", Encoding.UTF8));
            var errors = Errors(broken);
            Assert.False(broken.ImportAll().Success);
            TestHelpers.WaitUntil(() => errors.Count > 0);
        }

        /// <summary>
        /// The "Store" section carries ObjectID 99, which no object has, so only its ObjectNumber
        /// "13" can place it. Ivan and Anna share key K1.
        /// </summary>
        private static DataExCollection Collection() => new DataExCollection
        {
            ListObject = new List<ExObject> { new ExObject { Id = 12, Number = "12", Name = "Shop", City = "Town" }, new ExObject { Id = 13, Number = "13", Name = "Office" } },
            ListSection = new List<ExSection> { new ExSection { ObjectID = 12, ObjectNumber = "12", Number = 1, Name = "Hall" }, new ExSection { ObjectID = 99, ObjectNumber = "13", Number = 2, Name = "Store" } },
            ListZone = new List<ExZone> { new ExZone { ObjectID = 12, ObjectNumber = "12", Number = "3", Name = "Door" } },
            ListUser = new List<ExUser>
            {
                new ExUser { ObjectID = 12, ObjectNumber = "12", Name = "Ivan", KeyNumber = "K1" },
                new ExUser { ObjectID = 12, ObjectNumber = "12", Name = "Anna", KeyNumber = "K1" },
                new ExUser { ObjectID = 12, ObjectNumber = "12", Name = "Petr", KeyNumber = "K2" },
            },
        };

        [Fact]
        public void Collection_GroupsRecordsByObjectIdOrNumber_AndBuildsOneKeyPerKeyNumber()
        {
            var list = Collection().BuildDataList();
            // Hall joins object 12 by id, and Store joins object 13 by number.
            Assert.Equal(new[] { 1, 1 }, list.Select(i => i.ListSection.Count));
            Assert.Equal("Store", list[1].ListSection.Single().Name);
            // All three users belong to object 12, so object 13 has none.
            Assert.Empty(list[1].ListUser);

            Assert.True(Collection().TryGetFirst(out var first));
            Assert.Equal("Shop", first.MainObject.Name);
            first.BuildKeyList();
            // The two K1 users collapse into one key that keeps the first name, Ivan.
            Assert.Equal(new[] { ("K1", "Ivan"), ("K2", "Petr") }, first.ListKey.Select(k => (k.Number, k.Name)));
            // An empty collection gives false and a null out value.
            Assert.False(new DataExCollection().TryGetFirst(out var none));
            Assert.Null(none);
        }

        [Fact]
        public void XmlExport_WritesTheCollectionToAFile_ThatReadsBack()
        {
            var file = Path.Combine(TestHelpers.NewTempDirectory(), "out.xml");
            var result = new EVBEBEX.DBExchange.Exporters.DataXml().SetFile(file).ExportAll(Collection().BuildDataList());

            Assert.True(result.Success);
            var doc = new XmlDocument();
            doc.Load(file);
            Assert.Equal(("1.0", "windows-1251"), (((XmlDeclaration)doc.FirstChild).Version, ((XmlDeclaration)doc.FirstChild).Encoding));
            var objects = doc.DocumentElement.SelectNodes("Object").Cast<XmlElement>().ToList();
            Assert.Equal(new[] { "Shop", "Office" }, objects.Select(o => o["Name"].InnerText));
            // The export keeps all three users, duplicate key number included; merging happens
            // only in BuildKeyList.
            Assert.Equal(new[] { "K1", "K1", "K2" }, objects[0]["Listuser"].ChildNodes.Cast<XmlElement>().Select(u => u["KeyNumber"].InnerText));
            Assert.Equal("Door", objects[0]["Listzone"]["zone"]["Name"].InnerText);

            // A missing directory must give a failed result, not an exception.
            var failed = new EVBEBEX.DBExchange.Exporters.DataXml().SetFile("/nonexistent/dir/out.xml").ExportAll(Collection().BuildDataList());
            Assert.False(failed.Success);
        }

        /// <summary>
        /// With PageSize 2 the four sites span two pages. Site a3 has no AccountNumber and must be
        /// left out. Part p2 has an empty description and must be left out, which leaves Hall as
        /// the only section.
        /// </summary>
        private const string AndromedaData = @"{ Token: 'secret', PageSize: 2, Sites: [
            { Id: 'a1', AccountNumber: 101, Name: 'Shop', Address: 'Main st 1', TypeName: 'Store', Disabled: false,
              Parts: [ { Id: 'p1', PartNumber: 1, PartDesc: 'Hall' }, { Id: 'p2', PartNumber: 2, PartDesc: '' } ],
              Zones: [ { Id: 'z1', ZoneNumber: 3, ZoneDesc: 'Door' } ],
              Customers: [ { Id: 'c1', UserNumber: 5, ObjCustName: 'Ivan', ObjCustPhone1: '+700' } ] },
            { Id: 'a2', AccountNumber: 102, Name: 'Office', Parts: [], Zones: [], Customers: [] },
            { Id: 'a3', Name: 'No number' },
            { Id: 'a4', AccountNumber: 104, Name: 'Depot', Zones: [ { Id: 'z2', ZoneNumber: 1, ZoneDesc: 'Gate' } ] } ] }";

        [Fact]
        public void Andromeda_ImportsAllSitesPageByPage_AndASingleSite()
        {
            var port = TestHelpers.FreePort();
            using (new AndromedaServer.Server(WriteFile("andromeda.json", AndromedaData, Encoding.UTF8), port))
            {
                var importer = new Andromeda().SetServer("127.0.0.1").SetPort(port).SetPassword("secret");
                Assert.True(importer.TestConnection());

                var all = importer.ImportAll();
                Assert.True(all.Success);
                // Object numbers are the account numbers, taken from both pages, with a3 missing.
                Assert.Equal(new[] { "101", "102", "104" }, all.Data.ListObject.Select(o => o.Number));
                // A section's ObjectID is its site's account number, 101.
                Assert.Equal(("Hall", 101), (all.Data.ListSection.Single().Name, all.Data.ListSection.Single().ObjectID));
                Assert.Equal(new[] { "Door", "Gate" }, all.Data.ListZone.Select(z => z.Name));
                Assert.Equal("Ivan", all.Data.ListUser.Single().Name);

                var single = importer.ImportSingle("104");
                Assert.True(single.Success);
                Assert.Equal(("Depot", "Gate"), (single.Data.ListObject.Single().Name, single.Data.ListZone.Single().Name));
                // An unknown account number fails rather than returning empty data.
                Assert.False(importer.ImportSingle("999").Success);
                // A wrong token must fail the connection test.
                Assert.False(new Andromeda().SetServer("127.0.0.1").SetPort(port).SetPassword("wrong").TestConnection());
            }
        }

        [Fact]
        public void AndromedaClient_StartsAPanicCheck_AndDisablesASite()
        {
            var port = TestHelpers.FreePort();
            using (new AndromedaServer.Server(WriteFile("andromeda.json", AndromedaData, Encoding.UTF8), port))
            {
                var client = new AndromedaClient($"http://127.0.0.1:{port}", "secret");

                // The task result is the base ApiResult, so the cast is needed to reach Data.
                var panic = client.CheckPanicStart("101", 60).Result as ApiResult<CheckPanicStartResult>;
                Assert.Equal(1, panic.Data.Status);
                Assert.StartsWith("check-", panic.Data.CheckPanicId);
                // The site must not be disabled before DisableObject runs.
                Assert.False(client.GetObjectDisableStatus("101").Result);

                var disabled = client.DisableObject("101", 300).Result;
                Assert.Equal(ApiResult.ResultType.Success, disabled.Type);
                Assert.True(client.GetObjectDisableStatus("101").Result);
                Assert.NotEqual(ApiResult.ResultType.Success, client.CheckPanicStart("999").Result.Type);
                // A bad token is reported as NotAuth, not as a general failure.
                Assert.Equal(ApiResult.ResultType.NotAuth, new AndromedaClient($"http://127.0.0.1:{port}", "x").GetObjects().Result.Type);
            }
        }

        [Fact]
        public void Service1c_LoadsEveryPage_UntilNoMoreRemains()
        {
            var port = TestHelpers.FreePort();
            // PageSize 2 over three records gives two pages: two records with HasMore true, then
            // one with false.
            var data = "{ ApiKey: 'k', PageSize: 2, Records: [ { client_id: '1', client_name: 'A', balance: 10.5 }, { client_id: '2' }, { client_id: '3', invoice_sum: 7 } ] }";
            using (new Service1cServer.Server(WriteFile("1c.json", data, Encoding.UTF8), port))
            {
                var client = new Service1cClient(new Service1cClientOptions($"http://127.0.0.1:{port}", "k"));
                var pages = new List<LoadDataResponse>();
                // The five-page cap ends the loop if HasMore never clears.
                do pages.Add(client.LoadData().Result); while (pages.Last().HasMore && pages.Count < 5);

                Assert.Equal(new[] { true, false }, pages.Select(p => p.HasMore));
                Assert.Equal(new[] { "1", "2", "3" }, pages.SelectMany(p => p.Data).Select(d => d.client_id));
                Assert.Equal(10.5, pages[0].Data[0].balance);
                Assert.All(pages, p => Assert.True(p.IsAuthenticated));

                var refused = new Service1cClient(new Service1cClientOptions($"http://127.0.0.1:{port}", "wrong")).LoadData().Result;
                Assert.False(refused.IsAuthenticated);
                // A refused call still yields an empty Data list, not null.
                Assert.Empty(refused.Data);
            }
        }
    }
}
