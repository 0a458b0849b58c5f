using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Serilog;

namespace JalreNor.Model.Backgrouds {
    /// <summary>
    /// Background service extension
    /// </summary>
    public static class BackgroundServiceExtension {

        /// <summary>
        /// Add background scheduler
        /// </summary>
        /// <param name="services">Service collection</param>
        /// <returns>Service collection</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Microsoft.Extensions.DependencyInjection.IServiceCollection AddBackgroundScheduler(
            this Microsoft.Extensions.DependencyInjection.IServiceCollection services) {
            // TryAddSingleton leaves an existing IBackgroundScheduler registration in place, so
            // calling this more than once, or after registering a custom scheduler, keeps the
            // first one and yields a single shared instance.
            services.TryAddSingleton<IBackgroundScheduler, BackgroundScheduler>();
            return services;
        }

        /// <summary>
        /// Add background service
        /// </summary>
        /// <typeparam name="TService">Service type that extends the background service</typeparam>
        /// <param name="services">Service collection</param>
        /// <returns>Service collection</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Microsoft.Extensions.DependencyInjection.IServiceCollection AddBackgroundService<TService>(
            this Microsoft.Extensions.DependencyInjection.IServiceCollection services) where TService : class, IBackgroundService {
            // AddSingleton appends rather than replaces, so each call adds another
            // IBackgroundService entry; resolving IEnumerable<IBackgroundService> returns all of
            // them, and registering the same TService twice produces two instances.
            services.AddSingleton<IBackgroundService, TService>();
            return services;
        }
    }
}
