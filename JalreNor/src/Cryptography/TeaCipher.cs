/*
 * Encrypts a byte array with a 64-bit block cipher in XTEA-style rounds, and reverses it. Encrypt
 * puts the data's 4-byte length in front, zero-pads the result to a multiple of 8 and transforms
 * each 8-byte block in place. Decrypt runs the inverse rounds and uses that length to drop the
 * padding. Both mix the salt into every key word, so decryption needs the same salt as encryption.
 */
using System;
using System.IO;

namespace Cryptography
{
    internal class TeaCipher
    {
        private const uint Delta = 0x9E3779B9;
        private const uint Rounds = 32;

        private static readonly uint[] key = { 0x00000000, 0x00000000, 0x00000000, 0x00000000 };

        /// <summary>
        /// Упаковка данных: длина, данные, дополнение до 8 байт, преобразование блоков
        /// </summary>
        public static byte[] Encrypt(byte[] data, uint salt)
        {
            // Each key word used by the rounds is the salt XORed with the matching static key
            // word.
            uint[] s = new uint[4];
            for (int j = 0; j < 4; j++)
                s[j] = salt ^ key[j];
            uint[] v = new uint[2];

            // For example, 5 data bytes plus the 4-byte length make 9, which pads to 16; empty
            // data still gives one 8-byte block.
            byte[] text = new byte[GetPaddedLength(data.Length + 4)];
            byte[] length = BitConverter.GetBytes(data.Length);
            Array.Copy(length, text, length.Length);
            Array.Copy(data, 0, text, length.Length, data.Length);

            // The stream wraps text itself, so each pair of writes overwrites the block that was
            // just read.
            using (MemoryStream m = new MemoryStream(text))
            {
                for (int i = 0; i < text.Length; i += 8)
                {
                    v[0] = BitConverter.ToUInt32(text, i);
                    v[1] = BitConverter.ToUInt32(text, i + 4);
                    EncryptBlock(Rounds, v, s);
                    m.Write(BitConverter.GetBytes(v[0]), 0, 4);
                    m.Write(BitConverter.GetBytes(v[1]), 0, 4);
                }
            }
            return text;
        }

        /// <summary>
        /// Распаковка данных, длина которых кратна 8 байтам
        /// </summary>
        public static byte[] Decrypt(byte[] data, uint salt)
        {
            if (data.Length % 8 != 0)
                throw new ArgumentException("Invalid data length.", nameof(data));

            uint[] s = new uint[4];
            for (int j = 0; j < 4; j++)
                s[j] = salt ^ key[j];
            uint[] v = new uint[2];

            // Works on a copy, so the caller's array is left unchanged.
            byte[] text = new byte[data.Length];
            Array.Copy(data, text, data.Length);

            using (MemoryStream m = new MemoryStream(text))
            {
                for (int i = 0; i < text.Length; i += 8)
                {
                    v[0] = BitConverter.ToUInt32(text, i);
                    v[1] = BitConverter.ToUInt32(text, i + 4);
                    DecryptBlock(Rounds, v, s);
                    m.Write(BitConverter.GetBytes(v[0]), 0, 4);
                    m.Write(BitConverter.GetBytes(v[1]), 0, 4);
                }
            }

            // The first 4 bytes hold the payload's length; the padding after it is dropped.
            var result = new byte[BitConverter.ToInt32(text, 0)];
            // If the stored length is larger than the decrypted bytes after the length field, this
            // copy throws.
            Array.Copy(text, 4, result, 0, result.Length);
            return result;
        }

        private static int GetPaddedLength(int length)
        {
            // Rounds up to the next multiple of 8: 9 becomes 16, and 16 stays 16.
            return (length + 7) / 8 * 8;
        }

        private static void EncryptBlock(uint n, uint[] v, uint[] s)
        {
            uint y = v[0];
            uint z = v[1];
            uint sum = 0;

            for (uint p = 0; p < n; p++)
            {
                y += ((z << 4 ^ z >> 5) + z) ^ (sum + s[sum & 3]);
                sum += Delta;
                z += ((y << 4 ^ y >> 5) + y) ^ (sum + s[(sum >> 11) & 3]);
            }

            v[0] = y;
            v[1] = z;
        }

        private static void DecryptBlock(uint n, uint[] v, uint[] s)
        {
            uint y = v[0];
            uint z = v[1];
            // Delta * n wraps in unchecked uint arithmetic to the sum that EncryptBlock ends with,
            // so each round here reuses the same key words in reverse order.
            uint sum = Delta * n;

            for (uint p = 0; p < n; p++)
            {
                // Undoes the second half-step first, which reverses EncryptBlock's order of steps.
                z -= ((y << 4 ^ y >> 5) + y) ^ (sum + s[(sum >> 11) & 3]);
                sum -= Delta;
                y -= ((z << 4 ^ z >> 5) + z) ^ (sum + s[sum & 3]);
            }

            v[0] = y;
            v[1] = z;
        }
    }
}
