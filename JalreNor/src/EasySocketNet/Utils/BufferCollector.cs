using System.Collections.Generic;
using System.Linq;

namespace EasySocketNet.Utils
{
    /// <summary>
    /// 這是我自己寫的容器類，用於收工緩沖字節數據使用。
    /// Grows by copying into a fresh array on every append, so the cost of an append grows with the
    /// bytes already collected.
    /// </summary>
    public class BufferCollector
    {
        /// <summary>
        /// 這是緩沖容器對象 , 如果size小於0，就代表是空的及時
        /// Байтовый буфер
        /// </summary>
        public byte[] Data { get; private set; }

        /// <summary>
        /// Блокировка потоков
        /// </summary>
        private object threadLock;

        /// <summary>
        /// 初始化化對象
        /// Data starts empty rather than null so Append can read Data.Length on first use.
        /// </summary>
        public BufferCollector()
        {
            /// Устанавливаем размер буфера равным нулю
            Data = new byte[0];

            /// Инициализация блоков потоков
            threadLock = new object();
        }

        /// <summary>
        /// 將數據片段添加到容器
        /// Добавление буфера в коллекцию
        /// </summary>
        /// <param name="value">Значение</param>
        /// <param name="size">Размер байт в значении</param>
        public void Append(byte[] value, int size)
        {
            // 這是我的數據片段盒 你的資料片段，請放到這，不要亂放緩衝區
            // 處理數據塊獨立性
            // 目前分包採取的是類似 |(Head)|(Len= sizeof(Data).byte)|(Data)| 的這種模式。
            // 所以只要發現 首碼 » 取得數量 » 直到容器 » 小於目標位置 » 停止添加就好。
            // 如果沒包好會發生的事情是 一個容器容納 [2號數據塊,3號數據塊]，也不算是錯誤或瑕疵，
            // 就會等待下一個數據塊過來之後一起處理。
            // 這會在碎片化時發生，所以給一個緩沖區暫存起來。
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
        /// 清除數據容器
        /// Очистка буфера данных
        /// </summary>
        public void Clear()
        {
            /// Блокировка потоков на время очистки
            lock (threadLock)
            {
                // 清除保存的片段
                Data = new byte[0];
            }
        }
    }
}
