/*
 * Gathers HTTP client settings through chained calls, each returning the same builder, and then
 * turns them into a configured HttpClient. Headers build up in a dictionary keyed by name, so a
 * later value for a name replaces the earlier one. Authorization and User-Agent values go through
 * the same AddHeader path. Build reads Timeout and Headers when it runs, so only changes made
 * before that call reach the returned client.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace EVBEBEX.Integration.Rest {
    /// <summary>
    /// Класс, создающий и настраивающий HTTPClient
    /// </summary>
    public class HttpClientBuilder {
        /// <summary>
        /// Таймаут
        /// </summary>
        public TimeSpan Timeout { get; set; }
        /// <summary>
        /// Http-заголовки
        /// </summary>
        public Dictionary<string, string> Headers { get; private set; } = new Dictionary<string, string>();

        /// <summary>
        /// Добавление заголовка user-agent
        /// </summary>
        public HttpClientBuilder AddUserAgent(string name) {
            // A blank agent name throws, whereas AddHeader quietly ignores a blank value.
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentNullException();

            AddHeader("User-Agent", name);

            return this;
        }
        /// <summary>
        /// Добавление заголовка авторизации
        /// </summary>
        public HttpClientBuilder AddBearerToken(string token, string prefix = "Bearer") {
            if (string.IsNullOrWhiteSpace(token))
                throw new ArgumentNullException();

            // With the default prefix, the token "abc" becomes "Bearer abc".
            AddHeader("Authorization", prefix + " " + token);

            return this;
        }
        /// <summary>
        /// Удаление Http-заголовка авторизации
        /// </summary>
        public HttpClientBuilder RemoveAuthorization() {
            RemoveHeader("Authorization");

            return this;
        }
        /// <summary>
        /// Добавление заголовка запроса с заданным значением
        /// </summary>
        public HttpClientBuilder AddHeader(string name, string value) {
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentNullException(nameof(name));

            // A blank value returns without touching any existing entry, so an earlier value for
            // that name is kept.
            if (string.IsNullOrWhiteSpace(value))
                return this;

            if (Headers.ContainsKey(name))
                Headers[name] = value;
            else
                Headers.Add(name, value);

            return this;
        }
        /// <summary>
        /// Удаление заголовка запроса
        /// </summary>
        public HttpClientBuilder RemoveHeader(string name) {
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentNullException(nameof(name));

            // Removing a name that is not present does nothing.
            if (Headers.ContainsKey(name))
                Headers.Remove(name);

            return this;
        }
        /// <summary>
        /// Определяет таймаут
        /// </summary>
        public HttpClientBuilder AddTimeout(TimeSpan value) {
            // Anything under one second is rejected; for example, 500 ms has TotalSeconds 0.5.
            if (value.TotalSeconds < 1)
                throw new ArgumentException();

            Timeout = value;

            return this;
        }

        /// <summary>
        /// Определяет таймаут
        /// </summary>
        public HttpClientBuilder AddTimeout(int seconds) {
            if(seconds < 1)
                throw new ArgumentException();

            Timeout = TimeSpan.FromSeconds(seconds);

            return this;
        }

        /// <summary>
        /// Создаёт настроенный http-клиент
        /// </summary>
        public HttpClient Build() {
            var client = new HttpClient();

            // A timeout must be set before Build, because Timeout otherwise stays at a zero
            // TimeSpan, which HttpClient does not accept.
            client.Timeout = Timeout;

            foreach(KeyValuePair<string, string> item in Headers) {
                // The headers become defaults that are sent with every request made by this
                // client.
                client.DefaultRequestHeaders.Add(item.Key, item.Value);
            }

            return client;
        }
    }
}
