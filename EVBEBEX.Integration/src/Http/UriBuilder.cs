/*
 * Assembles an absolute Uri from a base URL, an optional path and query parameters set through
 * chained calls. Build joins the slash-trimmed parts with single slashes and URL-encodes each key
 * and value, and ToString rebuilds the Uri on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;

namespace EVBEBEX.Integration.Http
{
    public class UriBuilder
    {
        public string BaseUrl { get; set; }
        public string Path { get; set; }
        public Dictionary<string, object> Params { get; private set; } = new Dictionary<string, object>();

        public UriBuilder SetBaseUrl(string value)
        {
            // Trimming slashes at both ends lets Build insert exactly one separator; a null value
            // throws NullReferenceException.
            BaseUrl = value.Trim('/');
            return this;
        }

        public UriBuilder SetPath(string value)
        {
            Path = value.Trim('/');
            return this;
        }

        /// <summary>
        /// A repeated
        /// key overwrites the earlier value.
        /// </summary>
        public UriBuilder SetParam(string key, object value)
        {
            if (string.IsNullOrWhiteSpace(key))
                throw new ArgumentNullException();

            if (value == null)
                throw new ArgumentNullException();

            if (Params.ContainsKey(key))
                Params[key] = value;
            else
                Params.Add(key, value);

            return this;
        }

        public Uri Build()
        {
            var builder = new StringBuilder();
            builder.Append(BaseUrl);

            if (!string.IsNullOrWhiteSpace(Path))
                builder.Append("/" + Path);

            // Example: base B, path "v1/items" and param q="a b" give "B/v1/items?q=a+b"; with no
            // params the result is "B/v1/items/", with a trailing slash.
            if (Params.Count > 0)
            {
                builder.Append("?");

                // Values are rendered with ToString, and SetParam guarantees they are not null.
                var qs = Params.Select(s => $"{HttpUtility.UrlEncode(s.Key)}={HttpUtility.UrlEncode(s.Value.ToString())}");
                builder.Append(string.Join("&", qs));
            }
            else
            {
                builder.Append("/");
            }

            return new Uri(builder.ToString());
        }

        public override string ToString()
        {
            return Build().ToString();
        }

        /// <summary>
        /// BaseUrl and Path stay set, so the builder can be reused for another query.
        /// </summary>
        public UriBuilder ClearParam()
        {
            Params.Clear();
            return this;
        }
    }
}
