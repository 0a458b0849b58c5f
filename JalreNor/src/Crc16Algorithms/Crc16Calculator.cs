/*
 * Computes a table-driven CRC-16, seeded with a caller's previous value so a checksum can continue
 * across several buffers.
 */
namespace Crc16Algorithms
{
    internal class Crc16Calculator
    {
        private static readonly char[] CRCTABLE;

        #region Static functions

        public static ushort ComputeCrc16(byte[] buffer, ushort previousCRC)
        #region
        {
            ushort CRC = previousCRC;
            ushort CompCRC = 0;

            for (int i = 0; i < buffer.Length; i++)
            {
                // The running CRC's high byte XORed with the input byte selects the table entry;
                // an empty buffer returns previousCRC unchanged.
                CompCRC = CRCTABLE[(CRC >> 8 ^ buffer[i]) & 0xFF];
                CRC <<= 8;
                CRC ^= CompCRC;
            }

            return CRC;
        }
        #endregion
        #endregion
    }
}
