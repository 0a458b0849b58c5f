/*
 * Adapts a remote HTTP service to the IClientIntegration operations: connection testing, loading
 * objects and their parts, zones and users, posting log messages and putting objects into service
 * mode. Reads go through the inherited loaders and are mapped to integration models, and part,
 * zone and user lookups check the shared cache before loading. TestConnection and ServiceMessage
 * authorize first, then post JSON through serviceCaller with GetHttpOptions. ServiceObject
 * schedules a delayed alarm close and status reset on tokenStore, keyed by the object number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using EVBEBEX.Integration.Caching;
using EVBEBEX.Integration.Solnonex.Models;
using EVBEBEX.Integration.Solnonex.Models.Requests;
using EVBEBEX.Integration.Solnonex.Models.Responses;
using EVBEBEX.Integration.Http;
using EVBEBEX.Integration.Models;
using UriBuilder = EVBEBEX.Integration.Http.UriBuilder;

namespace EVBEBEX.Integration.Solnonex
{
    public class SolnonexClient : SolnonexService, IClientIntegration
    {
        public async Task<ConnectionTestResult> TestConnection(CancellationToken cancellationToken = default)
        {
            try
            {
                // If authorization fails, the method returns InvalidAuth before any ping request
                // is sent.
                if (!await Authorization(cancellationToken))
                    return ConnectionTestResult.InvalidAuth;
                Uri pingUri = new UriBuilder(config.Host).SetPath("query/StaffListGet").Build();
                return await serviceCaller.CallService<ConnectionTestResult>(GetHttpOptions(), async httpClient =>
                {
                    // The ping body is a JSON null. A response that fails CheckResponseAuth is
                    // reported as InvalidAuth, which separates rejected credentials from other
                    // errors.
                    var response = await httpClient.PostAsJsonAsync(pingUri, (object)null, cancellationToken);
                    if (!await CheckResponseAuth(response))
                        return ConnectionTestResult.InvalidAuth;
                    var pingResponse = await response.Content.ReadAsAsync<PingResponse>(cancellationToken);
                    // Only a PingSuccess value of exactly 1 counts as Ok; any other value gives
                    // Error.
                    return pingResponse.PingSuccess == 1 ? ConnectionTestResult.Ok : ConnectionTestResult.Error;
                });
            }
            catch (HttpRequestException)
            {
                // This clause must stay ahead of the general Exception clause, because C# rejects
                // a specific catch placed after a broader one.
                return ConnectionTestResult.NetworkError;
            }
            catch (Exception)
            {
                return ConnectionTestResult.Error;
            }
        }

        public async Task<IntegrationObject> LoadObject(object id, CancellationToken cancellationToken = default)
        {
            var objectModel = await LoadSingleObjectById(id, cancellationToken);
            // If no object matches the id, the null-conditional returns null and MapModel is not
            // called.
            return objectModel?.MapModel();
        }

        public async Task<IntegrationObject> LoadObject(string number, CancellationToken cancellationToken = default)
        {
            var objectModel = await LoadSingleObjectByNumber(number, cancellationToken);
            return objectModel?.MapModel();
        }

        public async Task<IEnumerable<IntegrationObject>> LoadObjects(CancellationToken cancellationToken = default)
        {
            var objectModels = await LoadObjectsTree(cancellationToken);
            var models = new List<IntegrationObject>(objectModels.Count());
            var loadedIndexes = new HashSet<int>();
            // Example: with 25 tree entries and ObjectsLoadSize 10, the batches start at offsets
            // 0, 10 and 20, and the last one holds at most 5 ids. Each batch makes one
            // LoadObjectsById call.
            for (int offset = 0; offset < objectModels.Count(); offset += config.ObjectsLoadSize)
            {
                var ids = new List<int>(config.ObjectsLoadSize);
                for (int i = offset; i < offset + config.ObjectsLoadSize; i++)
                {
                    if (i >= objectModels.Count())
                        break;
                    int index = objectModels[i].Index;
                    // loadedIndexes is shared by all batches, so an index that repeats anywhere in
                    // the tree is requested only once. Because of this, a batch can hold fewer
                    // than ObjectsLoadSize ids.
                    if (loadedIndexes.Contains(index)) continue;
                    loadedIndexes.Add(index);
                    ids.Add(index);
                }
                var objects = await LoadObjectsById(ids.ToArray(), cancellationToken);
                foreach (var objectModel in objects)
                {
                    var model = objectModel.MapModel();
                    // Models whose mapping returns null are dropped, so the result can be shorter
                    // than the tree.
                    if (model == null) continue;
                    models.Add(model);
                }
            }
            return models;
        }

        public async Task<IEnumerable<IntegrationPart>> LoadParts(object id, CancellationToken cancellationToken = default)
        {
            // On a cache hit no request is made. The hard cast requires the cached value to be an
            // ObjectModel or null, and a cached null gives an empty list instead of a reload.
            if (cache.TryGetValue(id, out var cached))
            {
                var model = (ObjectModel) cached;
                return model != null ? model.MapModelParts() : Array.Empty<IntegrationPart>();
            }
            else
            {
                var objectModel = await LoadSingleObjectById(id, cancellationToken);
                return objectModel != null ? objectModel.MapModelParts() : Array.Empty<IntegrationPart>();
            }
        }

        public async Task<IEnumerable<IntegrationZone>> LoadZones(object id, CancellationToken cancellationToken = default)
        {
            // Uses the same cache-then-load pattern as LoadParts, mapping zones instead.
            if (cache.TryGetValue(id, out var cached))
            {
                var model = (ObjectModel) cached;
                return model != null ? model.MapModelZone() : Array.Empty<IntegrationZone>();
            }
            else
            {
                var objectModel = await LoadSingleObjectById(id, cancellationToken);
                return objectModel != null ? objectModel.MapModelZone() : Array.Empty<IntegrationZone>();
            }
        }

        public async Task<IEnumerable<IntegrationUser>> LoadUsers(object id, CancellationToken cancellationToken = default)
        {
            // Uses the same cache-then-load pattern as LoadParts, mapping users instead.
            if (cache.TryGetValue(id, out var cached))
            {
                var model = (ObjectModel) cached;
                return model != null ? model.MapModelUsers() : Array.Empty<IntegrationUser>();
            }
            else
            {
                var objectModel = await LoadSingleObjectById(id, cancellationToken);
                return objectModel != null ? objectModel.MapModelUsers() : Array.Empty<IntegrationUser>();
            }
        }

        public async Task ServiceMessage(string number, string message, string user = null, CancellationToken cancellationToken = default)
        {
            // The number is resolved to an object first. An unknown number returns quietly without
            // authorizing or posting anything.
            var integrationObject = await LoadObject(number, cancellationToken);
            if (integrationObject is null) return;
            try
            {
                if (!await Authorization(cancellationToken))
                    return;
                var logSaveRequest = new LogSaveRequest((int) integrationObject.Id, message);
                var uri = new UriBuilder(config.Host).SetPath("query/LogSaveNoSrv").Build();
                // The success flag returned by CallService is discarded, and the catch below
                // swallows every exception, so the caller never learns whether the log entry was
                // saved.
                await serviceCaller.CallService<bool>(GetHttpOptions(), async httpClient =>
                {
                    var response = await httpClient.PostAsJsonAsync<object>(uri, logSaveRequest, cancellationToken);
                    return response.IsSuccessStatusCode;
                });
            }
            catch (Exception)
            { }
        }

        public async Task<bool> ServiceObject(string number, string user = null, string message = null, TimeSpan? timeService = null, CancellationToken cancellationToken = default)
        {
            var integrationObject = await LoadObject(number, cancellationToken);
            if (integrationObject is null) return false;

            // This local function captures integrationObject and runs later through tokenStore. It
            // closes alarms, waits 500 ms, then sets the status to Serviced.
            async Task TimeService(CancellationToken token)
            {
                await AlarmClose((int) integrationObject.Id, "alarm-close-comment", token);
                await Task.Delay(500);
                await SetStatus((int) integrationObject.Id, ObjectStatusType.Serviced, token);
            }

            // The returned result reflects only this first change to Service status, not the
            // scheduled steps.
            var serviced = await SetStatus((int) integrationObject.Id, ObjectStatusType.Service, cancellationToken);
            // With no duration the site stays in service mode and no delayed close is scheduled;
            // PanicTest always supplies one from config.IntervalPanicTest.
            if (timeService.HasValue)
                tokenStore.Dispatch(number, timeService.Value, TimeService);
            return serviced;
        }

        public Task<bool> PanicTest(string number, string user = null, string message = null, CancellationToken cancellationToken = default)
        {
            // IntervalPanicTest is read as a number of seconds, so a value of 30 schedules the
            // close 30 seconds later.
            return ServiceObject(number, user, message, TimeSpan.FromSeconds(config.IntervalPanicTest), cancellationToken);
        }

        public async Task<bool> GetObjectSatus(string number, CancellationToken cancellationToken = default)
        {
            var objectModel = await LoadSingleObjectByNumber(number, cancellationToken);
            // Returns true when no object matches the number, or when its Status is 1 or 4; every
            // other status gives false.
            return objectModel == null || objectModel.Status == 1 || objectModel.Status == 4;
        }
    }
}
