/*
 * Builds outgoing relay command strings and turns them into bytes for sending. Each builder
 * fetches a format template or fixed text by index through GetString and fills it with its
 * arguments, each passed through HelpersMain.NullAdd. It then appends HexCodec.ComputeCrc32Hex
 * computed over the finished text. ToPacketBytes takes such a finished string and produces the
 * bytes to transmit.
 */
using System.Linq;
using System.Text;
using EVBEBEX.Protocols;
using HexCodecs;
using Localization;

namespace Relay.Packets
{
    internal static class PacketBuilder
    {
        //Переводит пакет в байты ASCII и добавляет в конец байт 0x06
        public static byte[] ToPacketBytes(string packet)
        {
            // Characters outside ASCII are encoded as '?'; with the trailer, "AB" becomes {0x41,
            // 0x42, 0x06}.
            byte[] data = Encoding.ASCII.GetBytes(packet);
            byte[] ack = new byte[] { 6 };
            return data.Concat(ack).ToArray();
        }

        public static string BuildAddressedCommand(string address, string command)
        {
            // The checksum below covers this whole string, prefix and suffix included, so changing
            // any piece here also changes the checksum.
            string packet = GetString(3640) + address + command + GetString(3648);
            return packet + HexCodec.ComputeCrc32Hex(packet);
        }

        public static string BuildSerialCommand(string serialNumber, string param)
        {
            // The serial number gets width 8 and param width 3 in NullAdd; every two-argument
            // builder below uses the same widths.
            string packet = string.Format(GetString(3660), HelpersMain.NullAdd(serialNumber, 8), HelpersMain.NullAdd(param, 3));
            return packet + HexCodec.ComputeCrc32Hex(packet);
        }

        public static string FormatThreePartCommand(string serialNumber, string number, string param)
        {
            // Three-field variant: the middle number gets width 2, between the 8-wide serial and
            // the 3-wide param.
            string packet = string.Format(GetString(3702), HelpersMain.NullAdd(serialNumber, 8), HelpersMain.NullAdd(number, 2), HelpersMain.NullAdd(param, 3));
            return packet + HexCodec.ComputeCrc32Hex(packet);
        }

        public static string BuildStatusQuery(string serialNumber, string param)
        {
            string packet = string.Format(GetString(3746), HelpersMain.NullAdd(serialNumber, 8), HelpersMain.NullAdd(param, 3));
            return packet + HexCodec.ComputeCrc32Hex(packet);
        }

        public static string FormatTripleRequest(string serialNumber, string number, string param)
        {
            string packet = string.Format(GetString(3788), HelpersMain.NullAdd(serialNumber, 8), HelpersMain.NullAdd(number, 2), HelpersMain.NullAdd(param, 3));
            return packet + HexCodec.ComputeCrc32Hex(packet);
        }

        public static string BuildPairRequest(string serialNumber, string param)
        {
            string packet = string.Format(GetString(3832), HelpersMain.NullAdd(serialNumber, 8), HelpersMain.NullAdd(param, 3));
            return packet + HexCodec.ComputeCrc32Hex(packet);
        }

        public static string BuildAckRequest(string serialNumber, string param)
        {
            string packet = string.Format(GetString(3874), HelpersMain.NullAdd(serialNumber, 8), HelpersMain.NullAdd(param, 3));
            return packet + HexCodec.ComputeCrc32Hex(packet);
        }

        /// <summary>
        /// If the template at an index references more placeholders than the calling method
        /// supplies, string.Format throws FormatException.
        /// </summary>
        private static string GetString(int index)
        {
            return AssemblyCryptoHelper.DecryptStringAt(index);
        }
    }
}
