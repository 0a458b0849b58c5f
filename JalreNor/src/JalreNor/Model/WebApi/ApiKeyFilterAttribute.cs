/*
 * Web API authorization filter that admits a request only when the API key header matches the key
 * held by the shared WebApiServices instance.
 */
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Controllers;
using JalreNor.Model.WebApi.Internal;

namespace JalreNor.Model.WebApi
{
    public class ApiKeyFilterAttribute : AuthorizeAttribute
    {
        public ApiKeyFilterAttribute ()
        {
        }

        protected override bool IsAuthorized(HttpActionContext actionContext)
        {
            // Only the first value of the header is checked.
            var ak = actionContext.Request.Headers.TryGetValues(InternalConstants.HeaderKey, out var headerValue) ? headerValue.FirstOrDefault() : null;

            // A missing or empty header fails.
            return !string.IsNullOrEmpty(ak) && ak == WebApiServices.GetInstance().ApiKey;
        }
    }
}
