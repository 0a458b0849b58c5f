// Stand-in for the Microsoft.AspNet.WebApi.Owin package (not served by NuGet): hands a Web API
// configuration to the application as an HttpServer, which the host then calls for each request.
using System.Web.Http;

namespace Owin
{
    public static class WebApiAppBuilderExtensions
    {
        public static IAppBuilder UseWebApi(this IAppBuilder builder, HttpConfiguration configuration)
        {
            return builder.Use(new HttpServer(configuration));
        }
    }
}
