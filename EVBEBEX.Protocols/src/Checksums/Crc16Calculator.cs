namespace Checksums
{
    internal class Crc16Calculator
    {
        private static readonly char[] CrcTable;

        public static ushort ComputeCrc16(byte[] buffer, ushort initial)
        {
            ushort num = initial;
            for (int i = 0; i < buffer.Length; i++)
            {
                num = (ushort)((num << 8) ^ CrcTable[((num >> 8) ^ buffer[i]) & 255]);
            }
            return num;
        }
    }
}
