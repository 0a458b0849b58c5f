/*
 * Computes a 16-bit table-driven CRC over a byte array, starting from a caller-supplied seed.
 */
namespace Checksums
{
    internal class Crc16Calculator
    {
        private static readonly char[] CrcTable;

        public static ushort ComputeCrc16(byte[] buffer, ushort initial)
        {
            ushort crc = initial;
            for (int i = 0; i < buffer.Length; i++)
            {
                // Each byte is XORed with the running value's high byte to pick a table entry, and
                // the value shifts up one byte.
                crc = (ushort)((crc << 8) ^ CrcTable[((crc >> 8) ^ buffer[i]) & 255]);
            }
            return crc;
        }
    }
}
