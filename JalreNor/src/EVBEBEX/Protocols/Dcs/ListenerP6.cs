using EVBEBEX.Protocols.Arguments;
using EVBEBEX.Protocols.BaseClasses;
using ItemRecords;
using PacketParsing;
using System;
using System.IO.Ports;

namespace EVBEBEX.Protocols.Dcs
{
    /// <summary>
    /// Слушатель данных от устройства
    /// </summary>
    public class ListenerP6 : BaseComPort
    {
        private Handshake handshake;
        private int bufferInput = 1024;
        private int bufferOutput = 1024;
        private bool dtrEnable;

        /// <summary>
        /// Тип конвертации
        /// </summary>
        public override ProtocolType DataType => ProtocolType.DCSp6;

        /// <summary>
        /// Протокол рукопожатия
        /// Дефолт Handshake.None
        /// </summary>
        public override Handshake Handshake { get=>handshake; set=> handshake =value; } 

        /// <summary>
        /// Размер входного буффера
        /// </summary>
        public override int BufferInput { get => bufferInput; set => bufferInput = value; }

        /// <summary>
        /// Размер выходного буффера
        /// </summary>
        public override int BufferOutput { get => bufferOutput; set => bufferOutput = value; }

        /// <summary>
        /// Разрешить использование DTR (Data Terminal Ready)
        /// </summary>
        public override bool DtrEnable { get => dtrEnable; set => dtrEnable = value; }

        /// <summary>
        /// Обрабтчик данных от утсройства
        /// </summary>
        /// <param name="data">Данные POS от квантатора</param>
        internal override void ProcessData(byte[] data)
        {
            try
            {
                if (PacketParser.IsValidFrame(ByteBuff))
                {
                    foreach (ItemRecord item in PacketParser.ParseMarkedRecords(ByteBuff))
                    {
                        var ItemMain = PacketParser.BuildMainPacket(item);

                        if (ItemMain == null)
                            continue;

                        ReceivePacket += 1;

                        if (GetReceiveTracker().AddOrRefresh(ItemMain, FilterTimeout, FilterOnlyMain))
                        {
                            CallReceiveDataDouble(ItemMain);
                        }
                        else
                            CallReceiveData(ItemMain);
                    }

                    ByteBuffClear();
                }
                else if (ByteBuff.Length > BufferInput)
                    ByteBuffClear();
            }
            catch (Exception ex)
            {
                CallErrorMessage(new DataErrorArgs(ex.StackTrace, "Error: " + nameof(ProcessData) + ". " + ex.Message));
            }
        }

        /// <summary>
        /// Отправления запроса на подтвреждения
        /// </summary>
        /// <param name="data">Данные POS от квантатора</param>
        protected override internal void SendHeartbeat(byte[] data)
        {
            // не требуется
        }
    }
}
