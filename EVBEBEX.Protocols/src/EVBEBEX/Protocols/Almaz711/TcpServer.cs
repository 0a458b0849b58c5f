using EVBEBEX.Protocols.Almaz711.ControlPackets;
using EVBEBEX.Protocols.Arguments;
using EVBEBEX.Protocols.BaseClasses;
using EVBEBEX.Protocols.Interfaces;
using System;
using System.Text;
using CYSANIX.Sockets.Arguments;
using CYSANIX.Sockets.Value;

namespace EVBEBEX.Protocols.Almaz711
{
    /// <summary>
    /// Класс-адаптер общения с клиентом
    /// </summary>
    public class TcpServer : BaseClasses.MainTcpServer
    {
        /// <summary>
        /// Тип пакетов
        /// </summary>
        public override ProtocolType DataType
        {
            get { return ProtocolType.Almaz711; }
        }

        /// <summary>
        /// Конструктор обмена с клиентом
        /// </summary>
        public TcpServer() : base() { }

        /// <summary>
        /// Конструктор обмена с клиентом
        /// </summary>
        /// <param name="port">Порт прослушки</param>
        public TcpServer(int port) : base(port) { }

        /// <summary>
        /// Обработка получения данных
        /// </summary>
        protected override internal void SocketServer_ReceiveMessage(object sender, ReceiveServerArgs e)
        {
            try
            {
                //Разделяем пришедшую строку с данными
                String[] dataParts = PacketHelper.DataSeparator(e.MessageString);

                //Проходим по пришедшим данным
                for (int i = 0; i < dataParts.Length; i++)
                {
                    //Формируем структуру пакета
                    PacketStructure parcedPacket = PacketStructure.Build(dataParts[i]);

                    // A part that does not build into a packet structure is skipped, so the echo
                    // for that part is never sent.
                    if (parcedPacket == null)
                        continue;

                    //Парсим данные
                    ItemMainPacket[] packets = PacketHelper.ParsePacket(parcedPacket).ToArray();

                    //проходим по пакетам
                    for (int j = 0; j < packets.Length; j++)
                    {
                        ItemMainPacket packet = packets[j];

                        // Null entries from the parser are skipped without counting or session
                        // registration.
                        if (packet == null)
                            continue;

                        //есть ли у клиента подключение
                        var connection = SocketServer.ConnectionList.Find(x => x.SocketID.Equals(e.ClientID));

                        //задаем имя сессии
                        if (connection != null && !SessionsManager.AddSession(packet.Number, e.ClientID, connection.RemoteIP, 0))
                        {
                            // AddSession returned false, so a session for this number already
                            // exists; it is refreshed to point at this client instead.
                            SessionsManager.RefreshMatchingSessions(e.ClientID, packet.Number);
                        }

                        // Counted before the filter check, so duplicates are included in the
                        // total.
                        ReceivePacket++;

                        //проверка пакета фильтром
                        if (GetReceiveTracker().AddOrRefresh(packet, FilterTimeout, FilterOnlyMain))
                        {
                            // A packet the filter flags is handed on as duplicate data only and
                            // never reaches CallReceiveData.
                            CallReceiveDataDouble(packet);
                            continue;
                        }

                        //обработка основного пакета
                        CallReceiveData(packet);
                    }

                    // The echo is sent once per data part, after all its packets are handled, and
                    // only when the packet asks for it.
                    if (!parcedPacket.Echo)
                        continue;

                    //для тестирования возвращает полученные данные
                    Send(e.ClientID, Encoding.ASCII.GetBytes(parcedPacket.RawValue + ResourceLookup.ResourceStrings.usuinDy0ZD(1040)));
                }
            }
            catch (Exception ex)
            {
                // Any exception stops processing of the rest of this message; parts already
                // handled are not rolled back.
                CallErrorMessage(new DataErrorArgs(ex.StackTrace, "Ошибка в методе: SocketServer_ReceiveMessage: " + ex.Message));
            }
        }

        /// <summary>
        /// Формирование контрольного пакета для отправки
        /// </summary>
        /// <param name="data">Строка данных</param>
        protected override internal void SendHeartbeat(byte[] data = null)
        {
            // The data argument is always ignored; every heartbeat sends the same single byte, 16.
            base.SendHeartbeat(new byte[] { 16 });
        }
    }
}
