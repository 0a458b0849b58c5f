/*
 * Sends JSON requests to a REST service and turns each response into an ApiResult. GetAsync,
 * PostAsync and PutAsync each build a new HttpClient through GetHttpClient, send one request,
 * dispose the client, and return the response, or null if the send threw. GetData, PostData and
 * PutData read the body of a success response as the requested type, pass other statuses to
 * CheckData, and return a default ApiResult when the response is null. Paths passed in are
 * relative to BaseUrl.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using EVBEBEX.AndromedaNetSdk.Models;

namespace EVBEBEX.AndromedaNetSdk
{
    public abstract class BaseRestClient
    {
        public string BaseUrl { get; set; }
        public string Token { get; set; }

        public BaseRestClient(string url, string token)
        {
            BaseUrl = url.EndsWith("/") ? url : url + "/";
            Token = token;
        }

        /// <summary>
        /// Each call returns a new client carrying the token header and a ten-second timeout, and
        /// the caller must dispose it.
        /// </summary>
        public HttpClient GetHttpClient()
        {
            var httpClient = new HttpClient() { BaseAddress = new Uri(BaseUrl) };
            httpClient.DefaultRequestHeaders.Add("Accept", "application/json");
            httpClient.DefaultRequestHeaders.Add("token", Token);
            httpClient.Timeout = TimeSpan.FromSeconds(10);
            return httpClient;
        }


        /// <summary>
        /// Maps a failed status to an ApiResult. A 400 or 500 with a readable Errors body keeps the
        /// server's code and message, and an unreadable body falls back to an unknown result with
        /// that status. A 403 becomes NotAuth, and any other status, such as 404, becomes an
        /// unknown result.
        /// </summary>
        private async Task<ApiResult> CheckData(HttpResponseMessage response)
        {
            ApiResult apiRes;
            if (response.StatusCode == HttpStatusCode.BadRequest || response.StatusCode == HttpStatusCode.InternalServerError)
            {
                try
                {
                    var er = await response.Content.ReadAsAsync<Errors>();
                    apiRes = ApiResult.ErrorResult(er.SpResultCode, er.Message);
                }
                catch
                {
                    apiRes = ApiResult.UnknownResult(response.StatusCode, "");
                }
            }
            else if (response.StatusCode == HttpStatusCode.Forbidden)
            {
                apiRes = ApiResult.NotAuth;
            }
            else
            {
                apiRes = ApiResult.UnknownResult(response.StatusCode, "");
            }
            return apiRes;
        }
        public async Task<HttpResponseMessage> GetAsync(string path)
        {
            HttpResponseMessage response = null;
            HttpClient httpClient = GetHttpClient();

            try
            {
                // The URL is already absolute, so the client's BaseAddress plays no part in
                // resolving it. The response outlives the client because GetAsync buffers the
                // content before returning.
                response = await httpClient.GetAsync(BaseUrl + path);
            }
            catch (Exception e)
            {
                // Any failure, including the timeout, becomes null, and GetData reads null as "no
                // response".
                response = null;
            }
            finally
            {
                if (httpClient != null)
                    httpClient.Dispose();
            }

            return response;
        }
        public async Task<HttpResponseMessage> PostAsync<T>(string path, T data)
        {
            HttpResponseMessage response = null;
            HttpClient httpClient = GetHttpClient();

            try
            {
                response = await httpClient.PostAsJsonAsync(BaseUrl + path, data);
            }
            catch (Exception e)
            {
                response = null;
            }
            finally
            {
                if (httpClient != null)
                    httpClient.Dispose();
            }

            return response;
        }
        public async Task<HttpResponseMessage> PutAsync<T>(string path, T data)
        {
            HttpResponseMessage response = null;
            HttpClient httpClient = GetHttpClient();

            try
            {
                response = await httpClient.PutAsJsonAsync(BaseUrl + path, data);
            }
            catch (Exception e)
            {
                response = null;
            }
            finally
            {
                if (httpClient != null)
                    httpClient.Dispose();
            }

            return response;
        }
        public async Task<ApiResult> GetData<T>(string path)
        {
            ApiResult apiRes;
            // Success needs both a non-null response and a 2xx status; a body that cannot be read
            // as T still yields an error result.
            var response =await  GetAsync(path);
            if (response != null)
            {
                if (response.IsSuccessStatusCode)
                {

                    T res;
                    try
                    {
                        res = await response.Content.ReadAsAsync<T>();

                        apiRes = ApiResult.Success(res);
                    }
                    catch
                    {
                        // Code 0 marks a body that did not match the expected type, as opposed to
                        // an error code reported by the server.
                        apiRes = ApiResult.ErrorResult(0, "@Resource.ErrResult");
                    }
                }
                else
                {
                    apiRes = await CheckData(response);
                }
            }
            else
            {
                // A default ApiResult is what callers receive when the request never completed.
                apiRes = new ApiResult();
            }
            return apiRes;
        }
        public async Task<ApiResult> PostData<TResult, TData>(string path, TData data)
        {
            ApiResult apiRes;
            var response = await PostAsync(path, data);
            if (response != null)
            {
                if (response.IsSuccessStatusCode)
                {
                    TResult res;

                    try
                    {
                        res = await response.Content.ReadAsAsync<TResult>();
                        apiRes = ApiResult.Success(res);
                    }
                    catch
                    {
                        apiRes = ApiResult.ErrorResult(0, "@Resource.ErrResult");
                    }
                }
                else
                {
                    apiRes = await CheckData(response);
                }
            }
            else
            {
                apiRes = new ApiResult();
            }
            return apiRes;
        }
        public async Task<ApiResult> PostData<T>(string path)
        {
            ApiResult apiRes;

            // Delegates with a null body typed as object, for POST endpoints that take no payload.
            apiRes = await PostData<T, object>(path, null);
            return apiRes;
        }
        /// <summary>
        /// Follows the same steps as PostData but sends a PUT.
        /// </summary>
        public async Task<ApiResult> PutData<TResult, TData>(string path, TData data)
        {
            ApiResult apiRes;
            var response = await PutAsync(path, data);
            if (response != null)
            {
                if (response.IsSuccessStatusCode)
                {
                    TResult res;
                    try
                    {
                        res = await response.Content.ReadAsAsync<TResult>();
                        apiRes = ApiResult.Success(res);
                    }
                    catch
                    {
                        apiRes = ApiResult.ErrorResult(0, "@Resource.ErrResult");
                    }
                }
                else
                {
                    apiRes = await CheckData(response);
                }
            }
            else
            {
                apiRes = new ApiResult();
            }
            return apiRes;
        }
    }
}
