using Checksums;
using Cryptography;
using System;
using System.Linq;
using System.Text;

namespace EVBEBEX.Protocols.Kondor
{
    /// <summary>
    /// Packet Structure Class
    /// </summary>
    public class PacketStructure
    {
        /// <summary>
        /// Packet Length
        /// </summary>
        public ushort PacketLen { get; set; }
        /// <summary>
        /// Unit Identifier
        /// </summary>
        public uint Identifier { get; set; }
        /// <summary>
        /// Packet Number
        /// </summary>
        public ushort PacketNumber { get; set; }
        /// <summary>
        /// Packet Flags
        /// </summary>
        public byte Flags { get; set; }
        /// <summary>
        /// Packet Status
        /// </summary>
        public byte Status { get; set; }
        /// <summary>
        /// Packet Command
        /// </summary>
        public ushort Command { get; set; }
        /// <summary>
        /// Packet Data Length
        /// </summary>
        public ushort DataLen { get; set; }
        /// <summary>
        /// Packet Data
        /// </summary>
        public byte[] Data { get; set; } = new byte[0];
        /// <summary>
        /// Packet CRC
        /// </summary>
        public byte[] CRC { get; set; } = new byte[2];

        /// <summary>
        /// Packet Structure Class Constructor
        /// </summary>
        /// <param name="value">Packet Bytes</param>
        /// <exception cref="ArgumentException"></exception>
        public PacketStructure(byte[] value)
        {
            if ((value[0] != 35) || (value[1] != (byte)0))
            {
                throw new ArgumentException(ResourceLookup.ResourceStrings.GetString(376));
            }

            byte[] pLen = value.Skip(2).Take(2).ToArray();
            byte[] pId = value.Skip(4).Take(4).ToArray();
            PacketLen = BitConverter.ToUInt16(pLen, 0);
            Identifier = BitConverter.ToUInt32(pId, 0);
            byte[] AllAfterId = (byte[])TeaCipher.Decrypt(value.Skip(8).ToArray(), Identifier);

            byte[] PacketNumber = AllAfterId.Take(2).ToArray();
            this.PacketNumber = BitConverter.ToUInt16(PacketNumber, 0);

            Flags = AllAfterId[2];
            Status = AllAfterId[3];

            byte[] Command = AllAfterId.Skip(4).Take(2).ToArray();
            this.Command = BitConverter.ToUInt16(Command, 0);

            byte[] Dlen = AllAfterId.Skip(6).Take(2).ToArray();
            DataLen = BitConverter.ToUInt16(Dlen, 0);

            Data = new byte[DataLen];

            Array.Copy(AllAfterId, 8, Data, 0, DataLen);

            Array.Copy(AllAfterId, AllAfterId.Length - 2, CRC, 0, 2);

            ushort calcCRC = Crc16Calculator.ComputeCrc16(AllAfterId.Take(DataLen + 8).ToArray(), this.PacketNumber);

            if (!calcCRC.Equals(BitConverter.ToUInt16(this.CRC, 0)))
            {
                throw new ArgumentException(ResourceLookup.ResourceStrings.GetString(422));
            }
        }

        /// <summary>
        /// Build Packet Structure
        /// </summary>
        /// <param name="value">Packet Bytes</param>
        /// <returns>Packet Structure Object</returns>
        public PacketStructure Build(byte[] value)
        {
            try
            {
                return new PacketStructure(value);
            }
            catch
            {
                return null;
            }
        }
    }
}
