/*
 * Talks to a remote JSON-over-HTTP service. It logs in to get a bearer token, then posts requests
 * that load objects, set an object's status or close an alarm. Each public call first runs
 * Authorization, which reuses the stored token for up to 30 minutes after SetToken last ran and
 * otherwise logs in again. GetHttpOptions reads the token at the moment it is called to build the
 * headers for each serviceCaller call. Request failures and exceptions are caught and returned as
 * empty lists, null or false rather than thrown, and objects fetched through LoadObjectsRequest
 * are also written to the in-memory cache.
 */
using EVBEBEX.Integration.Solnonex.Helpers;
using EVBEBEX.Integration.Solnonex.Models;
using EVBEBEX.Integration.Solnonex.Models.Requests;
using EVBEBEX.Integration.Solnonex.Models.Responses;
using EVBEBEX.Integration.Http;
using Scheduling.Registry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using TinyCache;
using TinyCache.Extensions;
using UriBuilder = EVBEBEX.Integration.Http.UriBuilder;

namespace EVBEBEX.Integration.Solnonex
{
    public class SolnonexService : IDisposable
    {
        /// <summary>
        /// Supplies Host, Login, Password, HttpClientTimeout and ObjectCacheSeconds to every
        /// request built in this class.
        /// </summary>
        protected readonly SolnonexConfig config;
        protected IHttpServiceCaller serviceCaller { get; private set; }
        /// <summary>
        /// A null or whitespace value means "not logged in"; it changes only through SetToken.
        /// </summary>
        protected string AuthToken { get; private set; }
        /// <summary>
        /// Starting at DateTime.MinValue makes the elapsed time in Authorization enormous, so the
        /// first call always logs in.
        /// </summary>
        private DateTime lastAuthCheckDateTime = DateTime.MinValue;
        /// <summary>
        /// Count 1 with max 1, so only one SetToken call at a time writes the token and its
        /// timestamp together.
        /// </summary>
        private SemaphoreSlim authencationSempahore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Filled by LoadObjectsRequest with each loaded object, keyed by its Index.
        /// </summary>
        protected IMemoryCache cache;

        internal JobRegistry tokenStore;
        private bool disposed;

        #region Protected methods
        /// <summary>
        /// Builds fresh options per call, so the Authorization header reflects whatever token is
        /// stored at the moment of the call.
        /// </summary>
        protected HttpClientOptions GetHttpOptions()
        {
            var options = new HttpClientOptions
            {
                HttpClientTimeout = config.HttpClientTimeout,
                EndPoint = new Uri(config.Host)
            };

            // The bearer header is added only when a token exists, so requests made before a
            // successful login go out without it.
            if (!string.IsNullOrWhiteSpace(AuthToken))
            {
                options.AddHeader("Authorization", "Bearer " + AuthToken);
            }
            options.AddHeader("Accept", "application/json");
            return options;
        }

        /// <summary>
        /// Clearing the token with null still resets the timestamp, but the empty token alone makes
        /// the next Authorization log in again.
        /// </summary>
        protected async Task SetToken(string token = null)
        {
            try
            {
                await authencationSempahore.WaitAsync();
                AuthToken = token;
                lastAuthCheckDateTime = DateTime.Now;
            }
            finally
            {
                authencationSempahore.Release();
            }
        }

        /// <summary>
        /// Returns true without any network call while a token exists and less than 30 minutes have
        /// passed since SetToken. For example, a token set at 10:00 is reused at 10:29, but at
        /// 10:30 the elapsed 30.0 minutes forces a new login. The window is measured from the last
        /// SetToken, not from the last request.
        /// </summary>
        protected async Task<bool> Authorization(CancellationToken cancellationToken = default)
        {
            LoginResponse loginResponse = null;
            var timeSpan = DateTime.Now - lastAuthCheckDateTime;
            if (string.IsNullOrWhiteSpace(AuthToken) || timeSpan.TotalMinutes >= 30)
            {
                var requestUri = new UriBuilder(config.Host).SetPath("jwt").Build();
                // GetHttpOptions runs here, before the new token is stored, so during a 30-minute
                // renewal the login request still carries the previous bearer header.
                loginResponse = await serviceCaller.CallService(GetHttpOptions(), async (@ref) =>
                {
                    try
                    {
                        LoginRequest request = new LoginRequest(config.Login, config.Password);
                        var httpResponse = await @ref.PostAsJsonAsync(requestUri, request, cancellationToken);
                        // A non-success status or any exception below yields null, which the
                        // checks after the call treat as a failed login.
                        if (!httpResponse.IsSuccessStatusCode)
                        {
                            return null;
                        }
                        return await httpResponse.Content.ReadAsAsync<LoginResponse>(cancellationToken);
                    }
                    catch
                    {
                        return null;
                    }
                });
                // The login counts only when UserIsAdmin is 1, Disabled is 0 and BasicToken is
                // non-blank. Every other outcome clears the token and returns false, so the next
                // call tries to log in again.
                if ((loginResponse != null) && (loginResponse.UserIsAdmin == 1))
                {
                    if ((loginResponse.Disabled == 0) && (!string.IsNullOrWhiteSpace(loginResponse.BasicToken)))
                    {
                        await SetToken(loginResponse.BasicToken);
                    }
                    else
                    {
                        await SetToken(null);
                        return false;
                    }
                }
                else
                {
                    await SetToken(null);
                    return false;
                }

            }
            return true;
        }

        /// <summary>
        /// Проверка, что ответ сервера не вернул код 401 - нет авторизации. Если нет - проставляем токен в null.
        /// </summary>
        protected async Task<bool> CheckResponseAuth(HttpResponseMessage httpResponse)
        {
            // Only 401 and 403 count as authorization failures. Any other error code, such as 500,
            // still returns true, meaning the failure is not an authorization problem.
            if (httpResponse.IsSuccessStatusCode)
            {
                return true;
            }
            else
            {
                if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    await SetToken(null);
                    return false;
                }
                // A 403 is handled like a 401: the token is dropped to force a fresh login on the
                // next Authorization.
                if (httpResponse.StatusCode == HttpStatusCode.Forbidden)
                {
                    await SetToken(null);
                    return false;
                }
                return true;
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Flattens every root object of the tree into one list through GetAllObjects. A failed
        /// login, a non-success status or an exception all produce an empty list, so callers cannot
        /// tell a failure from an empty tree.
        /// </summary>
        public async Task<List<ObjectModel>> LoadObjectsTree(CancellationToken cancellationToken = default)
        {
            bool tokenIsSet = await Authorization(cancellationToken);
            if (!tokenIsSet)
            {
                return new List<ObjectModel>(0);
            }
            var getTreeResult = await serviceCaller.CallService(GetHttpOptions(), async (@ref) =>
            {
                try
                {
                    var requestUri = new UriBuilder(config.Host).SetPath("object/tree").Build();
                    ObjectsTreeRequest request = new ObjectsTreeRequest();
                    var httpResponse = await @ref.PostAsJsonAsync(requestUri, request, cancellationToken);
                    if (httpResponse.IsSuccessStatusCode)
                    {
                        var objectsTreeResponse = await httpResponse.Content.ReadAsAsync<IEnumerable<ObjectsTreeResponse>>(cancellationToken);
                        // 100 is only the starting capacity; the list grows as needed.
                        var _getTreeResult = new List<ObjectModel>(100);
                        foreach (var rootObject in objectsTreeResponse)
                        {
                            var rootObjectModels = rootObject.GetAllObjects();
                            _getTreeResult.AddRange(rootObjectModels);
                        }
                        return _getTreeResult;
                    }
                    else
                    {
                        return new List<ObjectModel>(0);
                    }
                }
                catch
                {
                    return new List<ObjectModel>(0);
                }
            });
            return getTreeResult;
        }

        /// <summary>
        /// Serializes any request type T as the JSON body and expects a JSON array of objects in
        /// return. A null or empty array, a failure status or an exception gives a new empty list.
        /// </summary>
        public async Task<List<ObjectModel>> LoadObjectsRequest<T>(Uri requestUri, T request, CancellationToken cancellationToken = default)
        {
            bool tokenIsSet = await Authorization(cancellationToken);
            if (!tokenIsSet)
            {
                return new List<ObjectModel>(0);
            }
            return await serviceCaller.CallService(GetHttpOptions(), async (@ref) =>
            {
                try
                {
                    var httpResponse = await @ref.PostAsJsonAsync(requestUri, request, cancellationToken);
                    if (httpResponse.IsSuccessStatusCode)
                    {
                        var objects = await httpResponse.Content.ReadAsAsync<List<ObjectModel>>(cancellationToken);
                        if (objects != null && objects.Any())
                        {
                            foreach (var objectItem in objects)
                            {
                                // Null items are skipped for caching but stay in the returned
                                // list.
                                if (objectItem != null)
                                {
                                    // Each entry expires at a fixed time after loading. With
                                    // ObjectCacheSeconds set to 60, an object loaded now drops out
                                    // of the cache 60 seconds later, regardless of reads.
                                    this.cache.CreateEntry(objectItem.Index)
                                                    .SetAbsoluteExpiration(TimeSpan.FromSeconds(this.config.ObjectCacheSeconds))
                                                    .SetValue(objectItem);
                                }
                            }
                            return objects;
                        }
                    }
                    return new List<ObjectModel>(0);
                }
                catch
                {
                    return new List<ObjectModel>(0);
                }
            });
        }

        /// <summary>
        /// Login happens inside LoadObjectsRequest. Returns the first object returned, or null when
        /// none comes back.
        /// </summary>
        public async Task<ObjectModel> LoadSingleObjectById(object id, CancellationToken cancellationToken = default)
        {
            Uri requestUri = new UriBuilder(config.Host).SetPath("/object/getOne").Build();
            // Unboxing requires id to be a boxed int; a long or a string throws
            // InvalidCastException before any request is sent.
            ObjectByIdRequest request = new ObjectByIdRequest(new int[] { (int)id });
            var objects = await LoadObjectsRequest<ObjectByIdRequest>(requestUri, request, cancellationToken);
            return objects.FirstOrDefault();
        }

        /// <summary>
        /// Uses the same endpoint as LoadSingleObjectById but sends all ids in one request; the
        /// result keeps whatever order the server returns.
        /// </summary>
        public async Task<IEnumerable<ObjectModel>> LoadObjectsById(int[] id, CancellationToken cancellationToken = default)
        {
            Uri requestUri = new UriBuilder(this.config.Host).SetPath("/object/getOne").Build();
            ObjectByIdRequest request = new ObjectByIdRequest(id);
            return await LoadObjectsRequest<ObjectByIdRequest>(requestUri, request, cancellationToken);
        }

        public async Task<ObjectModel> LoadSingleObjectByNumber(string number, CancellationToken cancellationToken = default)
        {
            int _number;
            // Only strings that parse as an int are sent. "42" becomes a request for [42], while
            // "", "12a" or "99999999999" (beyond int range) return null without a network call.
            if (int.TryParse(number, out _number))
            {
                Uri requestUri = new UriBuilder(config.Host).SetPath("/object/getByParametr").Build();
                ObjectByNumRequest request = new ObjectByNumRequest(new int[] { _number });
                var objects = await LoadObjectsRequest<ObjectByNumRequest>(requestUri, request, cancellationToken);
                return objects.FirstOrDefault();
            }
            else
            {
                return null;
            }
        }

        /*Запрос для установки статуса:
        • группа HTTP адрес: /object/setStatus
        • метод : POST
        • Тип контента: application/json
        • Параметры контента : {"ObjectId" : 10, "Status" : 2}
        • ObjectId<int> – id объекта, статус которого надо поменять
        • Status<int> – новый статус (0 - выкл, 1 - авария, 2 - сигнал тревоги, 3 - охрана)
        */
        public async Task<bool> SetStatus(int objectId,ObjectStatusType status, CancellationToken cancellationToken = default)
        {
            // Returns true only when login succeeds and the server answers with a success status;
            // any failure or exception gives false.
            var tokenIsSet = await Authorization(cancellationToken);
            if (!tokenIsSet)
            {
                return false;
            }
            var requestUri = new UriBuilder(config.Host).SetPath("/object/setStatus").Build();
            return await serviceCaller.CallService(GetHttpOptions(), async @ref =>
            {
                try
                {
                    // The enum value is passed to ObjectSetStatusRequest, which forms the body
                    // together with objectId.
                    var request = new ObjectSetStatusRequest(objectId, status);
                    var httpResponse = await @ref.PostAsJsonAsync(requestUri, request, cancellationToken);
                    return httpResponse.IsSuccessStatusCode;
                }
                catch
                {
                    return false;
                }
            });
        }
        
        /*Запрос для закрытия тревоги:
        • группа HTTP адрес: /object/alarmClose
        • метод : POST
        • Тип контента: application/json
        • Параметры контента: {"ObjectId" : 10, "Message": "Тревога снята сотрудником"}
        • ObjectId<int> –id объекта, тревога которого закрывается
        • Message<string> – текстовое сообщение, помещаемое в журнал событий.
        */
        public async Task<bool> AlarmClose(int objectId,string message,CancellationToken cancellationToken = default)
        {
            // Follows the same pattern as SetStatus: false on a failed login, a non-success status
            // or an exception.
            var tokenIsSet=await Authorization(cancellationToken);
            if (!tokenIsSet)
            {
                return false;
            }
            var requestUri = new UriBuilder(config.Host).SetPath("/object/alarmClose").Build();
            return await serviceCaller.CallService(GetHttpOptions(), async @ref =>
            {
                try
                {
                    // The message is sent as given.
                    var request = new AlarmCloseOnObjRequest(objectId, message);
                    var httpResponse = await @ref.PostAsJsonAsync(requestUri, request, cancellationToken);
                    return httpResponse.IsSuccessStatusCode;
                }
                catch
                {
                    return false;
                }
            });
        }
        #endregion

        #region IDisposable implementation

        /// <summary>
        /// Проверяет состояние объекта на <see cref="disposed"/> и генерирует <exception cref="ObjectDisposedException"/>, если объект уже был освобождён ранее.
        /// </summary>
        protected void ThrowIfDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
        }

        /// <summary>
        /// Виртуальный метод для инкапсуляции логики очистки управляемых и неуправляемых ресурсов объекта.
        /// </summary>
        /// <param name="disposing">Если <c>true</c>, то было вызвано из <see cref="Dispose()"/>, что означает, что вызов осуществляется явно. 
        /// В противном случае были затронуты только неуправляемые ресурсы.</param>
        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag makes repeated calls harmless; the second and later calls do
            // nothing.
            if (!disposed)
            {
                // Owned objects are disposed only on an explicit Dispose; the fields are nulled in
                // both cases.
                if (disposing)
                {
                    tokenStore?.Dispose();
                    (serviceCaller as IDisposable)?.Dispose();
                    authencationSempahore?.Dispose();
                }
                serviceCaller = null;
                authencationSempahore = null;
                tokenStore = null;
                disposed = true;
            }
        }

        /// <summary>
        /// Освобождение объекта.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            // Called after cleanup so the garbage collector skips finalization for an instance
            // that has already been cleaned up.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
