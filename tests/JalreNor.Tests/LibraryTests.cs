using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using AppNetConfiguration;
using CYSANIX.SqliteWrapper;
using EasySocketNet.Data;
using SIPWrap;
using SqlTableAssistant;
using Xunit;

namespace JalreNor.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void EasySocketNet_ConnectsSendsBothWaysKicksAndDisconnects()
        {
            var port = TestHelpers.FreePort();
            var server = new EasySocketNet.TcpServer();
            var serverStatus = new ConcurrentQueue<ServerStatusType>();
            var received = new ConcurrentQueue<string>();
            // The wait below needs clientId > 0, so it passes only once the connect handler has
            // stored a positive id.
            var clientId = -1;
            var disconnects = 0;
            server.OnChangeStatus += (s, e) => serverStatus.Enqueue(e.Status);
            server.OnClientConnect += (s, e) => clientId = e.ClientId;
            // The handler runs on another thread, so the count is raised with Interlocked.
            server.OnClientDisconnect += (s, e) => Interlocked.Increment(ref disconnects);
            server.OnReceive += (s, e) => received.Enqueue(Encoding.ASCII.GetString(e.Data));
            server.Start(port);

            var client = new EasySocketNet.TcpClient();
            var clientStatus = new ConcurrentQueue<ClientStatusType>();
            var answers = new ConcurrentQueue<string>();
            client.OnChangeStatus += (s, e) => clientStatus.Enqueue(e.Status);
            client.OnReceive += (s, e) => answers.Enqueue(Encoding.ASCII.GetString(e.Data));
            client.Connect("127.0.0.1", port);
            TestHelpers.WaitUntil(() => client.Status == ClientStatusType.Connected && server.Online == 1 && clientId > 0);

            client.Send(Encoding.ASCII.GetBytes("ping"));
            TestHelpers.WaitUntil(() => received.Contains("ping"));
            server.Send(clientId, Encoding.ASCII.GetBytes("pong"));
            TestHelpers.WaitUntil(() => answers.Contains("pong"));
            Assert.NotNull(server.GetClient(clientId));

            // One kick must be seen on both sides: Online drops to 0, the disconnect handler runs
            // once and the client reports Disconnected.
            server.Kick(clientId);
            TestHelpers.WaitUntil(() => server.Online == 0 && disconnects == 1 && client.Status == ClientStatusType.Disconnected);

            var second = new EasySocketNet.TcpClient();
            second.Connect("127.0.0.1", port);
            TestHelpers.WaitUntil(() => server.Online == 1);
            second.Disconnect();
            TestHelpers.WaitUntil(() => server.Online == 0);

            // A client that reconnects from its Disconnected handler keeps the new connection.
            for (var i = 0; i < 5; i++)
            {
                var again = new EasySocketNet.TcpClient();
                var reconnect = false;
                // The flag is cleared before Connect, so the handler reconnects only once.
                again.OnChangeStatus += (s, e) => { if (e.Status == ClientStatusType.Disconnected && reconnect) { reconnect = false; again.Connect("127.0.0.1", port); } };
                again.Connect("127.0.0.1", port);
                TestHelpers.WaitUntil(() => again.Status == ClientStatusType.Connected);
                reconnect = true;
                again.Disconnect();
                // The handler's reconnect must win. After 300 ms the status is still Connected, so
                // no late event from the old connection overwrote it.
                TestHelpers.WaitUntil(() => again.Status == ClientStatusType.Connected);
                Thread.Sleep(300);
                Assert.Equal(ClientStatusType.Connected, again.Status);
                again.Disconnect();
            }
            server.Stop();
            Assert.Contains(ServerStatusType.Listening, serverStatus);
            Assert.Contains(ClientStatusType.Connected, clientStatus);
        }

        [Fact]
        public void CysanixTcpClient_ConnectedAgainWhileConnecting_KeepsTheNewConnection()
        {
            // Port 0 lets the system pick a free port. Connections complete without Accept ever
            // being called.
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            for (var i = 0; i < 5; i++)
            {
                var client = new CYSANIX.Sockets.Tcp.TcpClient();
                client.Connect("127.0.0.1", port);
                // The second Connect starts while the first may still be under way.
                client.Connect("127.0.0.1", port);
                TestHelpers.WaitUntil(() => client.IsConnected);
                Thread.Sleep(300);
                Assert.True(client.IsConnected);
                client.Disconnect();
            }
            listener.Stop();
        }

        [Fact]
        public void CysanixUdp_ExchangesDatagramsBothWays()
        {
            var port = TestHelpers.FreePort();
            var server = new CYSANIX.Sockets.Udp.UdpServer();
            var received = new ConcurrentQueue<(EndPoint From, string Text)>();
            var status = new ConcurrentQueue<CYSANIX.Sockets.ServerStatus>();
            server.ReceiveMessage += (s, e) => received.Enqueue((e.RemoteEndPoint, e.MessageString));
            server.ListenerStatus += (s, e) => status.Enqueue(e);
            server.Start(port);
            Assert.True(server.IsListen);

            var client = new CYSANIX.Sockets.Udp.UdpClient();
            var answers = new ConcurrentQueue<string>();
            var sent = new ConcurrentQueue<int>();
            client.ReceiveMessage += (s, e) => answers.Enqueue(e.MessageString);
            client.SendMessage += (s, e) => sent.Enqueue(e.TotalBytes);
            client.Connect("127.0.0.1", port);
            TestHelpers.WaitUntil(() => client.ConnectedStatus);
            client.Send("hello");
            TestHelpers.WaitUntil(() => received.Any(r => r.Text == "hello"));
            // The reply goes to the endpoint the datagram came from.
            server.Send(received.First().From, "welcome");
            TestHelpers.WaitUntil(() => answers.Contains("welcome"));
            // "hello" is 5 ASCII bytes, so the send event reports 5.
            TestHelpers.WaitUntil(() => sent.Contains(5));

            client.Disconnect();
            // ConnectedStatus must be false as soon as Disconnect returns.
            Assert.False(client.ConnectedStatus);
            server.Stop();
            TestHelpers.WaitUntil(() => status.Contains(CYSANIX.Sockets.ServerStatus.Stop));
            Assert.False(server.IsListen);
        }

        private class People : DatabaseStructure
        {
            public DatabaseColumn Name { get; } = new DatabaseColumn("name", ColumnType.TEXT);
            public DatabaseColumn Age { get; } = new DatabaseColumn("age", ColumnType.INTEGER, "0");

            public People()
            {
                TableName = "people";
                // This row is why Ivan's id is above 1 and the names read "first", "Ivan".
                FirstQuery = "INSERT INTO people (name, age) VALUES ('first', 1)";
                // The reopen expects Ivan's phone to read "none" after the phone column is added,
                // so this query must take effect then.
                UpdateQuery = "UPDATE people SET phone = 'none'";
            }
        }

        /// <summary>
        /// Reopening with this table must add the phone column to the existing file.
        /// </summary>
        private class PeopleWithPhone : People
        {
            public DatabaseColumn Phone { get; } = new DatabaseColumn("phone", ColumnType.VARCHAR);
        }

        private class Events : DatabaseStructure
        {
            public DatabaseColumn Time { get; } = new DatabaseColumn("time", ColumnType.DATETIME);

            public Events() { TableName = "events"; }
        }

        private static List<DatabaseStructure> Tables(bool withPhone)
            => new List<DatabaseStructure> { withPhone ? new PeopleWithPhone() : new People(), new Events() };

        [Fact]
        public void MainDatabase_CreatesTables_QueriesWithParameters_AndAddsMissingColumnsOnReopen()
        {
            var dir = TestHelpers.NewTempDirectory();
            var db = new MainDatabase(dir, "main");
            db.InitDatabase(Tables(false));
            Assert.True(db.IsOpen());

            var id = db.ExecuteInsert("people", new Dictionary<string, object> { ["name"] = "Ivan", ["age"] = 30 });
            Assert.True(id > 1);
            // The generated UPDATE filters on id, so both the new age and the id are passed.
            Assert.True(db.ExecuteNonQuery(db.GenerateQueryUpdate("people", new Dictionary<string, object> { ["age"] = 31 }, new[] { "id" }),
                new Dictionary<string, object> { ["age"] = 31, ["id"] = id }));
            // SQLite returns integers as 64-bit, hence 31L.
            Assert.Equal(31L, db.ExecuteScalar("SELECT age FROM people WHERE name = @name", new Dictionary<string, object> { ["name"] = "Ivan" }));
            var culture = Thread.CurrentThread.CurrentCulture;
            // A culture with another calendar writes the same Gregorian text.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("th-TH");
            try
            {
                Assert.True(db.ExecuteNonQuery("INSERT INTO events (time) VALUES (@time)", new Dictionary<string, object> { ["time"] = new DateTime(2026, 1, 2, 3, 4, 5).ToStringDatabase() }));
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
            using (var reader = db.ExecuteSelect("SELECT name FROM people ORDER BY id"))
            {
                var names = new List<string>();
                while (reader.Read()) names.Add(reader.GetString(0));
                Assert.Equal(new[] { "first", "Ivan" }, names);
            }
            db.CloseConnectFile();

            var reopened = new MainDatabase(dir, "main");
            reopened.InitDatabase(Tables(true));
            Assert.Equal("none", reopened.ExecuteScalar("SELECT phone FROM people WHERE name = @name", new Dictionary<string, object> { ["name"] = "Ivan" }));
            // Reopening must not run the first-row insert again, so the count stays 2.
            Assert.Equal(2L, reopened.ExecuteScalar("SELECT COUNT(*) FROM people"));
            // Stored as "yyyy-MM-dd HH:mm:ss.fff" text.
            Assert.Equal("2026-01-02 03:04:05.000", reopened.ExecuteScalar("SELECT CAST(time AS TEXT) FROM events"));
            reopened.CloseConnectFile();
        }

        [Fact]
        public void SecureString_HidesAndRevealsAValue_WithItsSeedAndEncoding()
        {
            var hidden = new SecureString("пароль", Encoding.UTF8, 9).SecureValue;
            // Hidden values are upper-case hex only.
            Assert.Matches("^[0-9A-F]+$", hidden);
            Assert.Equal("пароль", SecureString.Parse(hidden, Encoding.UTF8, 9).ToString());
            // A different seed does not restore the original text.
            Assert.NotEqual("пароль", SecureString.Parse(hidden, Encoding.UTF8, 10).ToString());
            // Assigning SecureValue replaces the value given to the constructor.
            Assert.Equal("пароль", (string)new SecureString("", Encoding.UTF8, 9) { SecureValue = hidden });
            Assert.True(SecureString.TryParse(new SecureString("abc").SecureValue, out var parsed));
            Assert.Equal("abc", (string)parsed);
            // Text that is not hex fails TryParse instead of throwing.
            Assert.False(SecureString.TryParse("not hex", out _));
        }

        [Fact]
        public void TeaCipher_DecryptsWhatItEncrypted()
        {
            var data = Encoding.ASCII.GetBytes("kondor payload");
            var hidden = Cryptography.TeaCipher.Encrypt(data, 0x1234);
            // The 14-byte input comes out as 24 bytes, a multiple of TEA's 8-byte block.
            Assert.Equal(24, hidden.Length);
            Assert.Equal(data, Cryptography.TeaCipher.Decrypt(hidden, 0x1234));
        }

        [Fact]
        public void Destinations_AreNormalisedFromSipAndPhone()
        {
            var formater = new DestinationFormater();
            var sip = formater.FromSip("\"Ivan\" <sip:8(916)123-45-67@pbx.local>;tag=1");
            // The address ends at the first '>' or ';'.
            Assert.Equal(("8(916)123-45-67@pbx.local", "79161234567"), (sip.Sip, sip.Phone));
            // Ten digits gain a leading 7.
            Assert.Equal("79161234567", formater.FromSip("<sip:9161234567@pbx>").Phone);
            Assert.Null(formater.FromSip("no address"));
            // Value keeps the raw text, while Phone is trimmed. Whitespace-only input gives null.
            Assert.Equal(" 123 ", formater.FromPhone(" 123 ").Value);
            Assert.Equal("123", formater.FromPhone(" 123 ").Phone);
            Assert.Null(formater.FromPhone(" "));

            var info = DestinationInfo.TryCreate("<sip:4951234567@host>");
            // Here the ten-digit user gets a leading 9, unlike DestinationFormater's 7.
            Assert.Equal(("4951234567@host", "4951234567", "94951234567"), (info.Sip, info.User, info.Phone));
        }

        [Fact]
        public void DtmfBuffer_DropsARepeatedToneInsideTheFilterWindow()
        {
            var buffer = new DtmfBuffer();
            Assert.True(buffer.TrySet('1', 300));
            // The same tone within the 300 ms window is rejected.
            Assert.False(buffer.TrySet('1', 300));
            Assert.True(buffer.TrySet('2', 300));
            Thread.Sleep(350);
            // After the window has passed, the same tone is accepted again.
            Assert.True(buffer.TrySet('2', 300));
            Assert.Equal(("122", '2'), (buffer.ToString(), buffer.Last));
            buffer.Clear();
            Assert.Equal("", buffer.ToString());
            // Clear() empties the text but keeps the last tone, so a repeat of '2' is still
            // filtered.
            Assert.False(buffer.TrySet('2', 300));
            // Clear(true) also forgets the last tone.
            buffer.Clear(true);
            Assert.True(buffer.TrySet('2', 300));
        }
    }
}
