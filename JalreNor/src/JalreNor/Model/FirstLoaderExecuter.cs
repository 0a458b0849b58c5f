using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TinyFactory.Background;

namespace JalreNor.Model
{
    /// <summary>
    /// مدیریت گردشی اجرای هندلرهای ورود اولیه به برنامه
    /// </summary>
    public class FirstLoaderExecuter
    {
        /// <summary>
        /// تنظیمات اجرای یافته های مقوله فوق
        /// </summary>
        private readonly FirstLoaderExecuterOptions _options;

        /// <summary>
        /// نشاننده های خطایابی
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// ارائه دهنده سامانه خدمات
        /// </summary>
        private readonly IServiceProvider _serviceProvider;

        /// <summary>
        /// تجمیع هندلرها در یک بافر
        /// </summary>
        private readonly List<IFirstLoaderHandler> Handlers;

        /// <summary>
        /// سازنده
        /// </summary>
        public FirstLoaderExecuter(ILogger logger, IServiceProvider serviceProvider, FirstLoaderExecuterOptions options)
        {
            _options = options;

            _logger = logger;

            _serviceProvider = serviceProvider;

            // Only singleton handlers are kept, so the capacity matches their count.
            Handlers = new List<IFirstLoaderHandler>(options.SingletonHandlers.Count);
        }

        /// <summary>
        /// اجزای مربوطه را اجرا می کند
        /// </summary>
        public void Execute()
        {
            Type type;
            IFirstLoaderHandler itemPlus;
            IFirstLoaderHandler item;
            IHostedService hostingItem;

            // Groups run in a fixed order: transient handlers, then singletons, then hosted
            // services. Within each group, types run in the order they were registered. Dequeue
            // empties the queues, so a second Execute call runs nothing.
            while (_options.TransientHandlers.Count > 0)
            {
                type = _options.TransientHandlers.Dequeue();
                // Each resolve of a transient handler gives a new instance, which is not kept
                // after it runs.
                item = _serviceProvider.GetRequiredService(type) as IFirstLoaderHandler;
                try
                {
                    item.Execute();
                }
                catch (Exception ex)
                {
                    _logger.LogCritical(ex, $"Exception while execute {type.Name} FirstLoadHandler, " +
                        $"Exception message:{ex.Message}");
                    // Rethrowing stops the loop. Types not yet dequeued stay in their queues and
                    // never run.
                    throw;
                }
            }

            while (_options.SingletonHandlers.Count > 0)
            {
                type = _options.SingletonHandlers.Dequeue();
                itemPlus = _serviceProvider.GetRequiredService(type) as IFirstLoaderHandler;
                // The instance is added to Handlers before it runs, so a handler that throws is
                // still kept.
                Handlers.Add(itemPlus);
                try
                {
                    itemPlus.Execute();
                }
                catch (Exception ex)
                {
                    _logger.LogCritical(ex, $"Exception while execute {type.Name} FirstLoadHandler, " +
                        $"Exception message:{ex.Message}");
                    throw;
                }
            }


            while (_options.HostedServices.Count > 0)
            {
                type = _options.HostedServices.Dequeue();
                hostingItem = _serviceProvider.GetRequiredService(type) as IHostedService;
                try
                {
                    // The returned task is waited for, so a start that fails after its first await
                    // reaches this catch too. The null check skips types that do not implement
                    // IHostedService.
                    hostingItem?.StartAsync(CancellationToken.None).GetAwaiter().GetResult();
                }
                catch (Exception ex)
                {
                    _logger.LogCritical(ex, $"Exception while execute {type.Name} FirstLoadHandler, " +
                        $"Exception message:{ex.Message}");
                    throw;
                }
            }

        }

    }

    #region ServiceCollectionExtension
    public static class FirstLoaderExecuterExtensions
    {
        /// <summary>
        /// تزریق وابستگی اجزا برای یک مجموعه خدمات
        /// به همراه صف گردشی برای پیاده سازی آن
        /// </summary>
        public static IServiceCollection AddFirsLoaders(this IServiceCollection services, Action<FirstLoaderExecuterOptionsBuilder> configureBuilder)
        {
            // The builder registers each type in the container as it is added.
            FirstLoaderExecuterOptionsBuilder builder = new FirstLoaderExecuterOptionsBuilder(services);

            configureBuilder.Invoke(builder);

            // The built options become a singleton shared with FirstLoaderExecuter.
            services.AddSingleton(builder.Build());

            services.AddSingleton<FirstLoaderExecuter>();

            return services;
        }
    }
    #endregion

}
