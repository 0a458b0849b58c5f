using System;
using System.Collections.Generic;

namespace EVBEBEX.DBExchange
{
    /// <summary>
    /// Структурированные данные для экспорта в базу Objects
    /// </summary>
    public class DataExCollectionItem
    {
        /// <summary>
        /// Основной объект
        /// </summary>
        public Data.ExObject MainObject { get; set; }

        /// <summary>
        /// Список шлейфов
        /// </summary>
        public List<Data.ExSection> ListSection { get; set; }

        /// <summary>
        /// Список ОЗ
        /// </summary>
        public List<Data.ExZone> ListZone { get; set; }

        /// <summary>
        /// Список Ключей
        /// </summary>
        public List<Data.ExKey> ListKey { get; set; }

        /// <summary>
        /// Список Пользователей
        /// </summary>
        public List<Data.ExUser> ListUser { get; set; }

        /// <summary>
        /// Создание и построение базового списка Ключей
        /// </summary>
        public void BuildKeyList()
        {
            // Adds one key per distinct user key number missing from ListKey. Keys added here are
            // searched by later users too, so users sharing a number yield one key named after the
            // first such user. A null ListUser throws here, outside the try.
            foreach (var ru in ListUser)
            {
                // Any exception for one user, such as a null MainObject, skips that user silently
                // and the loop goes on.
                try
                {
                    var key = ListKey.Find(e => e.Number.Equals(ru.KeyNumber));
                    if (key == null)
                        ListKey.Add(new Data.ExKey()
                        {
                            ObjectID = MainObject.Id,
                            ObjectNumber = MainObject.Number,
                            Number = ru.KeyNumber,
                            Name = ru.Name,
                        });
                }
                catch { }
            }
        }

        /// <summary>
        /// Конструктор класса
        /// </summary>
        public DataExCollectionItem()
        {
            // All four lists start empty, never null, so BuildKeyList works on a new instance.
            ListSection = new List<Data.ExSection>();
            ListZone = new List<Data.ExZone>();
            ListKey = new List<Data.ExKey>();
            ListUser = new List<Data.ExUser>();
        }
    }
}
