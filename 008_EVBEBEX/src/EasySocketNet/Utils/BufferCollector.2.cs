namespace EasySocketNet.Utils
{
    /// <summary>
    /// Grows by copying into a fresh array on every append, so the cost of an append grows with the
    /// bytes already collected.
    /// </summary>
    public class BufferCollector
    {
        /// <summary>
        /// Байтовый буфер
        /// </summary>
        public byte[] Data { get; private set; }

        /// <summary>
        /// Блокировка потоков
        /// </summary>
        private object threadLock;

        /// <summary>
        /// Добавление буфера в коллекцию
        /// </summary>
        /// <param name="value">Значение</param>
        /// <param name="size">Размер байт в значении</param>
        public void Append(byte[] value, int size)
        {
            lock (threadLock)
            {
                // Only the first size bytes of value are taken; size must not exceed value.Length
                // or the copy throws.
                var buffer = new byte[Data.Length + size];
                for (var i = 0; i < Data.Length; i++)
                {
                    buffer[i] = Data[i];
                }
                for (var i = 0; i < size; i++)
                {
                    buffer[i + Data.Length] = value[i];
                }
                // Replaced under the lock, so a reader of Data sees either the old or the new
                // array, never a half-filled one.
                Data = buffer;
            }
        }

        /// <summary>
        /// Очистка буфера данных
        /// </summary>
        public void Clear()
        {
            /// Блокировка потоков на время очистки
            lock (threadLock)
            {
                Data = new byte[0];
            }
        }

        /// <summary>
        /// Data starts empty rather than null so Append can read Data.Length on first use.
        /// </summary>
        public BufferCollector()
        {
            /// Устанавливаем размер буфера равным нулю
            Data = new byte[0];

            /// Инициализация блоков потоков
            threadLock = new object();
        }
    }
}
