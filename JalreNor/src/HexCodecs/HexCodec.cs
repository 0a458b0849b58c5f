/*
 * Computes a 32-bit CRC over bytes given as hex text and returns the result as hex text. The
 * decoded bytes are zero-padded to whole 4-byte words, and each word is fed little-endian into
 * UpdateCrc32, starting from 0xFFFFFFFF. The final value is then formatted with no final XOR.
 */
using System;
using System.Linq;

namespace HexCodecs
{
    internal class HexCodec
    {
        public static string ComputeCrc32Hex(string hexText)
        {
            byte[] data = ReadHexBytes(hexText);
            // The buffer has room for the payload and up to 3 padding bytes.
            byte[] buffer = new byte[data.Length + 3];
            for (int i = 0; i < data.Length; i++)
            {
                buffer[i] = data[i];
            }
            int length = data.Length;
            // Empty text skips every loop and returns the start value's four 0xFF bytes.
            uint crc = uint.MaxValue;
            if (length % 4 > 0)
            {
                for (int i = 0; i < 4 - length % 4; i++)
                {
                    buffer[length + i] = 0;
                }
                // The length is padded with zeros up to the next multiple of 4; e.g. 5 bytes
                // become 8.
                length += 4 - length % 4;
            }
            for (int i = 0; i < length / 4; i++)
            {
                // Bytes combine lowest first, so 01 02 03 04 becomes the word 0x04030201.
                crc = UpdateCrc32(crc, buffer[i * 4] | (uint)buffer[i * 4 + 1] << 8 | (uint)buffer[i * 4 + 2] << 16 | (uint)buffer[i * 4 + 3] << 24);
            }
            byte[] result = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                // Output is lowest byte first, so 0x12345678 gives 78 56 34 12.
                result[i] = (byte)(crc >> i * 8);
            }
            return ToHexText(result);
        }

        private static uint UpdateCrc32(uint crc, uint word)
        {
            // Each of the 32 MSB-first rounds shifts left and XORs in polynomial 0x04C11DB7 when
            // the top bit was set.
            uint value = crc ^ word;
            for (int i = 0; i < 32; i++)
            {
                if ((value & 0x80000000u) > 0u)
                    value = value << 1 ^ 0x04C11DB7u;
                else
                    value <<= 1;
            }
            return value;
        }

        private static byte[] ReadHexBytes(string hexText)
        {
            // Odd-length text throws, because the last Substring runs past the end.
            return Enumerable.Range(0, hexText.Length)
                .Where(x => x % 2 == 0)
                .Select(x => Convert.ToByte(hexText.Substring(x, 2), 16))
                .ToArray();
        }

        private static string ToHexText(byte[] bytes)
        {
            // The hyphen-separated pairs from BitConverter.ToString have each occurrence of the
            // looked-up string removed.
            return BitConverter.ToString(bytes).Replace((string)Localization.AssemblyCryptoHelper.DecryptStringAt(2312), "");
        }
    }
}
