/*
 * Fetches processed records from the service with one GET, sending the API key and client name
 * from the options as headers. The status code is then turned into a LoadDataResponse: 403 is
 * reported as not authenticated, and 206 sets HasMore.
 */
using Flurl;
using Flurl.Http;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace EVBEBEX.Service1c.Client
{
    public class Service1cClient : IService1cClient
    {
        private readonly Service1cClientOptions _config;
        private string host => _config.Host;

        public Service1cClient(Service1cClientOptions config)
        {
            _config = config;
        }

        public async Task<LoadDataResponse> LoadData(CancellationToken cancellationToken = default)
        {
            var res = await host.AppendPathSegment("/hs/v1/Processed").WithHeader(
                    "api_key", _config.ApiKey
                ).WithHeader("from", _config.ClientName)
                .AllowHttpStatus(System.Net.HttpStatusCode.Forbidden)
                .GetAsync(cancellationToken, HttpCompletionOption.ResponseContentRead);

            var statusCode = res.ResponseMessage.StatusCode;

            var result = new LoadDataResponse { IsAuthenticated = res.ResponseMessage.IsSuccessStatusCode, HasMore = statusCode == System.Net.HttpStatusCode.PartialContent };

            // Other success codes, such as 204, keep the empty list from the constructor.
            if (statusCode == System.Net.HttpStatusCode.OK || statusCode == System.Net.HttpStatusCode.PartialContent)
            {
                var data = await res.GetJsonAsync<System.Collections.Generic.List<Service1cDataModel>>();
                result.Data = data;
            }

            return result;
        }
    }
}
