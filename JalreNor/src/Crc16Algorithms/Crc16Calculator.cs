using System;

namespace Crc16Algorithms
{
    internal class Crc16Calculator
    {
        private static readonly char[] CRCTABLE;

        #region Static functions

        public static ushort ComputeCrc16(object buffer, ushort previousCRC)
        #region
        {
            ushort CRC = previousCRC;
            ushort CompCRC = 0;

            for (int i = 0; i < ((Array)buffer).Length; i++)
            {
                CompCRC = CRCTABLE[(CRC >> 8 ^ ((byte[])buffer)[i]) & (1 + 2 * 127)];
                CRC <<= 8 * 1;
                CRC ^= CompCRC;
            }

            return CRC;
        }
        #endregion
        #endregion
    }
}
