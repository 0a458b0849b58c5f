using System;
using System.Collections.Concurrent;
using System.Linq;

using System.Text;
using EVBEBEX.Protocols;
using EVBEBEX.Protocols.BaseClasses;
using Xunit;

namespace JalreNor.Tests
{
    public class ProtocolTests
    {
        /// <summary>
        /// Handlers fire on server threads while the test polls, hence the concurrent queues.
        /// </summary>
        private class Received
        {
            public readonly ConcurrentQueue<ItemMainPacket> Main = new ConcurrentQueue<ItemMainPacket>();
            public readonly ConcurrentQueue<ItemMainPacket> Double = new ConcurrentQueue<ItemMainPacket>();
            public readonly ConcurrentQueue<ItemAnswerPacket> Answers = new ConcurrentQueue<ItemAnswerPacket>();
            public readonly ConcurrentQueue<string> Errors = new ConcurrentQueue<string>();

            public Received(MainTcpServer server)
            {
                server.ReceiveData += (s, p) => Main.Enqueue(p);
                server.ReceiveDataDouble += (s, p) => Double.Enqueue(p);
                server.StatusData += (s, a) => Answers.Enqueue(a);
                server.ErrorMessage += (s, e) => Errors.Enqueue(e.Message);
            }
        }

        /// <summary>
        /// Kondor is built directly and the other types come from the factory. Waiting for the
        /// listener and then for one client keeps the first send from racing the accept.
        /// </summary>
        private static (MainTcpServer Server, Received Received, System.Net.Sockets.TcpClient Panel) Start(ProtocolType type)
        {
            var port = TestHelpers.FreePort();
            var server = type == ProtocolType.Kondor
                ? new EVBEBEX.Protocols.Kondor.TcpServer(port)
                : (MainTcpServer)ProtocolsFactory.TcpListener(type, port);
            var received = new Received(server);
            server.Start();
            TestHelpers.WaitUntil(() => server.IsListening);
            var panel = new System.Net.Sockets.TcpClient("127.0.0.1", port);
            TestHelpers.WaitUntil(() => server.ClientsCount == 1);
            return (server, received, panel);
        }

        private static void Send(System.Net.Sockets.TcpClient panel, string text) => Send(panel, Encoding.ASCII.GetBytes(text));

        private static void Send(System.Net.Sockets.TcpClient panel, byte[] data) => panel.GetStream().Write(data, 0, data.Length);

        [Fact]
        public void OkoUkr_RaisesEachRecord_SkipsABrokenOne_AndMarksRepeatsAsDuplicates()
        {
            var (server, received, panel) = Start(ProtocolType.OkoUkr);
            using (panel)
            {
                // "<CR>" and "<LF>" here are literal text, not control bytes. The "broken" chunk
                // between the two records must raise nothing, so only two events are expected.
                Send(panel, "AB00001234|1A|0|0|0|02<CR>broken<LF>00000077|0F|0|0|0|01<CR>");
                TestHelpers.WaitUntil(() => received.Main.Count == 2);
                // Resending an identical record raises ReceiveDataDouble instead of ReceiveData.
                Send(panel, "AB00001234|1A|0|0|0|02<CR>");
                TestHelpers.WaitUntil(() => received.Double.Count == 1);

                var first = received.Main.Single(p => p.Number == "1234");
                Assert.Equal(("5614", "2", "26"), (first.Line, first.Receiver, first.Code));
                Assert.Equal("77", received.Main.Single(p => p.Number != "1234").Number);
                // Three packets: the two valid records plus the repeat; the broken chunk is not
                // counted.
                Assert.Equal(3, server.ReceivePacket);
                // One session per panel number. The repeat of 1234 adds none, so 1234 and 77 give
                // two.
                Assert.Equal(2, server.SessionsManager.CountSession);
                Assert.Single(server.SessionsManager.GetSessions("1234"));
                // The session list handed out is a snapshot.
                var sessions = server.SessionsManager.GetSessions();
                Send(panel, "00000099|0F|0|0|0|01<CR>");
                TestHelpers.WaitUntil(() => server.SessionsManager.CountSession == 3);
                // The earlier list still holds two after a third session appears.
                Assert.Equal(2, sessions.Count);

                // A heartbeat interval set on a running server takes effect at once.
                server.HeartbeatInterval = 1;
                // The heartbeat reaches the panel as a single zero byte.
                Assert.Equal(new byte[] { 0 }, TestHelpers.ReadAvailable(panel.GetStream(), 1, 3000));
            }
            server.Stop();
            // Wait for the listener to close so its port is free before another test starts.
            TestHelpers.WaitUntil(() => !server.IsListening);
        }

        [Fact]
        public void Almaz711_RaisesOneEventPerCode_AndChannelBitFromTheHeader()
        {
            var (server, received, panel) = Start(ProtocolType.Almaz711);
            using (panel)
            {
                // Even length: the older format, a 4-digit header then two-digit codes.
                Send(panel, new byte[] { 0x10 }.Concat(Encoding.ASCII.GetBytes("80120A0B")).Concat(new byte[] { 0x10 }).ToArray());
                TestHelpers.WaitUntil(() => received.Main.Count == 2);

                // Both events share receiver and number from the header; only the codes differ.
                Assert.All(received.Main, p => Assert.Equal(("1", "18"), (p.Receiver, p.Number)));
                // Event order is not relied on, so codes are sorted before comparing.
                Assert.Equal(new[] { "10", "11" }, received.Main.Select(p => p.Code).OrderBy(c => c));
            }
            server.Stop();
        }

        [Fact]
        public void CerberIP_RaisesAnswers_RegistersSessions_AndReportsTheBlankReplyTemplate()
        {
            var (server, received, panel) = Start(ProtocolType.CerberIP);
            var cerber = (EVBEBEX.Protocols.CerberIP.TcpServer)server;
            using (panel)
            {
                // Fields in CerberIP records end with a 0x14 byte.
                var separator = (char)0x14;
                // Answer: "06", serial 8, answer code 2, errors 2, parameter 3, executed flag.
                Send(panel, "060000123401000120" + separator + "0" + separator);
                TestHelpers.WaitUntil(() => received.Answers.Count == 1);
                received.Answers.TryPeek(out var answer);
                Assert.Equal((AnswerType.CommandDisarm, "1234", "00", "012", true), (answer.Type, answer.Number, answer.Section, answer.Zone, answer.Result));
                Assert.Single(server.SessionsManager.GetSessions("1234"));

                // Main event: the session is kept, but the acknowledgement is built from a hidden
                // template, which is blank here, so the event stops with an error.
                Send(panel, "150110000567812340012301" + separator);
                TestHelpers.WaitUntil(() => received.Errors.Count == 1);
                Assert.Single(server.SessionsManager.GetSessions("5678"));
                Assert.Empty(received.Main);

                // Commands: out-of-range outputs send nothing; the others build from blank
                // templates too and throw.
                cerber.CommandOutOn("1234", 1000);
                Assert.Throws<ArgumentException>(() => cerber.CommandToArm("1234"));
                Assert.Throws<ArgumentException>(() => cerber.CommandOutOff("1234", 2));
                // "9999" has no session; the call must still return without throwing.
                cerber.CommandToDisarm("9999");
            }
            server.Stop();
        }

        [Fact]
        public void Surgard_AcknowledgesEveryRecord_ThoughTheHiddenStartMarkerRejectsItsFrames()
        {
            var (server, received, panel) = Start(ProtocolType.Surgard);
            using (panel)
            {
                // Two records, each ended by 0x14. Each gets its own 6 byte back although neither
                // raises an event.
                Send(panel, "5011 18 1234 E13001003" + (char)0x14 + "5011 18 1235 E13001003" + (char)0x14);
                Assert.Equal(new byte[] { 6, 6 }, TestHelpers.ReadAvailable(panel.GetStream(), 2));
                Assert.Empty(received.Main);
            }
            server.Stop();
        }

        [Fact]
        public void Kondor_SendsItsHeartbeatByteToEveryClient()
        {
            var (server, received, panel) = Start(ProtocolType.Kondor);
            using (panel)
            {
                // The byte passed in is not what arrives: the panel reads 0x23.
                server.SendHeartbeat(new byte[1]);
                Assert.Equal(new byte[] { 0x23 }, TestHelpers.ReadAvailable(panel.GetStream(), 1));
            }
            server.Stop();
        }

        [Fact]
        public void SurgardSender_SendsOnePacketAtATime_AndMovesOnAfterAckOrNak()
        {
            var station = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            station.Start();
            var port = ((System.Net.IPEndPoint)station.LocalEndpoint).Port;
            var sender = (EVBEBEX.Protocols.Surgard.TcpClient)ProtocolsFactory.TcpSender(ProtocolType.Surgard, "127.0.0.1", port);
            var sent = new ConcurrentQueue<ItemMainPacket>();
            sender.SendStatus += (s, p) => sent.Enqueue(p);
            sender.Connect();
            using (var connection = station.AcceptTcpClient())
            {
                TestHelpers.WaitUntil(() => sender.IsClientConnected);
                var stream = connection.GetStream();
                var first = new ItemMainPacket("1", "01", "1234", "E130", "1", "3") { IndexKey = 1 };
                var second = new ItemMainPacket("1", "01", "1235", "E130", "1", "3") { IndexKey = 2 };
                sender.Send(first);
                sender.Send(second);
                sender.Send(new ItemMainPacket { IndexKey = 0 });

                // The frame's text comes from a hidden template (blank here): only its 0x14 end.
                Assert.Equal(new byte[] { 0x14 }, TestHelpers.ReadAvailable(stream, 1));
                // While the first frame waits for an answer nothing else is written, and two
                // packets stay counted.
                Assert.Equal(2, sender.SendQueue.PacketCount());
                // A 6 answer reports the first packet through SendStatus and lets the next frame
                // go out.
                stream.WriteByte(6);
                Assert.Equal(new byte[] { 0x14 }, TestHelpers.ReadAvailable(stream, 1));
                TestHelpers.WaitUntil(() => sent.Count == 1);
                Assert.Same(first, sent.Single());
                // A 21 answer also moves on. The queue empties, but SendStatus is not raised
                // again.
                stream.WriteByte(21);
                TestHelpers.WaitUntil(() => sender.SendQueue.PacketCount() == 0);
                Assert.Single(sent);
            }
            sender.Disconnect();
            station.Stop();
        }

        [Fact]
        public void DuplicateFilter_ComparesDataOrFullPackets_WithinTheLifetime()
        {
            var filter = new PacketCleanup.PacketExpiryService();
            var packet = new ItemMainPacket("1", "01", "1234", "E130", "1", "3");
            var otherLine = new ItemMainPacket("2", "01", "1234", "E130", "1", "3");

            // With true, packets differing only in their first field count as repeats.
            Assert.False(filter.AddOrRefresh(packet, 3, true));
            Assert.True(filter.AddOrRefresh(otherLine, 3, true));
            // With false the whole packet is compared, so a different first field is not a repeat.
            Assert.False(filter.AddOrRefresh(otherLine, 3, false));
            // A separate instance with equal values is a repeat, so comparison is by value.
            Assert.True(filter.AddOrRefresh(new ItemMainPacket("1", "01", "1234", "E130", "1", "3"), 3, false));
            // A lifetime of 0 makes nothing a repeat.
            Assert.False(filter.AddOrRefresh(packet, 0, true));
            filter.ClearPackets();
            // After ClearPackets the same packet is new again.
            Assert.False(filter.AddOrRefresh(packet, 3, true));
        }

        [Fact]
        public void DcsP6_ParsesMarkedRecords_IntoEvents()
        {
            // Two frames, each ten bytes and its 0xAA marker; the first has no marker before it.
            var frames = new byte[] { 0x01, 0x02, 0x00, 0x12, 0x34, 0x56, 0x78, 0x9A, 0xBC, 0x00, 0xAA, 0x01, 0x02, 0x00, 0x54, 0x32, 0x16, 0x78, 0x9A, 0xBC, 0x00, 0xAA };
            var listener = new P6();
            var received = new ConcurrentQueue<ItemMainPacket>();
            listener.ReceiveData += (s, p) => received.Enqueue(p);

            listener.Feed(frames.Take(2).ToArray());
            // Two bytes are not a whole frame, so they stay buffered until more data comes.
            Assert.Equal(2, listener.ByteBuff.Length);
            listener.Feed(frames.Skip(2).ToArray());
            TestHelpers.WaitUntil(() => received.Count == 2);

            Assert.All(received, p => Assert.Equal(("BC", "9A", "67", "1320", "1320"), (p.Line, p.Receiver, p.Code, p.Section, p.Zone)));
            Assert.Equal(new[] { "12345", "54321" }, received.Select(p => p.Number).OrderBy(n => n));
            // After two complete frames no bytes are left over.
            Assert.Empty(listener.ByteBuff);
        }

        /// <summary>
        /// Feeds bytes straight into the listener, so the parser is tested without a socket.
        /// </summary>
        private class P6 : EVBEBEX.Protocols.Dcs.ListenerP6
        {
            public void Feed(byte[] data)
            {
                // Append first, so processing sees leftovers from earlier calls together with the
                // new bytes.
                ByteBuffAdd(data);
                ProcessData(data);
            }
        }
    }
}
