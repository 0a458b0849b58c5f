/*
 * Parses and validates one received Kondor frame. The first eight bytes are plain: the marker
 * 0x23, then 0x00, a two-byte length and a four-byte identifier, which is also the key passed to
 * TeaCipher.Decrypt for the rest. The decrypted part holds packet number, flags, status, command,
 * data length, the data and a trailing two-byte CRC. Any failed check throws ArgumentException,
 * which Build turns into null.
 */
using System;
using System.Linq;
using Crc16Algorithms;
using Cryptography;

namespace EVBEBEX.Protocols.Kondor
{
    public class PacketStructure
    {
        #region Fields

        #region Public

        /// <summary>
        /// Длина тела запроса
        /// </summary>
        public ushort PacketLen { get; set; }

        /// <summary>
        /// Идентификатор
        /// </summary>
        public uint Identifier { get; set; }

        /// <summary>
        /// Номер пакета
        /// </summary>
        public ushort PacketNumber { get; set; }

        /// <summary>
        /// Флаги пакета
        /// </summary>
        public byte Flags { get; set; }

        /// <summary>
        /// Байт состояния
        /// </summary>
        public byte Status { get; set; }

        /// <summary>
        /// Тип сообщения
        /// </summary>
        public ushort Command { get; set; }

        /// <summary>
        /// Длина данных
        /// </summary>
        public ushort DataLen { get; set; }

        /// <summary>
        /// Тело
        /// </summary>
        public byte[] Data { get; set; } = new byte[0];

        /// <summary>
        /// Контрольная сумма
        /// </summary>
        public byte[] CRC { get; set; } = new byte[2];
        #endregion
        #endregion

        #region Static functions

        #region Public

        public PacketStructure(byte[] value)
        #region
        {
            if (value == null || value.Length < 8)
                throw new ArgumentException("");

            if (!value[0].Equals((byte)0x23) || !value[1].Equals((byte)0))
                throw new ArgumentException("");

            // Multi-byte fields are read with BitConverter, so they follow the machine's byte
            // order.
            byte[] packetLen = value.Skip(2).Take(2).ToArray();
            byte[] identifier = value.Skip(4).Take(4).ToArray();

            PacketLen = BitConverter.ToUInt16(packetLen, 0);
            Identifier = BitConverter.ToUInt32(identifier, 0);

            byte[] train = TeaCipher.Decrypt(value.Skip(8).ToArray(), Identifier);

            // Ten bytes is the smallest decrypted part that can hold the eight-byte header plus
            // the CRC.
            if (train == null || train.Length < 10)
                throw new ArgumentException("");

            byte[] packetNumber = train.Take(2).ToArray();
            byte[] type = train.Skip(4).Take(2).ToArray();
            byte[] dataLen = train.Skip(6).Take(2).ToArray();

            PacketNumber = BitConverter.ToUInt16(packetNumber, 0);
            Flags = train[2];
            Status = train[3];
            Command = BitConverter.ToUInt16(type, 0);
            DataLen = BitConverter.ToUInt16(dataLen, 0);

            // Data must fit between the header and the CRC: with 20 decrypted bytes, DataLen 10
            // passes (18 > 18 is false) while 11 throws; any bytes between the data and the CRC
            // are not checked.
            if (DataLen + 8 > train.Length - 2)
                throw new ArgumentException("");

            Data = new byte[DataLen];

            Array.Copy(train, 8, Data, 0, DataLen);

            // The CRC is taken from the last two bytes of the decrypted part, not from the bytes
            // right after the data.
            Array.Copy(train, train.Length - 2, CRC, 0, 2);
            byte[] checkCrc = train.Take(DataLen + 8).ToArray();
            // The checksum covers header and data and is seeded with the packet number rather than
            // zero.
            ushort crc = Crc16Calculator.ComputeCrc16(checkCrc, PacketNumber);

            if (!crc.Equals(BitConverter.ToUInt16(CRC, 0)))
                throw new ArgumentException("");
        }
        #endregion

        public PacketStructure Build(byte[] value)
        #region
        {
            try
            {
                return new PacketStructure(value);
            }
            catch
            {
                // Any exception, including one raised during decryption, yields null.
                return null;
            }
        }
        #endregion
        #endregion
        #endregion
    }
}
