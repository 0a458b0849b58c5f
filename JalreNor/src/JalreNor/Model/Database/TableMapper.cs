namespace JalreNor.Model.Database
{
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;

    using JalreNor.Model.CodeMigrations;

    using Dapper.FluentMap;
    using Dapper.FluentMap.Configuration;
    using Dapper.FluentMap.Dommel;
    using Dapper.FluentMap.Dommel.Mapping;
    using Dapper.FluentMap.Mapping;

    using Dommel;

    /// <summary>
    /// Dommel asks this resolver for table names. Instance is the object registered with it once
    /// Initialize has run.
    /// </summary>
    public class TableMapper : ITableNameResolver
    {
        /// <summary>
        /// _initialized determines if the Initialize method has been run
        /// </summary>
        private static bool _initialized;

        /// <summary>
        /// Instance of the class
        /// </summary>
        public static readonly TableMapper Instance;

        /// <summary>
        /// The generic entity map interface used to determine if a type is an entity map.
        /// </summary>
        private static readonly Type AbstractMapType;

        /// <summary>
        /// The lock object
        /// </summary>
        private static readonly object @lock;

        /// <summary>
        /// Initializes static members of the <see cref="TableMapper"/> class.
        /// </summary>
        static TableMapper()
        {
            AbstractMapType = typeof(IEntityMap<>);
            Instance = new TableMapper();
            @lock = new object();
            _initialized = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize(params Assembly[] assemblyToScan)
        {
            // Fast path: after initialization, later calls return without taking the lock.
            if (_initialized)
            {
                return;
            }

            lock (@lock)
            {
                // Checked again under the lock because another thread may have finished
                // initializing while this one waited.
                if (_initialized)
                {
                    return;
                }

                // AddEntityMap is generic, and each map's entity type is only known at run time,
                // so it is called through reflection.
                var addMapMethod = typeof(TableMapper).GetMethod(nameof(AddEntityMap), BindingFlags.Static | BindingFlags.NonPublic);

                // default to executing assemblies
                if (assemblyToScan is null || assemblyToScan.Length == 0)
                {
                    // Null or empty input scans only the assembly that contains TableMapper.
                    assemblyToScan = new[] { Assembly.GetExecutingAssembly() };
                }

                // enable fluent mapper
                FluentMapper.Initialize(configuration =>
                {
                    var mapTypes = assemblyToScan.SelectMany(assembly => assembly.DefinedTypes.Where(t => CanMapType(t))).ToArray();
                    foreach (var mapType in mapTypes)
                    {
                        // Single throws if a map implements IEntityMap<> for more than one entity
                        // type.
                        var entityType = GetAbstractEntityMapType(mapType);
                        try
                        {
                            addMapMethod.MakeGenericMethod(entityType).Invoke(this, new object[] { configuration, mapType });
                        }
                        catch (TargetInvocationException ex)
                        {
                            // Rethrows the exception raised inside AddEntityMap rather than the
                            // reflection wrapper around it.
                            throw ex.InnerException ?? ex;
                        }
                    }

                    configuration.ForDommel();
                });

                // enabled Dommel Fluent mapper
                DommelMapper.SetTableNameResolver(Instance);
                // Set last, so if scanning or registration throws, the flag stays false and a
                // later call runs again.
                _initialized = true;
            }
        }

        /// <summary>
        /// Adds the type of the entity map.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="mapType">Type of the map.</param>
        /// <typeparam name="TEntity">The type of the entity.</typeparam>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddEntityMap<TEntity>(object configuration, Type mapType)
            where TEntity : class
        {
            // The map type needs a public parameterless constructor. The cast cannot yield null
            // here, because TEntity was read from the interface mapType implements.
            var map = Activator.CreateInstance(mapType) as IEntityMap<TEntity>;
            ((FluentMapConfiguration)configuration).AddMap(map);
        }

        /// <summary>
        /// Determines whether the specified type is a concrete entity map.
        /// </summary>
        /// <param name="inheritsFrom">The inherits from.</param>
        /// <returns>True if the type is a concrete entity map; otherwise false.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool CanMapType(Type inheritsFrom)
        {
            // If the type is the base schema map then return false
            if (inheritsFrom == typeof(EntitySchemaMap))
            {
                // The base schema map itself is never registered.
                return false;
            }

            // Get the entity type info
            var typeInfo = inheritsFrom.GetTypeInfo();

            // if type info represents an interface, an abstract class or an open generic map
            // (a base such as DommelEntityMapExt<T>) return false
            if (typeInfo.IsInterface || typeInfo.IsAbstract || typeInfo.IsGenericTypeDefinition)
            {
                return false;
            }

            // return true if type implements the generic entity map interface
            return typeInfo.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == AbstractMapType);
        }

        /// <summary>
        /// Gets the type of the abstract entity map type.
        /// </summary>
        /// <param name="inheritsFrom">The inherits from.</param>
        /// <returns>The type of the entity for the entity map.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Type GetAbstractEntityMapType(Type inheritsFrom)
        {
            // For a map implementing IEntityMap<Order>, this returns Order.
            return inheritsFrom.GetTypeInfo().GetInterfaces().Single(t => t.IsGenericType && t.GetGenericTypeDefinition() == AbstractMapType).GetGenericArguments()[0];
        }

        /// <summary>
        /// Resolves the name of the table.
        /// </summary>
        /// <param name="type">The type to base the name of the table on.</param>
        /// <returns>A proper Table Name.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string ResolveTableName(Type type)
        {
            FluentMapper.EntityMaps.TryGetValue(type, out var entityMap);
            // With no map found, entityMap is null. Null matches no case and falls to the default.
            switch (entityMap)
            {
                case IDommelEntityMap dommelEntityMap:
                    return dommelEntityMap.TableName;
                default:
                    // No pluralising or prefixing. A type named Order without a Dommel map
                    // resolves to "Order".
                    return type.Name;
            }
        }
    }
}
