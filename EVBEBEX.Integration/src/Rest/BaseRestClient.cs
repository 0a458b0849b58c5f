/*
 * Sends HTTP GET, POST, PUT and DELETE requests and wraps each outcome in an ApiResult instead of
 * throwing. Overloads that take a UriBuilder call its Build method and hand the resulting string
 * to the string overloads, except GetAsync, which calls the client itself. Each request gets a new
 * client from the subclass's builder and disposes it afterwards. Any exception caught becomes
 * ApiResult.Build(null, ex.Message), so callers check the result rather than catch.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace EVBEBEX.Integration.Rest
{
    public abstract class BaseRestClient
    {
        /// <summary>
        /// Called once per request, so each request builds its own client.
        /// </summary>
        public abstract HttpClientBuilder GetHttpClientBuilder();

        public async Task<ApiResult> GetAsync(UriBuilder url)
        {
            try
            {
                // The client is created inside the try, so a failure in the builder or in
                // url.Build() also ends up as an error result.
                using(var client = GetHttpClientBuilder().Build())
                {
                    var result = await client.GetAsync(url.Build());
                    // The response is wrapped before the using block disposes the client.
                    return ApiResult.Build(result);
                }
            }
            catch(Exception ex)
            {
                return ApiResult.Build(null, ex.Message);
            }
        }


        /// <summary>
        /// url.Build() runs inside the try, so its exceptions, and those of the string overload's
        /// client creation, come back as an error result.
        /// </summary>
        public async Task<ApiResult> PostAsync<T>(UriBuilder url, T data)
        {
            try
            {
                return await PostAsync<T>(url.Build(), data);
            }
            catch(Exception ex)
            {
                return ApiResult.Build(null, ex.Message);
            }
        }

        public async Task<ApiResult> PostAsync(UriBuilder url)
        {
            try
            {
                // Passing null typed as object sends no data through the JSON overload.
                return await PostAsync<object>(url.Build(), null);
            }
            catch(Exception ex)
            {
                return ApiResult.Build(null, ex.Message);
            }
        }

        public async Task<ApiResult> PostAsync(string url)
        {
            try
            {
                return await PostAsync<object>(url, null);
            }
            catch(Exception ex)
            {
                return ApiResult.Build(null, ex.Message);
            }
        }

        public async Task<ApiResult> PutAsync<T>(UriBuilder url, T data)
        {
            try
            {
                return await PutAsync<T>(url.Build(), data);
            }
            catch(Exception ex)
            {
                return ApiResult.Build(null, ex.Message);
            }
        }

        public async Task<ApiResult> PutAsync(UriBuilder url)
        {
            try
            {
                return await PutAsync<object>(url.Build(), null);
            }
            catch(Exception ex)
            {
                return ApiResult.Build(null, ex.Message);
            }
        }

        /// <summary>
        /// Sends no data and only adds a catch around the string overload.
        /// </summary>
        public async Task<ApiResult> PutAsync(string url)
        {
            try
            {
                return await PutAsync<object>(url, null);
            }
            catch(Exception ex)
            {
                return ApiResult.Build(null, ex.Message);
            }
        }


        /// <summary>
        /// Handles exceptions from url.Build() and from the string overload in the same way.
        /// </summary>
        public async Task<ApiResult> DeletesAsync(UriBuilder url)
        {
            try
            {
                return await DeletesAsync(url.Build());
            }
            catch(Exception ex)
            {
                return ApiResult.Build(null, ex.Message);
            }
        }


        public async Task<ApiResult> GetAsync(string url)
        {
            // Here the client is built outside the try, so an exception from the builder escapes
            // this method when it is called directly.
            using(var client = GetHttpClientBuilder().Build())
            {
                try
                {
                    var result = await client.GetAsync(url);
                    return ApiResult.Build(result);
                }
                catch(Exception ex)
                {
                    return ApiResult.Build(null, ex.Message);
                }
            }
        }


        public async Task<ApiResult> PostAsync<T>(string url, T data)
        {
            using(var client = GetHttpClientBuilder().Build())
            {
                try
                {

                    // T only chooses how data is serialized to JSON; the response itself is
                    // wrapped unread.
                    var result = await client.PostAsJsonAsync<T>(url, data);
                    return ApiResult.Build(result);
                }
                catch(Exception ex)
                {
                    return ApiResult.Build(null, ex.Message);
                }
            }
        }
        /// <summary>
        /// Mirrors the POST overload, but sends the JSON body with PUT.
        /// </summary>
        public async Task<ApiResult> PutAsync<T>(string url, T data)
        {
            using(var client = GetHttpClientBuilder().Build())
            {
                try
                {

                    var result = await client.PutAsJsonAsync<T>(url, data);
                    return ApiResult.Build(result);
                }
                catch(Exception ex)
                {
                    return ApiResult.Build(null, ex.Message);
                }
            }
        }
        public async Task<ApiResult> DeletesAsync(string url)
        {
            using(var client = GetHttpClientBuilder().Build())
            {
                try
                {

                    // DeleteAsync sends no body; only the URL identifies what is deleted.
                    var result = await client.DeleteAsync(url);
                    return ApiResult.Build(result);
                }
                catch(Exception ex)
                {
                    return ApiResult.Build(null, ex.Message);
                }
            }
        }
    }
}
