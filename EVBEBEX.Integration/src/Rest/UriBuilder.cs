using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;

namespace EVBEBEX.Integration.Rest {
    /// <summary>
    /// Класс, формирующий абсолютный урл запроса, включая параметризованые url-аргументы
    /// </summary>
    public class UriBuilder {
        /// <summary>
        /// Базовый адрес
        /// </summary>
        public string BaseUrl { get; set; }
        /// <summary>
        /// Путь до ресурса
        /// </summary>
        public string Path { get; set; }
        /// <summary>
        /// URL-параметры
        /// </summary>
        public Dictionary<string, object> Params { get; private set; } = new Dictionary<string, object>();

        /// <summary>
        /// Определяет урл доступа к сервису
        /// </summary>
        public UriBuilder SetBaseUrl(string value) {

            BaseUrl = value.Trim('/');

            return this;
        }
        /// <summary>
        /// Определяет относительный путь до ресурса
        /// </summary>
        public UriBuilder SetPath(string value) {
            // The same trimming turns "/items/" into "items", and Build then adds a single leading
            // slash.
            Path = value.Trim('/');

            return this;
        }
        /// <summary>
        /// Добавляет уникальный url-аргумент
        /// </summary>
        public UriBuilder SetParam(string key, object value) {
            if(string.IsNullOrWhiteSpace(key))
                throw new ArgumentNullException(nameof(key));

            if (value == null)
                throw new ArgumentNullException(nameof(value));

            // A repeated key replaces the earlier value, so each key appears only once in the
            // query.
            if (Params.ContainsKey(key))
                Params[key] = value;
            else
                Params.Add(key, value);

            return this;
        }
        /// <summary>
        /// Формирует url
        /// </summary>
        public string Build() {

            var sb = new StringBuilder();

            sb.Append(BaseUrl);

            // When there is no path, the query string follows the base address directly.
            if (!string.IsNullOrWhiteSpace(Path))
                sb.Append("/" + Path);

            if(Params.Count > 0) {
                sb.Append("?");

                // Keys and values are each URL-encoded, and values are turned into text with
                // ToString. For example, key "a b" with value 5 becomes "a+b=5". Pair order
                // follows the dictionary's enumeration order.
                sb.Append(string.Join("&", Params.
                    Select(e => HttpUtility.UrlEncode(e.Key) + "=" + HttpUtility.UrlEncode(e.Value.ToString()))));
            }

            return sb.ToString();
        }
        /// <summary>
        /// Очищает параметризованные параметры
        /// </summary>
        public UriBuilder ClearParam() {
            Params.Clear();

            return this;
        }
    }
}
