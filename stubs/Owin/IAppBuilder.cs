// Stand-in for the Owin package (not served by NuGet): the application builder that Startup.Configuration receives.
namespace Owin
{
    /// <summary>Collects the middleware of an application; the host runs what was added.</summary>
    public interface IAppBuilder
    {
        IAppBuilder Use(object middleware, params object[] args);
    }
}
