/*
 * Builds the self-hosted OWIN Web API pipeline, with attribute routes only and JSON as the single
 * response format using camelCase property names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Net.Http.Formatting;
using System.Web.Http;
using Owin;

namespace JalreNor.Model.WebApi
{
    public class Startup
    {
        public void Configuration(IAppBuilder app)
        {
            // Configure Web API for self-host.
            var config = new HttpConfiguration();

            config.MapHttpAttributeRoutes();

            // Clearing the default formatters drops XML, so every response is JSON whatever the
            // Accept header requests.
            config.Formatters.Clear();

            var jsonFormatter = new JsonMediaTypeFormatter();
            var settings = new JsonSerializerSettings();

            settings.ContractResolver = new CamelCasePropertyNamesContractResolver();
            jsonFormatter.SerializerSettings = settings;

            config.Formatters.Add(jsonFormatter);

            app.UseWebApi(config);
        }
    }
}
