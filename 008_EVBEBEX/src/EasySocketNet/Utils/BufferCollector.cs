using System.Collections.Generic;
using System.Linq;

namespace EasySocketNet.Utils
{
    /// <summary>
    /// 這是我自己寫的容器類，用於收工緩沖字節數據使用。
    /// </summary>
    public class BufferCollector
    {
        /// <summary>
        /// Receive pieces gathered in arrival order until the client hands them on and clears them.
        /// </summary>
        List<byte> mPackageTemp;
        /// <summary>
        /// 這是緩沖容器對象 , 如果size小於0，就代表是空的及時
        /// </summary>
        public List<byte> Data { get => mPackageTemp; }
        /// <summary>
        /// 初始化化對象
        /// </summary>
        public BufferCollector()
        {
            mPackageTemp = new List<byte>();
             
            
        }
        /// <summary>
        /// 將數據片段添加到容器
        /// </summary>
        /// <param name="e"></param>
        public void Append(byte[] e,int size)
        {
            // 這是我的數據片段盒 你的資料片段，請放到這，不要亂放緩衝區
            // 處理數據塊獨立性
            // 目前分包採取的是類似 |(Head)|(Len= sizeof(Data).byte)|(Data)| 的這種模式。
            // 所以只要發現 首碼 » 取得數量 » 直到容器 » 小於目標位置 » 停止添加就好。
            // 如果沒包好會發生的事情是 一個容器容納 [2號數據塊,3號數據塊]，也不算是錯誤或瑕疵，
            // 就會等待下一個數據塊過來之後一起處理。
            // 這會在碎片化時發生，所以給一個緩沖區暫存起來。
            mPackageTemp.AddRange(e.Take(size));

        }
        /// <summary>
        /// 清除數據容器
        /// </summary>
        public void Clear()
        {
                // 清除保存的片段
                mPackageTemp.Clear();
        }
    }
}
