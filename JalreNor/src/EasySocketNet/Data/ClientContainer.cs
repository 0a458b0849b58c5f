/*
 * Holds one connected socket together with a receive buffer and a collector that gathers received
 * bytes across reads. AttachSocket and AllocateBuffer return the same instance, so setup can be
 * chained. After each read, TryAddToBuffer hands the buffer to the collector. GetData returns the
 * collected bytes and ResetCollector starts a new batch. Dispose releases the socket and drops
 * both buffers.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using EasySocketNet.Utils;

namespace EasySocketNet.Data
{
    public class ClientContainer : IClient, IDisposable
    {
        /// <summary>
        /// Идентификатор клиента
        /// </summary>
        public int ClientId { get; private set; }

        /// <summary>
        /// Объект клиентского соединения
        /// </summary>
        private Socket socket;

        /// <summary>
        /// Буфер чтения данных
        /// </summary>
        private byte[] bufferReceived;

        /// <summary>
        /// Буфер загрузки данных
        /// </summary>
        private BufferCollector bufferCollector{ get; set; }

        /// <summary>
        /// Удаленный адрес клиента
        /// </summary>
        public EndPoint RemoteEndPoint
        {
            get { return socket?.RemoteEndPoint; }
        }

        internal Socket GetSocket()
        {
            return socket;
        }

        internal void SetSocket(Socket value)
        {
            socket = value;
        }

        internal byte[] GetBuffer()
        {
            return bufferReceived;
        }

        internal void SetBuffer(byte[] value)
        {
            bufferReceived = value;
        }

        /// <summary>
        /// The receive buffer has zero length until AllocateBuffer gives it a size.
        /// </summary>
        internal ClientContainer()
        {
            bufferCollector = new BufferCollector();
            bufferReceived = new byte[0];
        }

        internal ClientContainer AttachSocket(Socket e)
        {
            // The id is taken from the socket's operating-system handle, so it is set only once a
            // socket is attached.
            ClientId = e.Handle.ToInt32();
            socket = e;
            return this;
        }

        internal ClientContainer AllocateBuffer(int size)
        {
            bufferReceived = new byte[size];
            return this;
        }

        internal ClientContainer TryAddToBuffer(int size)
        {
            // The whole receive buffer is passed together with size, the caller's count of bytes
            // from the last read.
            bufferCollector.Append(bufferReceived, size);
            return this;
        }

        internal byte[] GetData()
        {
            // ToArray builds a new array, so a later ResetCollector does not change the returned
            // data.
            return bufferCollector.Data.ToArray();
        }

        internal void ResetCollector()
        {
            bufferCollector.Clear();
        }

        /// <summary>
        /// Признак освобождения ресурсов
        /// </summary>
        private bool disposed = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // The id and buffers are reset only when called from Dispose(); the socket is
                // released on either path.
                if (disposing)
                {
                    ClientId = -1;

                    /// Очистка буфера
                    bufferReceived = new byte[0];

                    /// Очистка данных коллектора
                    bufferCollector.Clear();
                }

                // The early return on a null socket still runs the finally block, so socket and
                // collector are cleared and disposed is set even when no socket was attached.
                try
                {
                    var client = socket;

                    /// Отключение сокета
                    if (client == null) return;

                    client.Dispose();
                }
                finally
                {
                    /// Сброс сокета
                    socket = null;

                    /// Очистка коллектора буффера
                    bufferCollector = null;

                    disposed = true;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
