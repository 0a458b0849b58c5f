/*
 * Accumulates received bytes into one growing array, with appends and clears serialized by a lock.
 */
using System;
using System.Linq;

namespace ByteBuffers
{
    class ReceiveBuffer
    {
        public byte[] Bytes { get; private set; }
        private object syncRoot = new object();

        public void AppendBytes(byte[] bytes, int count)
        {
            // Resize copies into a new array trimmed to count (a 1024-byte read holding 10 bytes
            // keeps 10), leaving the caller's array untouched.
            Array.Resize(ref bytes, count);

            lock (syncRoot)
            {
                // Each append builds a new array and replaces Bytes.
                Bytes = Bytes.Concat(bytes)
                    .ToArray();
            }
        }
        public void ClearBytes()
        {
            lock (syncRoot)
            {
                Bytes = new byte[0];
            }
        }
        public static byte[] CopyBytes(object source, int count)
        {
            byte[] copy = new byte[count];
            Array.Copy((Array)source, copy, count);
            return copy;
        }
        public ReceiveBuffer()
        {
            Bytes = new byte[0];
        }
    }
}
