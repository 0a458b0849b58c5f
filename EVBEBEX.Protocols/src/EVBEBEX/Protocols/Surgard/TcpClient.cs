using System;

using EVBEBEX.Protocols.Arguments;
using CYSANIX.Sockets.Arguments;
using EVBEBEX.Protocols.BaseClasses;
using Surgard.Codec;

namespace EVBEBEX.Protocols.Surgard
{
    /// <summary>
    /// Класс для клиента по протоколу Contact ID
    /// </summary>
    public class TcpClient : MainTcpClient
    {
        /// <summary>
        /// Тип данных
        /// </summary>
        public override ProtocolType DataType => ProtocolType.Surgard;

        /// <summary>
        /// Конструктор
        /// </summary>
        public TcpClient()
        {
        }

        /// <summary>
        /// Конструктор с подключением
        /// </summary>
        /// <param name="host">Хост</param>
        /// <param name="port">Порт</param>
        public TcpClient(string host, int port)
            : base(host, port)
        {
        }

        /// <summary>
        /// Обработчик события - получения данных
        /// </summary>
        /// <param name="sender">Отправитель</param>
        /// <param name="e">Аргументы</param>
        protected internal override void SocketClient_ReceiveMessage(System.Object sender, ReceiveClientArgs e)
        {
            // Отправить то, что пришло
            base.SocketClient_ReceiveMessage(sender, e);

            // A one-byte message is a station reply. Byte 6 is ASCII ACK, which releases the
            // waiting event and moves on to the next one. Byte 21 is ASCII NAK, which only clears
            // the acknowledge state. Any longer message has already been handled by the base call
            // above.
            try
            {
                // Если пришло только одно сообщение
                if (e.MessageBytes.Length == 1)
                {
                    // Ответ
                    byte answer = e.MessageBytes[0];
                    // Если это подтверждение
                    if (answer == 6)
                    {
                        // Если есть пакет, ожидающий подтверждения
                        var acknowledged = packetQueue.DequeuePacket();
                        if (acknowledged != null)
                        {
                            // Вызвать отправку сообщения в формате CallSendStatus
                            CallSendStatus((ItemMainPacket)acknowledged);
                            // Очистить подтверждение
                            packetQueue.AcknowledgeMessage();
                            // И сразу начать отправку следующего
                            SendFromQueue((ItemMainPacket)packetQueue.PeekMessage());
                            // Прервать обработку
                            return;
                        }
                    }
                    // Если это переповтор
                    else if (answer == 21)
                    {
                        // Очистить подтверждение
                        packetQueue.AcknowledgeMessage();
                    }
                }
            }
            catch (Exception exc)
            {
                // Сообщить об ошибке
                CallErrorMessage(new DataErrorArgs(exc.StackTrace, (string)ResourceLookup.ResourceStrings.usuinDy0ZD(130) + exc.Message));
            }
        }

        /// <summary>
        /// Отправить из очереди
        /// </summary>
        /// <param name="packet">Информация для использования при отправке</param>
        protected internal override void SendFromQueue(ItemMainPacket packet)
        {
            // Nothing is sent while disconnected or when the queue is empty. A null packet reaches
            // here when the queue has nothing left after an ACK.
            if (SocketClient.IsConnected)
            {
                // Если объект для отправки определён
                if (packet != null)
                {
                    // Отправить
                    Send(ItemPacketCodec.EncodeItemPacket(packet));
                }
            }
        }
    }
}
