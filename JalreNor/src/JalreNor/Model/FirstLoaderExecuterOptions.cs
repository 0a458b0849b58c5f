/*
 * Collects first-load handler types and hosted-service types through a fluent builder. Each type
 * is registered with the service collection and queued by kind. Build hands the queues themselves,
 * not copies, to an options object. FirstLoaderExecuter drains that object in this order:
 * transient handlers, then singleton handlers, then hosted services.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using TinyFactory.Background;

namespace JalreNor.Model
{
    public class FirstLoaderExecuterOptions
    {
        /// <summary>
        /// Each queue keeps the order of registration within its kind and is emptied as the
        /// executer dequeues it.
        /// </summary>
        public Queue<Type> SingletonHandlers { get; set; }
        public Queue<Type> TransientHandlers { get; set; }
        public Queue<Type> HostedServices { get; set; }
    }

    public class FirstLoaderExecuterOptionsBuilder
    {
        private readonly IServiceCollection Services;
        private Queue<Type> SingletonHandlers;
        private Queue<Type> TransientHandlers;
        private Queue<Type> HostingServices;
        public FirstLoaderExecuterOptionsBuilder(IServiceCollection services)
        {
            Services = services;

            SingletonHandlers = new Queue<Type>();

            TransientHandlers = new Queue<Type>(); 
            
            HostingServices = new Queue<Type>();
        }

        /// <summary>
        /// Adding the same T twice also queues its type twice.
        /// </summary>
        public FirstLoaderExecuterOptionsBuilder AddAsSingleton<T>() where T : class, IFirstLoaderHandler
        {
            Services.AddSingleton<T>();

            SingletonHandlers.Enqueue(typeof(T));

            return this;
        }

        public FirstLoaderExecuterOptionsBuilder AddAsTransient<T>() where T : class, IFirstLoaderHandler
        {
        
            Services.AddTransient<T>();

            TransientHandlers.Enqueue(typeof(T));

            return this;
        }
        /// <summary>
        /// The service is registered as a singleton, so the instance that the executer starts is
        /// the one the container returns afterwards.
        /// </summary>
        public FirstLoaderExecuterOptionsBuilder AddAsHostedServices<T>() where T : class, IHostedService
        {
            Services.AddSingleton<T>();

            HostingServices.Enqueue(typeof(T));

            return this;
        }



        /// <summary>
        /// Add calls made after Build still change the built options, because the same queue
        /// objects are shared.
        /// </summary>
        public FirstLoaderExecuterOptions Build()
        {
            return new FirstLoaderExecuterOptions
            {
                SingletonHandlers = SingletonHandlers,
                TransientHandlers = TransientHandlers,
                HostedServices = HostingServices
            };
        }
    }
}
